/*
 * Exposes a variable to scripts as an upgrade proxy and adds a power property that can only be
 * read.
 */
using ExponentialIdle.Controller;

namespace ExponentialIdle.Js
{
    public class VariableProxy : UpgradeProxy
    {
        private Variables _variables;
        private Variable _variable;

        internal VariableProxy(Services services, Variables variables, Variable variable, bool areActionsAllowed, bool canModifyProperties)
            : base(services, variable, UpgradeType.Other, areActionsAllowed, canModifyProperties)
        {
            _variables = variables;
            _variable = variable;
        }

        public double power
        {
            get { return _variables.GetPowerOf(_variable); }
            // Any attempt by a script to assign power raises an error through ExceptionHelper.
            set { ExceptionHelper.ThrowErrorPropertyModified(); }
        }
    }
}
