namespace ExponentialIdle
{
	/// <summary>
	/// Zero must be the neutral element of Add, so Add(Zero, x) returns x for both additive and
	/// multiplicative currencies.
	/// </summary>
	public abstract class CurrencyModel : ICurrencyModel
	{
		public CurrencyModel(BigNumber zero, string units, string unitsLaTeX, string typeName, bool leftSide, int decimals, int maxDepth)
		{
			Zero = zero;
			Units = units;
			UnitsLaTeX = unitsLaTeX;
			TypeName = typeName;
			LeftSide = leftSide;
			Decimals = decimals;
			MaxDepth = maxDepth;
		}

		public abstract BigNumber Value { get; set; }
		/// <summary>
		/// Both spellings read and write the same underlying Value.
		/// </summary>
		public BigNumber value { get => Value; set => Value = value; }	// alias

		/// <summary>
		/// Zero is 0 for additive currencies and 1 for multiplicative ones.
		/// </summary>
		public BigNumber Zero { get; private set; }
		public string Units { get; set; }
		public string UnitsLaTeX { get; set; }
		public string TypeName { get; private set; }
		public bool LeftSide { get; private set; }	// do the symbols appear to the left side of the numbers
		public int Decimals { get; private set; }	// decimal places shown in the UI
		public int MaxDepth { get; private set; }	// maximum recursion depth in evaluation script functions

		public abstract bool IsMultiplicative { get; }

		public abstract BigNumber Add(BigNumber lhs, BigNumber rhs);
		public abstract BigNumber Subtract(BigNumber lhs, BigNumber rhs);
	}
}
