/*
 * Creates math expression wrappers for scripts, each bound to a fresh expression context from the
 * supplied factory. parse wraps source text directly. deserialize rebuilds an expression and its
 * context state from a Base64 string of UTF-8 serialized data.
 */
using System;
using System.Text;

namespace ExponentialIdle.Js;

public class MathExpressionFactoryProxy
{
    private Func<ExpressionContext> _createContext;

    internal MathExpressionFactoryProxy(Func<ExpressionContext> createContext)
    {
        _createContext = createContext;
    }

    public MathExpressionProxy parse(string expression)
    {
        AssertionHelper.AssertNotNull(nameof(expression), expression);

        return new MathExpressionProxy(expression, _createContext.Invoke());
    }

    public MathExpressionProxy deserialize(string state)
    {
        AssertionHelper.AssertNotNull(nameof(state), state);

        // Empty state yields an empty expression rather than attempting to decode it.
        if (string.IsNullOrEmpty(state))
            return new MathExpressionProxy("", _createContext.Invoke());

        var serializer = new Serializer(Encoding.UTF8.GetString(Convert.FromBase64String(state)), true);
        string expressionString = "";
        serializer.Deserialize<string>("Expression", v => expressionString = v);

        // The context must exist before the serializer writes the remaining state into it, so the
        // proxy is built with it first and the context is filled afterwards.
        var context = _createContext.Invoke();
        var mathExpression = new MathExpressionProxy(expressionString, context);
        
        serializer.Deserialize("", context);

        return mathExpression;
    }
}
