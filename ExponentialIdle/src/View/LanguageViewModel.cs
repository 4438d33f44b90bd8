/*
 * Wraps one localization language with a settable touch command and a selection flag, routing flag
 * writes through the base class's SetField.
 */
using System.Windows.Input;

namespace ExponentialIdle.View
{
    public class LanguageViewModel : NotifyPropertyChangedBase
    {
        private bool _selected;


        /// <summary>
        /// Only the constructor assigns this, so the wrapped language stays fixed.
        /// </summary>
        public Localization.Language Language { get; private set; }
        public ICommand TouchCommand { get; set; }
        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                SetField(ref _selected, value);
            }
        }

        public LanguageViewModel(Localization.Language language)
        {
            Language = language;
        }
    }
}
