using System;

namespace ExponentialIdle
{
	/// <summary>
	/// A goal that unlocks once its condition holds. Whoever calls TryUnlock announces the
	/// unlock, and the stars are paid from that announcement.
	/// </summary>
	public class Achievement : NotifyPropertyChangedBase
	{
		private Func<bool> _canBeUnlocked;

		public int Id { get; private set; }
		public AchievementCategory Category { get; private set; }
		public string Name { get; private set; }
		public string Description { get; private set; }
		public string Hint { get; set; }
		public int Stars { get; private set; }

		public bool IsSecret { get; set; }
		/// <summary>
		/// A retired achievement is inactive: it is hidden and no longer unlocks.
		/// </summary>
		public bool IsActive { get; set; } = true;
		public bool IsCustom { get; set; }

		private bool _isUnlocked;
		public bool IsUnlocked
		{
			get => _isUnlocked;
			set => SetField(ref _isUnlocked, value);
		}
		/// <summary>
		/// UTC.
		/// </summary>
		public DateTime DateUnlocked { get; set; }

		/// <summary>
		/// Progress toward the condition from 0 to 1, or null when none is shown.
		/// </summary>
		public Func<double> GetProgress;

		public Achievement(int id, AchievementCategory category, string name, string description, int stars, Func<bool> canBeUnlocked)
		{
			Id = id;
			Category = category;
			Name = name;
			Description = description;
			Stars = stars;
			_canBeUnlocked = canBeUnlocked;
		}

		/// <summary>
		/// True only on the call that unlocks it.
		/// </summary>
		public bool TryUnlock()
		{
			if (IsUnlocked || !IsActive || !_canBeUnlocked())
			{
				return false;
			}

			IsUnlocked = true;
			DateUnlocked = DateTime.UtcNow;
			return true;
		}

		/// <summary>
		/// Only a full reset locks it again.
		/// </summary>
		public void Reset(ResetType resetType)
		{
			if (resetType == ResetType.FullReset)
			{
				IsUnlocked = false;
				DateUnlocked = default;
			}
		}
	}
}
