/*
 * Moves a stack of function layers forward by one time step, then grows the function value
 * exponentially. Each layer takes a Taylor-style step from the layers below it, and the variables'
 * composed value feeds the bottom layer. The top layer's new value, or the variable value when
 * there are no layers, is then combined with research, theory and custom theory factors, B and
 * ExtraMultiplier. Time dampening, based on the time since the last prestige, can soften this
 * exponent.
 */
using System.Collections.Generic;
using System.Linq;

namespace ExponentialIdle.Controller
{
    public class FunctionIntegrator
    {
        private readonly Function _function;
        private readonly Researches _researches;
        private readonly Statistics _statistics;
        private readonly Theories _theories;
        private readonly CustomTheories _customTheories;
        private readonly Variables _variables;

        public bool TimeDampening { get; set; } = true;
        public BigNumber ExtraMultiplier { get; set; } = BigNumber.One;

        public FunctionIntegrator(Function function, Researches researches, Statistics statistics, Theories theories, CustomTheories customTheories, Variables variables)
        {
            _function = function;
            _researches = researches;
            _statistics = statistics;
            _theories = theories;
            _customTheories = customTheories;
            _variables = variables;
        }

        public void Integrate(BigNumber deltaTime)
        {
            BigNumber debt = _variables.ComposeAll();

            // Factorials on the fly via multiplication
            List<BigNumber> deltaTimes = new List<BigNumber>();
            BigNumber currentDivisor = BigNumber.One;
            BigNumber currentDivisorNew = BigNumber.One;
            for (int i = 1; i <= _function.ActiveLayerCount; ++i)
            {
                // deltaTimes[k] ends up as dt^(k+1)/(k+1)!. The terms run dt, dt^2/2, dt^3/6, with
                // the running factorial growing by i+1 each pass.
                deltaTimes.Add(deltaTime.Pow(currentDivisorNew) / currentDivisor);
                currentDivisorNew = BigNumber.From(i + 1);
                currentDivisor *= currentDivisorNew;
            }

            // Walk diagonal backwards, distribute value from bottom to top
            for (int layerIndex = _function.ActiveLayerCount - 1; layerIndex >= 0; --layerIndex)
            {
                for (int prevIndex = layerIndex - 1; prevIndex >= -1; --prevIndex)
                {
                    // Layer L gains the value of layer p times dt^(L-p)/(L-p)!. The variable value
                    // counts as layer -1.
                    BigNumber coefficient = (prevIndex == -1 ? debt : _function.Layers[prevIndex].Value) * deltaTimes[layerIndex - prevIndex - 1];
                    _function.Layers[layerIndex].Value += coefficient;
                }
            }

            if (_function.ActiveLayerCount > 0)
            {
                debt = _function.Layers[_function.ActiveLayerCount - 1].Value;
            }

            // Adjustments
            BigNumber phi = _researches.ComposeAllPhi();
            BigNumber tau = _theories.ComposeAllTau();
            BigNumber ctau = _customTheories.ComposeAllTau();
            // The exponent is linear in deltaTime, so the function value is multiplied by e raised
            // to that exponent after dampening.
            BigNumber mult = BigNumber.E.Pow(TimeDampen(_function.B * debt * phi * tau * ctau * ExtraMultiplier * deltaTime));
            _function.Value *= mult;
            _function.CumulativeValue *= mult;
        }

        private BigNumber TimeDampen(BigNumber value)
        {
            if (!TimeDampening)
            {
                return value;
            }
            
            double a = _statistics.ElapsedTimeSinceLastPrestige / 50.0;
            double minRatio = 0.5;
            // This works out to the logistic 1/(1+e^-a). It is 0.5 when no time has passed since
            // the prestige and approaches 1 as time grows.
            BigNumber dilation = BigNumber.From((1.0 - minRatio) * 2.0 * (1.0 / (1.0 + System.Math.Pow(System.Math.E, -a)) - 0.5) + minRatio);
            // Example: with dilation 0.5 a value of 3 becomes 4^0.5 - 1 = 1, while 0 stays 0.
            return (value + BigNumber.One).Pow(dilation) - BigNumber.One;
        }
    }
}
