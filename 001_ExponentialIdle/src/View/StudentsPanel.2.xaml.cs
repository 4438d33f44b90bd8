using ExponentialIdle.Controller;
using System.Numerics;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    /// <summary>
    /// A control that shows the state of students.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StudentsPanel : ContentView
    {
        /// <summary>
        /// Create the instance.
        /// </summary>
        public StudentsPanel()
        {
            this.__InitComponentRuntime();
            // The _context field initializer has already run before this body, so Reset can write
            // to it. Placeholders stay until the first event arrives.
            Reset();

            MainController.StudentsChanged += (sender, bigIntString) => OnStudentsChanged(bigIntString);
            MainController.TotalStudentsChanged += (sender, bigIntString) => OnTotalStudentsChanged(bigIntString);
            // The delta, equation and tap-to-hire flag refresh only when this event fires or
            // UpdateVisuals is called directly. Student counts refresh on their own events.
            MainController.AllResearchUpdated += (sender, s) => UpdateVisuals();
        }

        private void OnStudentsChanged(BigInteger bigIntString)
        {
            _context.Students = MainController.FormatLong(bigIntString);
        }


        private void OnTotalStudentsChanged(BigInteger bigIntString)
        {
            _context.TotalStudents = MainController.FormatLong(bigIntString);
        }

        /// <summary>
        /// Refreshes the visuals.
        /// </summary>
        public void UpdateVisuals()
        {
            // When RealClock.PrimaryPhase is set, the real delta string is shown instead of the
            // plain one.
            _context.DeltaStudents = (!RealClock.PrimaryPhase)
                ? MainController.TotalDeltaStudentsString
                : MainController.TotalRealDeltaStudentsString;

            _context.PhiEquation = MainController.PhiEquation;

            _context.IsTapToHireVisible = MainController.Technology.TapToHire;
        }

        /// <summary>
        /// Reset to show nothing.
        /// </summary>
        public void Reset()
        {
            // Only these four fields get the placeholder. TotalStudents and IsTapToHireVisible
            // keep their last values.
            _context.Students = "_";
            _context.DeltaStudents = "_";
            _context.NextDeltaStudents = "_";
            _context.PhiEquation = "_";
        }

        private StudentsPanelContext _context = new StudentsPanelContext();
    }

    internal class StudentsPanelContext : NotifyPropertyChangedBase
    {
        public string Students { get => _students; set => SetField(ref _students, value); }
        public string TotalStudents { get => _totalStudents; set => SetField(ref _totalStudents, value); }
        public string DeltaStudents { get => _deltaStudents; set => SetField(ref _deltaStudents, value); }
        public string NextDeltaStudents { get => _nextDeltaStudents; set => SetField(ref _nextDeltaStudents, value); }
        public string PhiEquation { get => _phiEquation; set => SetField(ref _phiEquation, value); }
        public bool IsTapToHireVisible { get => _isTapToHireVisible; set => SetField(ref _isTapToHireVisible, value); }

        private string _students = "";
        private string _totalStudents = "";
        private string _deltaStudents = "";
        private string _nextDeltaStudents = "";
        private string _phiEquation = "";
        private bool _isTapToHireVisible = false;
    }
}
