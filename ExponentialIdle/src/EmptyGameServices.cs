/*
 * Implements IGameServices with no effect, for use where no game-service backend exists: the
 * player always reads as signed out, no leaderboard is shown, and every sign-in, sign-out and
 * score submission call returns without doing anything.
 */
using System;

using Xamarin.Forms;

namespace ExponentialIdle
{
    public class EmptyGameServices : IGameServices
    {
        public bool IsSignedIn => false;

        /// <summary>
        /// Stores whatever is assigned; nothing in this class reads it.
        /// </summary>
        public bool PreventSubmission { get; set; }

        /// <summary>
        /// Declared to satisfy the interface; this class never raises any of these four events, so
        /// attached handlers are never called.
        /// </summary>
        public event EventHandler OnSignedIn;
        public event Action<string> OnSignInFailed;
        public event EventHandler OnSignedOut;
        public event EventHandler OnSignOutFailed;

        /// <summary>
        /// Returns false to report that no leaderboard was shown.
        /// </summary>
        public bool ShowLeaderboard()
        {
            return false;
        }

        public void SignIn()
        {
        }

        public void SignOut()
        {
        }

        /// <summary>
        /// All score submission methods discard their arguments.
        /// </summary>
        public void Submit15PuzzleEasyScore(double milliseconds, long moves, Session session)
        {
        }

        public void Submit15PuzzleHardScore(double milliseconds, long moves, Session session)
        {
        }
        public void Submit15PuzzleMediumScore(double milliseconds, long moves, Session session)
        {
        }
        public void SubmitScore(double score, App app)
        {
        }
        public void SubmitTorusPuzzleEasyScore(double milliseconds, long moves, Session session)
        {
        }
        public void SubmitTorusPuzzleHardScore(double milliseconds, long moves, Session session)
        {
        }
        public void SubmitTorusPuzzleMediumScore(double milliseconds, long moves, Session session)
        {
        }

        public void SubmitArrowPuzzleEasyScore(double milliseconds, long moves, Session session)
        {
        }

        public void SubmitArrowPuzzleHardScore(double milliseconds, long moves, Session session)
        {
        }

        public void SubmitArrowPuzzleMediumScore(double milliseconds, long moves, Session session)
        {
        }
        public void SubmitArrowPuzzleExpertScore(double milliseconds, long moves, Session session)
        {
        }
    }
}
