/*
 * Holds the LaTeX text for the plain and the layered equation, plus a visibility flag for each,
 * with every setter passing the new value through the inherited SetField.
 */
namespace ExponentialIdle.View
{
	class MainEquationContext : NotifyPropertyChangedBase
	{
		private string _mainEquationLaTeX = "";
		private string _mainLayeredEquationLaTeX = "";
		/// <summary>
		/// Both flags start true, so both views report visible until a caller assigns them.
		/// </summary>
		private bool _mainEquationIsVisible = true;
		private bool _layeredEquationGridIsVisible = true;

		public string MainEquationLaTeX
		{
			get { return _mainEquationLaTeX; }
			set { SetField(ref _mainEquationLaTeX, value); }
		}

		public string MainLayeredEquationLaTeX
		{
			get { return _mainLayeredEquationLaTeX; }
			set { SetField(ref _mainLayeredEquationLaTeX, value); }
		}

		public bool MainEquationIsVisible
		{
			get { return _mainEquationIsVisible; }
			set { SetField(ref _mainEquationIsVisible, value); }
		}

		public bool LayeredEquationGridIsVisible
		{
			get { return _layeredEquationGridIsVisible; }
			set { SetField(ref _layeredEquationGridIsVisible, value); }
		}
	}
}
