namespace ExponentialIdle.Expressions
{
	/// <summary>
	/// One piece of an expression. Id is the token's character position in the expression text,
	/// so the same text always gives the same ids, and the context's history is keyed by it.
	/// </summary>
	public class Token
	{
		internal Token(TokenType type, string value, int id)
		{
			Type = type;
			Value = value;
			Id = id;
		}

		/// <summary>
		/// The tokenizer gives Operator, and the parser turns it into UnaryOperator or
		/// BinaryOperator.
		/// </summary>
		public TokenType Type { get; internal set; }
		public string Value { get; }
		public int Id { get; }

		/// <summary>
		/// For a function, the number of arguments between its parentheses.
		/// </summary>
		public int ArgumentCount { get; internal set; }

		/// <summary>
		/// For a number, its value, parsed once.
		/// </summary>
		internal BigNumber Number { get; set; }
	}
}
