/*
 * Declares NotReadyException and three parameterless subclasses for tick rate, derivative and
 * timer. Callers can catch the base type for any of them, or one subclass for a single case.
 */
using System;

namespace ExponentialIdle.Expressions
{
    public class NotReadyException : Exception
    {
        public NotReadyException()
        {

        }
    }

    public class TickRateNotReadyException : NotReadyException
    {
        public TickRateNotReadyException()
        {

        }
    }

    public class DerivativeNotReadyException : NotReadyException
    {
        public DerivativeNotReadyException()
        {

        }
    }

    public class TimerNotReadyException : NotReadyException
    {
        public TimerNotReadyException()
        {

        }
    }
}
