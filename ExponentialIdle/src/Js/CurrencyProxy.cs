/*
 * Gives scripts one currency of a theory. Its value can be read as a new BigNumber, and written
 * unless the proxy was made read-only. Its symbols can be read but never written.
 */
namespace ExponentialIdle.Js;

public class CurrencyProxy
{
    private ICurrencyModel _currency;
    /// <summary>
    /// Set once at construction. TheoryProxy uses it through IsReadOnly to reject this currency for
    /// new upgrades.
    /// </summary>
    private bool _isReadOnly;

    internal CurrencyProxy(ICurrencyModel currency, bool isReadOnly)
    {
        _currency = currency;
        _isReadOnly = isReadOnly;
    }

    /// <summary>
    /// The only writable property; writing it throws when the proxy was created read-only.
    /// </summary>
    public BigNumberProxy value
    {
        // Each read wraps the current value in a new BigNumberProxy.
        get => new BigNumberProxy(_currency.Value);
        set
        {
            // The read-only check comes before the null check, so a read-only proxy reports the
            // read-only error even for null.
            AssertNotReadOnly();
            AssertionHelper.AssertNotNull(nameof(value), value);
            _currency.Value = value.ToBigNumber();
        }
    }

    public string symbol
    {
        get => _currency.Units;
        // Both symbol setters always throw, whatever the proxy's read-only state.
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public string latexSymbol
    {
        get => _currency.UnitsLaTeX;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    internal bool IsReadOnly() => _isReadOnly;

    /// <summary>
    /// Hands back the wrapped model, which TheoryProxy gives to new upgrades as their currency.
    /// </summary>
    internal ICurrencyModel ToCurrency() => _currency;

    private void AssertNotReadOnly()
    {
        if (_isReadOnly)
            ExceptionHelper.Throw("The currency cannot be modified.");
    }
}
