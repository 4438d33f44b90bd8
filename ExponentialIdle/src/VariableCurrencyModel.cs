/*
 * Exposes a variable's level as an additive currency value; assigning Value lowers the variable's
 * BoughtLevel by the assigned amount.
 */
namespace ExponentialIdle
{
	public class VariableCurrencyModel : AdditiveCurrencyModel
	{
        private Variable _variable;

        /// <summary>
        /// The setter converts the value to a long and then to an int, and subtracts it rather than
        /// storing it.
        /// </summary>
        public override BigNumber Value { get => BigNumber.From(_variable.Level); set => _variable.BoughtLevel -= (int)value.ToLong(); }

        public VariableCurrencyModel(Variable variable) : base(variable.Letter, variable.Letter,  typeof(VariableCurrencyModel).Name, false, 0, 1)
		{
            _variable = variable;
        }
	}
}
