/*
 * Supplies a three-variable ODE to the integrators, which read GetDT and call ComputeDerivatives
 * each step, along with a start state, a reordering of the output axes and fixed statistics.
 */
namespace ExponentialIdle
{
    public class ChenAttractor : IDynamicSystem
    {
        public double GetDT() => 0.002;
        public Vector3 GetDefaultState() => new Vector3(-10.6, -4.4, 28.6);

        public Vector3 Swizzle(Vector3 state) => new Vector3(state.y, state.z, state.x);

        /// <summary>
        /// Returns fixed constants rather than values measured from a run.
        /// </summary>
        public void GetStatistics(out Vector3 average, out Vector3 min, out Vector3 max)
        {
            average = new Vector3(0.5, 1, 20.5);
            min = new Vector3(-23, -25, 1d);
            max = new Vector3(24, 27, 40);
        }

        public void ComputeDerivatives(double x, double y, double z, out double dx, out double dy, out double dz)
        {
            // Each derivative is scaled by 10, so a 0.002 step advances the unscaled system by
            // 0.02.
            dx = 10 * (40 * (y - x));
            dy = 10 * (-12 * x - x * z + 28 * y);
            dz = 10 * (x * y - 3 * z);
        }
    }
}
