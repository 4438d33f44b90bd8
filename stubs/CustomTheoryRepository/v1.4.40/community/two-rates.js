// A theory written for the local stand-in of the custom-theory repository (stubs/CustomTheoryRepository).
// Two currencies: psi grows by b1 each second, and rho grows by psi times b2.

var id = "local_two_rates";
var name = "Two Rates";
var description = "psi grows by b1, rho grows by psi times b2.";
var authors = "Local repository";
var version = 2;
var releaseOrder = "2";

var rho = theory.createCurrency();
var psi = theory.createCurrency("ψ", "\\psi");
var t = 0;

var b1 = theory.createUpgrade(0, rho, new FirstFreeCost(new ExponentialCost(5, Math.log2(1.8))));
b1.getDescription = (amount) => Utils.getMath("b_1=" + b1.level);
b1.getInfo = (amount) => Utils.getMathTo("b_1=" + b1.level, "b_1=" + (b1.level + amount));

var b2 = theory.createUpgrade(1, psi, new ExponentialCost(20, Math.log2(3)));
b2.getDescription = (amount) => Utils.getMath("b_2=" + getB2(b2.level).toString(2));
b2.getInfo = (amount) => Utils.getMathTo("b_2=" + getB2(b2.level).toString(2), "b_2=" + getB2(b2.level + amount).toString(2));

theory.createPublicationUpgrade(0, rho, 1e5);
theory.createBuyAllUpgrade(1, rho, 1e8);

theory.setMilestoneCost(new LinearCost(10, 10));
var boost = theory.createMilestoneUpgrade(0, 2);
boost.getDescription = (amount) => "Doubles " + Utils.getMath("\\dot{\\psi}");
boost.getInfo = (amount) => "Doubles " + Utils.getMath("\\dot{\\psi}");
boost.boughtOrRefunded = (amount) => theory.invalidatePrimaryEquation();

function getB2(level) { return BigNumber.from(1.5).pow(level); }

var tick = (elapsedTime, multiplier) => {
    var dt = elapsedTime * multiplier;
    t += dt;
    psi.value += BigNumber.from(b1.level * Math.pow(2, boost.level)) * dt;
    rho.value += psi.value * getB2(b2.level) * theory.publicationMultiplier * dt;
    theory.invalidateQuaternaryValues();
};

var getPrimaryEquation = () => "\\dot{\\psi} = " + (boost.level > 0 ? "2^{" + boost.level + "}" : "") + "b_1,\\quad \\dot{\\rho} = \\psi b_2";
var getSecondaryEquation = () => theory.latexSymbol + "=\\max\\rho^{0.5}";
var getQuaternaryEntries = () => [new QuaternaryEntry("t", t.toFixed(1))];

var getPublicationMultiplier = (tau) => tau.pow(0.3);
var getPublicationMultiplierFormula = (symbol) => symbol + "^{0.3}";
var getTau = () => rho.value.sqrt();
var getCurrencyFromTau = (tau) => [tau.max(BigNumber.ONE).square(), rho.symbol];

var getInternalState = () => t.toString();
var setInternalState = (state) => { t = state ? parseFloat(state) : 0; };
