/*
 * Updates a Vector3 state in place through ref, given an IDynamicSystem.
 */
namespace ExponentialIdle
{
    public interface IDynamicSystemIntegrator
    {
        void Integrate(ref Vector3 state, IDynamicSystem system);
    }
}
