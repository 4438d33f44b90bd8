/*
 * Lets scripts read and set the buy amount of four game lists: variables, upgrades, star bonuses
 * and researches. Each getter reads the wrapped BuyAmounts directly. Each setter passes its value
 * through one check, which tests the permission flag fixed at construction and then the value,
 * before storing it.
 */
namespace ExponentialIdle.Js;

/// <summary>
/// The buy amounts selected in the game's lists: 1, 10, 25, 100, or -1 for the maximum. Every
/// setter checks permission first.
/// </summary>
public class BuyAmountsProxy
{
    private BuyAmounts _buyAmounts;
    /// <summary>
    /// Fixed when the proxy is created. When it is false, every setter fails, whatever value it is
    /// given.
    /// </summary>
    private bool _areActionsAllowed;

    internal BuyAmountsProxy(BuyAmounts buyAmounts, bool areActionsAllowed)
    {
        _buyAmounts = buyAmounts;
        _areActionsAllowed = areActionsAllowed;
    }

    /// <summary>
    /// The four properties work the same way and differ only in which part of BuyAmounts they
    /// touch.
    /// </summary>
    public int variables
    {
        get => _buyAmounts.Variables.Amount;
        set => _buyAmounts.Variables.Amount = AssertBuyAmount(value);
    }

    public int upgrades
    {
        get => _buyAmounts.Upgrades.Amount;
        set => _buyAmounts.Upgrades.Amount = AssertBuyAmount(value);
    }

    public int starBonuses
    {
        get => _buyAmounts.StarBonuses.Amount;
        set => _buyAmounts.StarBonuses.Amount = AssertBuyAmount(value);
    }

    public int researches
    {
        get => _buyAmounts.Researches.Amount;
        set => _buyAmounts.Researches.Amount = AssertBuyAmount(value);
    }

    /// <summary>
    /// Permission is tested before the value, so a proxy without permission reports the action
    /// error even for an amount out of range. Only the five BuyAmount constants are accepted. For
    /// example, 50 goes past the switch to the error.
    /// </summary>
    private int AssertBuyAmount(int amount)
    {
        if (!_areActionsAllowed)
            ExceptionHelper.ThrowErrorActionNotAllowed();

        switch (amount)
        {
            case BuyAmount.One:
            case BuyAmount.Ten:
            case BuyAmount.TwentyFive:
            case BuyAmount.Hundred:
            case BuyAmount.Max:
                return amount;
        }

        ExceptionHelper.Throw("The amount must be either 1, 10, 25, 100, or -1 (for maximum).");
        return BuyAmount.One;
    }
}
