using System;
using ExponentialIdle.Expressions;

namespace ExponentialIdle
{
	/// <summary>
	/// What belongs to this player and device rather than to the game's progress: flags, store
	/// purchases and prices, the closing time, the panel shown and the test expressions.
	/// </summary>
	public class Session : NotifyPropertyChangedBase
	{
		/// <summary>
		/// Saved as a number, so the order stays.
		/// </summary>
		public enum Panel
		{
			Equation,
			Students,
			Theory,
			CustomTheory
		}

		public enum OfflineGraphType
		{
			Function,
			Tau,
			CustomTau
		}

		private bool _removeAdsPurchased;
		private bool _removeAdsActive;

		/// <summary>
		/// Must run before Reset. Each test bundle gets a context built for its own reset type.
		/// </summary>
		public void Init(Func<ResetType, Context> contextCreator)
		{
			PrestigeTestExpression = new Bundle(contextCreator(ResetType.Prestige), ResetType.Prestige);
			SupremacyTestExpression = new Bundle(contextCreator(ResetType.Supremacy), ResetType.Supremacy);
		}

		/// <summary>
		/// A full reset runs before every load, and an imported save leaves out the purchases,
		/// the prices, the asked and backward-in-time flags; so those are kept, and so are the
		/// game id, the edited flag, the closing time and the launch flags. A full reset clears
		/// only what the game's progress shows: the seen flags, the panel and the previous values.
		/// </summary>
		public void Reset(ResetType resetType)
		{
			PrestigeTestExpression.Reset(resetType);
			SupremacyTestExpression.Reset(resetType);

			if (resetType == ResetType.FullReset)
			{
				HasSeenStudents = false;
				HasSeenTheories = false;
				HasSeenCustomTheories = false;
				HasSeenFirstTheory = false;
				HasSeenSecondTheory = false;
				HasSeenLastTheory = false;
				HasSeenTheoryUpgradePanel = false;
				HasSeenPublication = false;
				CurrentPanel = Panel.Equation;
				PreviousStarAmount = BigNumber.Zero;
				PreviousPrestigeCount = 0;
				PreviousSupremacyCount = 0;
			}
		}

		public bool Edited { get; set; }
		public bool HasAskedToRate { get; set; }
		public bool HasAskedToSelectLanguage { get; set; }
		public bool HasGoneBackwardInTime { get; set; }
		public bool HasSeenStudents { get; set; }
		public bool HasSeenTheories { get; set; }
		public bool HasSeenCustomTheories { get; set; }
		public bool HasSeenFirstTheory { get; set; }
		public bool HasSeenSecondTheory { get; set; }
		public bool HasSeenLastTheory { get; set; }
		public bool HasSeenTheoryUpgradePanel { get; set; }
		public bool HasSeenPublication { get; set; }
		public bool HasVersionChanged { get; set; }
		public bool IsFirstLaunch { get; set; } = true;
		public bool IsCalculatingOfflineProgress { get; set; }

		/// <summary>
		/// Rewards listens to both to update the time multiplier.
		/// </summary>
		public bool RemoveAdsPurchased
		{
			get => _removeAdsPurchased;
			set => SetField(ref _removeAdsPurchased, value);
		}
		public bool RemoveAdsActive
		{
			get => _removeAdsActive;
			set => SetField(ref _removeAdsActive, value);
		}
		public bool Donate1Purchased { get; set; }
		public bool Donate2Purchased { get; set; }
		public bool Donate3Purchased { get; set; }
		/// <summary>
		/// Prices the host sets before the game starts (MainActivity), shown until the store
		/// answers with its own.
		/// </summary>
		public static string DefaultRemoveAdsLocalizedPrice { get; set; }
		public static string DefaultDonate1LocalizedPrice { get; set; }
		public static string DefaultDonate2LocalizedPrice { get; set; }
		public static string DefaultDonate3LocalizedPrice { get; set; }
		public string RemoveAdsLocalizedPrice { get; set; } = DefaultRemoveAdsLocalizedPrice;
		public string Donate1LocalizedPrice { get; set; } = DefaultDonate1LocalizedPrice;
		public string Donate2LocalizedPrice { get; set; } = DefaultDonate2LocalizedPrice;
		public string Donate3LocalizedPrice { get; set; } = DefaultDonate3LocalizedPrice;

		/// <summary>
		/// Each game gets its own id; a loaded save brings its own.
		/// </summary>
		public string GameId { get; set; } = Guid.NewGuid().ToString();

		/// <summary>
		/// UTC.
		/// </summary>
		public DateTime SessionClosedTime { get; set; } = DateTime.UtcNow;

		public Bundle PrestigeTestExpression { get; private set; }
		public Bundle SupremacyTestExpression { get; private set; }

		/// <summary>
		/// Snapshots taken at load and save, against which the splash screen shows the gains.
		/// </summary>
		public BigNumber PreviousStarAmount { get; set; } = BigNumber.Zero;
		public long PreviousPrestigeCount { get; set; }
		public long PreviousSupremacyCount { get; set; }

		public Panel CurrentPanel { get; set; }
		public OfflineGraphType OfflineGraph { get; set; }
	}
}
