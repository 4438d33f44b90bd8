using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
	public partial class MainEquation : ContentView
	{
		// The last values Update read from the game, for UpdateMain
		private int functionActiveLayerCount;
		private List<BigNumber> functionLayerValues;
		private bool isPhiUnlocked;
		private bool isTauUnlocked;

		// Update the equation and the layer labels
		void UpdateMain() {

			// Visible equation select
			_context.MainEquationIsVisible = functionActiveLayerCount == 0;
			// The two flags always end up opposite, so exactly one equation is shown.
			_context.LayeredEquationGridIsVisible = !_context.MainEquationIsVisible;

			// LaTeX equation content update for LAYERED EQUATION
			if (_context.LayeredEquationGridIsVisible)
			{
				// The exponent's brace opened here is closed by the " dt}" appended below. With 3
				// active layers and no phi, this gives "...e^{b x_3 dt}".
				string s = "f(t+dt) = f(t) \\times e^{b x_" + functionActiveLayerCount.ToString();

				// Phi and Tau
				if (isTauUnlocked) s += "\\varphi \\tau ";
				else if (isPhiUnlocked) s += "\\varphi";
				_context.MainLayeredEquationLaTeX = s + " dt}";

				// All eight labels are refreshed so layers past the active count show the locked
				// marker.
				UpdateLayerLabelValue(0, FunctionLayerValue1);
				UpdateLayerLabelValue(1, FunctionLayerValue2);
				UpdateLayerLabelValue(2, FunctionLayerValue3);
				UpdateLayerLabelValue(3, FunctionLayerValue4);
				UpdateLayerLabelValue(4, FunctionLayerValue5);
				UpdateLayerLabelValue(5, FunctionLayerValue6);
				UpdateLayerLabelValue(6, FunctionLayerValue7);
				UpdateLayerLabelValue(7, FunctionLayerValue8);
			}
			else
			{
				// Tau is checked first because its formula already includes phi.
				if (isTauUnlocked) _context.MainEquationLaTeX = @"f(t+dt)=f(t)\times e^{b x \varphi \tau dt}";
				else if (isPhiUnlocked) _context.MainEquationLaTeX = @"f(t+dt)=f(t)\times e^{b x \varphi dt}";
				else _context.MainEquationLaTeX = @"f(t+dt)=f(t)\times e^{b x dt}";
			}
		}


		// Update given layer labels
		void UpdateLayerLabelValue(int i, Label layerLabel)
		{
			// Is layer active?
			if (i < functionActiveLayerCount)
			{
				layerLabel.Text = functionLayerValues[i].ToString();
				layerLabel.Opacity = 1;
			}
			else
			{
				layerLabel.Text = _stringXiLocked;
				layerLabel.Opacity = 0.5;
			}
		}
	}
}
