/*
 * Holds the state shown in a summary bar: the height of points on the line while the student line
 * is visible, whether that line is visible, and left and right label texts. Each setter passes the
 * new value to the inherited SetField instead of assigning the field directly.
 */
namespace ExponentialIdle.View
{
    class SummaryBarContext : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Starts at 0.87 and changes only through the property setter.
        /// </summary>
        private double _lineHeightWithStudents = 0.87;
        /// <summary>
        /// Height of points on the line when student line is shown.
        /// </summary>
        public double LineHeightWithStudents
        {
            get
            {
                return _lineHeightWithStudents;
            }
            set
            {
                SetField(ref _lineHeightWithStudents, value);
            }
        }
        /// <summary>
        /// Starts false, so the student line stays hidden until a caller sets it.
        /// </summary>
        private bool _isStudentAvailable = false;
        /// <summary>
        /// Indicates whether to show the student line.
        /// </summary>
        public bool IsStudentAvailable
        {
            get
            {
                return _isStudentAvailable;
            }
            set
            {
                SetField(ref _isStudentAvailable, value);
            }
        }

        /// <summary>
        /// Both labels start as empty strings, not null.
        /// </summary>
        private string _leftLabel = "";
        public string LeftLabel
        {
            get
            {
                return _leftLabel;
            }
            set
            {
                SetField(ref _leftLabel, value);
            }
        }
        private string _rightLabel = "";
        public string RightLabel
        {
            get
            {
                return _rightLabel;
            }
            set
            {
                SetField(ref _rightLabel, value);
            }
        }
    }
}
