namespace ExponentialIdle.Js
{
    /// <inheritdoc/>
    public class ExponentialCostProxy : CostProxy
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExponentialCostProxy"/> class.
        /// </summary>
        /// <param name="initialCost">The initial cost.</param>
        /// <param name="progress">The progress.</param>
        public ExponentialCostProxy(double initialCost, double progress) : this(new BigNumberProxy(initialCost), new BigNumberProxy(progress))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExponentialCostProxy"/> class.
        /// </summary>
        /// <param name="initialCost">The initial cost.</param>
        /// <param name="progress">The progress.</param>
        public ExponentialCostProxy(double initialCost, BigNumberProxy progress) : this(new BigNumberProxy(initialCost), progress)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExponentialCostProxy"/> class.
        /// </summary>
        /// <param name="initialCost">The initial cost.</param>
        /// <param name="progress">The progress.</param>
        public ExponentialCostProxy(BigNumberProxy initialCost, double progress) : this(initialCost, new BigNumberProxy(progress))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExponentialCostProxy"/> class.
        /// </summary>
        /// <param name="initialCost">The initial cost.</param>
        /// <param name="progress">The progress.</param>
        public ExponentialCostProxy(BigNumberProxy initialCost, BigNumberProxy progress) : base(GetCostModel(initialCost, progress))
        {
        }



        /// <summary>
        /// Gets the cost model.
        /// </summary>
        /// <param name="initialCost">The initial cost.</param>
        /// <param name="progress">The progress.</param>
        /// <returns>
        /// An instance implementing <see cref="ICostModel" />.
        /// </returns>
        private static ICostModel GetCostModel(BigNumberProxy initialCost, BigNumberProxy progress)
        {
            // Both arguments are checked before either is converted, so a null reaches
            // ExceptionHelper.Throw with a named message instead of failing inside ToBigNumber.
            if (initialCost is null)
            {
                ExceptionHelper.Throw("'initialCost' cannot be null.");
            }

            if (progress is null)
            {
                ExceptionHelper.Throw("'progress' cannot be null.");
            }

            // Zero passes both sign checks: a zero initial cost or a zero progress is accepted and
            // still builds a model.
            if (initialCost < BigNumberProxy.ZERO)
            {
                ExceptionHelper.Throw("'initialCost' must be greater or equal to zero.");
            }

            // Only negative progress is refused; values between zero and one are let through
            // unchanged.
            if (progress < BigNumberProxy.ZERO)
            {
                ExceptionHelper.Throw("'progress' must be greater or equal to zero.");
            }

            // The model receives plain BigNumber values taken from the proxies, so each
            // constructor overload, whether given doubles or proxies, ends up here and goes
            // through the same checks.
            return new ExponentialCostModel(initialCost.ToBigNumber(), progress.ToBigNumber());
        }

    }
}
