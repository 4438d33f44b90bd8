/*
 * Runs the game clock on one dedicated thread. Three thread-pool timers each increment an atomic
 * counter and release a semaphore. The game thread wakes, drains the counters and runs ticks,
 * unlockable checks and automation, each under one shared lock. Other threads run code under the
 * same lock with SynchronizeWithGameThread. CatchUp replays an offline interval slice by slice on
 * the calling thread, calling DoTick, DoAutomation and DoUnlockables directly. Start, Pause and
 * Dispose switch the timers on and off and end the thread loop.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using ExponentialIdle.Common;

namespace ExponentialIdle.Controller
{
  public class TimeUpdater : IDisposable
  {
    /// <summary>
    /// Matches the 100 ms tick period set in Start. DoTick divides tick counts by it to get
    /// seconds, so 3 ticks at TimeScale 1 give 0.3 s.
    /// </summary>
    public const int TicksPerSecond = 10;

    private readonly Achievements _achievements;
    private readonly Automation _automation;
    private readonly BuyAmounts _buyAmounts;
    private readonly Buyer _buyer;
    private readonly Function _function;
    private readonly FunctionIntegrator _functionIntegrator;
    private readonly Prestige _prestige;
    private readonly Rewards _rewards;
    private readonly Session _session;
    private readonly StarManager _starManager;
    private readonly Statistics _statistics;
    private readonly Story _story;
    private readonly Theories _theories;
    private readonly CustomTheories _customTheories;
    private readonly Time _time;
    private readonly Upgrades _upgrades;
    private readonly Variables _variables;

    /// <summary>
    /// Set by Start and cleared by Pause. OnAutomationPropertyChanged checks it so that a Rate
    /// change does not restart automation while paused.
    /// </summary>
    private bool _active;
    private readonly Thread _gameThread;
    /// <summary>
    /// Starts at 0 with no practical cap, so each timer release wakes the loop once. A wake that
    /// finds the counters already drained does no work.
    /// </summary>
    private readonly Semaphore _gameThreadSemaphore;
    private readonly Timer _tickTimer;
    private readonly Timer _unlockablesTimer;
    private readonly Timer _automationTimer;
    private int _scheduledTaps;
    /// <summary>
    /// These counters collect requests between wakes, so several timer firings collapse into one
    /// batch, such as a DoTick with ticks = 3.
    /// </summary>
    private int _scheduledTicks;
    private int _scheduledUnlockables;
    private int _scheduledAutomation;
    /// <summary>
    /// Set by Dispose just before it releases the semaphore, and checked after every wake.
    /// </summary>
    private bool _disposeRequested;

    /// <summary>
    /// Raised on the game thread while _mutex is still held, after each tick batch.
    /// </summary>
    public Action TickCompleted { get; set; }
    public double TimeScale { get; set; } = 1;

    /// <summary>
    /// The single lock that guards all game-state work, whether done by the game thread, CatchUp or
    /// the SynchronizeWithGameThread callers.
    /// </summary>
    private object _mutex = new object();

    public TimeUpdater(
      Achievements achievements,
      Automation automation,
      BuyAmounts buyAmounts,
      Buyer buyer,
      Function function,
      FunctionIntegrator functionIntegrator,
      Prestige prestige,
      Rewards rewards,
      Session session,
      StarManager starManager,
      Statistics statistics,
      Story story,
      Theories theories,
      CustomTheories customTheories,
      Time time,
      Upgrades upgrades,
      Variables variables)
    {
      _achievements = achievements;
      _automation = automation;
      _buyAmounts = buyAmounts;
      _buyer = buyer;
      _function = function;
      _functionIntegrator = functionIntegrator;
      _prestige = prestige;
      _rewards = rewards;
      _session = session;
      _starManager = starManager;
      _statistics = statistics;
      _story = story;
      _theories = theories;
      _customTheories = customTheories;
      _time = time;
      _upgrades = upgrades;
      _variables = variables;

      // The thread starts at once, but every timer is created disabled, so no work is scheduled
      // until Start.
      _gameThread = new Thread(GameThread);
      _gameThreadSemaphore = new Semaphore(0, int.MaxValue);
      _tickTimer = new Timer(OnTickTimer, null, Timeout.Infinite, Timeout.Infinite);
      _unlockablesTimer = new Timer(OnUnlockablesTimer, null, Timeout.Infinite, Timeout.Infinite);
      _automationTimer = new Timer(OnAutomationTimer, null, Timeout.Infinite, Timeout.Infinite);
      _gameThread.Start();

      _automation.PropertyChanged += OnAutomationPropertyChanged;
    }

    public void Start()
    {
      _active = true;
      // Ticks begin immediately every 100 ms, unlockables after 15 ms then every second, and
      // automation after 30 ms then every Rate milliseconds.
      _tickTimer.Change(0, 100);
      _unlockablesTimer.Change(15, 1000);
      _automationTimer.Change(30, _automation.Rate);
    }

    public void Pause()
    {
      // Only the timers stop. Counts already scheduled are still drained by the game thread.
      _active = false;
      _tickTimer.Change(Timeout.Infinite, Timeout.Infinite);
      _unlockablesTimer.Change(Timeout.Infinite, Timeout.Infinite);
      _automationTimer.Change(Timeout.Infinite, Timeout.Infinite);
    }

    public void ScheduleTap()
    {
      // Does not release the semaphore, so taps are processed at the next wake, normally the next
      // tick timer firing.
      _scheduledTaps++;
    }

    public void SynchronizeWithGameThread(Action action)
    {
      lock (_mutex)
        action();
    }

    public T SynchronizeWithGameThread<T>(Func<T> function)
    {
      lock (_mutex)
        return function();
    }

    /// <summary>
    /// Releases _mutex only if the current thread holds it, runs the action, then re-enters in
    /// finally even if the action throws. Monitor.Exit drops just one level, so a recursively
    /// entered lock stays held during the action.
    /// </summary>
    public void AntiSynchronizeWithGameThread(Action action)
    {
      if (!Monitor.IsEntered(_mutex))
      {
        action();
        return;
      }
      Monitor.Exit(_mutex);
      try { action(); }
      finally { Monitor.Enter(_mutex); }
    }

    private void GameThread()
    {
      Culture.SetThreadDefaultCulture();
      // WaitOne without a timeout returns true once signaled, so the loop ends only through the
      // dispose check.
      while (_gameThreadSemaphore.WaitOne())
      {
        if (_disposeRequested)
          break;

        // Each Exchange reads and zeroes a counter atomically. Increments that arrive after the
        // exchange are kept for the next wake.
        var taps = Interlocked.Exchange(ref _scheduledTaps, 0);
        var ticks = Interlocked.Exchange(ref _scheduledTicks, 0);
        var unlockables = Interlocked.Exchange(ref _scheduledUnlockables, 0);
        var automation = Interlocked.Exchange(ref _scheduledAutomation, 0);

        // A batch with taps but no ticks still calls DoTick with ticks = 0. That adds the tap
        // delta but skips expression updates and acceleration.
        if (ticks > 0 || taps > 0)
        {
          lock (_mutex)
          {
            DoTick(ticks, taps, TickOrigin.Tick);
            TickCompleted?.Invoke();
          }
        }

        if (unlockables > 0)
        {
          // Each phase takes the lock separately, so other threads can get in between the tick,
          // unlockables and automation phases.
          lock (_mutex)
            DoUnlockables();
        }

        if (automation > 0)
        {
          lock (_mutex)
            DoAutomation();
        }
      }
    }

    private void OnTickTimer(object state)
    {
      Interlocked.Increment(ref _scheduledTicks);
      _gameThreadSemaphore.Release();
    }

    private void OnUnlockablesTimer(object state)
    {
      Interlocked.Increment(ref _scheduledUnlockables);
      _gameThreadSemaphore.Release();
    }

    private void OnAutomationTimer(object state)
    {
      Interlocked.Increment(ref _scheduledAutomation);
      _gameThreadSemaphore.Release();
    }

    private void OnAutomationPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Restarts with due time 0, so automation runs immediately and then at the new Rate.
      if (e.PropertyName == nameof(Automation.Rate) && _active)
        _automationTimer.Change(0, _automation.Rate);
    }

    // must be called only by time updater
    public void DoTick(double ticks, int taps, TickOrigin origin)
    {
      // Elapsed seconds for this batch. For example, TimeScale 2 and ticks 5 give 2 × 5 / 10 = 1.0
      // s.
      var elapsedTime = TimeScale * ticks / TicksPerSecond;

      // check if the function value is within range
      if (!_prestige.IsInfinite(_function.Value))
      {
        var deltaIntegral = _time.EffectiveDelta * BigNumber.From(elapsedTime);

        // Each tap adds DeltaMultipliers on top of the passive gain.
        var totalDelta = deltaIntegral + _time.DeltaMultipliers * BigNumber.From(taps);

        // The gain measured in units of Delta. If EffectiveDelta is twice Delta, 1 s yields 2,
        // which feeds ElapsedTimeSinceLastPrestige.
        var effectiveDeltaTime = (deltaIntegral / _time.Delta).ToDouble();

        /* add game effects only if the player had started playing. This prevents
         * the game from leaping forward in Theory mode. */
        if (_statistics.PrestigeCount > 0 || _variables.VariableList[0].Level > 0)
      {
          _statistics.RealElapsedTimeSinceLastPrestige += elapsedTime;
          _statistics.RealElapsedTimeSinceLastSupremacy += elapsedTime;
          _statistics.RealElapsedTimeSinceLastGraduation += elapsedTime;
          _statistics.RealElapsedGameTime += elapsedTime;

          _statistics.ElapsedTimeSinceLastPrestige += effectiveDeltaTime;

          _statistics.MaxBaseDt = _time.BaseDelta.Max(_statistics.MaxBaseDt);

          // Idle ticks from CatchUp count toward real elapsed time but not toward online time.
          if (origin != TickOrigin.Idle)
            _statistics.RealElapsedOnlineTime += elapsedTime;

          _functionIntegrator.Integrate(totalDelta);

          _time.Value += totalDelta;

          _starManager.TryAcquireStar(elapsedTime, _time.EffectiveDelta.ToDouble(), origin);
          // The cast truncates, so fractional tick counts from CatchUp, such as 12.5, add 12.
          _statistics.TickCount += (int)ticks;

          // Theories tick only when real time passed, so a tap-only batch leaves them unchanged.
          if (elapsedTime > 0)
        {
            // The multiplier is 1, 1.5, or 2.25 when both rewards are active.
            var bonusMultiplier = (_rewards.IsAdRewardActive ? 1.5 : 1) *
                        (_rewards.IsPermRewardActive ? 1.5 : 1);

            _theories.ActiveTheory?.DoTick(elapsedTime, bonusMultiplier);

            var theory = _customTheories.ActiveCustomTheory;

            if (theory != null && !theory.Paused)
              theory.DoTick(elapsedTime, bonusMultiplier);
          }
        }

        // Handle scheduled taps
        if (taps > 0)
          _starManager.TryAcquireStar(taps, 1, TickOrigin.Tap);
          }
      else
      {
        // When the function value is infinite, time does not advance. Only the theory with Id 8
        // keeps ticking, and only at ThirdInfinity; star acquisition is still attempted.
        if (_prestige.Infinity == Prestige.ThirdInfinity &&
          _theories.ActiveTheory is { Id: 8 })
        {
          var bonusMultiplier = (_rewards.IsAdRewardActive ? 1.5 : 1) *
                    (_rewards.IsPermRewardActive ? 1.5 : 1);

          _theories.ActiveTheory?.DoTick(elapsedTime, bonusMultiplier);
        }
        _starManager.TryAcquireStar(elapsedTime, _time.EffectiveDelta.ToDouble(), origin);
      }
      // Taps are counted here so they are recorded in both the finite and the infinite branch.
      _statistics.EquationTapCount += taps;

      // update expressions
      if (ticks > 0)
      {
        // Runs only for batches with ticks, so WouldAutoPrestige and WouldAutoSupremacy read
        // expression results refreshed by time, not by taps.
        UpdateExpressions();
        AdjustAcceleration(elapsedTime);
      }
    }

    private void UpdateExpressions()
    {
      // Automation expressions are evaluated only while enabled and active. The session test
      // expressions are evaluated on every tick.
      if (_automation.PrestigeEnable && _automation.PrestigeActive)
        _automation.PrestigeExpression.Evaluate();

      if (_automation.SupremacyEnable && _automation.SupremacyActive)
        _automation.SupremacyExpression.Evaluate();

      _session.PrestigeTestExpression.Evaluate();
      _session.SupremacyTestExpression.Evaluate();
    }

    public void DoUnlockables()
    {
      _rewards.Update();
      _achievements.TryUnlock();
      _story.TryUnlock();

      // The pattern match skips the call when no active theory is a CustomTheory.
      if (_customTheories.ActiveTheory is CustomTheory theory)
        theory.DoUnlockablesTick();
    }

    public void DoAutomation()
    {
      // Supremacy is checked first, then prestige, then the buyers, which run last on whatever
      // state the resets leave.
      DoAutoSupremacy();
      DoAutoPrestige();
      DoAutoBuyers();
    }

    // must be called only by time updater
    public bool WouldAutoSupremacy()
    {
      // Ratio mode compares the psi ratio with the threshold. Expression mode returns true only
      // for a non-null, nonzero last result, so a missing result means no supremacy.
      if (_automation.SupremacyEnable && _automation.SupremacyActive)
      {
        if (_automation.SupremacyMode == Automation.SupremacyModes.Ratio)
          return _prestige.GetDeltaPsiRatio() > _automation.SupremacyRatio;
        if (_automation.SupremacyMode == Automation.SupremacyModes.MathExpression)
          return _automation.SupremacyExpression.Expression?.LastResult?.IsZero == false;
      }
      return false;
    }

    // must be called only by time updater
    public void DoAutoSupremacy()
    {
      if (WouldAutoSupremacy())
        _prestige.Perform(ResetType.Supremacy);
    }

    // must be called only by time updater
    public bool WouldAutoPrestige()
    {
      // Time mode compares real seconds since the last prestige with PrestigeTime. Ratio and
      // expression modes follow the same rules as supremacy.
      if (_automation.PrestigeEnable && _automation.PrestigeActive)
      {
        if (_automation.PrestigeMode == Automation.PrestigeModes.Ratio)
          return _prestige.GetDeltaBRatio() > _automation.PrestigeRatio;
        if (_automation.PrestigeMode == Automation.PrestigeModes.Time)
          return _statistics.RealElapsedTimeSinceLastPrestige > _automation.PrestigeTime;
        if (_automation.PrestigeMode == Automation.PrestigeModes.MathExpression)
          return _automation.PrestigeExpression.Expression?.LastResult?.IsZero == false;
      }
      return false;
    }

    // must be called only by time updater
    public void DoAutoPrestige()
    {
      if (WouldAutoPrestige())
        _prestige.Perform(ResetType.Prestige);
    }

    // must be called only by time updater
    public void DoAutoBuyers()
    {
      var autoVariable = _automation.VariableAutoBuyer;
      var autoUpgrade = _automation.UpgradeAutoBuyer;
      var theory = _theories.ActiveTheory;
      var customTheory = _customTheories.ActiveCustomTheory;
      var isVariableAutoBuyerEnabled = autoVariable.IsEnabled && autoVariable.IsActive;
      var isUpgradeAutoBuyerEnabled = autoUpgrade.IsEnabled && autoUpgrade.IsActive;
      var isTheoryAutoBuyerEnabled = theory != null && theory.AutoBuyerAvailable && theory.AutoBuyerActive;
      var isCustomTheoryAutoBuyerEnabled = customTheory != null && !customTheory.Paused && customTheory.AutoBuyerAvailable && customTheory.AutoBuyerActive;

      // Nothing is allocated or bought unless at least one buyer is enabled.
      if (isVariableAutoBuyerEnabled || isUpgradeAutoBuyerEnabled || isTheoryAutoBuyerEnabled || isCustomTheoryAutoBuyerEnabled)
      {
        // One copy of the configured amount per item, aligned by index with the buyables passed to
        // BuyAll.
        var variableBuyAmounts = Enumerable.Repeat(_buyAmounts.Variables, _variables.VariableList.Count);
        var upgradeBuyAmounts = Enumerable.Repeat(_buyAmounts.Upgrades, _upgrades.UpgradeList.Count);

        // With both buyers on, variables and then upgrades go into a single BuyAll call, with the
        // amount lists concatenated in the same order.
        if (isVariableAutoBuyerEnabled && isUpgradeAutoBuyerEnabled)
          _buyer.BuyAll(
            _variables.VariableList.Concat<Buyable>(_upgrades.UpgradeList),
            variableBuyAmounts.Concat(upgradeBuyAmounts).ToList());
        else if (isVariableAutoBuyerEnabled)
          _buyer.BuyAll(_variables.VariableList, variableBuyAmounts.ToList());
        else if (isUpgradeAutoBuyerEnabled)
          _buyer.BuyAll(_upgrades.UpgradeList, upgradeBuyAmounts.ToList());

        if (isTheoryAutoBuyerEnabled)
        {
          var theoryBuyAmounts = Enumerable.Repeat(theory.UpgradesBuyAmount, theory.UpgradeList.Count);

          _buyer.BuyAll(theory.UpgradeList, theoryBuyAmounts.ToList());
        }

        if (isCustomTheoryAutoBuyerEnabled)
        {
          var customTheoryBuyAmounts = Enumerable.Repeat(customTheory.UpgradesBuyAmount, customTheory.UpgradeList.Count);

          _buyer.BuyAll(customTheory.UpgradeList, customTheoryBuyAmounts.ToList());
        }
      }
    }

    // must be called only by time updater
    private void AdjustAcceleration(double elapsedTime)
    {
      // Growth shrinks steeply as the multiplier rises: 0.1 per batch at 1, and 0.1 / 256 ≈
      // 0.00039 at 2.
      BigNumber getAcceleration() =>
        BigNumber.From(0.1) / _time.AccelerationMultiplier.Pow(BigNumber.From(8));

      BigNumber getDeceleration()
      {
        // Returns a non-positive step that never takes the multiplier below 1. For example, M =
        // 2.5 with 0.1 s gives 0.03 × 0.1 = 0.003, so the step is −0.003.
        var decelerationCoefficient = _time.AccelerationMultiplier > BigNumber.Three ? 0.04 :
                                _time.AccelerationMultiplier > BigNumber.Two ? 0.03 :
                                0.02;
        return (_time.AccelerationMultiplier - BigNumber.From(decelerationCoefficient * elapsedTime)).Max(BigNumber.One) - _time.AccelerationMultiplier;
      }

      // While enabled, an active multiplier grows. An inactive one first waits out a grace period,
      // then decays.
      if (_time.AccelerationEnabled)
      {
        if (_time.AccelerationActive)
        {
          _time.AccelerationMultiplier += getAcceleration();
          _time.AccelerationGracePeriod = 0;
        }
        else if (_time.AccelerationGracePeriod < _time.AccelerationMaxGracePeriod)
        {
          // At the start of a grace period a new limit is drawn in (1, 2] seconds, because
          // NextDouble is in [0, 1).
          if (_time.AccelerationGracePeriod == 0)
            _time.AccelerationMaxGracePeriod = 2 - new Random().NextDouble();
          _time.AccelerationGracePeriod += elapsedTime;
        }
        else
        {
          _time.AccelerationMultiplier += getDeceleration();
        }
      }
      else
      {
        _time.AccelerationMultiplier = BigNumber.One;
        _time.AccelerationActive = false;
        _time.AccelerationGracePeriod = 0;
      }
      // Once past this bound the multiplier resets to 1 and acceleration switches off, whether or
      // not it is enabled.
      if (_time.AccelerationMultiplier.ToDouble() > 3.17083)
      {
        _time.AccelerationMultiplier = BigNumber.One;
        _time.AccelerationActive = false;
        _time.AccelerationGracePeriod = 0;
      }
    }

    public void CatchUp(DateTime fromTime, ReportProgressAction reportProgress = null)
    {
      // get time difference (s)
      var diff = DateTime.UtcNow - fromTime;
      // fromTime is compared with DateTime.UtcNow, so it must be a UTC time.
      var totalSeconds = diff.TotalSeconds;

      // never allow catch up to go negative
      totalSeconds = Math.Max(0, totalSeconds);

      // set slices to the automation rate, but no more than 10000 slices
      var slice = _automation.Rate / 1000.0;
      // A slice defaults to the automation rate in seconds. For example, 100,000 s at Rate 1000
      // would need 100,000 slices, so each slice is widened to 10 s.
      const int maxSlices = 10000;
      if (totalSeconds / slice > maxSlices)
        slice = totalSeconds / maxSlices;

      // set percentage to 100
      var acceleration = 1.0d;

      var elapsed = 0.0;

      // The callback may write a new acceleration, which scales the size of each later slice.
      lock (_mutex)
        reportProgress?.Invoke(0, out acceleration);

      // Acceleration is reset so offline time is simulated at the base rate.
      _time.AccelerationActive = false;
      _time.AccelerationMultiplier = BigNumber.One;
      _time.AccelerationGracePeriod = 0;
      while (true)
      {
        // The lock is taken per slice, so game-thread work and other callers can interleave
        // between slices.
        lock (_mutex)
        {
          // simulate the game
          var delta = slice * acceleration;
          // The last slice is clipped to the remaining time plus 1e-8, so elapsed reaches
          // totalSeconds despite rounding. With zero seconds, a single 1e-8 slice runs and the
          // loop ends.
          if (elapsed + delta > totalSeconds)
            delta = totalSeconds - elapsed + 1.0e-8;
          // Seconds are converted back to ticks. DoTick applies TimeScale again on top of this.
          DoTick(delta * TicksPerSecond, 0, TickOrigin.Idle);
          DoAutomation();
          DoUnlockables();

          elapsed += delta;

          // update rewards with a "fake" UTC time to allow some simulation to pass
          _rewards.Update(fromTime + TimeSpan.FromSeconds(elapsed));

          // stop if done
          if (elapsed >= totalSeconds)
            break;

          // report progress
          reportProgress?.Invoke(elapsed / totalSeconds, out acceleration);
        }

      }

      // A final report of 1.0 follows even when the loop ran only once.
      lock (_mutex)
        reportProgress?.Invoke(1.0, out acceleration);
    }

    public void Dispose()
    {
      _disposeRequested = true;
      // The release wakes the game thread so it sees the flag and leaves its loop.
      _gameThreadSemaphore.Release();
    }

    /// <summary>
    /// Called with progress from 0 to 1. The callback writes the acceleration that scales the next
    /// slice.
    /// </summary>
    public delegate void ReportProgressAction(double progress, out double acceleration);
  }
}
