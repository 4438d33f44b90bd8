/*
 * Holds the display state that StudentsPanel binds to. StudentsPanel's Update reads the game state
 * once, then writes all six properties on the main thread, and each setter goes through the base
 * class's SetField.
 */
using ExponentialIdle.Controller;
using System.Numerics;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    internal class StudentsPanelContext : NotifyPropertyChangedBase
    {
        public string Students { get => _students; set => SetField(ref _students, value); }
        public string TotalStudents { get => _totalStudents; set => SetField(ref _totalStudents, value); }
        public string DeltaStudents { get => _deltaStudents; set => SetField(ref _deltaStudents, value); }
        public string NextDeltaStudents { get => _nextDeltaStudents; set => SetField(ref _nextDeltaStudents, value); }
        public string PhiEquation { get => _phiEquation; set => SetField(ref _phiEquation, value); }
        public bool IsTapToHireVisible { get => _isTapToHireVisible; set => SetField(ref _isTapToHireVisible, value); }

        /// <summary>
        /// These fields start empty and false, so the bound text is blank and IsTapToHireVisible is
        /// false until StudentsPanel's first Update writes them.
        /// </summary>
        private string _students = "";
        private string _totalStudents = "";
        private string _deltaStudents = "";
        private string _nextDeltaStudents = "";
        private string _phiEquation = "";
        private bool _isTapToHireVisible = false;
    }
}
