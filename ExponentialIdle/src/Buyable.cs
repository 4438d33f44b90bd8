/*
 * Base for anything bought in levels, pairing a currency model with a cost model. The effective
 * Level combines bought, free and used levels. Buy and Refund change only the bought part, then
 * fire their callbacks. Each instance also takes the next value of a static counter, which gives
 * an id unique across all buyables.
 */
using System;
using System.Collections.Generic;

namespace ExponentialIdle
{
	public abstract class Buyable : NotifyPropertyChangedBase
	{
		private static int _staticId;

		public int Id { get; private set; }
		public int GlobalUniqueId { get; private set; }

		public ICurrencyModel CurrencyModel { get; set; }
		public ICostModel CostModel { get; set; }

		public string Description { get; set; } = "";

		public Action<int> Bought;
		public Action<int> Refunded;
		public Action<int> BoughtOrRefunded;

		public Func<int, bool> CanBeRefunded;

		private int _boughtLevel;
		public int BoughtLevel
		{
			get => _boughtLevel;
			// Passes nameof(Level) to SetField because Level is derived from this field and from
			// the two below.
			set => SetField(ref _boughtLevel, value, nameof(Level));
		}

		private int _freeLevel;
		public int FreeLevel
		{
			get => _freeLevel;
			set => SetField(ref _freeLevel, value, nameof(Level));
		}

		private int _usedLevel;
		public int UsedLevel
		{
			get => _usedLevel;
			set => SetField(ref _usedLevel, value, nameof(Level));
		}

		/// <summary>
		/// Example: 5 bought, 2 free and 3 used give a Level of 4.
		/// </summary>
		public int Level => BoughtLevel + FreeLevel - UsedLevel;

		private bool _isAvailable = true;
		public bool IsAvailable
		{
			get => _isAvailable;
			set => SetField(ref _isAvailable, value);
		}
		
		public bool IsAutoBuyable { get; set; } = true;

		public const int DefaultMaxLevel = int.MaxValue;
		public int MaxLevel { get; set; } = DefaultMaxLevel;
		public Func<int, string> GetInfo;
		public Func<int, string> GetDynamicDescription;

		public List<BigNumber> CostCache = new List<BigNumber>();

		public Buyable(int id, ICurrencyModel currencyModel, ICostModel costModel)
		{
			Id = id;
			GlobalUniqueId = _staticId++;
			CurrencyModel = currencyModel;
			CostModel = costModel;
		}

		public void Buy(int amount)
		{
			// A zero or negative amount does nothing and fires no callback. BoughtLevel changes
			// first, so handlers see the new level, and BoughtOrRefunded then fires with the same
			// positive amount.
			if(amount > 0)
			{
				BoughtLevel += amount;
				Bought?.Invoke(amount);
				BoughtOrRefunded?.Invoke(amount);
			}
		}

		public void Refund(int amount)
		{
			if(amount > 0)
			{
				BoughtLevel -= amount;
				Refunded?.Invoke(amount);
				BoughtOrRefunded?.Invoke(amount);
			}
		}

        public virtual void Reset(ResetType resetType)
        {
			// Only a full reset restores IsAutoBuyable, and this method leaves all levels
			// unchanged.
			if(resetType == ResetType.FullReset)
            {
				IsAutoBuyable = true;
            }
        }
	}
}
