/*
 * Forwards calls to TheoryUtils after checking their arguments, and reports bad input through
 * ExceptionHelper instead of passing it on.
 */
namespace ExponentialIdle.Js
{
    public static class TheoryUtilsProxy
    {
        public static string getMath(string value)
        {
            // Only null is rejected; an empty string is passed on.
            AssertString(value, "value");
            return TheoryUtils.GetMath(value);
        }

        public static string getMathTo(string valueLeft, string valueRight)
        {
            AssertString(valueLeft, "valueLeft");
            AssertString(valueRight, "valueRight");
            return TheoryUtils.GetMathTo(valueLeft, valueRight);
        }

        public static BigNumberProxy getStepwisePowerSum(int level, double basePower, int stepLength, int offset)
        {
            // basePower must exceed 1 and stepLength must be at least 1. level and offset are not
            // checked, and the result comes back wrapped in a BigNumberProxy.
            if (basePower <= 1) ExceptionHelper.Throw($"'basePower' must be greater than 1.");
            if (stepLength <= 0) ExceptionHelper.Throw($"'stepLength' must be greater or equal to 1.");
            return new BigNumberProxy(TheoryUtils.GetStepwisePowerSum(level, basePower, stepLength, offset));
        }

        private static void AssertString(string parameter, string name)
        {
            if (parameter == null)
            {
                ExceptionHelper.Throw($"'{name}' cannot be null.");
            }
        }
    }
}
