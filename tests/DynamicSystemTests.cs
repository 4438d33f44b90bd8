/*
 * Checks the two integrators and three attractors. A linear test system pins the exact result of
 * one Euler step and one midpoint step. One Euler step of LorenzSystem pins its derivatives and
 * its step. Long midpoint runs from each attractor's default state are compared with the box its
 * GetStatistics reports. Integrate takes the state by ref and replaces it with the state one step
 * later.
 */
using System;
using ExponentialIdle;
using Xunit;

namespace ExponentialIdle.Tests
{
    public class DynamicSystemTests
    {
        // x' = x: one step of dt multiplies x by 1 + dt (Euler) or 1 + dt + dt²/2 (midpoint).
        class Growth : IDynamicSystem
        {
            /// <summary>
            /// With dt 0.1 and x' = x, Euler turns y = 2 into 2 + 0.1 × 2 = 2.2. Midpoint first
            /// reaches 1.05 at the half step, so x = 1 becomes 1 + 0.1 × 1.05 = 1.105.
            /// </summary>
            public double GetDT() => 0.1;
            public Vector3 GetDefaultState() => new Vector3(1, 2, 3);
            public Vector3 Swizzle(Vector3 state) => state;
            /// <summary>
            /// The statistics are all zero here; in this document only the attractor test reads
            /// statistics.
            /// </summary>
            public void GetStatistics(out Vector3 average, out Vector3 min, out Vector3 max) { average = min = max = Vector3.Zero; }
            public void ComputeDerivatives(double x, double y, double z, out double dx, out double dy, out double dz) { dx = x; dy = y; dz = z; }
        }

        [Fact]
        public void EulerTakesOneSlopeMidpointTheHalfStepSlope()
        {
            var state = new Vector3(1, 2, 3);
            new ExplicitEulerIntegrator().Integrate(ref state, new Growth());
            Assert.Equal(2.2, state.y, 12);

            state = new Vector3(1, 2, 3);
            new ExplicitMidpointIntegrator().Integrate(ref state, new Growth());
            Assert.Equal(1.105, state.x, 12);
            // Every component scales by the same 1.105, so z = 3 becomes 3.315.
            Assert.Equal(3 * 1.105, state.z, 12);
        }

        [Fact]
        public void LorenzStepUsesItsCoefficientsAndStep()
        {
            var state = new Vector3(1, 1, 1);
            // From (1, 1, 1), the expected values amount to a step of 0.02 with derivatives 0, 26
            // and 1 − 8/3.
            new ExplicitEulerIntegrator().Integrate(ref state, new LorenzSystem());
            Assert.Equal(1, state.x, 12);
            Assert.Equal(1 + 0.02 * 26, state.y, 12);
            Assert.Equal(1 + 0.02 * (1 - 8.0 / 3.0), state.z, 12);
            // Swizzle moves the z component into the y slot.
            Assert.Equal(new Vector3(1, 2, 3).z, new LorenzSystem().Swizzle(new Vector3(1, 2, 3)).y);
        }

        [Fact]
        public void AttractorsCoverTheirStatedRanges()
        {
            var integrator = new ExplicitMidpointIntegrator();
            foreach (IDynamicSystem system in new IDynamicSystem[] { new LorenzSystem(), new ChenAttractor(), new RosslerAttractor() })
            {
                var name = system.GetType().Name;
                system.GetStatistics(out _, out var min, out var max);
                var state = system.GetDefaultState();
                Vector3 seenMin = state, seenMax = state;
                // Starts from the default state; seenMin and seenMax keep the componentwise
                // extremes of every state visited over 20000 midpoint steps.
                for (int i = 0; i < 20000; i++)
                {
                    integrator.Integrate(ref state, system);
                    seenMin = seenMin.Min(state);
                    seenMax = seenMax.Max(state);
                }
                // Inside the stated box (10% slack) and spread over most of it.
                var slack = (max - min) * 0.1;
                Assert.True((seenMin - (min - slack)).MinComponent >= 0, name);
                Assert.True(((max + slack) - seenMax).MinComponent >= 0, name);
                // MinComponent ≥ 0 makes each check hold on every axis. The last check needs the
                // visited span to reach 60% of the stated width; for example, a stated width of 40
                // needs a span of 24.
                Assert.True(((seenMax - seenMin) - (max - min) * 0.6).MinComponent >= 0, name);
            }
        }
    }
}
