using System;

namespace ExponentialIdle.Expressions
{
	/// <summary>
	/// An expression text with its parsed form, the context it is evaluated in and the last error.
	/// </summary>
	public class Bundle
	{
		private ResetType _resetType;
		private string _expressionString = "";

		/// <summary>
		/// Only resets at least as strong as resetType reach the context.
		/// </summary>
		public Bundle(Context context, ResetType resetType)
		{
			Context = context;
			_resetType = resetType;
		}

		public Context Context { get; }

		/// <summary>
		/// Null when the text is empty or does not parse.
		/// </summary>
		public Expression Expression { get; private set; }

		/// <summary>
		/// The parse error, or the error of the last evaluation. Not-ready values are no error.
		/// </summary>
		public Exception Exception { get; private set; }

		/// <summary>
		/// A new text is parsed at once, and the context forgets the history of the old one, whose
		/// token ids no longer match.
		/// </summary>
		public string ExpressionString
		{
			get => _expressionString;
			set
			{
				value = value ?? "";
				if (value == _expressionString)
					return;

				_expressionString = value;
				Expression = null;
				Exception = null;
				if (!string.IsNullOrWhiteSpace(value))
				{
					try
					{
						Expression = new Expression(value);
					}
					catch (FormatException e)
					{
						Exception = e;
					}
				}
				Context.Reset(ResetType.FullReset);
			}
		}

		/// <summary>
		/// Updates the context, then evaluates. Errors are kept in Exception, never thrown.
		/// </summary>
		public void Evaluate()
		{
			if (Expression == null)
				return;

			try
			{
				Context.Update();
				Expression.Evaluate(Context);
				Exception = null;
			}
			catch (NotReadyException)
			{
				Exception = null;
			}
			catch (Exception e)
			{
				Exception = e;
			}
		}

		/// <summary>
		/// The last result is dropped, so nothing acts on a value from before the reset.
		/// </summary>
		public void Reset(ResetType resetType)
		{
			if (resetType < _resetType)
				return;

			Context.Reset(resetType);
			if (Expression != null)
				Expression.LastResult = null;
		}
	}
}
