using System;

namespace ExponentialIdle
{
	/// <summary>
	/// Counts, clocks (seconds) and the cumulative function values of each reset layer.
	/// </summary>
	public class Statistics
	{
		private readonly Function _function;

		public Statistics(Function function)
		{
			_function = function;
			Reset(ResetType.FullReset);
		}

		/// <summary>
		/// Runs before the resets of a layer. The run that ends is folded into the cumulative
		/// value of the layer above it: the prestige run into the supremacy run, that one into
		/// the graduation run, and that one into the lifetime.
		/// The values are accumulated the way Function.CumulativeValue is, by multiplying.
		/// </summary>
		public void PrePrestige(ResetType resetType)
		{
			PreviousB = _function.B;
			DurationOfLastPrestige = RealElapsedTimeSinceLastPrestige;
			PrePrestigeCumulativeFunctionValue *= _function.CumulativeValue;

			if (resetType == ResetType.Prestige)
				return;

			DurationOfLastSupremacy = RealElapsedTimeSinceLastSupremacy;
			PreSupremacyCumulativeFunctionValue *= PrePrestigeCumulativeFunctionValue;
			PrePrestigeCumulativeFunctionValue = BigNumber.One;

			if (resetType == ResetType.Supremacy)
				return;

			PreGraduationCumulativeFunctionValue *= PreSupremacyCumulativeFunctionValue;
			PreSupremacyCumulativeFunctionValue = BigNumber.One;
		}

		/// <summary>
		/// Runs after the resets of a layer: counts it and starts its clocks again. A full reset
		/// has already cleared everything in Reset.
		/// </summary>
		public void PostPrestige(ResetType resetType)
		{
			if (resetType == ResetType.FullReset)
				return;

			ElapsedTimeSinceLastPrestige = 0;
			RealElapsedTimeSinceLastPrestige = 0;

			if (resetType == ResetType.Prestige)
			{
				PrestigeCount++;
				return;
			}

			RealElapsedTimeSinceLastSupremacy = 0;

			if (resetType == ResetType.Supremacy)
			{
				SupremacyCount++;
				return;
			}

			RealElapsedTimeSinceLastGraduation = 0;
			GraduationCount++;
		}

		/// <summary>
		/// Only a full reset clears the statistics. The installation time is kept, since an
		/// imported save keeps the one of the running game.
		/// </summary>
		public void Reset(ResetType resetType)
		{
			if (resetType != ResetType.FullReset)
				return;

			EquationTapCount = 0;
			TickCount = 0;
			PrestigeCount = 0;
			SupremacyCount = 0;
			GraduationCount = 0;
			AdWatchedCount = 0;
			ElapsedTimeSinceLastPrestige = 0;
			RealElapsedTimeSinceLastPrestige = 0;
			RealElapsedTimeSinceLastSupremacy = 0;
			RealElapsedTimeSinceLastGraduation = 0;
			DurationOfLastPrestige = 0;
			DurationOfLastSupremacy = 0;
			RealElapsedOnlineTime = 0;
			RealElapsedGameTime = 0;
			MaxBaseDt = BigNumber.Zero;
			PreviousB = BigNumber.Zero;
			PrePrestigeCumulativeFunctionValue = BigNumber.One;
			PreSupremacyCumulativeFunctionValue = BigNumber.One;
			PreGraduationCumulativeFunctionValue = BigNumber.One;
		}

		public long EquationTapCount { get; set; }
		public long TickCount { get; set; }
		public long PrestigeCount { get; set; }
		public long SupremacyCount { get; set; }
		public long GraduationCount { get; set; }
		public long AdWatchedCount { get; set; }

		/// <summary>
		/// In units of the base dt; the time dampening of the function integrator reads it.
		/// </summary>
		public double ElapsedTimeSinceLastPrestige { get; set; }
		public double RealElapsedTimeSinceLastPrestige { get; set; }
		public double RealElapsedTimeSinceLastSupremacy { get; set; }
		public double RealElapsedTimeSinceLastGraduation { get; set; }
		public double DurationOfLastPrestige { get; set; }
		public double DurationOfLastSupremacy { get; set; }
		public double RealElapsedOnlineTime { get; set; }
		public double RealElapsedGameTime { get; set; }

		public DateTime InstallationTime { get; set; } = DateTime.UtcNow;

		public BigNumber MaxBaseDt { get; set; }
		/// <summary>
		/// b at the last reset ("pb").
		/// </summary>
		public BigNumber PreviousB { get; set; }

		/// <summary>
		/// The prestige runs of this supremacy run before the current one.
		/// </summary>
		public BigNumber PrePrestigeCumulativeFunctionValue { get; set; }
		/// <summary>
		/// The supremacy runs of this graduation run before the current one.
		/// </summary>
		public BigNumber PreSupremacyCumulativeFunctionValue { get; set; }
		/// <summary>
		/// The graduation runs before the current one.
		/// </summary>
		public BigNumber PreGraduationCumulativeFunctionValue { get; set; }

		public BigNumber SupremacyCumulativeFunctionValue => PrePrestigeCumulativeFunctionValue * _function.CumulativeValue;
		public BigNumber GraduationCumulativeFunctionValue => PreSupremacyCumulativeFunctionValue * SupremacyCumulativeFunctionValue;
		public BigNumber LifetimeCumulativeFunctionValue => PreGraduationCumulativeFunctionValue * GraduationCumulativeFunctionValue;
	}
}
