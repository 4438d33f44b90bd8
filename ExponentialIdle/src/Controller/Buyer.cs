/*
 * Buys and refunds levels of Buyable items against their currency. Each cost is taken either from
 * the cost model's closed-form cumulative cost, additive or multiplicative to match the currency,
 * or else from a per-buyable CostCache of cumulative sums, where entry k holds the total cost of
 * levels 0 to k-1, so the price of n levels from level f is entry f+n minus entry f.
 * GetMaxBuyableAmount, GetCost and ComputeAmountAndCostPriceToBuy feed the public Buy, Refund and
 * BuyAll methods. BuyAll picks what it can afford first and then buys the cheapest purchases
 * before the more expensive ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExponentialIdle.Controller
{
    public class Buyer
    {
        private class BigNumberComparer : IComparer<BigNumber>
        {
            public int Compare(BigNumber lhs, BigNumber rhs)
            {
                // Never returns 0, so two buyables with equal cost are kept as separate SortedList
                // entries instead of one replacing the other.
                return lhs < rhs ? -1 : 1;
            }
        }

        public void Buy(Buyable buyable, BuyAmount buyAmount)
        {
            int amount = buyAmount.Amount;
            if (buyAmount.IsMax)
            {
                amount = GetMaxBuyableAmount(buyable);
            }
            // Caps the request at the levels still left below MaxLevel.
            amount = Math.Min(amount, buyable.MaxLevel - buyable.Level);
            Buy(buyable, amount);
        }

        public void Buy(Buyable buyable, int amount)
        {
            // A free level is bought on its own, one level at a time, whatever amount was asked
            // for.
            if (buyable.CostModel.IsFree(buyable.BoughtLevel))
            {
                amount = 1;
            }
            amount = Math.Min(amount, buyable.MaxLevel - buyable.Level);

            if (amount > 0)
            {
                BigNumber cost = GetCost(buyable, amount);
                // A free level goes through even if the currency is short.
                if (cost <= buyable.CurrencyModel.Value || buyable.CostModel.IsFree(buyable.BoughtLevel))
                {
                    if (!cost.IsZero)
                    {
                        buyable.CurrencyModel.Value = buyable.CurrencyModel.Subtract(buyable.CurrencyModel.Value, cost);
                    }
                    buyable.Buy(amount);
                }
            }
        }

        public void Refund(Buyable buyable, BuyAmount buyAmount)
        {
            int amount = buyAmount.Amount;
            if (buyAmount.IsMax)
            {
                amount = buyable.BoughtLevel;
            }
            amount = Math.Min(amount, buyable.BoughtLevel);
            Refund(buyable, amount);
        }

        public void Refund(Buyable buyable, int amount)
        {
            // A null CanBeRefunded means refunds are always allowed.
            if (buyable.CanBeRefunded == null || buyable.CanBeRefunded(amount))
            {
                amount = Math.Min(amount, buyable.BoughtLevel);
                if (amount > 0)
                {
                    // Refunds the top levels. With BoughtLevel 5 and amount 2, it returns the cost
                    // of buying 2 levels from level 3, which covers levels 3 and 4.
                    BigNumber cost = GetCost(buyable, buyable.BoughtLevel - amount, amount);
                    if (!cost.IsZero)
                    {
                        buyable.CurrencyModel.Value = buyable.CurrencyModel.Add(buyable.CurrencyModel.Value, cost);
                    }
                    buyable.Refund(amount);
                }
            }
        }

        /// <summary>
        /// Repeats full passes until a pass leaves every Level unchanged, so a buyable that could
        /// not be refunded earlier gets another try.
        /// </summary>
        public void RefundAll(IEnumerable<Buyable> buyables)
        {
            bool wasAnyRefunded = true;

            while (wasAnyRefunded)
            {
                wasAnyRefunded = false;
                foreach (var buyable in buyables)
                {
                    int levelBefore = buyable.Level;
                    Refund(buyable, buyable.BoughtLevel);
                    wasAnyRefunded |= (levelBefore != buyable.Level);
                }
            }
        }

        public void BuyAll(IEnumerable<Buyable> buyables, BuyAmount buyAmount, bool ignoreToggle = false)
        {
            // Uses the same BuyAmount for every buyable, giving one list entry per position so the
            // other overload can index it.
            BuyAll(buyables, Enumerable.Repeat(buyAmount, buyables.Count()).ToList(), ignoreToggle);
        }

        /// <summary>
        /// buyAmounts is matched to buyables by position.
        /// </summary>
        public void BuyAll(IEnumerable<Buyable> buyables, List<BuyAmount> buyAmounts, bool ignoreToggle = false)
        {
            SortedList<BigNumber, Tuple<Buyable, BuyAmount>> sortedBuyables =
                new SortedList<BigNumber, Tuple<Buyable, BuyAmount>>(new BigNumberComparer());

            int count = 0;
            foreach (var buyable in buyables)
            {
                if (buyable.IsAvailable && buyable.Level < buyable.MaxLevel && (buyable.IsAutoBuyable || ignoreToggle))
                {
                    int amount;
                    BigNumber cost;
                    ComputeAmountAndCostPriceToBuy(buyable, buyAmounts[count], out amount, out cost);

                    if (amount > 0)
                    {
                        sortedBuyables[cost] = new Tuple<Buyable, BuyAmount>(buyable, buyAmounts[count]);
                    }
                }
                // The counter also advances for skipped buyables, so the list stays aligned by
                // position.
                ++count;
            }

            // Goes through the purchases from the lowest cost to the highest. The amount is worked
            // out again because earlier purchases may have spent currency this one shares.
            foreach (var kvp in sortedBuyables)
            {
                Buyable buyable = kvp.Value.Item1;
                BuyAmount buyAmount = kvp.Value.Item2;
                ICurrencyModel currency = buyable.CurrencyModel;
                int amount;
                BigNumber cost;
                ComputeAmountAndCostPriceToBuy(buyable, buyAmount, out amount, out cost);

                if (amount > 0)
                {
                    buyable.Buy(amount);
                    // The buyable could have been sold in Buy(...) through the 'bought' event, so we aren't setting buyable.CurrencyModel.Value here.
                    currency.Value = currency.Subtract(currency.Value, cost);
                }
            }
        }

        public int GetMaxBuyableAmount(Buyable buyable)
        {
            return GetMaxBuyableAmount(buyable, buyable.BoughtLevel, buyable.CurrencyModel.Value);
        }

        /// <summary>
        /// Finds how many levels from fromLevel the given currency can pay for. It uses the cost
        /// model's closed form when there is one, and otherwise a binary search over the cumulative
        /// cache. On the cache path it returns at least 1 even when nothing is affordable, so
        /// callers compare the actual cost afterwards.
        /// </summary>
        public int GetMaxBuyableAmount(Buyable buyable, int fromLevel, BigNumber currency)
        {
            if (buyable.BoughtLevel >= buyable.MaxLevel)
                return 0;

            if (buyable.CostModel.IsFree(fromLevel))
                return 1;

            // Check if the abstracts hold
            if (buyable.CurrencyModel.IsMultiplicative)
            {
                if (buyable.CostModel.SupportsMultiplicative())
                    return Math.Min(buyable.CostModel.GetMaxAffordableAmountMult(currency, fromLevel), Math.Max(0, buyable.MaxLevel - fromLevel));
            }
            else if (buyable.CostModel.SupportsAdditive())
                return Math.Min(buyable.CostModel.GetMaxAffordableAmountAdd(currency, fromLevel), Math.Max(0, buyable.MaxLevel - fromLevel));

            UpdateCache(buyable, buyable.BoughtLevel);
            List<BigNumber> cache = buyable.CostCache;
            ICurrencyModel currencyModel = buyable.CurrencyModel;

            // Expand the cache until we can afford what was passed as a parameter to this function
            while (cache.Count <= buyable.MaxLevel && currencyModel.Subtract(cache.Last(), cache[fromLevel]) < currency)
            {
                // Grows the cache in blocks of 50 levels until the total past fromLevel goes
                // beyond the currency or the cache covers MaxLevel.
                UpdateCache(buyable, cache, cache.Count + 50);
            }

            // Binary search lowest cumulative sum of cost still affordable
            int low = fromLevel;
            int high = cache.Count - 1;
            int mid = cache.Count / 2;
            // Searches for the largest index k with cache[k] <= currency + cache[fromLevel]. For
            // example, with costs 10, 20, 40 the cache is [0,10,30,70]. With fromLevel 1 and
            // currency 35 the target is 45, so k is 2 and the result is 1 level.
            BigNumber adjustedCurrency = currencyModel.Add(currency, cache[fromLevel]);
            while (low + 1 < high)
            {
                if (cache[mid] <= adjustedCurrency)
                    low = mid;
                else
                    high = mid;
                mid = (low + high) / 2;
            }

            // Handle edge cases in binary search
            if (cache[high] <= adjustedCurrency)
                low = high;

            // Clamp value to maximum level
            low = Math.Min(low, buyable.MaxLevel);

            return Math.Max(1, low - fromLevel);
        }

        /// <summary>
        /// Checks only the next single level of each buyable. Free levels are left out, so they
        /// never count as affordable.
        /// </summary>
        public bool IsAnyAffordable(IEnumerable<Buyable> buyables)
        {
            foreach (var buyable in buyables)
            {
                if (buyable.IsAvailable && !buyable.CostModel.IsFree(buyable.BoughtLevel) &&
                    buyable.Level < buyable.MaxLevel && buyable.CostModel.GetCost(buyable.BoughtLevel) <= buyable.CurrencyModel.Value)
                {
                    return true;
                }
            }

            return false;
        }

        public BigNumber GetCost(Buyable buyable, int amount)
        {
            return GetCost(buyable, buyable.BoughtLevel, amount);
        }

        public BigNumber GetCost(Buyable buyable, int fromLevel, int amount)
        {
            // Clamps both values so the range never goes past MaxLevel, and a buyable that is
            // already maxed costs nothing.
            fromLevel = Math.Min(fromLevel, buyable.MaxLevel);
            amount = Math.Min(buyable.MaxLevel - fromLevel, amount);

            // FirstFreeCostModel is excluded here, so its cost is still computed from the model or
            // the cache.
            if (buyable.CostModel.IsFree(fromLevel) && !(buyable.CostModel is FirstFreeCostModel))
                return buyable.CurrencyModel.Zero;

            if (buyable.CurrencyModel.IsMultiplicative)
            {
                if (buyable.CostModel.SupportsMultiplicative())
                    return buyable.CostModel.GetCumulativeCostMult(fromLevel, amount);
            }
            else if (buyable.CostModel.SupportsAdditive())
                return buyable.CostModel.GetCumulativeCostAdd(fromLevel, amount);

            UpdateCache(buyable, fromLevel + amount);
            List<BigNumber> cache = buyable.CostCache;

            return buyable.CurrencyModel.Subtract(cache[fromLevel + amount], cache[fromLevel]);
        }

        private void UpdateCache(Buyable buyable, int level)
        {
            // Adds a starting zero so that entry 0 stands for the cost of buying no levels.
            if (buyable.CostCache.Count == 0) buyable.CostCache.Add(buyable.CurrencyModel.Zero);
            UpdateCache(buyable, buyable.CostCache, level);
        }

        private void UpdateCache(Buyable buyable, List<BigNumber> cache, int level)
        {
            // Resize the cache if it's too small
            level = Math.Min(buyable.MaxLevel, level) + 1;
            if (cache.Count < level + 1)
            {
                ICurrencyModel currency = buyable.CurrencyModel;
                int startIndex = cache.Count;
                int endIndex = cache.Count + level;
                for (int i = startIndex; i <= endIndex; ++i)
                {
                    // Each entry is the previous running total plus the cost of the level before
                    // it, added through the currency model.
                    cache.Add(currency.Add(cache[i - 1], buyable.CostModel.GetCost(i - 1)));
                }
            }
        }

        /// <summary>
        /// Free levels give amount 1 and zero cost. Otherwise the affordable amount is rounded down
        /// to a multiple of the buy step, where Max uses a step of 1. If the affordable amount
        /// reaches MaxLevel, all remaining levels are taken instead. An amount whose real cost is
        /// more than the currency is set to 0.
        /// </summary>
        private void ComputeAmountAndCostPriceToBuy(Buyable buyable, BuyAmount buyAmount, out int amount, out BigNumber cost)
        {
            // amount is always less or equal than buyable.MaxLevel - buyable.Level && amount is always a multiple of buyAmount.Amount.

            cost = buyable.CurrencyModel.Zero;
            if (buyable.CostModel.IsFree(buyable.BoughtLevel))
            {
                amount = 1;
                return;
            }

            BigNumber currency = buyable.CurrencyModel.Value;
            int buyAmountValue = buyAmount.IsMax ? 1 : buyAmount.Amount;

            amount = GetMaxBuyableAmount(buyable, buyable.BoughtLevel, currency);
            int expectedBoughtLevel = buyable.BoughtLevel + amount;
            if (expectedBoughtLevel >= buyable.MaxLevel)
            {
                amount = buyable.MaxLevel - buyable.BoughtLevel;
            }
            else
            {
                amount = expectedBoughtLevel - buyable.BoughtLevel;
                // For example, 7 affordable levels with a step of 5 becomes 5.
                amount = amount / buyAmountValue * buyAmountValue;
            }

            if (amount > 0)
            {
                cost = GetCost(buyable, buyable.BoughtLevel, amount);
                if (cost > currency)
                {
                    amount = 0;
                    return;
                }
            }
            else
            {
                amount = 0;
                return;
            }
        }
    }
}
