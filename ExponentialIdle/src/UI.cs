/*
 * Scales the interface to the main display: tablets by their shortest side, phones by their width.
 * Scale is FontScale times the static NonFontScalingFactor, read at each computation.
 */
using System;

namespace ExponentialIdle
{
	public class UI
	{
		public static double NonFontScalingFactor = 1;
		
		public double Scale { get; private set; }
		public double FontScale { get; private set; }

		public UI()
		{
			Scale = 1;
			var displayInfo = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
			if (Xamarin.Essentials.DeviceInfo.Idiom == Xamarin.Essentials.DeviceIdiom.Tablet)
			{
				double dimension = Math.Min(displayInfo.Width, displayInfo.Height);
				// Shortest side in device-independent units over 500, kept in [1, 2]: 800 gives
				// 1.6.
				FontScale = Math.Min(Math.Max(1, (dimension / displayInfo.Density)/ 500), 2);
				Scale = FontScale * NonFontScalingFactor;
            }
            else
            {
				// Width in device-independent units over 350, capped at 1 and at least 0.8: 300
				// gives about 0.86.
				FontScale = Math.Max(0.8, Math.Min(displayInfo.Width / displayInfo.Density, 350) / 350);
				Scale = FontScale * NonFontScalingFactor;
			}
		}

		public void UpdateScale(Options.UISizes uiSize)
		{
			Scale = 1;
			var displayInfo = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
			if (Xamarin.Essentials.DeviceInfo.Idiom == Xamarin.Essentials.DeviceIdiom.Tablet)
			{
				double dimension = Math.Min(displayInfo.Width, displayInfo.Height);
				Scale = Math.Min(Math.Max(1, (dimension / displayInfo.Density) / 500), 2);
				
				Scale = Math.Max(1, Math.Min(Scale, 2));
				// Large keeps the whole excess over 1, Medium half and any other size none: 1.6
				// becomes 1.3 on Medium.
				double uiMultiplier = (uiSize == Options.UISizes.Large) ? 1 : (uiSize == Options.UISizes.Medium) ? 0.5 : 0;
				FontScale = 1 + ((Scale - 1) * uiMultiplier);

				Scale = FontScale * NonFontScalingFactor;
			}
			else
			{
				FontScale = Math.Max(0.8, Math.Min(displayInfo.Width / displayInfo.Density, 350) / 350);
				Scale = FontScale * NonFontScalingFactor;
			}
		}
	}
}
