/*
 * Simulates a theory in which three currencies grow by a matrix-vector product. On each tick,
 * currency i gains dt times the publication bonus times row i of a coefficient matrix c dotted
 * with the vector (b1, b2, b3), where each b is raised to a milestone-controlled exponent. The
 * constructor registers the c and b upgrades, the publication, buy-all and auto-buyer upgrades,
 * and four milestones. The dimension milestone switches on the third row, the third column and b3:
 * UpdateAvailability, the tick, the debug terms, the equation builder and currency visibility all
 * check _dimension.Level > 0. No state is kept beyond upgrade levels and currency values.
 */
using System.Text;
using System.Collections.Generic;

namespace ExponentialIdle;

public class TheoryLinearAlgebra : Theory
{
    /// <summary>
    /// Matrix coefficient upgrades named c_{row}{column}: row i feeds currency i-1 in DoTickImpl,
    /// while column j decides which currency pays for the upgrade.
    /// </summary>
    private Buyable _c11;
    private Buyable _c12;
    private Buyable _c13;
    private Buyable _c21;
    private Buyable _c22;
    private Buyable _c23;
    private Buyable _c31;
    private Buyable _c32;
    private Buyable _c33;
    /// <summary>
    /// Vector upgrades; b_j is paid with currency j and multiplies column j of the matrix.
    /// </summary>
    private Buyable _b1;
    private Buyable _b2;
    private Buyable _b3;
    /// <summary>
    /// Milestone with at most one level; when it is bought, the third row, the third column, b3 and
    /// the b3 exponent milestone come into play.
    /// </summary>
    private Buyable _dimension;
    /// <summary>
    /// Exponent milestones; each level adds 0.05 to the power applied to the matching b value.
    /// </summary>
    private Buyable _b1Exp;
    private Buyable _b2Exp;
    private Buyable _b3Exp;
    /// <summary>
    /// Each purchasable upgrade gets a symbolic description and an info line that compares the
    /// current level with the level reached after buying `amount` more.
    /// </summary>
    public TheoryLinearAlgebra(int id)
        : base(id, Localization.Get("TheoryLinearAlgebraName"))
    {
        // Creation order fixes the indices, so currency1, currency2 and currency3 are
        // CurrencyList[0], [1] and [2] in DoTickImpl.
        ICurrencyModel currency1 = base.AddCurrency();
        ICurrencyModel currency2 = base.AddCurrency();
        ICurrencyModel currency3 = base.AddCurrency();
        // b1 is the only upgrade whose exponential cost model is wrapped in FirstFreeCostModel;
        // every second cost argument here is written as a base-2 logarithm of a per-level ratio.
        this._b1 = base.AddUpgrade(new TheoryUpgrade(0, currency1, new FirstFreeCostModel(new ExponentialCostModel(10.0, MathExt.Log2(1.18099)))) { GetDynamicDescription = delegate (int amount)
        {
            return TheoryUtils.GetMath(GetB1Desc(this._b1.Level));
        }, GetInfo = delegate (int amount)
        {
            return TheoryUtils.GetMathTo(GetB1Info(this._b1.Level), GetB1Info(this._b1.Level + amount));
        } });
        this._b2 = base.AddUpgrade(new TheoryUpgrade(1, currency2, new ExponentialCostModel(10.0, MathExt.Log2(1.308))) { GetDynamicDescription = delegate (int amount)
        {
            return TheoryUtils.GetMath(GetB2Desc(this._b2.Level));
        }, GetInfo = delegate (int amount)
        {
            return TheoryUtils.GetMathTo(GetB2Info(this._b2.Level), GetB2Info(this._b2.Level + amount));
        } });
        this._b3 = base.AddUpgrade(new TheoryUpgrade(2, currency3, new ExponentialCostModel(3000.0, MathExt.Log2(1.675))) { GetDynamicDescription = delegate (int amount)
        {
            return TheoryUtils.GetMath(GetB3Desc(this._b3.Level));
        }, GetInfo = delegate (int amount)
        {
            return TheoryUtils.GetMathTo(GetB3Info(this._b3.Level), GetB3Info(this._b3.Level + amount));
        } });
        // The cost currency follows the column: c11, c21 and c31 use currency1, the c_2 column
        // uses currency2 and the c_3 column uses currency3, so buying c21 spends currency1 to
        // speed up currency2.
        this._c11 = base.AddUpgrade(new TheoryUpgrade(3, currency1, new ExponentialCostModel(20.0, MathExt.Log2(6.3496))) { GetDynamicDescription = delegate (int amount)
        {
            return TheoryUtils.GetMath(GetC11Desc(this._c11.Level));
        }, GetInfo = delegate (int amount)
        {
            return TheoryUtils.GetMathTo(GetC11Info(this._c11.Level), GetC11Info(this._c11.Level + amount));
        } });
        this._c12 = base.AddUpgrade(new TheoryUpgrade(4, currency2, new ExponentialCostModel(10.0, MathExt.Log2(2.74))) { GetDynamicDescription = delegate (int amount)
        {
            return TheoryUtils.GetMath(GetC12Desc(this._c12.Level));
        }, GetInfo = delegate (int amount)
        {
            return TheoryUtils.GetMathTo(GetC12Info(this._c12.Level), GetC12Info(this._c12.Level + amount));
        } });
        // Each third-row or third-column coefficient starts unavailable, and the
        // UpdateAvailability call at the end of the constructor sets its state from the dimension
        // level.
        this._c13 = base.AddUpgrade(new TheoryUpgrade(5, currency3, new ExponentialCostModel(1000.0, MathExt.Log2(1.965))) { GetDynamicDescription = delegate (int amount)
        {
            return TheoryUtils.GetMath(GetC13Desc(this._c13.Level));
        }, GetInfo = delegate (int amount)
        {
            return TheoryUtils.GetMathTo(GetC13Info(this._c13.Level), GetC13Info(this._c13.Level + amount));
        }, IsAvailable = false });
        this._c21 = base.AddUpgrade(new TheoryUpgrade(6, currency1, new ExponentialCostModel(500.0, MathExt.Log2(18.8343))) { GetDynamicDescription = delegate (int amount)
        {
            return TheoryUtils.GetMath(GetC21Desc(this._c21.Level));
        }, GetInfo = delegate (int amount)
        {
            return TheoryUtils.GetMathTo(GetC21Info(this._c21.Level), GetC21Info(this._c21.Level + amount));
        } });
        this._c22 = base.AddUpgrade(new TheoryUpgrade(7, currency2, new ExponentialCostModel(100000.0, MathExt.Log2(3.65))) { GetDynamicDescription = delegate (int amount)
        {
            return TheoryUtils.GetMath(GetC22Desc(this._c22.Level));
        }, GetInfo = delegate (int amount)
        {
            return TheoryUtils.GetMathTo(GetC22Info(this._c22.Level), GetC22Info(this._c22.Level + amount));
        } });
        this._c23 = base.AddUpgrade(new TheoryUpgrade(8, currency3, new ExponentialCostModel(100000.0, MathExt.Log2(2.27))) { GetDynamicDescription = delegate (int amount)
        {
            return TheoryUtils.GetMath(GetC23Desc(this._c23.Level));
        }, GetInfo = delegate (int amount)
        {
            return TheoryUtils.GetMathTo(GetC23Info(this._c23.Level), GetC23Info(this._c23.Level + amount));
        }, IsAvailable = false });
        this._c31 = base.AddUpgrade(new TheoryUpgrade(9, currency1, new ExponentialCostModel(10000.0, MathExt.Log2(1248.27))) { GetDynamicDescription = delegate (int amount)
        {
            return TheoryUtils.GetMath(GetC31Desc(this._c31.Level));
        }, GetInfo = delegate (int amount)
        {
            return TheoryUtils.GetMathTo(GetC31Info(this._c31.Level), GetC31Info(this._c31.Level + amount));
        }, IsAvailable = false });
        this._c32 = base.AddUpgrade(new TheoryUpgrade(10, currency2, new ExponentialCostModel(1000.0, MathExt.Log2(6.81744))) { GetDynamicDescription = delegate (int amount)
        {
            return TheoryUtils.GetMath(GetC32Desc(this._c32.Level));
        }, GetInfo = delegate (int amount)
        {
            return TheoryUtils.GetMathTo(GetC32Info(this._c32.Level), GetC32Info(this._c32.Level + amount));
        }, IsAvailable = false });
        this._c33 = base.AddUpgrade(new TheoryUpgrade(11, currency3, new ExponentialCostModel(100000.0, MathExt.Log2(2.98))) { GetDynamicDescription = delegate (int amount)
        {
            return TheoryUtils.GetMath(GetC33Desc(this._c33.Level));
        }, GetInfo = delegate (int amount)
        {
            return TheoryUtils.GetMathTo(GetC33Info(this._c33.Level), GetC33Info(this._c33.Level + amount));
        }, IsAvailable = false });
        // These upgrade ids 0 to 2 form a separate id sequence from the regular upgrade ids 0 to
        // 11.
        AddPublicationUpgrade(0, currency1, BigNumber.From(1000000000.0));
        AddBuyAllUpgrade(1, currency1, BigNumber.From(10000000000000.0));
        AddAutoBuyerUpgrade(2, currency1, BigNumber.From(1E+30));
        SetMilestoneCostModel(new LinearCostModel(25.0, 25.0));
        // Refunding is allowed only while _b3Exp is at level 0, because dropping the dimension
        // hides the b3 exponent milestone. Buying or refunding changes the matrix size, so both
        // the equation and availability are refreshed.
        this._dimension = AddMilestoneUpgrade(new TheoryUpgrade(0, null, null) { MaxLevel = 1, GetDynamicDescription = delegate (int amount)
        {
            return LocalizationHelper.GetUpgradeAddDimensionDesc();
        }, GetInfo = delegate (int amount)
        {
            return LocalizationHelper.GetUpgradeAddDimensionInfo();
        }, CanBeRefunded = (int _) => _b3Exp.Level == 0, BoughtOrRefunded = delegate
        {
            InvalidatePrimaryEquation();
            UpdateAvailability();
        } });
        // MaxLevel 2 gives exponents 1, 1.05 and 1.1 through GetB1Exp. Only the equation changes,
        // so availability is not recomputed.
        this._b1Exp = AddMilestoneUpgrade(new TheoryUpgrade(1, null, null) { MaxLevel = 2, GetDynamicDescription = delegate (int amount)
        {
            return LocalizationHelper.GetUpgradeIncCustomExpDesc("b_1", "0.05");
        }, GetInfo = delegate (int amount)
        {
            return LocalizationHelper.GetUpgradeIncCustomExpInfo("b_1", "0.05");
        }, BoughtOrRefunded = delegate
        {
            InvalidatePrimaryEquation();
        } });
        this._b2Exp = AddMilestoneUpgrade(new TheoryUpgrade(2, null, null) { MaxLevel = 2, GetDynamicDescription = delegate (int amount)
        {
            return LocalizationHelper.GetUpgradeIncCustomExpDesc("b_2", "0.05");
        }, GetInfo = delegate (int amount)
        {
            return LocalizationHelper.GetUpgradeIncCustomExpInfo("b_2", "0.05");
        }, BoughtOrRefunded = delegate
        {
            InvalidatePrimaryEquation();
        } });
        // Starts unavailable because b3 exists only once the dimension milestone is bought.
        this._b3Exp = AddMilestoneUpgrade(new TheoryUpgrade(3, null, null) { MaxLevel = 2, GetDynamicDescription = delegate (int amount)
        {
            return LocalizationHelper.GetUpgradeIncCustomExpDesc("b_3", "0.05");
        }, GetInfo = delegate (int amount)
        {
            return LocalizationHelper.GetUpgradeIncCustomExpInfo("b_3", "0.05");
        }, BoughtOrRefunded = delegate
        {
            InvalidatePrimaryEquation();
        }, IsAvailable = false });
        // Runs last because it reads every upgrade field, and each must already be assigned.
        UpdateAvailability();
    }
    /// <summary>
    /// Seven items share one gate: the five coefficients of the third row or column, b3 and its
    /// exponent milestone.
    /// </summary>
    protected override void UpdateAvailability()
    {
        this._c13.IsAvailable = this._dimension.Level > 0;
        this._c23.IsAvailable = this._dimension.Level > 0;
        this._c31.IsAvailable = this._dimension.Level > 0;
        this._c32.IsAvailable = this._dimension.Level > 0;
        this._c33.IsAvailable = this._dimension.Level > 0;
        this._b3.IsAvailable = this._dimension.Level > 0;
        this._b3Exp.IsAvailable = this._dimension.Level > 0;
    }
    /// <summary>
    /// All b values and coefficients are computed before any currency changes, and none of them
    /// reads a currency, so the three updates below do not affect one another.
    /// </summary>
    public override void DoTickImpl(double elapsedTime, double multiplier)
    {
        BigNumber dt = BigNumber.From(elapsedTime * multiplier);
        BigNumber bonus = GetBonus(LastPublication);
        BigNumber c11 = GetC11(this._c11.Level);
        BigNumber c12 = GetC12(this._c12.Level);
        // Before the dimension milestone the gated coefficients are forced to zero regardless of
        // their levels, so b3 adds nothing and currency 3 receives nothing. Example with no
        // dimension, c11 at level 3 (8) and c12 at level 2 (3): currency 0 gains dt·bonus·(8·b1 +
        // 3·b2).
        BigNumber c13 = ((this._dimension.Level > 0) ? GetC13(this._c13.Level) : BigNumber.Zero);
        BigNumber c21 = GetC21(this._c21.Level);
        BigNumber c22 = GetC22(this._c22.Level);
        BigNumber c23 = ((this._dimension.Level > 0) ? GetC23(this._c23.Level) : BigNumber.Zero);
        BigNumber c31 = ((this._dimension.Level > 0) ? GetC31(this._c31.Level) : BigNumber.Zero);
        BigNumber c32 = ((this._dimension.Level > 0) ? GetC32(this._c32.Level) : BigNumber.Zero);
        BigNumber c33 = ((this._dimension.Level > 0) ? GetC33(this._c33.Level) : BigNumber.Zero);
        // The exponent milestone raises the b value; at b1Exp level 2, b1 becomes
        // GetB1(level)^1.1.
        BigNumber b1 = GetB1(this._b1.Level).Pow(GetB1Exp(this._b1Exp.Level));
        BigNumber b2 = GetB2(this._b2.Level).Pow(GetB2Exp(this._b2Exp.Level));
        BigNumber b3 = GetB3(this._b3.Level).Pow(GetB3Exp(this._b3Exp.Level));
        // Each line is one matrix row times the b vector, scaled by time and the publication
        // bonus.
        CurrencyList[0].Value += dt * bonus * (c11 * b1 + c12 * b2 + c13 * b3);
        CurrencyList[1].Value += dt * bonus * (c21 * b1 + c22 * b2 + c23 * b3);
        CurrencyList[2].Value += dt * bonus * (c31 * b1 + c32 * b2 + c33 * b3);
    }
    /// <summary>
    /// Repeats the tick's coefficient and b computations without dt or bonus, so any change to one
    /// must be mirrored in the other. Terms come in row-major order: the index of c_ij·b_j is
    /// 3(i-1)+(j-1).
    /// </summary>
    public override List<BigNumber> GetTermsDebug()
    {
        BigNumber c11 = GetC11(this._c11.Level);
        BigNumber c12 = GetC12(this._c12.Level);
        BigNumber c13 = ((this._dimension.Level > 0) ? GetC13(this._c13.Level) : BigNumber.Zero);
        BigNumber c21 = GetC21(this._c21.Level);
        BigNumber c22 = GetC22(this._c22.Level);
        BigNumber c23 = ((this._dimension.Level > 0) ? GetC23(this._c23.Level) : BigNumber.Zero);
        BigNumber c31 = ((this._dimension.Level > 0) ? GetC31(this._c31.Level) : BigNumber.Zero);
        BigNumber c32 = ((this._dimension.Level > 0) ? GetC32(this._c32.Level) : BigNumber.Zero);
        BigNumber c33 = ((this._dimension.Level > 0) ? GetC33(this._c33.Level) : BigNumber.Zero);
        BigNumber b1 = GetB1(this._b1.Level).Pow(GetB1Exp(this._b1Exp.Level));
        BigNumber b2 = GetB2(this._b2.Level).Pow(GetB2Exp(this._b2Exp.Level));
        BigNumber b3 = GetB3(this._b3.Level).Pow(GetB3Exp(this._b3Exp.Level));
        return new List<BigNumber>
        {
            c11 * b1, c12 * b2, c13 * b3, c21 * b1, c22 * b2, c23 * b3, c31 * b1, c32 * b2, c33 *
            b3,
        };
    }
    /// <summary>
    /// No internal state exists, so the string is empty and SetInternalState ignores its input.
    /// </summary>
    public override string GetInternalState()
    {
        return "";
    }
    public override void SetInternalState(string state)
    {
    }
    /// <summary>
    /// Nothing to reset, so the call from Publish has no effect here.
    /// </summary>
    protected override void ResetInternalState()
    {
    }
    /// <summary>
    /// Plots sign(ρ1)·log10(1+|ρ1|), which keeps zero at 0 and compresses large values; for
    /// example, ρ1 = 99 plots as 2 and ρ1 = -99 as -2.
    /// </summary>
    public override float Get2DGraphValue()
    {
        BigNumber value = CurrencyList[0].Value;
        return value.Sign * (float)(BigNumber.One + value.Abs()).Log10().ToDouble();
    }
    /// <summary>
    /// Tau is read directly from the current value of currency 0.
    /// </summary>
    protected override BigNumber GetTau()
    {
        return CurrencyList[0].Value;
    }
    /// <summary>
    /// A zero tau returns 1 instead of 0^0.147 = 0, which would otherwise zero every production
    /// term. Example: tau = 1 gives 3; tau = 10^10 gives 3·10^1.47 ≈ 88.5.
    /// </summary>
    public override BigNumber GetBonusImpl(BigNumber tau)
    {
        if (!tau.IsZero)
        {
            return tau.Pow(BigNumber.From(0.147)) * BigNumber.From(3);
        }
        return BigNumber.One;
    }
    /// <summary>
    /// Builds LaTeX for the ρ derivative vector, the c matrix and the b vector, adding a third
    /// entry per row and a third row only with the dimension milestone, and sets the display height
    /// to match.
    /// </summary>
    protected override string GetPrimaryEquation()
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append("\\begin{bmatrix}\\dot{\\rho_1}\\\\\\dot{\\rho_2}");
        if (this._dimension.Level > 0)
        {
            stringBuilder.Append("\\\\\\dot{\\rho_3}");
        }
        stringBuilder.Append("\\end{bmatrix}=\\begin{bmatrix}c_{11}&c_{12}");
        if (this._dimension.Level > 0)
        {
            stringBuilder.Append("&c_{13}");
        }
        stringBuilder.Append("\\\\c_{21}&c_{22}");
        if (this._dimension.Level > 0)
        {
            stringBuilder.Append("&c_{23}\\\\c_{31}&c_{32}&c_{33}");
        }
        stringBuilder.Append("\\end{bmatrix}\\begin{bmatrix}b_1");
        // Suffixes appear only for levels 1 and 2, matching MaxLevel 2; level 0 shows a bare b.
        if (this._b1Exp.Level == 1)
        {
            stringBuilder.Append("^{1.05}");
        }
        if (this._b1Exp.Level == 2)
        {
            stringBuilder.Append("^{1.1}");
        }
        stringBuilder.Append("\\\\b_2");
        if (this._b2Exp.Level == 1)
        {
            stringBuilder.Append("^{1.05}");
        }
        if (this._b2Exp.Level == 2)
        {
            stringBuilder.Append("^{1.1}");
        }
        if (this._dimension.Level > 0)
        {
            stringBuilder.Append("\\\\b_3");
        }
        if (this._b3Exp.Level == 1)
        {
            stringBuilder.Append("^{1.05}");
        }
        if (this._b3Exp.Level == 2)
        {
            stringBuilder.Append("^{1.1}");
        }
        stringBuilder.Append("\\end{bmatrix}");
        // The extra matrix row needs a taller display area.
        if (this._dimension.Level > 0)
        {
            PrimaryEquationHeight = 70.0;
        }
        else
        {
            PrimaryEquationHeight = 50.0;
        }
        return stringBuilder.ToString();
    }
    /// <summary>
    /// Shows the theory's LaTeX symbol equal to the maximum of ρ1.
    /// </summary>
    protected override string GetSecondaryEquation()
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(LatexSymbol);
        stringBuilder.Append("=\\max\\rho_1");
        return stringBuilder.ToString();
    }
    protected override string GetTertiaryEquation()
    {
        return "";
    }
    /// <summary>
    /// Currencies 0 and 1 are always shown, currency 2 only with the dimension milestone, and any
    /// higher index is hidden.
    /// </summary>
    public override bool IsCurrencyVisible(int index)
    {
        if (index >= 2)
        {
            if (index == 2)
            {
                return this._dimension.Level > 0;
            }
            return false;
        }
        return true;
    }
    /// <summary>
    /// The LaTeX form must agree with GetBonusImpl's 3·tau^0.147.
    /// </summary>
    public override string GetBonusFormulaImpl(string symbol)
    {
        return string.Concat("3{", symbol, "}^{0.147}");
    }
    /// <summary>
    /// The base publish runs first, then the theory-specific reset, which has no effect here.
    /// </summary>
    public override void Publish()
    {
        base.Publish();
        ResetInternalState();
    }
    /// <summary>
    /// Diagonal coefficients are 2^level and off-diagonal ones are 2^level − 1, so at level 0 the
    /// matrix is the identity (c11 = 1, c12 = 0), and each currency first grows only from its own
    /// b.
    /// </summary>
    private BigNumber GetC11(int level)
    {
        return BigNumber.Two.Pow(BigNumber.From(level));
    }
    private BigNumber GetC12(int level)
    {
        return BigNumber.Two.Pow(BigNumber.From(level)) - BigNumber.One;
    }
    private BigNumber GetC13(int level)
    {
        return BigNumber.Two.Pow(BigNumber.From(level)) - BigNumber.One;
    }
    private BigNumber GetC21(int level)
    {
        return BigNumber.Two.Pow(BigNumber.From(level)) - BigNumber.One;
    }
    private BigNumber GetC22(int level)
    {
        return BigNumber.Two.Pow(BigNumber.From(level));
    }
    private BigNumber GetC23(int level)
    {
        return BigNumber.Two.Pow(BigNumber.From(level)) - BigNumber.One;
    }
    private BigNumber GetC31(int level)
    {
        return BigNumber.Two.Pow(BigNumber.From(level)) - BigNumber.One;
    }
    private BigNumber GetC32(int level)
    {
        return BigNumber.Two.Pow(BigNumber.From(level)) - BigNumber.One;
    }
    private BigNumber GetC33(int level)
    {
        return BigNumber.Two.Pow(BigNumber.From(level));
    }
    /// <summary>
    /// All three b values use the same stepwise power sum and differ only in which upgrade's level
    /// is passed.
    /// </summary>
    private BigNumber GetB1(int level)
    {
        return TheoryUtils.GetStepwisePowerSum(level, 2.0, 10, 0);
    }
    private BigNumber GetB2(int level)
    {
        return TheoryUtils.GetStepwisePowerSum(level, 2.0, 10, 0);
    }
    private BigNumber GetB3(int level)
    {
        return TheoryUtils.GetStepwisePowerSum(level, 2.0, 10, 0);
    }
    /// <summary>
    /// Linear in level: 0 → 1, 1 → 1.05, 2 → 1.1.
    /// </summary>
    private BigNumber GetB1Exp(int level)
    {
        return BigNumber.From(1.0 + (double)level * 0.05);
    }
    private BigNumber GetB2Exp(int level)
    {
        return BigNumber.From(1.0 + (double)level * 0.05);
    }
    private BigNumber GetB3Exp(int level)
    {
        return BigNumber.From(1.0 + (double)level * 0.05);
    }
    /// <summary>
    /// Description and info produce identical text for each b value.
    /// </summary>
    private string GetB1Desc(int level)
    {
        return "b_1=" + GetB1(level).ToString(0);
    }
    private string GetB1Info(int level)
    {
        return "b_1=" + GetB1(level).ToString(0);
    }
    private string GetB2Desc(int level)
    {
        return "b_2=" + GetB2(level).ToString(0);
    }
    private string GetB2Info(int level)
    {
        return "b_2=" + GetB2(level).ToString(0);
    }
    private string GetB3Desc(int level)
    {
        return "b_3=" + GetB3(level).ToString(0);
    }
    private string GetB3Info(int level)
    {
        return "b_3=" + GetB3(level).ToString(0);
    }
    /// <summary>
    /// Static descriptions show the formula with the level as the exponent, while the instance Info
    /// methods show the evaluated number; at level 5, "c_{11}=2^{5}" is paired with "c_{11}=32",
    /// and c_{12} would show 31.
    /// </summary>
    internal static string GetC11Desc(int level)
    {
        return "c_{11}=2^{" + level.ToString() + "}";
    }
    private string GetC11Info(int level)
    {
        return "c_{11}=" + GetC11(level).ToString(0);
    }
    internal static string GetC12Desc(int level)
    {
        return "c_{12}=2^{" + level.ToString() + "}-1";
    }
    private string GetC12Info(int level)
    {
        return "c_{12}=" + GetC12(level).ToString(0);
    }
    internal static string GetC13Desc(int level)
    {
        return "c_{13}=2^{" + level.ToString() + "}-1";
    }
    private string GetC13Info(int level)
    {
        return "c_{13}=" + GetC13(level).ToString(0);
    }
    internal static string GetC21Desc(int level)
    {
        return "c_{21}=2^{" + level.ToString() + "}-1";
    }
    private string GetC21Info(int level)
    {
        return "c_{21}=" + GetC21(level).ToString(0);
    }
    internal static string GetC22Desc(int level)
    {
        return "c_{22}=2^{" + level.ToString() + "}";
    }
    private string GetC22Info(int level)
    {
        return "c_{22}=" + GetC22(level).ToString(0);
    }
    internal static string GetC23Desc(int level)
    {
        return "c_{23}=2^{" + level.ToString() + "}-1";
    }
    private string GetC23Info(int level)
    {
        return "c_{23}=" + GetC23(level).ToString(0);
    }
    internal static string GetC31Desc(int level)
    {
        return "c_{31}=2^{" + level.ToString() + "}-1";
    }
    private string GetC31Info(int level)
    {
        return "c_{31}=" + GetC31(level).ToString(0);
    }
    internal static string GetC32Desc(int level)
    {
        return "c_{32}=2^{" + level.ToString() + "}-1";
    }
    private string GetC32Info(int level)
    {
        return "c_{32}=" + GetC32(level).ToString(0);
    }
    internal static string GetC33Desc(int level)
    {
        return "c_{33}=2^{" + level.ToString() + "}";
    }
    private string GetC33Info(int level)
    {
        return "c_{33}=" + GetC33(level).ToString(0);
    }
}
