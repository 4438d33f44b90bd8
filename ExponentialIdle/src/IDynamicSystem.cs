/*
 * Describes a three-variable system: time step, default state and derivatives that an integrator
 * reads to advance a Vector3.
 */
namespace ExponentialIdle
{
    public interface IDynamicSystem
    {
        double GetDT();
        Vector3 GetDefaultState();
        Vector3 Swizzle(Vector3 state);

        void GetStatistics(out Vector3 average, out Vector3 min, out Vector3 max);
        void ComputeDerivatives(double x, double y, double z, out double dx, out double dy, out double dz);
    }
}
