using System;

namespace ExponentialIdle.Controller
{
    public class StarManager
    {
        private Stars _stars;
        private Achievements _achievements;
        private Random _random = new Random();

        public StarManager(Stars stars, Achievements achievements)
        {
            _stars = stars;
            _achievements = achievements;

            _achievements.AchievementUnlocked += OnAchievementUnlocked;
        }

        public void OnAchievementUnlocked(Achievement achievement)
        {
            _stars.AchievementAmount += BigNumber.From(achievement.Stars);
        }

        /// <summary>
        /// Whole stars in the probability are always granted and the fraction is a chance for one
        /// more. A probability of 0.3 gives no guaranteed star and a 30% chance of one. The origin
        /// decides which counter grows.
        /// </summary>
        public void TryAcquireStar(double rate, double dt, TickOrigin origin)
        {
            var probability = _stars.GetEffectiveProbability(rate, dt);
            var quotient = (long)probability;
            var remainder = probability - quotient;

            // If the star's probability is greater than 1, remainder will be greater than 0
            // For example if the probability is 1.4:
            //   - quotient = 1
            //   - remainder = 0.4
            // This means we have 1 guaranteed star and a 40% chance for a second star.
            if (_random.NextDouble() < remainder)
            {
                quotient++;
            }

            if (quotient > 0)
            {
                if (origin == TickOrigin.Tap)
                {
                    _stars.TapAmount += BigNumber.From(quotient);
                }
                else
                {
                    _stars.TickAmount += BigNumber.From(quotient);
                }
            }
        }

        /// <summary>
        /// The total is rebuilt from the unlocked achievements so it always equals their summed
        /// stars, whatever was stored before.
        /// </summary>
        public void PostDeserialization()
        {
            // Reset amount based on unlocked achievements
            _stars.AchievementAmount = BigNumber.Zero;
            foreach (var achievement in _achievements.AchievementList)
            {
                if (achievement.IsUnlocked)
                {
                    _stars.AchievementAmount += BigNumber.From(achievement.Stars);
                }
            }
        }
    }
}
