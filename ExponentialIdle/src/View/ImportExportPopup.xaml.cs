/*
 * A popup for moving game saves in and out and for switching between five save slots. Import reads
 * text from the visible entry field, or from the clipboard when the field is hidden, and decodes
 * it. It then hands the result to an ImportPopup, or shows an error message if decoding throws.
 * Export saves the session and copies the encoded state, read on the game thread, to the
 * clipboard. Each slot button either opens an ImportPopup for a stored save or starts a fresh save
 * in an empty slot.
 */
using System;
using System.Threading.Tasks;
using CSharpMath.Forms;
using CSharpMath.Rendering.FrontEnd;
using Plugin.SimpleAudioPlayer;
using Rg.Plugins.Popup.Contracts;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportExportPopup : PopupContentView
    {
        App _app;

        public ImportExportPopup(App app)
        {
            _app = app;
            InitializeComponent();
            // The popup is its own binding context, so XAML bindings resolve against this
            // instance.
            BindingContext = this;

            Title = Localization.Get("ImpExpPopupTitle");
            SaveLabel1.Text = Localization.Get("ImpExpPopupSave1");
            SaveLabel2.Text = Localization.Get("ImpExpPopupSave2");
            SaveLabel3.Text = Localization.Get("ImpExpPopupSave3");
            // Slots 4 and 5 reuse the slot 3 text, with every "3" in it replaced by the slot
            // number.
            SaveLabel4.Text = Localization.Get("ImpExpPopupSave3").Replace("3", "4");
            SaveLabel5.Text = Localization.Get("ImpExpPopupSave3").Replace("3", "5");

            // Labels, slot buttons and the import button text are filled once here from the
            // current saves and entry visibility.
            UpdateFunctionValue();
            UpdateSaveSelection();
            UpdateImportButtonText();
        }

        async void OnImportClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();

            try
            {
                // When the entry is shown and its text hashes to the fixed value, beta mode is
                // turned on and game-service submission is blocked. Decoding still runs
                // afterwards.
                if (ImportEntry.IsVisible && ImportEntry.Text != null && SHA256.Hash(ImportEntry.Text) == "d782812de0128a3476c84855915107a4b72ef8297e307aa599e60e79cec7720b")
                {
                    SettingsPopup.Beta = true;
                    AppServices.Instance.GameServices.PreventSubmission = true;
                }

                // Any exception from reading the clipboard or decoding lands in the catch below,
                // which shows the not-valid message instead of the import popup.
                string state = _app.GetDecodedState(ImportEntry.IsVisible ? ImportEntry.Text : await Clipboard.GetTextAsync());

                await ShowImportPopup(state, null);
            }
            catch (Exception)
            {
                await Popup.TryPush(Navigation, GenericPopup.CreateInformation(_app, Localization.Get("ImpExpPopupImportTitle"), Localization.Get("ImpExpPopupNotValidMsg")));
            }
        }

        async Task ShowImportPopup(string state, Action onPreImport)
        {
            // The callback, if given, is passed on to ImportPopup to run there. Clipboard and text
            // imports pass null.
            await Popup.TryPush(Navigation, new ImportPopup(_app, state, onPreImport));
        }

        void OnImportTextFieldTapped(object sender, TouchActionEventArgs e)
        {
            if (e.Type == TouchActionType.Released)
            {
                AppServices.Instance.Sound.PlayClick();
                // Each release toggles between typing a save and using the clipboard, and the
                // button label is kept in step.
                ImportEntry.IsVisible = !ImportEntry.IsVisible;
                UpdateImportButtonText();
            }
        }

        void UpdateImportButtonText()
        {
            ImportButton.Text = Localization.Get(ImportEntry.IsVisible ? "ImportPopupImportButton" : "ImpExpPopupImpClip");
        }

        async void OnExportClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            // The session is saved before encoding. Encoding runs inside the game thread's
            // synchronization so the state is not read mid-update.
            AppUI.Instance.SaveSession();
            await Clipboard.SetTextAsync(_app.TimeUpdater.SynchronizeWithGameThread(() => _app.GetEncodedState()));
            await Popup.TryPush(Navigation, GenericPopup.CreateInformation(_app, Localization.Get("ImpExpPopupExportTitle"), Localization.Get("ImpExpPopupExpSuccMsg")));
        }

        async void OnSave1Selected(object sender, EventArgs e)
        {
            await OnSaveSelected(1);
        }

        async void OnSave2Selected(object sender, EventArgs e)
        {
            await OnSaveSelected(2);
        }

        async void OnSave3Selected(object sender, EventArgs e)
        {
            await OnSaveSelected(3);
        }

        async void OnSave4Selected(object sender, EventArgs e)
        {
            await OnSaveSelected(4);
        }

        async void OnSave5Selected(object sender, EventArgs e)
        {
            await OnSaveSelected(5);
        }

        async Task OnSaveSelected(int save)
        {
            AppServices.Instance.Sound.PlayClick();
            await SelectSave(save);
        }

        async Task SelectSave(int index)
        {
            string stateName = Serializer.GetStateName(index);

            // Choosing the slot that is already current does nothing.
            if (Serializer.GetCurrentStateName() != stateName)
            {
                if (Serializer.StateExists(stateName))
                {
                    // For a stored save, the current state name and slot index are only changed
                    // inside the callback given to ImportPopup, not here.
                    await ShowImportPopup(Serializer.GetState(stateName), () =>
                    {
                        Serializer.SetCurrentStateName(stateName);
                        InstanceTracker.SlotIndex = index;
                    });
                }
                else
                {
                    // An empty slot is switched to at once, then the game is reset, saved and
                    // restarted as a fresh save on the game thread, keeping the options.
                    Serializer.SetCurrentStateName(stateName);
                    InstanceTracker.SlotIndex = index;
                    _app.ResetAndSave();
                    await Popup.PopAllAsync(Navigation);
                }
            }
        }

        async void OnCloseClicked(object sender, EventArgs e)
        {
            await Popup.PopAsync(Navigation);
        }

        void UpdateSaveSelection()
        {
            UpdateSaveButton(SaveButton1, 1);
            UpdateSaveButton(SaveButton2, 2);
            UpdateSaveButton(SaveButton3, 3);
            UpdateSaveButton(SaveButton4, 4);
            UpdateSaveButton(SaveButton5, 5);
        }

        void UpdateSaveButton(Button button, int index)
        {
            // A slot counts as current when its state name matches the serializer's current name.
            // Its button then reads as selected and is drawn at half opacity.
            bool currentSlot = Serializer.GetCurrentStateName() == Serializer.GetStateName(index);
            button.Text = currentSlot ? Localization.Get("ImpExpPopupSelected") : Localization.Get("ImpExpPopupSelect");
            button.Opacity = currentSlot ? 0.5f : 1.0f;
        }

        void UpdateFunctionValue()
        {
            FunctionValue1.LaTeX = GetSaveFunctionValue(1);
            FunctionValue2.LaTeX = GetSaveFunctionValue(2);
            FunctionValue3.LaTeX = GetSaveFunctionValue(3);
            FunctionValue4.LaTeX = GetSaveFunctionValue(4);
            FunctionValue5.LaTeX = GetSaveFunctionValue(5);
        }

        string GetSaveFunctionValue(int stateIndex)
        {
            var stateName = Serializer.GetStateName(stateIndex);

            // For the current slot, the live lifetime value is read on the game thread rather than
            // from stored preferences.
            if (stateName == Serializer.GetCurrentStateName())
            {
                var lifetimeCumulativeFunctionValue = _app.TimeUpdater.SynchronizeWithGameThread(() => _app.Statistics.LifetimeCumulativeFunctionValue);
                return FormatFunctionValue(lifetimeCumulativeFunctionValue);
            }

            var state = Preferences.Get(stateName, "");
            // An empty or missing preference string means the slot has never been used, so the
            // new-save label is shown.
            if (string.IsNullOrEmpty(state)) return Localization.Get("ImportPopupNewSave");
            // Function is deserialized first, then Statistics, which is built over that same
            // Function object. Only its lifetime value is read.
            var serializer = new Serializer(state, true);
            var function = new Function();
            var statistics = new Statistics(function);
            serializer.Deserialize(function);
            serializer.Deserialize(statistics);
            return FormatFunctionValue(statistics.LifetimeCumulativeFunctionValue);
        }
        string FormatFunctionValue(BigNumber value)
        {
            // The LaTeX-escaped dollar sign prefixes the value formatted by BigNumber.ToString(4).
            return @"\$" + value.ToString(4);
        }
    }
}
