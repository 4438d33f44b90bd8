using System;
using System.Collections.Generic;

namespace ExponentialIdle.Expressions
{
	/// <summary>
	/// Resolves the constants and built-in functions of an expression and keeps the history that
	/// tr, d, timer and smooth need. The history is keyed by Token.Id, and it is only read and
	/// written from Update, GetVariable, EvaluateFunction and Reset, so a context that forwards
	/// those four keeps its history in the context it forwards to.
	/// </summary>
	public class Context
	{
		/// <summary>
		/// Seconds at the current evaluation, set by a derived context after base.Update. Null
		/// until then.
		/// </summary>
		public BigNumber Time { get; set; }

		/// <summary>
		/// Time at the previous evaluation. Null until the second Update after creation or after
		/// a reset.
		/// </summary>
		public BigNumber PreviousTime { get; set; }

		/// <summary>
		/// Argument of each d at the previous evaluation.
		/// </summary>
		public Dictionary<int, BigNumber> PreviousTokenValues { get; set; } = new Dictionary<int, BigNumber>();

		/// <summary>
		/// Time at which the argument of each timer was last seen false.
		/// </summary>
		public Dictionary<int, BigNumber> Timers { get; set; } = new Dictionary<int, BigNumber>();

		/// <summary>
		/// Seconds averaged so far by each smooth, at most its period.
		/// </summary>
		public Dictionary<int, BigNumber> SmoothTimes { get; set; } = new Dictionary<int, BigNumber>();

		/// <summary>
		/// Result of each smooth at the previous evaluation.
		/// </summary>
		public Dictionary<int, BigNumber> SmoothPreviousValues { get; set; } = new Dictionary<int, BigNumber>();

		/// <summary>
		/// Runs once before each evaluation. The current time becomes the previous one; a derived
		/// context then sets the new Time.
		/// </summary>
		public virtual void Update()
		{
			PreviousTime = Time;
		}

		/// <summary>
		/// tr is the number of evaluations per second, known once two updates have passed.
		/// </summary>
		public virtual BigNumber GetVariable(string name)
		{
			switch (name)
			{
				case "pi":
					return BigNumber.PI;
				case "e":
					return BigNumber.E;
				case "tr":
					if (!HasElapsed())
						throw new TickRateNotReadyException();
					return BigNumber.One / (Time - PreviousTime);
				default:
					throw new FormatException("Unknown variable: " + name);
			}
		}

		/// <summary>
		/// Pops the token's arguments from the stack and returns the result. min and max take one
		/// argument or more, smooth takes a value and a period in seconds, the others one value.
		/// </summary>
		public virtual BigNumber EvaluateFunction(Token token, ExponentialIdle.Common.Stack<BigNumber> stack)
		{
			switch (token.Value)
			{
				case "ln":
					return PopSingle(token, stack).LogE();
				case "log10":
					return PopSingle(token, stack).Log10();
				case "log2":
					return PopSingle(token, stack).Log2();
				case "sqrt":
					return PopSingle(token, stack).Sqrt();
				case "abs":
					return PopSingle(token, stack).Abs();
				case "floor":
					return PopSingle(token, stack).Floor();
				case "ceiling":
					return PopSingle(token, stack).Ceiling();
				case "min":
				case "max":
					if (token.ArgumentCount < 1)
						throw new ArgumentCountException(token);
					var result = stack.Pop();
					for (int i = 1; i < token.ArgumentCount; i++)
						result = token.Value == "min" ? stack.Pop().Min(result) : stack.Pop().Max(result);
					return result;
				case "smooth":
					if (token.ArgumentCount != 2)
						throw new ArgumentCountException(token);
					var period = stack.Pop();
					return Smooth(token, stack.Pop(), period);
				case "d":
					return Derivative(token, PopSingle(token, stack));
				case "timer":
					return Timer(token, PopSingle(token, stack));
				default:
					throw new FormatException("Unknown function: " + token.Value);
			}
		}

		/// <summary>
		/// The base context forgets its history on any reset.
		/// </summary>
		public virtual void Reset(ResetType resetType)
		{
			Reset();
		}

		/// <summary>
		/// Forgets the history, so tr, d and timer are not ready again. Time stays.
		/// </summary>
		public void Reset()
		{
			PreviousTime = null;
			PreviousTokenValues.Clear();
			Timers.Clear();
			SmoothTimes.Clear();
			SmoothPreviousValues.Clear();
		}

		private bool HasElapsed()
		{
			return PreviousTime != null && Time != null && Time > PreviousTime;
		}

		private BigNumber PopSingle(Token token, ExponentialIdle.Common.Stack<BigNumber> stack)
		{
			if (token.ArgumentCount != 1)
				throw new ArgumentCountException(token);
			return stack.Pop();
		}

		/// <summary>
		/// Change per second since the previous evaluation. The value is recorded first, so the
		/// next evaluation has it even when this one is not ready.
		/// </summary>
		private BigNumber Derivative(Token token, BigNumber value)
		{
			bool hasPrevious = PreviousTokenValues.TryGetValue(token.Id, out var previous);
			PreviousTokenValues[token.Id] = value.Copy();
			if (!hasPrevious || !HasElapsed())
				throw new DerivativeNotReadyException();
			return (value - previous) / (Time - PreviousTime);
		}

		/// <summary>
		/// Seconds since the condition was last seen false (zero). A condition that is true the
		/// first time it is seen has no start yet: the timer starts then and is not ready.
		/// </summary>
		private BigNumber Timer(Token token, BigNumber condition)
		{
			if (Time == null)
				throw new TimerNotReadyException();

			if (condition.IsZero)
			{
				Timers[token.Id] = Time;
				return BigNumber.Zero;
			}
			if (Timers.TryGetValue(token.Id, out var start))
				return Time - start;

			Timers[token.Id] = Time;
			throw new TimerNotReadyException();
		}

		/// <summary>
		/// Average of the value over the last period seconds, kept as a running average: until a
		/// full period has passed it weighs every evaluation by its share of the time seen so far.
		/// The first evaluation gives the value itself.
		/// </summary>
		private BigNumber Smooth(Token token, BigNumber value, BigNumber period)
		{
			if (PreviousTime == null || Time == null ||
				!SmoothTimes.TryGetValue(token.Id, out var elapsed) ||
				!SmoothPreviousValues.TryGetValue(token.Id, out var previous))
			{
				SmoothTimes[token.Id] = BigNumber.Zero;
				SmoothPreviousValues[token.Id] = value.Copy();
				return value;
			}

			var delta = Time - PreviousTime;
			elapsed = (elapsed + delta).Min(period);
			var weight = elapsed > BigNumber.Zero ? (delta / elapsed).Min(BigNumber.One) : BigNumber.One;
			var result = previous + (value - previous) * weight;
			SmoothTimes[token.Id] = elapsed;
			SmoothPreviousValues[token.Id] = result;
			return result;
		}

		public class ArgumentCountException : FormatException
		{
			public ArgumentCountException(Token token) : base("Wrong number of arguments for " + token.Value) { }
		}
	}
}
