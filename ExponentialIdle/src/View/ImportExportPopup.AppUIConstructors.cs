namespace ExponentialIdle.View
{
    using Xamarin.Forms;

    public partial class ImportExportPopup : PopupContentView
    {
        private AppUI _appUI;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportExportPopup" /> class.
        /// </summary>
        public ImportExportPopup() : this(AppUI.Instance)
        {
        }

        public ImportExportPopup(AppUI app) : this(app, Serializer.DefaultSaveName)
        {
        }

        public ImportExportPopup(AppUI app, string saveLoadName)
        {
            this._appUI = app;
            this.InitializeComponent();

            foreach (var (saveLbl, saveBtn, i) in
                new[] { (SaveLabel1, SaveButton1, 1), (SaveLabel2, SaveButton2, 2), (SaveLabel3, SaveButton3, 3), (SaveLabel4, SaveButton4, 4), (SaveLabel5, SaveButton5, 5) })
            {
                // Only slot 1 takes the passed name; a null name, and every other slot, fall back
                // to "Save {i}", so slot 3 shows "Save 3".
                var stateName = (i == 1 ? saveLoadName : null) ?? $"Save {i}";
                saveLbl.Text = stateName;
                // Each iteration declares a fresh stateName, so every command keeps its own slot's
                // name.
                saveBtn.Command = new Command(async () =>
                {
                    AppUI.Instance.SaveSession(); // Save current state before switching
                    Serializer.SetCurrentStateName(stateName);
                    InstanceTracker.SlotIndex = i;
                    // The slot's own state is loaded, so the next save does not write the running
                    // game over it.
                    await AppUI.Instance.RestartApp(false);
                });
            }
        }
    }
}
