/*
 * Lists token categories for expressions; None is the enum's default zero value.
 */
namespace ExponentialIdle.Expressions
{
    public enum TokenType {
        None,
        Whitespace,
        Number,
        Variable,
        Function,
        OpeningParenthesis,
        ClosingParenthesis,
        Operator,
        UnaryOperator,
        BinaryOperator,
        Comma
    }
}
