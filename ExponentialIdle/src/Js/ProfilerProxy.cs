/*
 * Times script callbacks and keeps running statistics of their durations in seconds. exec measures
 * one call and passes the duration to Add. Add updates the minimum, maximum, latest value and
 * count, plus a streaming mean and squared-deviation sum. The public properties only read these
 * values and reject writes.
 */
using System;
using System.Diagnostics;

namespace ExponentialIdle.Js;

public class ProfilerProxy
{
    private Services _services;
    private Stopwatch _watch = new Stopwatch();
    private string _name;
    private double _mean = 0d;
    private double _min = 0d;
    private double _max = 0d;
    private double _m2 = 0d;
    private double _latest = 0d;
    private double _count = 0d;

    internal ProfilerProxy(Services services, string name)
    {
        _services = services;
        _name = name;
    }

    public string name
    {
        get => _name;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public double mean
    {
        get => _mean;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }
    
    public double min
    {
        get => _min;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public double max
    {
        get => _max;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public double variance
    {
        // Sample variance divides by count minus one, so it stays 0 until there are two samples.
        get => _count >= 2 ? _m2 / (_count - 1) : 0d;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }
    
    public double stddev
    {
        get => Math.Sqrt(variance);
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }
    
    public double latest
    {
        get => _latest;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public double count
    {
        get => _count;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public void exec(Action action)
    {
        _watch.Restart();
        try
        {
            action();
        }
        catch (Exception ex)
        {
            // An exception from the callback is handed to the script context instead of
            // propagating, and the duration is still recorded.
            _services.Context.SetErrorException(ex);
        }
        _watch.Stop();

        // Elapsed ticks divided by ticks per second gives seconds.
        Add((double) _watch.ElapsedTicks / Stopwatch.Frequency);
    }

    private void Add(double value)
    {
        // The first sample seeds min and max, since their initial 0 would otherwise take part in
        // the comparison.
        if (_count == 0)
        {
            _min = value;
            _max = value;
        }
        else
        {
            _min = Math.Min(_min, value);
            _max = Math.Max(_max, value);
        }

        _latest = value;
        _count += 1;
        
        // Welford's update. For samples 1 then 3, the second call gives delta 2, mean 2, delta2 1
        // and _m2 2, so variance is 2 and stddev is about 1.414.
        var delta = value - _mean;
        _mean += delta / _count;
        var delta2 = value - _mean;
        _m2 += delta * delta2;
    }
}
