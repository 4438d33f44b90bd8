// A theory written for the local stand-in of the custom-theory repository (stubs/CustomTheoryRepository).
// Its currency grows by a1 * a2 each second; a1 counts up, a2 doubles.

var id = "local_linear_growth";
var name = "Linear Growth";
var description = "The currency grows by a1 times a2 each second. a1 adds one, a2 doubles.";
var authors = "Local repository";
var version = 1;
var releaseOrder = "1";

var currency = theory.createCurrency();

var a1 = theory.createUpgrade(0, currency, new FirstFreeCost(new ExponentialCost(10, Math.log2(1.5))));
a1.getDescription = (amount) => Utils.getMath("a_1=" + getA1(a1.level).toString(0));
a1.getInfo = (amount) => Utils.getMathTo("a_1=" + getA1(a1.level).toString(0), "a_1=" + getA1(a1.level + amount).toString(0));

var a2 = theory.createUpgrade(1, currency, new ExponentialCost(100, Math.log2(8)));
a2.getDescription = (amount) => Utils.getMath("a_2=2^{" + a2.level + "}");
a2.getInfo = (amount) => Utils.getMathTo("a_2=2^{" + a2.level + "}", "a_2=2^{" + (a2.level + amount) + "}");

theory.createPublicationUpgrade(0, currency, 1e6);
theory.createBuyAllUpgrade(1, currency, 1e9);
theory.createAutoBuyerUpgrade(2, currency, 1e15);

function getA1(level) { return BigNumber.from(level); }
function getA2(level) { return BigNumber.TWO.pow(level); }

var tick = (elapsedTime, multiplier) => {
    currency.value += getA1(a1.level) * getA2(a2.level) * theory.publicationMultiplier * (elapsedTime * multiplier);
    theory.invalidateTertiaryEquation();
};

var getPrimaryEquation = () => "\\dot{\\rho} = a_1 a_2";
var getSecondaryEquation = () => theory.latexSymbol + "=\\max\\rho";
var getTertiaryEquation = () => "a_1 a_2=" + (getA1(a1.level) * getA2(a2.level)).toString(0);

var getPublicationMultiplier = (tau) => tau.pow(0.2);
var getPublicationMultiplierFormula = (symbol) => symbol + "^{0.2}";
var getTau = () => currency.value;
var getCurrencyFromTau = (tau) => [tau.max(BigNumber.ONE), currency.symbol];
var get2DGraphValue = () => (BigNumber.ONE + currency.value.abs()).log10().toNumber();
