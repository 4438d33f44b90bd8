using System;
using System.Collections.Generic;

namespace ExponentialIdle
{
	/// <summary>
	/// A chapter of the story, shown once its condition holds. IsUnlocked notifies, since other
	/// parts of the game open up with some chapters.
	/// </summary>
	public class StoryChapter : NotifyPropertyChangedBase
	{
		private Func<bool> _canBeUnlocked;

		public int Id { get; private set; }
		public string Title { get; private set; }
		public List<string> Lines { get; private set; }
		public bool IsCustom { get; set; }

		private bool _isUnlocked;
		public bool IsUnlocked
		{
			get => _isUnlocked;
			set => SetField(ref _isUnlocked, value);
		}

		public StoryChapter(int id, string title, List<string> lines, Func<bool> canBeUnlocked)
		{
			Id = id;
			Title = title;
			Lines = lines;
			_canBeUnlocked = canBeUnlocked;
		}

		/// <summary>
		/// True only on the call that unlocks it.
		/// </summary>
		public bool TryUnlock()
		{
			if (IsUnlocked || !_canBeUnlocked())
			{
				return false;
			}

			IsUnlocked = true;
			return true;
		}
	}
}
