using System;
using System.Collections;
using System.Collections.Generic;
using Jint.Native;

namespace ExponentialIdle.Js;

/// <summary>
/// Names a value's type the way a script sees it, for error messages: numbers are "Number",
/// script functions "Function", and a proxy goes by the name scripts know it under, e.g.
/// "BigNumber" for BigNumberProxy.
/// </summary>
public static class CSharpRepresentation
{
    public static string Get(object value)
    {
        return value == null ? "null" : Get(value.GetType());
    }

    public static string Get(Type type)
    {
        if (type == typeof(double) || type == typeof(float) || type == typeof(int) || type == typeof(long))
            return "Number";
        if (type == typeof(string))
            return "String";
        if (type == typeof(bool))
            return "Boolean";
        if (typeof(Delegate).IsAssignableFrom(type))
            return "Function";
        if (typeof(IDictionary<string, object>).IsAssignableFrom(type))
            return "Object";
        if (type.IsArray || typeof(IList).IsAssignableFrom(type))
            return "Array";
        if (typeof(JsValue).IsAssignableFrom(type))
            return "Object";
        if (type.Name.EndsWith("Proxy"))
            return type.Name.Substring(0, type.Name.Length - "Proxy".Length);

        return type.Name;
    }
}
