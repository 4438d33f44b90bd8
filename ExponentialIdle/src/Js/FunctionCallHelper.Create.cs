using System;
using System.Linq;
using Jint.Native;

namespace ExponentialIdle.Js
{
	/// <summary>
	/// Wraps script functions into C# delegates that the game can call at any time. A call made
	/// while the context holds an error does nothing; a call that fails stores its error on the
	/// context, labelled with the function's name, and gives the fallback value.
	/// </summary>
	static partial class FunctionCallHelper
	{
		/// <summary>
		/// T is the delegate type the caller stores, e.g. Action or Action&lt;TouchEventProxy&gt;. The
		/// setter receives an Action with as many object parameters, which converts to T when T
		/// takes reference types, and is called before this returns.
		/// </summary>
		internal static void CreateAction<T>(Context context, string name, object value, Action<object> setter)
		{
			int parameterCount = typeof(T).GetMethod("Invoke").GetParameters().Length;
			var function = GetFunction(name, value, parameterCount);

			switch (parameterCount)
			{
				case 0: setter((Action)(() => Call(context, name, function))); break;
				case 1: setter((Action<object>)(a => Call(context, name, function, a))); break;
				case 2: setter((Action<object, object>)((a, b) => Call(context, name, function, a, b))); break;
				default: throw new NotSupportedException(typeof(T).ToString());
			}
		}

		internal static void CreateFunc<T>(Context context, string name, object value, Action<Func<T>> setter, Func<T> fallback)
		{
			var function = GetFunction(name, value, 0);
			setter(() => Convert(context, name, Call(context, name, function), fallback));
		}

		internal static void CreateFunc<T1, TResult>(Context context, string name, object value, Action<Func<T1, TResult>> setter, Func<TResult> fallback)
		{
			var function = GetFunction(name, value, 1);
			setter(a => Convert(context, name, Call(context, name, function, a), fallback));
		}

		private static Func<JsValue, JsValue[], JsValue> GetFunction(string name, object value, int parameterCount)
		{
			if (!(value is Func<JsValue, JsValue[], JsValue> function))
			{
				ExceptionHelper.Throw($"'{name}' must be a function {GetExceptionParameterText(parameterCount)}.");
				return null;
			}

			return function;
		}

		/// <summary>
		/// Returns null when nothing ran or the call failed.
		/// </summary>
		private static JsValue Call(Context context, string name, Func<JsValue, JsValue[], JsValue> function, params object[] arguments)
		{
			if (context.HasError)
			{
				return null;
			}

			try
			{
				return function(JsValue.Undefined, arguments.Select(context.ToJsValue).ToArray());
			}
			catch (Exception e)
			{
				context.SetError(name + ": " + context.GetErrorMessage(e));
				return null;
			}
		}

		private static T Convert<T>(Context context, string name, JsValue result, Func<T> fallback)
		{
			if (result == null)
			{
				return fallback();
			}

			var obj = result.ToObject();
			if (obj is T t)
			{
				return t;
			}

			context.SetError(name + ": Expected type: " + CSharpRepresentation.Get(typeof(T)) + ". Actual type: " + CSharpRepresentation.Get(obj));
			return fallback();
		}
	}
}
