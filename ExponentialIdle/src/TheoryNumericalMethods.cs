/*
 * Runs a theory in which two currencies, rho1 and rho2, climb the gradient of a function g whose
 * terms are unlocked by milestones. Every purchasable variable is paid in rho1; the second
 * currency is created here but only shown once the dimension milestone is bought. Milestone
 * callbacks invalidate the equations and call UpdateAvailability, which shows the c-variable of
 * each unlocked term and gates the rho2 terms behind the dimension. Each DoTickImpl step adds
 * dt*q1*bonus times the partial derivative of g to each currency, with the cross term's share
 * capped. Beyond currencies and levels, the theory keeps no state.
 */
using System.Collections.Generic;
using System.Text;

namespace ExponentialIdle
{
	public class TheoryNumericalMethods : Theory
	{
		private Buyable _q1;
		private Buyable _c1;
		private Buyable _c2;
		private Buyable _c3;
		private Buyable _c4;
		private Buyable _c5;
		private Buyable _c6;

		private Buyable _dimension;
		private Buyable _r12Term;
		private Buyable _r22Term;
		private Buyable _r1r2Term;
		private Buyable _c1Exp;

		public TheoryNumericalMethods(int id) : base(id, Localization.Get("TheoryNumericalMethodsName"))
		{
			var c = AddCurrency();
			// Index 1 is rho2; it has no upgrades of its own and only grows through DoTickImpl.
			AddCurrency();

			_q1 = AddUpgrade(new TheoryUpgrade(0, c, new FirstFreeCostModel(new ExponentialCostModel(500, MathExt.Log2(1.51572)))) {
				GetDynamicDescription = (_) => TheoryUtils.GetMath(GetQ1Desc(_q1.Level)),
				GetInfo = (amount) => TheoryUtils.GetMathTo(GetQ1Info(_q1.Level), GetQ1Info(_q1.Level + amount)) });
			_c1 = AddUpgrade(new TheoryUpgrade(1, c, new ExponentialCostModel(10, MathExt.Log2(1.275))) {
				GetDynamicDescription = (_) => TheoryUtils.GetMath(GetC1Desc(_c1.Level)),
				GetInfo = (amount) => TheoryUtils.GetMathTo(GetC1Info(_c1.Level), GetC1Info(_c1.Level + amount)) });
			_c2 = AddUpgrade(new TheoryUpgrade(2, c, new ExponentialCostModel(40, MathExt.Log2(8))) {
				GetDynamicDescription = (_) => TheoryUtils.GetMath(GetC2Desc(_c2.Level)),
				GetInfo = (amount) => TheoryUtils.GetMathTo(GetC2Info(_c2.Level), GetC2Info(_c2.Level + amount)) });
			_c3 = AddUpgrade(new TheoryUpgrade(3, c, new ExponentialCostModel(1e5, MathExt.Log2(63))) {
				GetDynamicDescription = (_) => TheoryUtils.GetMath(GetC3Desc(_c3.Level)),
				GetInfo = (amount) => TheoryUtils.GetMathTo(GetC3Info(_c3.Level), GetC3Info(_c3.Level + amount)) });
			_c4 = AddUpgrade(new TheoryUpgrade(4, c, new ExponentialCostModel(10, MathExt.Log2(2.82))) {
				GetDynamicDescription = (_) => TheoryUtils.GetMath(GetC4Desc(_c4.Level)),
				GetInfo = (amount) => TheoryUtils.GetMathTo(GetC4Info(_c4.Level), GetC4Info(_c4.Level + amount)) });
			_c5 = AddUpgrade(new TheoryUpgrade(5, c, new ExponentialCostModel(1e8, MathExt.Log2(60))) {
				GetDynamicDescription = (_) => TheoryUtils.GetMath(GetC5Desc(_c5.Level)),
				GetInfo = (amount) => TheoryUtils.GetMathTo(GetC5Info(_c5.Level), GetC5Info(_c5.Level + amount)) });
			_c6 = AddUpgrade(new TheoryUpgrade(6, c, new ExponentialCostModel(100, MathExt.Log2(2.81))) {
				GetDynamicDescription = (_) => TheoryUtils.GetMath(GetC6Desc(_c6.Level)),
				GetInfo = (amount) => TheoryUtils.GetMathTo(GetC6Info(_c6.Level), GetC6Info(_c6.Level + amount)) });
			
			AddPublicationUpgrade(0, c, BigNumber.From(1e10));
			AddBuyAllUpgrade(1, c, BigNumber.From(1e13));
			AddAutoBuyerUpgrade(2, c, BigNumber.From(1e30));
			
			SetMilestoneCostModel(new LinearCostModel(25, 25));

			// The dimension cannot be refunded while the rho2^1.5 or cross term is owned, since
			// both need rho2; this keeps those levels at 0 whenever the dimension is 0.
			_dimension = AddMilestoneUpgrade(new TheoryUpgrade(0, null, null) { MaxLevel = 1, 
				GetDynamicDescription = (_) => LocalizationHelper.GetUpgradeAddDimensionDesc(),
				GetInfo = (_) => LocalizationHelper.GetUpgradeAddDimensionDesc(), 
				BoughtOrRefunded = (_) => { InvalidatePrimaryEquation(); InvalidateSecondaryEquation(); UpdateAvailability(); }, 
				CanBeRefunded = (_) => _r22Term.Level == 0 && _r1r2Term.Level == 0});
			// The rho1^1.5 term does not involve rho2, so UpdateAvailability puts no gate on it.
			_r12Term = AddMilestoneUpgrade(new TheoryUpgrade(1, null, null) { MaxLevel = 1, 
				GetDynamicDescription = (_) => LocalizationHelper.GetUpgradeAddTermDesc(@"\rho_1^{1.5}"),
				GetInfo = (_) => LocalizationHelper.GetUpgradeAddTermInfo(@"\rho_1^{1.5}"), 
				BoughtOrRefunded = (_) => { InvalidatePrimaryEquation(); UpdateAvailability(); } });
			_r22Term = AddMilestoneUpgrade(new TheoryUpgrade(2, null, null) { MaxLevel = 1,
				GetDynamicDescription = (_) => LocalizationHelper.GetUpgradeAddTermDesc(@"\rho_2^{1.5}"),
				GetInfo = (_) => LocalizationHelper.GetUpgradeAddTermInfo(@"\rho_2^{1.5}"), 
				BoughtOrRefunded = (_) => { InvalidatePrimaryEquation(); UpdateAvailability(); } });
			_r1r2Term = AddMilestoneUpgrade(new TheoryUpgrade(3, null, null) { MaxLevel = 1,
				GetDynamicDescription = (_) => LocalizationHelper.GetUpgradeAddTermDesc(@"\rho_1^{0.5}\rho_2^{0.5}"),
				GetInfo = (_) => LocalizationHelper.GetUpgradeAddTermInfo(@"\rho_1^{0.5}\rho_2^{0.5}"), 
				BoughtOrRefunded = (_) => { InvalidatePrimaryEquation(); UpdateAvailability(); } });
			// Three levels of +0.05 on c1's exponent, matching the 1.05 to 1.15 branches in
			// GetPrimaryEquation.
			_c1Exp = AddMilestoneUpgrade(new TheoryUpgrade(4, null, null) { MaxLevel = 3,
				GetDynamicDescription = (_) => LocalizationHelper.GetUpgradeIncCustomExpDesc("c_1", "0.05"),
				GetInfo = (_) => LocalizationHelper.GetUpgradeIncCustomExpInfo("c_1", "0.05"),
				BoughtOrRefunded = (_) => { InvalidatePrimaryEquation(); } });
			
			// Must run after every milestone field is assigned, since it reads each of them.
			UpdateAvailability();
		}

		protected override void UpdateAvailability()
		{
			_c3.IsAvailable = _r12Term.Level > 0;
			_c4.IsAvailable = _dimension.Level > 0;
			_c5.IsAvailable = _r22Term.Level > 0;
			_c6.IsAvailable = _r1r2Term.Level > 0;
			
			_r22Term.IsAvailable = _dimension.Level > 0;
			_r1r2Term.IsAvailable = _dimension.Level > 0;
		}

		/// <summary>
		/// rho1 is always visible; rho2 only after the dimension milestone.
		/// </summary>
		public override bool IsCurrencyVisible(int index) => index == 0 || (index == 1 && _dimension.Level > 0);

		public override void DoTickImpl(double elapsedTime, double multiplier)
		{
			var dt = BigNumber.From(elapsedTime * multiplier);
			var bonus = GetBonus(LastPublication);
			
			var r1 = CurrencyList[0].Value;
			var r2 = CurrencyList[1].Value;

			var q1 = GetQ1(_q1.Level);

			var c1 = GetC1(_c1.Level).Pow(GetC1Exp(_c1Exp.Level));
			var c2 = GetC2(_c2.Level);
			var c3 = GetC3(_c3.Level);
			var c4 = GetC4(_c4.Level);
			var c5 = GetC5(_c5.Level);
			var c6 = GetC6(_c6.Level);

			// Square roots are taken of at least 1, so an empty currency still gives finite terms
			// and no division by zero: rho1 = 0 and rho2 = 16 give sqrtR1 = 1 and sqrtR2 = 4.
			var sqrtR1 = r1.Max(BigNumber.One).Sqrt();
			var sqrtR2 = r2.Max(BigNumber.One).Sqrt();

			// d/drho1 of c1*c2*rho1 is c1*c2, and of c3*rho1^1.5 it is 1.5*c3*rho1^0.5.
			var rho1term1 = c1 * c2;
			var rho1term2 = _r12Term.Level > 0 ? BigNumber.From(1.5) * c3 * sqrtR1 : BigNumber.Zero;
			// This term and the next are d/drho2 terms (c4 and 1.5c5*rho2^0.5), added to rho2 below.
			var rho2term3 = _dimension.Level > 0 ? c4 : BigNumber.Zero;
			var rho2term4 = _r22Term.Level > 0 ? BigNumber.From(1.5) * c5 * sqrtR2 : BigNumber.Zero;
			// Partial derivatives of the cross term c6*sqrt(rho1*rho2):
			// 0.5*c6*sqrt(rho2)/sqrt(rho1) for rho1 and the mirror image for rho2. With sqrtR1 = 1
			// and sqrtR2 = 4 the rho1 part is 2*c6.
			var rho1term5 = _r1r2Term.Level > 0 && !sqrtR1.IsZero ? BigNumber.Half * c6 * sqrtR2 / sqrtR1 : BigNumber.Zero;
			var rho2term5 = _r1r2Term.Level > 0 && !sqrtR2.IsZero ? BigNumber.Half * c6 * sqrtR1 / sqrtR2 : BigNumber.Zero;
			// Common factor for both currencies, so each step is dt times q1*bonus times the
			// gradient.
			var r = q1 * bonus;
			
			// The cross term's rate is capped at 100 times the current currency, so while rho1 is
			// 0 it adds nothing to rho1, and a large rho2 cannot force a huge jump in a small
			// rho1. The other terms are not capped.
			CurrencyList[0].Value += dt * (r * (rho1term1 + rho1term2) + (rho1term5 * r).Min(r1 * BigNumber.Hundred));
			// Same cap for rho2: with r2 = 0 just after the dimension is bought, only the c4 and
			// c5 terms can move it at first.
			CurrencyList[1].Value += dt * (r * (rho2term3 + rho2term4) + (rho2term5 * r).Min(r2 * BigNumber.Hundred));
		}

		/// <summary>
		/// Returns the rho1 terms, then the rho2 terms. Unlike DoTickImpl, these are not multiplied
		/// by q1*bonus, and the cross-term cap is applied to the bare term.
		/// </summary>
		public override List<BigNumber> GetTermsDebug()
		{
			var r1 = CurrencyList[0].Value;
			var r2 = CurrencyList[1].Value;
			
			var c1 = GetC1(_c1.Level).Pow(GetC1Exp(_c1Exp.Level));
			var c2 = GetC2(_c2.Level);
			var c3 = GetC3(_c3.Level);
			var c4 = GetC4(_c4.Level);
			var c5 = GetC5(_c5.Level);
			var c6 = GetC6(_c6.Level);

			var sqrtR1 = r1.Max(BigNumber.One).Sqrt();
			var sqrtR2 = r2.Max(BigNumber.One).Sqrt();

			var rho1term1 = c1 * c2;
			var rho1term2 = _r12Term.Level > 0 ? BigNumber.From(1.5) * c3 * sqrtR1 : BigNumber.Zero;
			var rho2term3 = _dimension.Level > 0 ? c4 : BigNumber.Zero;
			var rho2term4 = _r22Term.Level > 0 ? BigNumber.From(1.5) * c5 * sqrtR2 : BigNumber.Zero;
			var rho1term5 = _r1r2Term.Level > 0 ? (BigNumber.Half * c6 * sqrtR2 / sqrtR1).Min(r1 * BigNumber.Hundred) : BigNumber.Zero;
			var rho2term5 = _r1r2Term.Level > 0 ? (BigNumber.Half * c6 * sqrtR1 / sqrtR2).Min(r2 * BigNumber.Hundred) : BigNumber.Zero;

			return new List<BigNumber> { rho1term1, rho1term2, rho1term5, rho2term3, rho2term4, rho2term5 };
		}
		
		/// <summary>
		/// There is no hidden state, so the saved string is empty and SetInternalState ignores its
		/// input.
		/// </summary>
		public override string GetInternalState() => "";

		public override void SetInternalState(string state) { }
		
		protected override void ResetInternalState() { }

		public override float Get2DGraphValue()
		{
			var value = CurrencyList[0].Value;
			// Signed log10(1 + |rho1|): 999 maps to 3.
			return value.Sign * (float)(BigNumber.One + value.Abs()).Log10().ToDouble();
		}

		/// <summary>
		/// Tau follows rho1 only; rho2 never counts toward it.
		/// </summary>
		protected override BigNumber GetTau() => CurrencyList[0].Value;

		public override BigNumber GetBonusImpl(BigNumber tau)
		{
			// A zero tau gives 1, so the bonus inside r cannot zero both currencies' gains.
			if (!tau.IsZero)
				return tau.Pow(BigNumber.From(0.152));
			return BigNumber.One;
		}

		protected override string GetPrimaryEquation()
		{
			var result = new StringBuilder();
			result.Append(@"\begin{matrix}");
			// The label of g lists rho2 only once the dimension is owned.
			if (_dimension.Level > 0)
			{
				result.Append(@"\max g(\rho_1,\rho_2)\\");
				result.Append(@"g(\rho_1,\rho_2)=c_1");
			}
			else
			{
				result.Append(@"\max g(\rho_1)\\");
				result.Append(@"g(\rho_1)=c_1");
			}
			if (_c1Exp.Level == 1) result.Append("^{1.05}");
			if (_c1Exp.Level == 2) result.Append("^{1.1}");
			if (_c1Exp.Level == 3) result.Append("^{1.15}");
			result.Append("c_2");
			result.Append(@"\rho_1");
			// Each term appears only while its milestone is owned, mirroring the checks in
			// DoTickImpl.
			if (_r12Term.Level > 0)
				result.Append(@"+c_3\rho_1^{1.5}");
			if (_dimension.Level > 0)
				result.Append(@"+c_4\rho_2");
			if (_r22Term.Level > 0)
				result.Append(@"+c_5\rho_2^{1.5}");
			if (_r1r2Term.Level > 0)
				result.Append(@"+c_6\rho_1^{0.5}\rho_2^{0.5}");
			result.Append(@"\end{matrix}");
			
			PrimaryEquationHeight = 50;
			// A smaller scale applies once the rho2 terms can lengthen the line.
			PrimaryEquationScale = _dimension.Level > 0 ? 0.8 : 0.9;
			return result.ToString();
		}

		protected override string GetSecondaryEquation()
		{
			var result = new StringBuilder();
			result.Append(@"\begin{matrix}");
			result.Append(LatexSymbol);
			result.Append(@"=\max\rho_1,");
			// States the gradient-ascent rule that DoTickImpl carries out.
			result.Append(@"&\dot{\mathbf{\rho}}=q_1\nabla g,");
			result.Append(@"&\mathbf{\rho}=\begin{bmatrix}\rho_1");
			if (_dimension.Level > 0)
				result.Append(@"&\rho_2");
			result.Append(@"\end{bmatrix}");
			result.Append(@"\end{matrix}");
			return result.ToString();
		}

		protected override string GetTertiaryEquation() => "";

		public override string GetBonusFormulaImpl(string symbol) => $@"{{{symbol}}}^{{0.152}}";

		public override void Publish()
		{
			base.Publish();
			// ResetInternalState does nothing here, so publishing resets only what base.Publish
			// resets.
			ResetInternalState();
		}

		BigNumber GetQ1(int level) => TheoryUtils.GetStepwisePowerSum(level, 2, 10);
		BigNumber GetC1(int level) => TheoryUtils.GetStepwisePowerSum(level, 2, 10, 1);
		BigNumber GetC2(int level) => BigNumber.Two.Pow(BigNumber.From(level));
		BigNumber GetC3(int level) => BigNumber.Two.Pow(BigNumber.From(level));
		BigNumber GetC4(int level) => BigNumber.Two.Pow(BigNumber.From(level));
		BigNumber GetC5(int level) => BigNumber.Two.Pow(BigNumber.From(level));
		BigNumber GetC6(int level) => BigNumber.Two.Pow(BigNumber.From(level));
		BigNumber GetC1Exp(int level) => BigNumber.From(1 + level * 0.05);

		string GetQ1Desc(int level) => "q_1=" + GetQ1(level).ToString(0);
		string GetQ1Info(int level) => "q_1=" + GetQ1(level).ToString(0);
		string GetC1Desc(int level) => "c_1=" + GetC1(level).ToString(0);
		string GetC1Info(int level) => "c_1=" + GetC1(level).ToString(0);
		static string GetC2Desc(int level) => "c_2=2^{" + level.ToString() + "}";
		string GetC2Info(int level) => "c_2=" + GetC2(level).ToString(0);
		static string GetC3Desc(int level) => "c_3=2^{" + level.ToString() + "}";
		string GetC3Info(int level) => "c_3=" + GetC3(level).ToString(0);
		static string GetC4Desc(int level) => "c_4=2^{" + level.ToString() + "}";
		string GetC4Info(int level) => "c_4=" + GetC4(level).ToString(0);
		static string GetC5Desc(int level) => "c_5=2^{" + level.ToString() + "}";
		string GetC5Info(int level) => "c_5=" + GetC5(level).ToString(0);
		static string GetC6Desc(int level) => "c_6=2^{" + level.ToString() + "}";
		string GetC6Info(int level) => "c_6=" + GetC6(level).ToString(0);
	}
}
