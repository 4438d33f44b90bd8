/*
 * Exposes the three rounding rules of BigNumber.toString to scripts as fixed shared instances,
 * each holding one rule. Equality and hashing both go by that rule.
 */
namespace ExponentialIdle.Js;

/// <summary>
/// The rounding of BigNumber.toString ("Rounding" in scripts). Compare with == or Equals, which
/// match on the rule.
/// </summary>
public class BigNumberRoundingRuleProxy
{
    /// <summary>
    /// The BigNumber rule this instance stands for. Equals and GetHashCode read it.
    /// </summary>
    internal BigNumber.ToStringRoundingRule Rule;

    /// <summary>
    /// The constructor is private, so UP, DOWN and NEAREST are the only instances.
    /// </summary>
    private BigNumberRoundingRuleProxy()
    {}

    public static readonly BigNumberRoundingRuleProxy UP = new BigNumberRoundingRuleProxy { Rule = BigNumber.ToStringRoundingRule.Up };
    public static readonly BigNumberRoundingRuleProxy DOWN = new BigNumberRoundingRuleProxy { Rule = BigNumber.ToStringRoundingRule.Down };
    public static readonly BigNumberRoundingRuleProxy NEAREST = new BigNumberRoundingRuleProxy { Rule = BigNumber.ToStringRoundingRule.Nearest };

    /// <summary>
    /// A null argument gives false. Otherwise the instances are equal when they are the same object
    /// or hold the same rule.
    /// </summary>
    public bool Equals(BigNumberRoundingRuleProxy rhs)
    {
        if (rhs is null) return false;
        return ReferenceEquals(this, rhs) || Rule == rhs.Rule;
    }

    /// <summary>
    /// Two nulls are equal. A null on one side only is unequal.
    /// </summary>
    public static bool operator ==(BigNumberRoundingRuleProxy lhs, BigNumberRoundingRuleProxy rhs)
    {
        if (lhs is null) return rhs is null;
        return lhs.Equals(rhs);
    }

    public static bool operator !=(BigNumberRoundingRuleProxy lhs, BigNumberRoundingRuleProxy rhs) => !(lhs == rhs);

    /// <summary>
    /// Any object that is not a BigNumberRoundingRuleProxy becomes null through as, so the
    /// comparison gives false.
    /// </summary>
    public override bool Equals(object rhs) => Equals(rhs as BigNumberRoundingRuleProxy);

    /// <summary>
    /// Hashes the rule, so instances that are equal give the same hash.
    /// </summary>
    public override int GetHashCode() => Rule.GetHashCode();
}
