/*
 * Shows instruction text one page at a time, either for a single part of the game or as a walk
 * through all parts. The constructor picks the page list and shows its first page. ShowPage
 * rebuilds the title, the text and the two arrow buttons from the page index, and the Previous and
 * Next handlers move that index by one. Each button plays the click sound before it acts.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    /// <summary>
    /// Explains a part of the game. Each type is one page: its title is the string
    /// "Instructions{Type}Title" and its paragraphs "Instructions{Type}1", "...2" and so on, up to
    /// the first missing key. Full pages through all of them in the order the game reaches them.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstructionsPopup : PopupContentView
    {
        public enum Type
        {
            Intro,
            Prestige,
            Supremacy,
            Students,
            Theories,
            FinalWords,
            Full,
            FirstTheory,
            SecondTheory,
            LastTheory,
            TheoryUpgradePanel,
            FirstPublication
        }

        /// <summary>
        /// Full itself is left out, so no "InstructionsFull" keys are ever looked up; the walk has
        /// eleven pages.
        /// </summary>
        private static readonly Type[] _fullPages =
        {
            Type.Intro, Type.Prestige, Type.Supremacy, Type.Students, Type.Theories, Type.FirstTheory,
            Type.TheoryUpgradePanel, Type.FirstPublication, Type.SecondTheory, Type.LastTheory, Type.FinalWords
        };

        private readonly Type[] _pages;
        private int _pageIndex;

        public InstructionsPopup(Type type)
        {
            InitializeComponent();

            // Any type other than Full gives a one-page list, so both arrow buttons stay hidden.
            _pages = type == Type.Full ? _fullPages : new[] { type };
            ShowPage(0);
        }

        private void ShowPage(int index)
        {
            _pageIndex = index;
            var prefix = "Instructions" + _pages[index];

            var paragraphs = new List<string>();
            // A key that comes back unchanged is taken as missing and ends the loop. If Intro1 to
            // Intro3 exist, n = 4 breaks and three paragraphs are shown.
            for (var n = 1; ; n++)
            {
                var key = prefix + n;
                var paragraph = Localization.Get(key);
                if (paragraph == key)
                {
                    break;
                }
                paragraphs.Add(paragraph);
            }

            Title = Localization.Get(prefix + "Title");
            PageLabel.Text = string.Join("\n\n", paragraphs);
            // Hiding the buttons at the ends keeps _pageIndex ± 1 inside _pages.
            PreviousButton.IsVisible = index > 0;
            NextButton.IsVisible = index < _pages.Length - 1;
        }

        private void OnPreviousClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            ShowPage(_pageIndex - 1);
        }

        private void OnNextClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            ShowPage(_pageIndex + 1);
        }

        private async void OnCloseClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            await Popup.PopAsync(Navigation);
        }
    }
}
