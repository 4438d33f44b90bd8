/*
 * A mutable 3D vector of doubles with public fields; every operator and helper returns a new
 * value. Being a struct, it is copied on assignment, so changing a copy leaves the original alone.
 */
using System;

namespace ExponentialIdle
{
    /// <summary>
    /// A point of the 3D graphs and the dynamic systems, in doubles, with mutable components.
    /// </summary>
    public struct Vector3
    {
        public double x;
        public double y;
        public double z;

        /// <summary>
        /// Builds a fresh vector on each read, so changing its fields cannot alter later reads.
        /// </summary>
        public static Vector3 Zero => new Vector3(0, 0, 0);

        public Vector3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public double Length => Math.Sqrt(x * x + y * y + z * z);
        public double MinComponent => Math.Min(x, Math.Min(y, z));
        public double MaxComponent => Math.Max(x, Math.Max(y, z));

        /// <summary>
        /// Component-wise: (1, 5, 2).Min((3, 0, 4)) gives (1, 0, 2).
        /// </summary>
        public Vector3 Min(Vector3 rhs) => new Vector3(Math.Min(x, rhs.x), Math.Min(y, rhs.y), Math.Min(z, rhs.z));
        public Vector3 Max(Vector3 rhs) => new Vector3(Math.Max(x, rhs.x), Math.Max(y, rhs.y), Math.Max(z, rhs.z));

        public static Vector3 operator -(Vector3 v) => new Vector3(-v.x, -v.y, -v.z);
        public static Vector3 operator +(Vector3 lhs, Vector3 rhs) => new Vector3(lhs.x + rhs.x, lhs.y + rhs.y, lhs.z + rhs.z);
        public static Vector3 operator -(Vector3 lhs, Vector3 rhs) => new Vector3(lhs.x - rhs.x, lhs.y - rhs.y, lhs.z - rhs.z);
        public static Vector3 operator *(Vector3 lhs, double rhs) => new Vector3(lhs.x * rhs, lhs.y * rhs, lhs.z * rhs);
        public static Vector3 operator *(double lhs, Vector3 rhs) => rhs * lhs;
        /// <summary>
        /// Dividing by zero follows double rules, giving infinities or NaN instead of throwing.
        /// </summary>
        public static Vector3 operator /(Vector3 lhs, double rhs) => new Vector3(lhs.x / rhs, lhs.y / rhs, lhs.z / rhs);

        public override string ToString() => $"({x}, {y}, {z})";
    }
}
