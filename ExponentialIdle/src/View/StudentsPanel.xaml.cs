/*
 * Shows the student counts, the next student checkpoint and the phi equation, and hosts the
 * research list with hire, refund-toggle and respec actions. Init must run before Connect, because
 * both rely on _app. Connect subscribes Update to each completed game tick, and Disconnect removes
 * it. Update reads game values and then applies the formatted text to the bound context through
 * MainThread.InvokeOrQueue. Hire and respec make their game changes inside
 * SynchronizeWithGameThread, after a confirmation popup.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StudentsPanel : ContentView
    {
        private App _app;
        /// <summary>
        /// Set as BindingContext in the constructor, so the XAML bindings read their text and
        /// visibility from it.
        /// </summary>
        private StudentsPanelContext _context = new StudentsPanelContext();
        
        private string _stringTotalStudent = Localization.Get("StudentsTotalStudent");
        /// <summary>
        /// Resolved once when the panel is built, so these strings follow the language active at
        /// that moment.
        /// </summary>
        private string _stringNextDeltaStudent = LatexUtils.ReplaceNumberE(Localization.Get("StudentsNextDeltaStudent"));
        private string _stringAntiDirectionCharacter = Localization.ActiveLanguage.AntiDirectionCharacter;

        /// <summary>
        /// Kept across Disconnect, so Connect re-applies the last refund state to the list and
        /// button.
        /// </summary>
        private bool _isRefundMode;

        public StudentsPanel()
        {
            InitializeComponent();

            BindingContext = _context;
        }

        public void Init(App app)
        {
            _app = app;
            ResearchList.Init(_app, _app.Researches.ResearchList, Localization.Get("StudentsResearchListTitle"), false, 
                BuyableTypes.Research, _app.BuyAmounts.Researches);
            
            // Fills the labels right away instead of leaving them empty until the first tick.
            _app.TimeUpdater.SynchronizeWithGameThread(() => Update());
        }

        public void Connect()
        {
            _app.TimeUpdater.TickCompleted += Update;
            
            ResearchList.Connect();

            _app.TimeUpdater.SynchronizeWithGameThread(() => Update());
            UpdateRefundButton();
        }

        public void Disconnect()
        {
            ResearchList.Disconnect();

            _app.TimeUpdater.TickCompleted -= Update;
        }

        private void Update()
        {
            // Every value is read here, before the hop to the main thread, so the UI closure only
            // formats values that were already captured.
            var studentUsableAmount = _app.Students.UsableAmount;
            var studentTotalAmount = _app.Students.Amount;
            var deltaStudents = _app.Prestige.GetDeltaStudents();
            var nextStudentCheckpoint = _app.Prestige.GetNextStudentCheckpoint();
            var phiEquation = _app.Researches.GetPhiEquation();
            // The hire link is shown only when hiring would gain a nonzero number of students.
            var isTapToHireVisible = !deltaStudents.IsZero;
            
            MainThread.InvokeOrQueue("StudentsPanel", () =>
            {
                _context.Students = studentUsableAmount.ToString(0) + "σ";
                _context.TotalStudents = Localization.Format(_stringTotalStudent, studentTotalAmount.ToString(0) + "σ");
                _context.DeltaStudents = _stringAntiDirectionCharacter + deltaStudents.ToString(0) + "dσ";
                _context.NextDeltaStudents = Localization.Format(_stringNextDeltaStudent,
                    _stringAntiDirectionCharacter + "$" + nextStudentCheckpoint.ToString() + Localization.ActiveLanguage.DirectionCharacter);
                _context.PhiEquation = phiEquation;
                _context.IsTapToHireVisible = isTapToHireVisible;
            });
        }

        private async void OnTapToHire(object sender, EventArgs e)
        {
            // Reads the delta again on the game thread, because the shown value may be a tick old.
            // When the delta is zero, no popup opens.
            var deltaStudents = _app.TimeUpdater.SynchronizeWithGameThread(() => _app.Prestige.GetDeltaStudents());
            if (!deltaStudents.IsZero)
            {
                var popup = GenericPopup.CreateConfirmation(_app);
                popup.Title = Localization.Get("StudentsTapToHireTitle");
                popup.Message1 = Localization.Get("StudentsTapToHireMsg");
                popup.Button1Action = () =>
                {
                    // The graduation reset runs on the game thread, and the session is saved only
                    // after it returns.
                    _app.TimeUpdater.SynchronizeWithGameThread(() => _app.Prestige.Perform(ResetType.Graduation));
                    AppUI.Instance.SaveSession();
                };
                await Popup.TryPush(Navigation, popup);
            }
        }
        
        private void OnRefundTouched(object sender, TouchActionEventArgs e)
        {
            if (e.Type == TouchActionType.Pressed)
            {
                AppServices.Instance.Sound.PlayClick();
                
                _isRefundMode = !_isRefundMode;
                UpdateRefundButton();
            }
        }

        private void UpdateRefundButton()
        {
            ResearchList.SetShowRefund(_isRefundMode);

            // A dimmed button (0.4 opacity) means refund mode is off.
            RefundButton.Opacity = _isRefundMode ? 1 : 0.4;
        }

        public async void OnRespecClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            
            var popup = GenericPopup.CreateConfirmation(_app);
            popup.Title = Localization.Get("StudentsResearchListTitle");
            popup.Message1 = Localization.Get("StudentsRespecConfirmMsg");
            popup.Button1Action = () =>
            {
                // Refunds every research in the list in one call, on the game thread.
                _app.TimeUpdater.SynchronizeWithGameThread(() => _app.Buyer.RefundAll(_app.Researches.ResearchList));
            };
            await Popup.TryPush(Navigation, popup);
        }
    }
}
