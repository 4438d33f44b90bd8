/*
 * Wraps an expression string in a Bundle whose context proxy forwards updates, function evaluation
 * and resets to an ExpressionContext. Variable lookup can be overridden per evaluation by a
 * caller-supplied delegate. evaluate stores that delegate before running the Bundle, and serialize
 * encodes the context state and expression text as UTF-8 Base64.
 */
using ExponentialIdle.Expressions;
using System;
using System.Text;

namespace ExponentialIdle.Js
{
	internal class MathExpressionContextProxy : ExponentialIdle.Expressions.Context
	{
		/// <summary>
		/// Kept from one evaluate call to the next; the no-argument evaluate sets it to null.
		/// </summary>
		public Func<string, BigNumberProxy> GetVariableDelegate;
		public ExpressionContext Context;

		public MathExpressionContextProxy(ExpressionContext context)
		{
			Context = context;
		}

		public override void Update()
		{
			Context.Update();
		}

		public override BigNumber EvaluateFunction(Token token, Common.Stack<BigNumber> stack)
		{
			return Context.EvaluateFunction(token, stack);
		}

		public override void Reset(ResetType resetType)
		{
			Context.Reset(resetType);
		}

		/// <summary>
		/// A delegate result of null falls back to the wrapped context, so script can override only
		/// chosen names.
		/// </summary>
		public override BigNumber GetVariable(string name)
		{
			if (GetVariableDelegate != null)
			{
				var result = GetVariableDelegate(name);
				if (result != null)
					return result.ToBigNumber();
			}

			return Context.GetVariable(name);
		}
	}

	public class MathExpressionProxy
	{
		internal MathExpressionContextProxy _context;
		internal Bundle Bundle { get; private set; }

		internal MathExpressionProxy(string expression, ExpressionContext context)
		{
			_context = new MathExpressionContextProxy(context);
			Bundle = new Bundle(_context, ResetType.FullReset);
			Bundle.ExpressionString = expression;
		}

		public BigNumberProxy evaluate()
		{
			return evaluate(null);
		}

		public BigNumberProxy evaluate(Func<string, BigNumberProxy> getVariableDelegate)
		{
			// Stored before Evaluate so that lookups during this evaluation go through the new
			// delegate.
			_context.GetVariableDelegate = getVariableDelegate;

			Bundle.Evaluate();
			var result = Bundle.Expression?.LastResult;
			// Returns null when the bundle has no expression or no last result.
			return result != null ? new BigNumberProxy(result) : null;
		}

		public void reset()
		{
			Bundle.Reset(ResetType.FullReset);
		}

		public string serialize()
		{
			var serializer = new Serializer();
			// Bundle.Context is the _context given in the constructor, so the cast yields the
			// proxy and its wrapped context.
			var context = Bundle.Context as MathExpressionContextProxy;
			serializer.Serialize("", context.Context);
			serializer.Serialize("Expression", Bundle.ExpressionString);
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(serializer.GetStateString()));
		}

		public string expression
		{
			get { return Bundle.ExpressionString; }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public string error
		{
			get { return Bundle.Exception?.Message; }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public bool isErrorCritical
		{
			// Also true when there is no exception, since null is not a BigNumberException.
			get { return !(Bundle.Exception is BigNumber.BigNumberException); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}
	}
}
