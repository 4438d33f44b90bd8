/*
 * Two single-step integrators that advance a state in place by one GetDT step of an
 * IDynamicSystem; explicit Euler evaluates the derivatives once per step and midpoint twice.
 */
namespace ExponentialIdle
{
    public class ExplicitEulerIntegrator : IDynamicSystemIntegrator
    {
        public void Integrate(ref Vector3 state, IDynamicSystem system)
        {
            var dt = system.GetDT();
            system.ComputeDerivatives(state.x, state.y, state.z, out var du, out var dv, out var dw);
            state.x += du * dt;
            state.y += dv * dt;
            state.z += dw * dt;
        }
    }

    public class ExplicitMidpointIntegrator : IDynamicSystemIntegrator
    {
        public void Integrate(ref Vector3 state, IDynamicSystem system)
        {
            var dt = system.GetDT();
            system.ComputeDerivatives(state.x, state.y, state.z, out var du, out var dv, out var dw);
            // The slope is re-evaluated half a step ahead and then applied over the full dt from
            // the untouched start state, so state must not change before the second call.
            var h = dt * 0.5;
            var x = state.x + h * du;
            var y = state.y + h * dv;
            var z = state.z + h * dw;
            system.ComputeDerivatives(x, y, z, out du, out dv, out dw);
            state.x += du * dt;
            state.y += dv * dt;
            state.z += dw * dt;
        }
    }
}
