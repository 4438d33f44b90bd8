/*
 * Holds the theory panel's display values as bindable properties, each setter going through
 * SetField from NotifyPropertyChangedBase. TheoryPanel.SetContext writes every one of these
 * properties on each call, so the defaults here only describe the panel before its first call.
 */
using Xamarin.Forms;

namespace ExponentialIdle.View
{
	/// <summary>
	/// Context for the TheoryPanel.
	/// </summary>
	class TheoryPanelContext : NotifyPropertyChangedBase
	{
		/// <summary>
		/// Starts in the no-theory state, with the prompt shown and the theory view hidden,
		/// matching what SetContext sets for a null theory.
		/// </summary>
		private bool _isTapToSelectVisible = true;
		private bool _isTheoryVisible = false;
		private string _theoryName = "";
		private string _primaryEquation = "";
		/// <summary>
		/// Heights, font sizes and the quaternary width start at 0 until SetContext supplies scaled
		/// values.
		/// </summary>
		private double _primaryEquationHeight;
		private double _primaryEquationFontSize;
		private string _secondaryEquation = "";
		private double _secondaryEquationHeight;
		private double _secondaryEquationFontSize;
		private string _tertiaryEquation = "";
		private double _quaternaryEquationWidth;
		private bool _isResetStageAvailable = true;
		private bool _isPublicationAvailable = false;
		/// <summary>
		/// 0.5 matches the dimmed opacity SetContext uses when canPublish is false.
		/// </summary>
		private double _publicationOpacity = 0.5;
		private bool _isLeftArrowVisible;
		private bool _isRightArrowVisible;
		
		public bool IsTapToSelectVisible
		{
			get => _isTapToSelectVisible;
			set => SetField(ref _isTapToSelectVisible, value);
		}

		public bool IsTheoryVisible
		{
			get => _isTheoryVisible;
			set => SetField(ref _isTheoryVisible, value);
		}
		
		public string TheoryName
		{
			get => _theoryName;
			set => SetField(ref _theoryName, value);
		}

		public string PrimaryEquation
		{
			get => _primaryEquation;
			set => SetField(ref _primaryEquation, value);
		}

		public double PrimaryEquationHeight
		{
			get => _primaryEquationHeight;
			set => SetField(ref _primaryEquationHeight, value);
		}

		public double PrimaryEquationFontSize
		{
			get => _primaryEquationFontSize;
			set => SetField(ref _primaryEquationFontSize, value);
		}

		public double SecondaryEquationHeight
		{
			get => _secondaryEquationHeight;
			set => SetField(ref _secondaryEquationHeight, value);
		}

		public double SecondaryEquationFontSize
		{
			get => _secondaryEquationFontSize;
			set => SetField(ref _secondaryEquationFontSize, value);
		}

		public string SecondaryEquation
		{
			get => _secondaryEquation;
			set => SetField(ref _secondaryEquation, value);
		}

		public string TertiaryEquation
		{
			get => _tertiaryEquation;
			set => SetField(ref _tertiaryEquation, value);
		}

		public double QuaternaryEquationWidth
		{
			get => _quaternaryEquationWidth;
			set => SetField(ref _quaternaryEquationWidth, value);
		}

		public bool IsResetStageAvailable
		{
			get => _isResetStageAvailable;
			set => SetField(ref _isResetStageAvailable, value);
		}

		public bool IsPublicationAvailable
		{
			get => _isPublicationAvailable;
			set => SetField(ref _isPublicationAvailable, value);
		}

		public double PublicationOpacity
		{
			get => _publicationOpacity;
			set => SetField(ref _publicationOpacity, value);
		}

		public bool IsLeftArrowVisible
		{
			get => _isLeftArrowVisible;
			set => SetField(ref _isLeftArrowVisible, value);
		}

		public bool IsRightArrowVisible
		{
			get => _isRightArrowVisible;
			set => SetField(ref _isRightArrowVisible, value);
		}
	}
}
