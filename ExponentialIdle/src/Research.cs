/*
 * A buyable research that can carry a phi value function of level; after the base reset, a full
 * reset also clears both its bought and free levels.
 */
using System;

namespace ExponentialIdle
{
	public class Research : Buyable
	{
		public Func<int, BigNumber> GetPhiValue { get; set; }

		public Research(int id, ICurrencyModel currencyModel, ICostModel costModel) : base(id, currencyModel, costModel)
		{

		}

        public override void Reset(ResetType resetType)
        {
            base.Reset(resetType);

			if (resetType == ResetType.FullReset)
            {
				BoughtLevel = 0;
                FreeLevel = 0;
            }
        }
    }
}
