/*
 * Raises errors that scripts can see: every helper throws a Jint JavaScriptException whose value
 * is the message as a JavaScript string.
 */
using System;
using Jint.Native;
using Jint.Runtime;

namespace ExponentialIdle.Js
{
    public static class ExceptionHelper
    {
        public static void ThrowErrorPropertyModified()
        {
            Throw("This property cannot be modified.");
        }

        public static void ThrowErrorActionNotAllowed()
        {
            Throw("Actions are not allowed on this object.");
        }

        public static void ThrowDoubleInfinityDetected()
        {
            Throw("Double precision floating point 'Infinity' encountered.");
        }

        public static void ThrowDoubleNaNDetected()
        {
            Throw("Double precision floating point NaN (Not a Number) encountered.");
        }

        /// <summary>
        /// Never returns normally, so callers that must yield a value still need a return after
        /// calling it.
        /// </summary>
        public static void Throw(string message)
        {
            throw new JavaScriptException((JsValue)message);
        }
    }
}
