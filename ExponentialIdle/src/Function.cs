/*
 * Holds the main function's value, its cumulative value, B and eight layers; the constructor
 * creates the layers and then applies a full reset.
 */
using System.Collections.Generic;

namespace ExponentialIdle
{
	public class Function : NotifyPropertyChangedBase
	{
		public Function()
		{
			for (int i = 0; i < 8; i++)
				Layers.Add(new FunctionLayer());
			Reset(ResetType.FullReset);
		}

		public void Reset(ResetType resetType)
		{
			Value = BigNumber.One;
			CumulativeValue = BigNumber.One;
			B = DefaultB;
			// The active layer count is cleared only on a full reset or graduation, but every
			// layer is zeroed on each reset type.
			if (resetType == ResetType.FullReset || resetType == ResetType.Graduation)
				ActiveLayerCount = 0;
			foreach (var layer in Layers)
				layer.Reset(resetType);
		}

		public BigNumber Value { get; set; }
		public BigNumber CumulativeValue { get; set; }
		public BigNumber B { get; set; }
		public static BigNumber DefaultB { get; } = BigNumber.From(0.001);
		private int _activeLayerCount;
		public int ActiveLayerCount
		{
			get => _activeLayerCount;
			set => SetField(ref _activeLayerCount, value);
		}
		public List<FunctionLayer> Layers { get; private set; } = new List<FunctionLayer>();
	}
}
