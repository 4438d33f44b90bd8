/*
 * An IDynamicSystem for the integrators: the Lorenz equations (sigma 10, rho 28, beta 8/3) with a
 * 0.02 step, and output reordered to (y, z, x).
 */
namespace ExponentialIdle
{
    public class LorenzSystem : IDynamicSystem
    {
        public double GetDT() => 0.02;
        public Vector3 GetDefaultState() => new Vector3(-6, -8, 26);

        public Vector3 Swizzle(Vector3 state) => new Vector3(state.y, state.z, state.x);

        /// <summary>
        /// The bounds are fixed constants, not values measured from a run.
        /// </summary>
        public void GetStatistics(out Vector3 average, out Vector3 min, out Vector3 max)
        {
            average = new Vector3(0, 0, 24.5);
            min = new Vector3(-20, -27, 1);
            max = new Vector3(20, 27, 48);
        }

        public void ComputeDerivatives(double x, double y, double z, out double dx, out double dy, out double dz)
        {
            dx = 10 * (y - x);
            dy = x * (28 - z) - y;
            dz = x * y - 8d * z / 3d;
        }
    }
}
