/*
 * An IDynamicSystem for the integrators, with a very small 0.00014 step and a Swizzle that keeps
 * the components in their original order.
 */
namespace ExponentialIdle
{
    public class RosslerAttractor : IDynamicSystem
    {
        public double GetDT() => 0.00014;
        public Vector3 GetDefaultState() => new Vector3(-6, 15, 0);

        public Vector3 Swizzle(Vector3 state) => new Vector3(state.x, state.y, state.z);

        public void GetStatistics(out Vector3 average, out Vector3 min, out Vector3 max)
        {
            average = new Vector3(1, -1.5, 8);
            min = new Vector3(-20, -21, 0);
            max = new Vector3(22, 18, 37);
        }

        public void ComputeDerivatives(double x, double y, double z, out double dx, out double dy, out double dz)
        {
            // All derivatives are scaled by 500, so each step advances the unscaled system by 500
            // × 0.00014 = 0.07.
            dx = 500 * (-y - z);
            dy = 500 * (x + 0.1 * y);
            dz = 500 * (0.1 + z * (x - 14));
        }
    }
}
