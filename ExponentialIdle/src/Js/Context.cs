using System;
using System.Reflection;
using System.Threading;
using Acornima;
using Acornima.Ast;
using Jint;
using Jint.Native;
using Jint.Runtime;
using Jint.Runtime.Interop;

namespace ExponentialIdle.Js;

/// <summary>
/// One script engine per custom theory. The engine is not thread-safe: callers go through the
/// game thread. Script errors are kept on the context, and the first one stays in Error; every
/// report is still handed to ErrorReported, whose listener removes repeats.
/// </summary>
public class Context
{
    private readonly Engine _engine;
    private readonly StatementCounter _statementCounter = new StatementCounter();
    private readonly CancellationTokenSource _stop = new CancellationTokenSource();

    public Action<string> MessageLogged;
    public Action<string> ErrorReported;

    public string Error { get; private set; }

    public bool HasError => Error != null;

    public Context()
    {
        // Operator overloading lets scripts use the proxies' C# operators, e.g. BigNumber * 2.
        // The recursion limit turns a runaway recursion into a script error instead of a stack
        // overflow of the game thread.
        _engine = new Engine(options =>
        {
            options.Interop.AllowOperatorOverloading = true;
            // Static fields, such as the built-in images of ImageSource, are read like properties.
            options.Interop.ObjectWrapperReportedFieldBindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static;
            options.CatchClrExceptions();
            options.LimitRecursion(500);
            options.Constraint(_statementCounter);
            options.CancellationToken(_stop.Token);
        });

        _engine.SetValue("log", (Action<JsValue>)(message => Log(TypeConverter.ToString(message))));
    }

    public void SetValue(string name, object value)
    {
        _engine.SetValue(name, value);
    }

    /// <summary>
    /// Top-level let and const live outside the global object, so a name the global object does
    /// not hold is looked up by evaluating it. A missing name gives undefined.
    /// </summary>
    public JsValue GetValue(string name)
    {
        var value = _engine.GetValue(name);
        if (value.IsUndefined())
        {
            value = _engine.Evaluate($"typeof {name} === 'undefined' ? undefined : {name}");
        }

        return value;
    }

    public JsValue CreateTypeReference(Type type)
    {
        return TypeReference.CreateTypeReference(_engine, type);
    }

    public Prepared<Script> ParseScript(string script)
    {
        return Engine.PrepareScript(script);
    }

    public void Execute(Prepared<Script> script)
    {
        _engine.Execute(in script);
    }

    public JsValue Evaluate(string script)
    {
        return _engine.Evaluate(script);
    }

    /// <summary>
    /// Script exceptions are not caught here; the callers decide how to report them.
    /// </summary>
    public JsValue Invoke(JsValue function, params JsValue[] arguments)
    {
        return _engine.Call(function, arguments);
    }

    public JsValue ToJsValue(object value)
    {
        return JsValue.FromObject(_engine, value);
    }

    public JsValue FromObject(object value)
    {
        return JsValue.FromObject(_engine, value);
    }

    /// <summary>
    /// Statements run by this context since it was created.
    /// </summary>
    public int GetStatementCount()
    {
        return _statementCounter.Count;
    }

    /// <summary>
    /// Stops the running script at its next statement, and every later one: the context is left
    /// with an error, so the theory does not run again until it is restarted.
    /// </summary>
    public void ForceStop()
    {
        _stop.Cancel();
    }

    public void Log(string message)
    {
        MessageLogged?.Invoke(message);
    }

    public void SetError(string error)
    {
        if (!HasError)
        {
            Error = error;
        }

        ErrorReported?.Invoke(error);
    }

    public void SetErrorException(Exception exception)
    {
        SetError(GetErrorMessage(exception));
    }

    /// <summary>
    /// Script errors read "message (line L, column C)", with both counted from 1. An error thrown
    /// outside any script has no position.
    /// </summary>
    public string GetErrorMessage(Exception exception)
    {
        while ((exception is TargetInvocationException || exception is ScriptPreparationException) && exception.InnerException != null)
        {
            exception = exception.InnerException;
        }

        switch (exception)
        {
            case JavaScriptException e when e.Location.Start.Line > 0:
                return $"{e.Message} (line {e.Location.Start.Line}, column {e.Location.Start.Column + 1})";
            case ParseErrorException e:
                return $"{e.Description} (line {e.LineNumber}, column {e.Column + 1})";
            default:
                return exception.Message;
        }
    }

    private class StatementCounter : Constraint
    {
        public int Count;

        public override void Check()
        {
            Count++;
        }

        public override void Reset()
        {
        }
    }
}
