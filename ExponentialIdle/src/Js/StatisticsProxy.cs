/*
 * Presents game statistics to scripts as read-only properties. Each getter reads the live value at
 * call time: prestigeF comes from the function's cumulative value and every other getter reads
 * Statistics. Every setter calls ExceptionHelper.ThrowErrorPropertyModified instead of storing
 * anything. Big-number values are wrapped in a new BigNumberProxy on every read.
 */
namespace ExponentialIdle.Js;

public class StatisticsProxy
{
    private Function _function;
    private Statistics _statistics;

    /// <summary>
    /// Only references are kept, so getters read the current values at each call.
    /// </summary>
    internal StatisticsProxy(Function function, Statistics statistics)
    {
        _function = function;
        _statistics = statistics;
    }

    public long equationTapCount
    {
        get => _statistics.EquationTapCount;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public long tickCount
    {
        get => _statistics.TickCount;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public long prestigeCount
    {
        get => _statistics.PrestigeCount;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public long supremacyCount
    {
        get => _statistics.SupremacyCount;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public long graduationCount
    {
        get => _statistics.GraduationCount;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    /// <summary>
    /// The timeSince and duration properties map to the RealElapsed and DurationOfLast members of
    /// Statistics.
    /// </summary>
    public double timeSinceLastPrestige
    {
        get => _statistics.RealElapsedTimeSinceLastPrestige;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public double timeSinceLastSupremacy
    {
        get => _statistics.RealElapsedTimeSinceLastSupremacy;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public double timeSinceLastGraduation
    {
        get => _statistics.RealElapsedTimeSinceLastGraduation;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public double durationOfLastPrestige
    {
        get => _statistics.DurationOfLastPrestige;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public double durationOfLastSupremacy
    {
        get => _statistics.DurationOfLastSupremacy;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public double onlineTime
    {
        get => _statistics.RealElapsedOnlineTime;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public double gameTime
    {
        get => _statistics.RealElapsedGameTime;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public BigNumberProxy lifetimeF
    {
        get => new BigNumberProxy(_statistics.LifetimeCumulativeFunctionValue);
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public BigNumberProxy graduationF
    {
        get => new BigNumberProxy(_statistics.GraduationCumulativeFunctionValue);
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public BigNumberProxy supremacyF
    {
        get => new BigNumberProxy(_statistics.SupremacyCumulativeFunctionValue);
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public BigNumberProxy prestigeF
    {
        // Unlike the other cumulative values, this one is read from the Function passed to the
        // constructor, not from Statistics.
        get => new BigNumberProxy(_function.CumulativeValue);
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }
    
    public BigNumberProxy previousB
    {
        get => new BigNumberProxy(_statistics.PreviousB);
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public BigNumberProxy maxDt
    {
        // Reads MaxBaseDt, the same value ServiceCreator multiplies by the time delta multipliers
        // when computing minigame rewards.
        get => new BigNumberProxy(_statistics.MaxBaseDt);
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    /// <summary>
    /// The script name rewardCount reads the ad-watched counter.
    /// </summary>
    public long rewardCount
    {
        get => _statistics.AdWatchedCount;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }
}
