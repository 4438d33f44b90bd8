/*
 * Supplies localized upgrade and convergence-test texts ready for LaTeX display. Every string is
 * fetched by key when an instance is constructed, so each instance reads all keys once.
 * Parameterised templates are first formatted with literal "\({0}\)"-style arguments, and the
 * public getters fill those slots with a second Localization.Format call. The result is that terms
 * and amounts passed later appear inside inline-math delimiters.
 */
namespace ExponentialIdle;

public class TheoryLocalization
{
    /// <summary>
    /// The first format puts "\({0}\)" into the key's placeholder, so the term that
    /// GetUpgradeUnlockDesc passes later is wrapped as inline math.
    /// </summary>
    private string _upgradeUnlockDesc { get; } = Localization.Format(Localization.Get("TheoryUpgrade2"), "\\({0}\\)");

    private string _upgradeUnlockInfo { get; } = Localization.Format(Localization.Get("TheoryUpgrade2Desc"), "\\({0}\\)");

    private string _upgradeAddTermDesc { get; } = Localization.Format(Localization.Get("TheoryUpgrade3"), "\\({0}\\)");

    private string _upgradeAddTermInfo { get; } = Localization.Format(Localization.Get("TheoryUpgrade3Desc"), "\\({0}\\)");

    /// <summary>
    /// Keys without placeholders are stored as fetched and returned unchanged.
    /// </summary>
    private string _upgradeAddDimensionDesc { get; } = Localization.Get("TheoryUpgrade5");

    private string _upgradeAddDimensionInfo { get; } = Localization.Get("TheoryUpgrade5Desc");

    private string _upgradePublicationDesc { get; } = Localization.Get("TheoryUpgrade7");

    private string _upgradePublicationInfo { get; } = Localization.Get("TheoryUpgrade7Desc");

    private string _upgradeBuyAllDesc { get; } = Localization.Get("StarBonusBuyAllTitle");

    private string _upgradeBuyAllInfo { get; } = Localization.Get("TheoryUpgrade8Desc");

    private string _upgradeAutoBuyerDesc { get; } = Localization.Get("StarBonusAutoUpTitle");

    private string _upgradeAutoBuyerInfo { get; } = Localization.Get("TheoryUpgrade9Desc");

    /// <summary>
    /// TheoryUpgrade10 is shared by the increase, multiply and decrease variants, which differ only
    /// in the first argument: an up arrow, a times sign or a down arrow. The other two arguments
    /// become math slots for the parameter name and the amount.
    /// </summary>
    private string _upgradeIncCustomDesc { get; } = Localization.Format(Localization.Get("TheoryUpgrade10"), "\\(\\uparrow\\: \\)", "\\({0}\\)", "\\({1}\\)");

    private string _upgradeIncCustomInfo { get; } = Localization.Format(Localization.Get("TheoryUpgrade10DescA"), "\\({0}\\)", "\\({1}\\)");

    private string _upgradeMultCustomDesc { get; } = Localization.Format(Localization.Get("TheoryUpgrade10"), "\\(\\times\\: \\)", "\\({0}\\)", "\\({1}\\)");

    private string _upgradeMultCustomInfo { get; } = Localization.Format(Localization.Get("TheoryUpgrade10DescB"), "\\({0}\\)", "\\({1}\\)");

    private string _upgradeDecCustomDesc { get; } = Localization.Format(Localization.Get("TheoryUpgrade10"), "\\(\\downarrow\\: \\)", "\\({0}\\)", "\\({1}\\)");

    private string _upgradeDecCustomInfo { get; } = Localization.Format(Localization.Get("TheoryUpgrade10DescC"), "\\({0}\\)", "\\({1}\\)");

    /// <summary>
    /// Same two-slot scheme built on the exponent template; for example, paramName "b_1" and amount
    /// "0.05" fill slots 0 and 1 in the getters below.
    /// </summary>
    private string _upgradeIncCustomExpDesc { get; } = Localization.Format(Localization.Get("TheoryUpgrade12"), "\\(\\uparrow\\: \\)", "\\({0}\\)", "\\({1}\\)");

    private string _upgradeIncCustomExpInfo { get; } = Localization.Format(Localization.Get("TheoryUpgrade12DescA"), "\\({0}\\)", "\\({1}\\)");

    private string _upgradeChenAttractor { get; } = Localization.Get("TheoryUpgrade13");

    private string _upgradeRosslerAttractor { get; } = Localization.Get("TheoryUpgrade14");

    /// <summary>
    /// Stored unformatted; the lemma number is supplied only at call time and is not wrapped in
    /// math delimiters.
    /// </summary>
    private string _upgradeProveLemma { get; } = Localization.Get("TheoryUpgrade15");

    private string _convergenceTestTheorem { get; } = Localization.Get("TheoryConvergenceTestTheorem");

    private string _convergenceTestLemma { get; } = Localization.Get("TheoryConvergenceTestLemma");

    private string _convergenceTestQED { get; } = Localization.Get("TheoryConvergenceTestQED");

    private string _convergenceTestCompletion { get; } = Localization.Get("TheoryConvergenceTestCompletion");

    /// <summary>
    /// Fills the prepared inline-math slot with the given term.
    /// </summary>
    public string GetUpgradeUnlockDesc(string term)
    {
        return Localization.Format(_upgradeUnlockDesc, term);
    }

    public string GetUpgradeUnlockInfo(string term)
    {
        return Localization.Format(_upgradeUnlockInfo, term);
    }

    public string GetUpgradeAddTermDesc(string term)
    {
        return Localization.Format(_upgradeAddTermDesc, term);
    }

    public string GetUpgradeAddTermInfo(string term)
    {
        return Localization.Format(_upgradeAddTermInfo, term);
    }

    public string GetUpgradeAddDimensionDesc()
    {
        return _upgradeAddDimensionDesc;
    }

    public string GetUpgradeAddDimensionInfo()
    {
        return _upgradeAddDimensionInfo;
    }

    public string GetUpgradePublicationDesc()
    {
        return _upgradePublicationDesc;
    }

    public string GetUpgradePublicationInfo()
    {
        return _upgradePublicationInfo;
    }

    public string GetUpgradeBuyAllDesc()
    {
        return _upgradeBuyAllDesc;
    }

    public string GetUpgradeBuyAllInfo()
    {
        return _upgradeBuyAllInfo;
    }

    public string GetUpgradeAutoBuyerDesc()
    {
        return _upgradeAutoBuyerDesc;
    }

    public string GetUpgradeAutoBuyerInfo()
    {
        return _upgradeAutoBuyerInfo;
    }

    /// <summary>
    /// paramName fills slot {0} and amount fills slot {1}, both already wrapped in math delimiters
    /// by the stored template.
    /// </summary>
    public string GetUpgradeIncCustomDesc(string paramName, string amount)
    {
        return Localization.Format(_upgradeIncCustomDesc, paramName, amount);
    }

    public string GetUpgradeIncCustomInfo(string paramName, string amount)
    {
        return Localization.Format(_upgradeIncCustomInfo, paramName, amount);
    }

    public string GetUpgradeMultCustomDesc(string paramName, string amount)
    {
        return Localization.Format(_upgradeMultCustomDesc, paramName, amount);
    }

    public string GetUpgradeMultCustomInfo(string paramName, string amount)
    {
        return Localization.Format(_upgradeMultCustomInfo, paramName, amount);
    }

    public string GetUpgradeDecCustomDesc(string paramName, string amount)
    {
        return Localization.Format(_upgradeDecCustomDesc, paramName, amount);
    }

    public string GetUpgradeDecCustomInfo(string paramName, string amount)
    {
        return Localization.Format(_upgradeDecCustomInfo, paramName, amount);
    }

    public string GetUpgradeIncCustomExpDesc(string paramName, string amount)
    {
        return Localization.Format(_upgradeIncCustomExpDesc, paramName, amount);
    }

    public string GetUpgradeIncCustomExpInfo(string paramName, string amount)
    {
        return Localization.Format(_upgradeIncCustomExpInfo, paramName, amount);
    }

    public string GetUpgradeChenAttractor()
    {
        return _upgradeChenAttractor;
    }

    public string GetUpgradeRosslerAttractor()
    {
        return _upgradeRosslerAttractor;
    }

    /// <summary>
    /// Inserts the lemma number directly into the raw localized template.
    /// </summary>
    public string GetUpgradeProveLemma(int lemma)
    {
        return Localization.Format(_upgradeProveLemma, lemma);
    }

    public string GetConvergenceTestTheorem()
    {
        return _convergenceTestTheorem;
    }

    public string GetConvergenceTestLemma(int lemma)
    {
        return Localization.Format(_convergenceTestLemma, lemma);
    }

    public string GetConvergenceTestQED()
    {
        return _convergenceTestQED;
    }

    /// <summary>
    /// Appends "\%" so the percent sign is escaped for LaTeX; for example, 50 becomes "50\%".
    /// </summary>
    public string GetConvergenceTestCompletion(int completion)
    {
        return Localization.Format(_convergenceTestCompletion, completion + "\\%");
    }
}
