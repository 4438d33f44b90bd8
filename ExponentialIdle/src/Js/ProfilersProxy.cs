/*
 * Hands out named profilers to scripts, creating each one on first request. Later requests for the
 * same name return the same instance, so its statistics keep accumulating across calls. exec is
 * shorthand for looking a profiler up and timing an action with it.
 */
using System;
using System.Collections.Generic;

namespace ExponentialIdle.Js;

public class ProfilersProxy
{
    Services _services;
    private Dictionary<string, ProfilerProxy> _profilers = new Dictionary<string, ProfilerProxy>();

    internal ProfilersProxy(Services services)
    {
        _services = services;
    }

    public ProfilerProxy get(string name)
    {
        AssertionHelper.AssertNotNull(nameof(name), name);

        if (_profilers.TryGetValue(name, out var profiler))
            return profiler;

        var newProfiler = new ProfilerProxy(_services, name);
        _profilers.Add(name, newProfiler);
        return newProfiler;
    }

    public void exec(string name, Action action)
    {
        // The action is checked here; the name is checked inside get.
        AssertionHelper.AssertNotNull(nameof(action), action);

        get(name).exec(action);
    }

    public int statementCount =>
        _services.Context.GetStatementCount();
}
