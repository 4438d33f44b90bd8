using System;
using System.Collections.Generic;
using System.Globalization;

namespace ExponentialIdle.Expressions
{
	/// <summary>
	/// A parsed expression, kept in postfix order and evaluated on BigNumber. Comparisons, &amp;&amp;
	/// and || give 1 or 0, and any nonzero value counts as true.
	/// </summary>
	public class Expression
	{
		/// <summary>
		/// Binary operators from the weakest to the strongest binding. Unary minus binds between
		/// * / and ^, so -2^2 is -4. ^ is right associative, the others left associative.
		/// </summary>
		private static readonly Dictionary<string, int> _precedences = new Dictionary<string, int>
		{
			{ "||", 1 },
			{ "&&", 2 },
			{ "<", 3 }, { ">", 3 }, { "<=", 3 }, { ">=", 3 },
			{ "+", 4 }, { "-", 4 },
			{ "*", 5 }, { "/", 5 },
			{ "^", 7 },
		};
		private const int _unaryPrecedence = 6;
		private const int _booleanPrecedence = 3;

		private List<Token> _postfix;

		/// <summary>
		/// Null before the first evaluation and after one that failed or was not ready.
		/// </summary>
		public BigNumber LastResult { get; internal set; }

		/// <summary>
		/// True when the last operation was a comparison, &amp;&amp; or ||.
		/// </summary>
		public bool LastIsBool { get; private set; }

		/// <summary>
		/// Throws a FormatException when the text is not a valid expression.
		/// </summary>
		public Expression(string expression)
		{
			_postfix = ToPostfix(Tokenize(expression));
		}

		/// <summary>
		/// The context must have been updated for this evaluation. Any exception, including the
		/// not-ready ones, leaves LastResult null.
		/// </summary>
		public void Evaluate(Context context)
		{
			LastResult = null;
			var stack = new Common.Stack<BigNumber>();
			foreach (var token in _postfix)
			{
				switch (token.Type)
				{
					case TokenType.Number:
						stack.Push(token.Number);
						break;
					case TokenType.Variable:
						stack.Push(context.GetVariable(token.Value) ?? throw new FormatException("Unknown variable: " + token.Value));
						break;
					case TokenType.Function:
						stack.Push(context.EvaluateFunction(token, stack) ?? throw new Context.ArgumentCountException(token));
						break;
					case TokenType.UnaryOperator:
						stack.Push(-stack.Pop());
						break;
					default:
						var rhs = stack.Pop();
						var lhs = stack.Pop();
						stack.Push(Apply(token.Value, lhs, rhs));
						break;
				}
			}
			var last = _postfix[_postfix.Count - 1];
			LastIsBool = last.Type == TokenType.BinaryOperator && _precedences[last.Value] <= _booleanPrecedence;
			LastResult = stack.Pop();
		}

		private static BigNumber Apply(string op, BigNumber lhs, BigNumber rhs)
		{
			switch (op)
			{
				case "+":
					return lhs + rhs;
				case "-":
					return lhs - rhs;
				case "*":
					return lhs * rhs;
				case "/":
					return lhs / rhs;
				case "^":
					return lhs.Pow(rhs);
				case "<":
					return ToBool(lhs < rhs);
				case ">":
					return ToBool(lhs > rhs);
				case "<=":
					return ToBool(lhs <= rhs);
				case ">=":
					return ToBool(lhs >= rhs);
				case "&&":
					return ToBool(!lhs.IsZero && !rhs.IsZero);
				default:
					return ToBool(!lhs.IsZero || !rhs.IsZero);
			}
		}

		private static BigNumber ToBool(bool value)
		{
			return value ? BigNumber.One : BigNumber.Zero;
		}

		private static List<Token> Tokenize(string text)
		{
			var tokens = new List<Token>();
			int i = 0;
			while (i < text.Length)
			{
				char c = text[i];
				int start = i;
				if (char.IsWhiteSpace(c))
				{
					i++;
				}
				else if (char.IsDigit(c) || c == '.')
				{
					while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.'))
						i++;
					int mantissaEnd = i;
					// An exponent needs a digit after the e and its sign; otherwise the e is the
					// constant.
					int j = i + 1;
					if (j < text.Length && (text[j] == '+' || text[j] == '-'))
						j++;
					if (i < text.Length && text[i] == 'e' && j < text.Length && char.IsDigit(text[j]))
					{
						i = j;
						while (i < text.Length && char.IsDigit(text[i]))
							i++;
					}
					var token = new Token(TokenType.Number, text.Substring(start, i - start), start);
					token.Number = ParseNumber(text.Substring(start, mantissaEnd - start), mantissaEnd < i ? text.Substring(mantissaEnd + 1, i - mantissaEnd - 1) : "0");
					tokens.Add(token);
				}
				else if (char.IsLetter(c) || c == '_')
				{
					while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_'))
						i++;
					// A name followed by an opening parenthesis is a function.
					int next = i;
					while (next < text.Length && char.IsWhiteSpace(text[next]))
						next++;
					var type = next < text.Length && text[next] == '(' ? TokenType.Function : TokenType.Variable;
					tokens.Add(new Token(type, text.Substring(start, i - start), start));
				}
				else if (c == '(' || c == ')' || c == ',')
				{
					var type = c == '(' ? TokenType.OpeningParenthesis : c == ')' ? TokenType.ClosingParenthesis : TokenType.Comma;
					tokens.Add(new Token(type, c.ToString(), start));
					i++;
				}
				else
				{
					string op = i + 1 < text.Length ? text.Substring(i, 2) : null;
					if (op == null || !_precedences.ContainsKey(op))
						op = c.ToString();
					if (!_precedences.ContainsKey(op))
						throw new FormatException("Unexpected character '" + c + "' at position " + (start + 1));
					tokens.Add(new Token(TokenType.Operator, op, start));
					i += op.Length;
				}
			}
			return tokens;
		}

		private static BigNumber ParseNumber(string mantissa, string exponent)
		{
			if (!double.TryParse(mantissa, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var value))
				throw new FormatException("Invalid number: " + mantissa);
			return BigNumber.From(value) * BigNumber.From(double.Parse(exponent, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture)).Exp10();
		}

		/// <summary>
		/// Shunting-yard: checks that operands and operators alternate, counts function arguments
		/// and orders the tokens for a stack evaluation.
		/// </summary>
		private static List<Token> ToPostfix(List<Token> tokens)
		{
			var output = new List<Token>();
			var operators = new Stack<Token>();
			// The function owning each open parenthesis, or null for a plain one.
			var owners = new Stack<Token>();
			bool expectOperand = true;
			Token previous = null;

			foreach (var token in tokens)
			{
				switch (token.Type)
				{
					case TokenType.Number:
					case TokenType.Variable:
						Expect(expectOperand, token);
						output.Add(token);
						expectOperand = false;
						break;
					case TokenType.Function:
						Expect(expectOperand, token);
						operators.Push(token);
						break;
					case TokenType.OpeningParenthesis:
						Expect(expectOperand, token);
						owners.Push(previous?.Type == TokenType.Function ? previous : null);
						operators.Push(token);
						break;
					case TokenType.Comma:
						Expect(!expectOperand && owners.Count > 0 && owners.Peek() != null, token);
						PopToParenthesis(operators, output);
						owners.Peek().ArgumentCount++;
						expectOperand = true;
						break;
					case TokenType.ClosingParenthesis:
						bool isEmpty = previous?.Type == TokenType.OpeningParenthesis;
						Expect(owners.Count > 0 && (!expectOperand || (isEmpty && owners.Peek() != null)), token);
						PopToParenthesis(operators, output);
						operators.Pop();
						var owner = owners.Pop();
						if (owner != null)
						{
							if (!isEmpty)
								owner.ArgumentCount++;
							output.Add(operators.Pop());
						}
						expectOperand = false;
						break;
					default:
						if (expectOperand)
						{
							Expect(token.Value == "-", token);
							token.Type = TokenType.UnaryOperator;
						}
						else
						{
							token.Type = TokenType.BinaryOperator;
							int precedence = Precedence(token);
							while (operators.Count > 0 && IsOperator(operators.Peek()) &&
								(Precedence(operators.Peek()) > precedence || (Precedence(operators.Peek()) == precedence && token.Value != "^")))
								output.Add(operators.Pop());
						}
						operators.Push(token);
						expectOperand = true;
						break;
				}
				previous = token;
			}

			if (expectOperand)
				throw new FormatException("Incomplete expression");
			if (owners.Count > 0)
				throw new FormatException("Missing closing parenthesis");
			while (operators.Count > 0)
				output.Add(operators.Pop());
			return output;
		}

		private static void Expect(bool condition, Token token)
		{
			if (!condition)
				throw new FormatException("Unexpected '" + token.Value + "' at position " + (token.Id + 1));
		}

		private static void PopToParenthesis(Stack<Token> operators, List<Token> output)
		{
			while (operators.Peek().Type != TokenType.OpeningParenthesis)
				output.Add(operators.Pop());
		}

		/// <summary>
		/// Operator is distinct from UnaryOperator and BinaryOperator, so all three are checked.
		/// </summary>
		private static bool IsOperator(Token token)
		{
			return token.Type == TokenType.Operator || token.Type == TokenType.UnaryOperator || token.Type == TokenType.BinaryOperator;
		}

		private static int Precedence(Token token)
		{
			return token.Type == TokenType.UnaryOperator ? _unaryPrecedence : _precedences[token.Value];
		}
	}
}
