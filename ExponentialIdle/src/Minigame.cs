/*
 * Stores one puzzle's four size settings, their base rewards, its availability and a best time per
 * size. A size selects its reward by matching, best times live in a dictionary keyed by the size's
 * decimal string, and only a full reset clears availability and best times.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ExponentialIdle
{
	public class Minigame : NotifyPropertyChangedBase
	{
		public Minigame(
			int easySize,
			int mediumSize,
			int hardSize,
			int expertSize,
			int easyReward,
			int mediumReward,
			int hardReward,
			int expertReward)
		{
			EasySize = easySize;
			MediumSize = mediumSize;
			HardSize = hardSize;
			ExpertSize = expertSize;
			_easyReward = easyReward;
			_mediumReward = mediumReward;
			_hardReward = hardReward;
			_expertReward = expertReward;
		}

		/// <summary>
		/// Sizes are checked in the order easy, medium, hard; any other size, whether or not it
		/// equals ExpertSize, gets the expert reward.
		/// </summary>
		public int GetReward(int size, double starChance) =>
			GetRewardFromBase(size == EasySize ? _easyReward : size == MediumSize ? _mediumReward : size == HardSize ? _hardReward : _expertReward, starChance);

		/// <summary>
		/// The multiplier is at least 1 and grows once the star chance passes 0.02. A base of 8
		/// gives 8 at 0.01 and 40 at 0.1, and the result is truncated toward zero.
		/// </summary>
		public static int GetRewardFromBase(int baseReward, double starChance) => (int)(baseReward * Math.Max(1d, 50d * starChance));

		public BestTime GetBestTime(int size)
		{
			if (BestTimes.TryGetValue(size.ToString(), out var bestTime))
				return bestTime;

			return null;
		}

		public void TrySetBestTime(int size, TimeSpan time, long moves)
		{
			var key = size.ToString();
			// Replaces the record only when none exists or the new time is strictly faster; ties
			// keep the old record, and moves are never compared.
			if (BestTimes.TryGetValue(key, out var bestTime) == false ||
				time.TotalMilliseconds < bestTime.Time)
				BestTimes[key] = new BestTime() { Time = time.TotalMilliseconds, Moves = moves };
		}

		public void RemoveBestTime(int size) => BestTimes.Remove(size.ToString());

		public static string GetTimeString(Stopwatch time) => GetTimeString(TimeSpan.FromMilliseconds(time.ElapsedMilliseconds));
		public static string GetTimeString(double milliseconds) => GetTimeString(TimeSpan.FromMilliseconds(milliseconds));
		/// <summary>
		/// Minutes come from TotalMinutes, so they can go past 59; 125.5 seconds formats as
		/// 02:05.500.
		/// </summary>
		public static string GetTimeString(TimeSpan time) => ((int)time.TotalMinutes).ToString("00") + ":" + time.Seconds.ToString("00") + "." + time.Milliseconds.ToString("000");

		public void Reset(ResetType resetType)
		{
			if (resetType == ResetType.FullReset)
			{
				IsAvailable = false;
				BestTimes.Clear();
			}
		}

		private bool _isAvailable;
		public bool IsAvailable
		{
			get => _isAvailable;
			set => SetField(ref _isAvailable, value);
		}

		public int EasySize { get; private set; }
		public int MediumSize { get; private set; }
		public int HardSize { get; private set; }
		public int ExpertSize { get; private set; }
		public class BestTime
		{
			public long Moves { get; set; }
			public double Time { get; set; } = double.MaxValue;
		}
		private int _easyReward;
		private int _mediumReward;
		private int _hardReward;
		private int _expertReward;
		public Dictionary<string, Minigame.BestTime> BestTimes = new Dictionary<string, Minigame.BestTime>();
	}
}
