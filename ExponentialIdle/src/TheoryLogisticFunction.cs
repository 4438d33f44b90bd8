/*
 * Runs an idle-game theory whose hidden value q follows a logistic growth equation and pays the
 * first currency in proportion to q. The constructor registers five purchasable variables, the
 * publication, buy-all and auto-buyer upgrades, and three milestone upgrades whose
 * BoughtOrRefunded callbacks invalidate the shown equation and refresh availability. Each
 * DoTickImpl step first moves q toward its ceiling c2*c3 and then adds bonus*q1*q2*q*dt to the
 * currency. Apart from upgrade levels, q is the only state kept. It is saved as text through
 * GetInternalState and set back to 1 on reset or publish.
 */
using System.Collections.Generic;
using System.Text;

namespace ExponentialIdle
{
	public class TheoryLogisticFunction : Theory
	{
		/// <summary>
		/// _q starts at 1 rather than 0 because the growth step in DoTickImpl is proportional to q,
		/// so at q = 0 dq would stay 0 forever.
		/// </summary>
		private BigNumber _q = BigNumber.One;
		
		private Buyable _q1;
		private Buyable _q2;
		private Buyable _c1;
		private Buyable _c2;
		private Buyable _c3;

		private Buyable _q1Exp;
		private Buyable _c3Term;
		private Buyable _c3Exp;
		
		public TheoryLogisticFunction(int id) : base(id, Localization.Get("TheoryLogisticFunctionName"))
		{
			var c = AddCurrency();
			
			_q1 = AddUpgrade(new TheoryUpgrade(0, c, new FirstFreeCostModel(new ExponentialCostModel(10, MathExt.Log2(1.61328)))) {
				GetDynamicDescription = (_) => TheoryUtils.GetMath(GetQ1Desc(_q1.Level)),
				GetInfo = (amount) => TheoryUtils.GetMathTo(GetQ1Info(_q1.Level), GetQ1Info(_q1.Level + amount)) });
			_q2 = AddUpgrade(new TheoryUpgrade(1, c, new ExponentialCostModel(15, MathExt.Log2(64))) {
				GetDynamicDescription = (_) => TheoryUtils.GetMath(GetQ2Desc(_q2.Level)),
				GetInfo = (amount) => TheoryUtils.GetMathTo(GetQ2Info(_q2.Level), GetQ2Info(_q2.Level + amount)) });
			_c1 = AddUpgrade(new TheoryUpgrade(2, c, new ExponentialCostModel(1e6, MathExt.Log2(1.18099))) {
				GetDynamicDescription = (_) => TheoryUtils.GetMath(GetC1Desc(_c1.Level)),
				GetInfo = (amount) => TheoryUtils.GetMathTo(GetC1Info(_c1.Level), GetC1Info(_c1.Level + amount)) });
			_c2 = AddUpgrade(new TheoryUpgrade(3, c, new ExponentialCostModel(75, MathExt.Log2(4.53725))) {
				GetDynamicDescription = (_) => TheoryUtils.GetMath(GetC2Desc(_c2.Level)),
				GetInfo = (amount) => TheoryUtils.GetMathTo(GetC2Info(_c2.Level), GetC2Info(_c2.Level + amount)) });
			_c3 = AddUpgrade(new TheoryUpgrade(4, c, new ExponentialCostModel(1e3, MathExt.Log2(8.85507e7))) {
				GetDynamicDescription = (_) => TheoryUtils.GetMath(GetC3Desc(_c3.Level)),
				GetInfo = (amount) => TheoryUtils.GetMathTo(GetC3Info(_c3.Level), GetC3Info(_c3.Level + amount)) });

			AddPublicationUpgrade(0, c, BigNumber.From(1e7));
			AddBuyAllUpgrade(1, c, BigNumber.From(1e10));
			AddAutoBuyerUpgrade(2, c, BigNumber.From(1e30));
			
			SetMilestoneCostModel(new LinearCostModel(25, 25));
			
			// Each level raises q1's exponent by 0.05 (see GetQ1Exp), so MaxLevel 3 matches the
			// exponents 1.05 to 1.15 spelled out in GetPrimaryEquation; changing one means
			// changing the other.
			_q1Exp = AddMilestoneUpgrade(new TheoryUpgrade(0, null, null) { MaxLevel = 3,
				GetDynamicDescription = (_) => LocalizationHelper.GetUpgradeIncCustomExpDesc("q_1", "0.05"),
				GetInfo = (_) => LocalizationHelper.GetUpgradeIncCustomExpInfo("q_1", "0.05"),
				BoughtOrRefunded = (_) => { InvalidatePrimaryEquation(); } });
			// The refund guard keeps c3Term from being removed while c3Exp still has levels, since
			// c3Exp only acts through the c3 term. The lambda reads _c3Exp, which is assigned two
			// statements later; this works because the lambda only runs after construction.
			_c3Term = AddMilestoneUpgrade(new TheoryUpgrade(1, null, null) { MaxLevel = 1,
				GetDynamicDescription = (_) => LocalizationHelper.GetUpgradeAddTermDesc("c_3"),
				GetInfo = (_) => LocalizationHelper.GetUpgradeAddTermInfo("c_3"),
				CanBeRefunded = (_) => _c3Exp.Level == 0,
				BoughtOrRefunded = (_) => { InvalidatePrimaryEquation(); UpdateAvailability(); } });
			_c3Exp = AddMilestoneUpgrade(new TheoryUpgrade(2, null, null) { MaxLevel = 2,
				GetDynamicDescription = (_) => LocalizationHelper.GetUpgradeIncCustomExpDesc("c_3", "0.05"),
				GetInfo = (_) => LocalizationHelper.GetUpgradeIncCustomExpInfo("c_3", "0.05"),
				BoughtOrRefunded = (_) => { InvalidatePrimaryEquation(); } });
			
			// Runs last because it reads _c3Term; until c3Term is bought, c3 and c3Exp stay
			// hidden.
			UpdateAvailability();
		}

		protected override void UpdateAvailability()
		{
			_c3.IsAvailable = _c3Term.Level > 0;
			_c3Exp.IsAvailable = _c3Term.Level > 0;
		}

		public override void DoTickImpl(double elapsedTime, double multiplier)
		{
			var dt = BigNumber.From(elapsedTime * multiplier);
			var bonus = GetBonus(LastPublication);

			var q1 = GetQ1(_q1.Level).Pow(GetQ1Exp(_q1Exp.Level));
			var q2 = GetQ2(_q2.Level);

			var c1 = GetC1(_c1.Level);
			var c2 = GetC2(_c2.Level);
			// Without the c3 term, c3 counts as 1, so q's ceiling is just c2.
			var c3 = _c3Term.Level > 0 ? GetC3(_c3.Level).Pow(GetC3Exp(_c3Exp.Level)) : BigNumber.One;
			
			// Logistic step with rate c1/c2 and ceiling c2*c3: for c2 = 2, c3 = 1 and q = 1, dq =
			// (c1/2)*1*(1 - 0.5)*dt = c1*dt/4.
			var dq = c1 / c2 * _q * (c3 - _q / c2) * dt;
			// Negative dq is dropped, so the equation never shrinks q, while the Min caps q at
			// c2*c3. That cap pulls q down at once if the ceiling falls: q = 3 with c2 = 2 after
			// c3Term is refunded gives q = 2.
			_q = (_q + dq.Max(BigNumber.Zero)).Min(c2 * c3);
			
			CurrencyList[0].Value += bonus * q1 * q2 * _q * dt;

			// The tertiary equation prints the current q, so it is rebuilt after every tick.
			InvalidateTertiaryEquation();
		}

		public override List<BigNumber> GetTermsDebug()
		{
			var c2 = GetC2(_c2.Level);
			var c3 = _c3Term.Level > 0 ? GetC3(_c3.Level).Pow(GetC3Exp(_c3Exp.Level)) : BigNumber.One;
			// Debug output: the ceiling c2*c3 first, then q.
			return new List<BigNumber>{ c2 * c3, _q };
		}

		public override string GetInternalState() => _q.ToString();

		public override void SetInternalState(string state)
		{
			// Only the first whitespace-separated token is used; if it does not parse, _q keeps
			// its current value.
			var values = state.Split();
			if (values.Length == 0)
				return;
			if (BigNumber.TryParse(values[0], out var q))
				_q = q;
		}

		protected override void ResetInternalState() => _q = BigNumber.One;

		public override float Get2DGraphValue()
		{
			var value = CurrencyList[0].Value;
			// Signed log scale: 99 maps to 2, -99 to -2 and 0 to 0, which keeps the graph finite
			// for huge values.
			return value.Sign * (float)(BigNumber.One + value.Abs()).Log10().ToDouble();
		}

		protected override BigNumber GetTau() => CurrencyList[0].Value;

		public override BigNumber GetBonusImpl(BigNumber tau)
		{
			// A zero tau gives a multiplier of 1 instead of 0^0.159 = 0, which would zero every
			// tick's currency gain.
			if (!tau.IsZero)
				return tau.Pow(BigNumber.From(0.159));
			return BigNumber.One;
		}

		protected override string GetPrimaryEquation()
		{
			var result = new StringBuilder();
			result.Append(@"\begin{matrix}\dot{\rho}=q_1");
			if (_q1Exp.Level == 1) result.Append("^{1.05}");
			if (_q1Exp.Level == 2) result.Append("^{1.1}");
			if (_q1Exp.Level == 3) result.Append("^{1.15}");
			result.Append(@"q_2q\\\dot{q}=(c_1/c_2)q(");
			
			if (_c3Term.Level > 0)
			{
				result.Append("c_3");
				if (_c3Exp.Level == 1) result.Append("^{1.05}");
				if (_c3Exp.Level == 2) result.Append("^{1.1}");
			}
			else
				result.Append("1");
			
			result.Append(@"-q/c_2)\end{matrix}");
			PrimaryEquationHeight = 55;
			return result.ToString();
		}

		protected override string GetSecondaryEquation() => $@"{LatexSymbol}=\max\rho";

		protected override string GetTertiaryEquation() => $"q={_q}";

		public override string GetBonusFormulaImpl(string symbol) => $@"{{{symbol}}}^{{0.159}}";

		public override void Publish()
		{
			// q returns to 1 after publishing, so the next run restarts its logistic growth from
			// the bottom.
			base.Publish();
			ResetInternalState();
		}

		BigNumber GetQ1(int level) => TheoryUtils.GetStepwisePowerSum(level, 2, 10);
		BigNumber GetQ2(int level) => BigNumber.Two.Pow(BigNumber.From(level));
		BigNumber GetC1(int level) => TheoryUtils.GetStepwisePowerSum(level, 2, 10, 1);
		BigNumber GetC2(int level) => BigNumber.Two.Pow(BigNumber.From(level));
		BigNumber GetC3(int level) => BigNumber.Two.Pow(BigNumber.From(level));
		BigNumber GetQ1Exp(int level) => BigNumber.From(1 + level * 0.05);
		BigNumber GetC3Exp(int level) => BigNumber.From(1 + level * 0.05);

		string GetQ1Desc(int level) => "q_1=" + GetQ1(level).ToString(0);
		string GetQ1Info(int level) => "q_1=" + GetQ1(level).ToString(0);
		static string GetQ2Desc(int level) => "q_2=2^{" + level.ToString() + "}";
		string GetQ2Info(int level) => "q_2=" + GetQ2(level).ToString(0);
		string GetC1Desc(int level) => "c_1=" + GetC1(level).ToString(0);
		string GetC1Info(int level) => "c_1=" + GetC1(level).ToString(0);
		static string GetC2Desc(int level) => "c_2=2^{" + level.ToString() + "}";
		string GetC2Info(int level) => "c_2=" + GetC2(level).ToString(0);
		static string GetC3Desc(int level) => "c_3=2^{" + level.ToString() + "}";
		string GetC3Info(int level) => "c_3=" + GetC3(level).ToString(0);
	}
}
