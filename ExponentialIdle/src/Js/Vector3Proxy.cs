
/*
 * Lets scripts read, set and combine a Vector3 through lowercase members. Values coming from
 * scripts pass AssertionHelper.AssertNumber before they reach the stored vector. Results of the
 * operators, min and max go straight into the private constructor. ToVector3 returns the stored
 * value to engine code.
 */
namespace ExponentialIdle.Js
{
    /// <summary>
    /// Script-facing 3D vector. Every public entry that takes a component or scalar checks it with
    /// AssertionHelper.AssertNumber. Each operator returns a new proxy.
    /// </summary>
    public class Vector3Proxy
    {
        /// <summary>
        /// The only state. Every getter, operator and function reads from it.
        /// </summary>
        private Vector3 _value;

        public double x
        {
            get { return _value.x; }
            set
            {
                AssertionHelper.AssertNumber(value);
                // Only this component is replaced, and the other two keep their values.
                _value.x = value;
            }
        }

        public double y
        {
            get { return _value.y; }
            set
            {
                AssertionHelper.AssertNumber(value);
                _value.y = value;
            }
        }

        public double z
        {
            get { return _value.z; }
            set
            {
                AssertionHelper.AssertNumber(value);
                _value.z = value;
            }
        }

        /// <summary>
        /// Used by the operators and min/max. Unlike the public constructor, it does not run
        /// AssertNumber on the result.
        /// </summary>
        private Vector3Proxy(Vector3 value)
        {
            _value = value;
        }

        public Vector3Proxy(double x, double y, double z)
        {
            // All three components are checked before the vector is built.
            AssertionHelper.AssertNumber(x);
            AssertionHelper.AssertNumber(y);
            AssertionHelper.AssertNumber(z);
            _value = new Vector3(x, y, z);
        }

        #region Operators

        /// <summary>
        /// Each operator wraps its result in a new proxy, so neither operand's _value is assigned.
        /// </summary>
        public static Vector3Proxy operator -(Vector3Proxy rhs)
        {
            return new Vector3Proxy(-rhs._value);
        }

        public static Vector3Proxy operator -(Vector3Proxy lhs, Vector3Proxy rhs)
        {
            return new Vector3Proxy(lhs._value - rhs._value);
        }

        public static Vector3Proxy operator +(Vector3Proxy lhs, Vector3Proxy rhs)
        {
            return new Vector3Proxy(lhs._value + rhs._value);
        }

        /// <summary>
        /// Scalar products exist in both operand orders, so 2 * v and v * 2 both work. The scalar
        /// is checked in each.
        /// </summary>
        public static Vector3Proxy operator *(Vector3Proxy lhs, double rhs)
        {
            AssertionHelper.AssertNumber(rhs);
            return new Vector3Proxy(lhs._value * rhs);
        }

        public static Vector3Proxy operator *(double lhs, Vector3Proxy rhs)
        {
            AssertionHelper.AssertNumber(lhs);
            return new Vector3Proxy(lhs * rhs._value);
        }

        /// <summary>
        /// Only the divisor is checked by AssertNumber. The quotient is not.
        /// </summary>
        public static Vector3Proxy operator /(Vector3Proxy lhs, double rhs)
        {
            AssertionHelper.AssertNumber(rhs);
            return new Vector3Proxy(lhs._value / rhs);
        }

        #endregion Operators

        #region Functions

        public Vector3Proxy min(Vector3Proxy rhs)
        {
            // The result comes from Vector3.Min on the two stored values and is not passed through
            // AssertNumber.
            return new Vector3Proxy(_value.Min(rhs._value));
        }

        public Vector3Proxy max(Vector3Proxy rhs)
        {
            return new Vector3Proxy(_value.Max(rhs._value));
        }

        #endregion Functions

        #region Properties

        /// <summary>
        /// These read-only values are taken from the stored Vector3 on every read.
        /// </summary>
        public double length { get { return _value.Length; } }
        public double minComponent { get { return _value.MinComponent; } }
        public double maxComponent { get { return _value.MaxComponent; } }

        #endregion Properties

        #region Overridden objects functions

        public override string ToString()
        {
            return _value.ToString();
        }

        /// <summary>
        /// Lowercase alias so scripts can call toString().
        /// </summary>
        public string toString()
        {
            // Forwards to the override, which uses Vector3.ToString.
            return ToString();
        }

        #endregion Overridden objects functions

        internal Vector3 ToVector3()
        {
            // Returns the stored vector for engine code.
            return _value;
        }
    }
}
