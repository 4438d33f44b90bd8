
/*
 * Forwards script requests for localized text to two sources. Theory-specific upgrade and
 * convergence-test texts come from the TheoryLocalization held by the proxy. General lookups,
 * formatting and the active language come from the static Localization class. String parameters
 * pass through AssertString before forwarding, and the two properties throw when assigned. Nothing
 * is cached, so each call reads its source at that moment.
 */
namespace ExponentialIdle.Js
{
	/// <summary>
	/// Script access to theory and language texts. Parameters are checked only for null; empty
	/// strings pass through.
	/// </summary>
	public class LocalizationProxy
	{
		/// <summary>
		/// Source for every getUpgrade and getConvergenceTest call. format, get, isRTL and language
		/// never read it.
		/// </summary>
		private TheoryLocalization _localization;

		/// <summary>
		/// Keeps the reference as given, and every theory text is fetched through it when a method
		/// runs.
		/// </summary>
		internal LocalizationProxy(TheoryLocalization localization)
		{
			_localization = localization;
		}

		/// <summary>
		/// Only term is checked. A null term throws with a message naming 'term' before the
		/// localization is reached.
		/// </summary>
		public string getUpgradeUnlockDesc(string term)
		{
			AssertString(term, nameof(term));
			return _localization.GetUpgradeUnlockDesc(term);
		}

		public string getUpgradeUnlockInfo(string term)
		{
			AssertString(term, nameof(term));
			return _localization.GetUpgradeUnlockInfo(term);
		}

		public string getUpgradeAddTermDesc(string term)
		{
			AssertString(term, nameof(term));
			return _localization.GetUpgradeAddTermDesc(term);
		}

		public string getUpgradeAddTermInfo(string term)
		{
			AssertString(term, nameof(term));
			return _localization.GetUpgradeAddTermInfo(term);
		}

		/// <summary>
		/// The parameterless getters from here through the attractor texts take no input, so they
		/// forward directly without any guard.
		/// </summary>
		public string getUpgradeAddDimensionDesc()
		{
			return _localization.GetUpgradeAddDimensionDesc();
		}

		public string getUpgradeAddDimensionInfo()
		{
			return _localization.GetUpgradeAddDimensionInfo();
		}

		public string getUpgradePublicationDesc()
		{
			return _localization.GetUpgradePublicationDesc();
		}

		public string getUpgradePublicationInfo()
		{
			return _localization.GetUpgradePublicationInfo();
		}

		public string getUpgradeBuyAllDesc()
		{
			return _localization.GetUpgradeBuyAllDesc();
		}

		public string getUpgradeBuyAllInfo()
		{
			return _localization.GetUpgradeBuyAllInfo();
		}

		public string getUpgradeAutoBuyerDesc()
		{
			return _localization.GetUpgradeAutoBuyerDesc();
		}

		public string getUpgradeAutoBuyerInfo()
		{
			return _localization.GetUpgradeAutoBuyerInfo();
		}

		/// <summary>
		/// The arguments are checked in order, so when both are null the error names paramName.
		/// amount travels as text and is not parsed as a number here.
		/// </summary>
		public string getUpgradeIncCustomDesc(string paramName, string amount)
		{
			AssertString(paramName, nameof(paramName));
			AssertString(amount, nameof(amount));
			return _localization.GetUpgradeIncCustomDesc(paramName, amount);
		}

		public string getUpgradeIncCustomInfo(string paramName, string amount)
		{
			AssertString(paramName, nameof(paramName));
			AssertString(amount, nameof(amount));
			return _localization.GetUpgradeIncCustomInfo(paramName, amount);
		}

		public string getUpgradeMultCustomDesc(string paramName, string amount)
		{
			AssertString(paramName, nameof(paramName));
			AssertString(amount, nameof(amount));
			return _localization.GetUpgradeMultCustomDesc(paramName, amount);
		}

		public string getUpgradeMultCustomInfo(string paramName, string amount)
		{
			AssertString(paramName, nameof(paramName));
			AssertString(amount, nameof(amount));
			return _localization.GetUpgradeMultCustomInfo(paramName, amount);
		}

		public string getUpgradeDecCustomDesc(string paramName, string amount)
		{
			AssertString(paramName, nameof(paramName));
			AssertString(amount, nameof(amount));
			return _localization.GetUpgradeDecCustomDesc(paramName, amount);
		}

		public string getUpgradeDecCustomInfo(string paramName, string amount)
		{
			AssertString(paramName, nameof(paramName));
			AssertString(amount, nameof(amount));
			return _localization.GetUpgradeDecCustomInfo(paramName, amount);
		}

		public string getUpgradeIncCustomExpDesc(string paramName, string amount)
		{
			AssertString(paramName, nameof(paramName));
			AssertString(amount, nameof(amount));
			return _localization.GetUpgradeIncCustomExpDesc(paramName, amount);
		}

		public string getUpgradeIncCustomExpInfo(string paramName, string amount)
		{
			AssertString(paramName, nameof(paramName));
			AssertString(amount, nameof(amount));
			return _localization.GetUpgradeIncCustomExpInfo(paramName, amount);
		}

		public string getUpgradeChenAttractor()
		{
			return _localization.GetUpgradeChenAttractor();
		}

		public string getUpgradeRosslerAttractor()
		{
			return _localization.GetUpgradeRosslerAttractor();
		}

		/// <summary>
		/// Lemma and completion numbers are forwarded without range checks.
		/// </summary>
		public string getUpgradeProveLemma(int lemma)
		{
			return _localization.GetUpgradeProveLemma(lemma);
		}

		public string getConvergenceTestTheorem()
		{
			return _localization.GetConvergenceTestTheorem();
		}

		public string getConvergenceTestLemma(int lemma)
		{
			return _localization.GetConvergenceTestLemma(lemma);
		}

		public string getConvergenceTestQED()
		{
			return _localization.GetConvergenceTestQED();
		}

		public string getConvergenceTestCompletion(int completion)
		{
			return _localization.GetConvergenceTestCompletion(completion);
		}

		/// <summary>
		/// Rejects a null text and any null argument before formatting.
		/// </summary>
		public string format(string text, params object[] args)
		{
			AssertString(text, nameof(text));
			// Every argument is scanned before formatting starts, so a single null among several
			// fails the whole call and nothing is formatted.
			foreach (var v in args)
			{
				if (v == null) ExceptionHelper.Throw($"Arguments cannot be null.");
			}

			return Localization.Format(text, args);
		}

		public string get(string id, params object[] args)
		{
			AssertString(id, nameof(id));

			// Looks up id in the static table. When arguments are present, the result goes through
			// format, so a null lookup result then fails with the message naming 'text', not 'id'.
			var text = Localization.Get(id);
			// Formatting happens only when arguments are given. A text with placeholders called
			// without arguments comes back unformatted.
			return args.Length > 0 ? format(text, args) : text;
		}

		/// <summary>
		/// Read from the active language on every access, so the value follows language switches.
		/// </summary>
		public bool isRTL
		{
			get { return Localization.ActiveLanguage.IsRTL; }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public string language
		{
			// Reads the code of the same active language that isRTL reads.
			get { return Localization.ActiveLanguage.Code; }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		/// <summary>
		/// Shared null guard. Each call site passes the name through nameof, so the error reports
		/// the parameter name scripts see.
		/// </summary>
		private void AssertString(string parameter, string name)
		{
			if (parameter == null)
				ExceptionHelper.Throw($"'{name}' cannot be null.");
		}
	}
}
