/*
 * Computes a game-speed multiplier from two sources and writes it to the Time object's
 * DeltaMultiplier. One source is a timed reward held as an EndTime; the other is a permanent bonus
 * that holds while the session's remove-ads flags are both set. ApplyReward extends EndTime and
 * then calls Update, and changes to those session flags also call Update. Each active source
 * multiplies the result by Bonus, so both together give 1.5 × 1.5 = 2.25.
 */
using System;
using System.ComponentModel;

namespace ExponentialIdle
{
    public class Rewards
    {
        private Time _time;
        private Session _session;

        public DateTime? EndTime { get; set; }

        public double Bonus { get; set; } = 1.5;

        private int _rewardMinutes = 120;

        public Rewards(Time time, Session session)
        {
            _time = time;
            _session = session;
            // Buying or toggling remove-ads re-runs Update, so the permanent bonus takes effect
            // without waiting for another Update call.
            session.PropertyChanged += OnSessionPropertyChanged;
        }

        private void OnSessionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Session.RemoveAdsPurchased) || e.PropertyName == nameof(Session.RemoveAdsActive))
            {
                Update();
            }
        }

        public bool CanHaveReward()
        {
            if (EndTime == null)
            {
                return true;
            }

            TimeSpan t = EndTime.Value - DateTime.UtcNow;
            // A new reward is allowed only while less than 3 days of reward time remain.
            return t.TotalDays < 3;
        }

        public void ApplyReward()
        {
            ApplyReward(TimeSpan.FromMinutes(_rewardMinutes));
        }

        public void ApplyReward(TimeSpan rewardTime)
        {
            // Time stacks from the current end, so two 120-minute rewards in a row end 240 minutes
            // from now.
            EndTime = (EndTime ?? DateTime.UtcNow) + rewardTime;
            Update();
        }

        public void Update()
        {
            Update(DateTime.UtcNow);
        }

        public void Clear()
        {
            EndTime = null;
        }

        public void Update(DateTime nowTime)
        {
            double mult = 1;
            if (EndTime != null)
            {
                // Cap at 74 hours
                DateTime max_endtime = DateTime.UtcNow + TimeSpan.FromHours(74);
                // The cap is measured from the current clock, not from nowTime.
                if (EndTime.Value > max_endtime)
                    EndTime = max_endtime;

                if (nowTime < EndTime.Value)
                {
                    mult *= Bonus;
                }
                else
                {
                    // An expired reward is cleared only here, so IsAdRewardActive stays true until
                    // Update runs after EndTime.
                    EndTime = null;
                }
            }

            if (_session.RemoveAdsPurchased && _session.RemoveAdsActive)
            {
                mult *= Bonus;
            }

            _time.DeltaMultiplier = BigNumber.From(mult);
        }

        public bool IsAdRewardActive
        {
            get { return EndTime != null; }
        }

        public bool IsPermRewardActive
        {
            get { return _session.RemoveAdsPurchased && _session.RemoveAdsActive; }

        }

        public bool IsRewardActive
        {
            get { return EndTime != null || (_session.RemoveAdsPurchased && _session.RemoveAdsActive); }
        }

        public int GetStackCount()
        {
            if (EndTime == null)
            {
                return 0;
            }

            // With 150 minutes left, 150 / 120 = 1.25 truncates to 1, plus 1 gives 2 stacks.
            return (int)((EndTime.Value - DateTime.UtcNow).TotalMinutes / _rewardMinutes) + 1;
        }
    }
}
