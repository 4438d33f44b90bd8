using System;

namespace ExponentialIdle
{
    /// <summary>
    /// Contract for the game's online service. SignIn and SignOut return nothing, so their outcome
    /// arrives only through the four events. A failed sign in passes a string, while a failed sign
    /// out passes nothing.
    /// </summary>
    public interface IGameServices
    {
        /// <summary>
        /// Raised after a sign in ends with success.
        /// </summary>
        event EventHandler OnSignedIn;

        /// <summary>
        /// Raised after a sign in ends with failure.
        /// </summary>
        event Action<string> OnSignInFailed;

        /// <summary>
        /// Raised after a sign out ends with success.
        /// </summary>
        event EventHandler OnSignedOut;

        /// <summary>
        /// Raised after a sign out ends with failure.
        /// </summary>
        event EventHandler OnSignOutFailed;

        /// <summary>
        /// Get whether the device is signed in to their account with "Google Play Games".
        /// </summary>
        bool IsSignedIn { get; }

        /// <summary>
        /// Get or set whether submissions are prevented.
        /// </summary>
        bool PreventSubmission { get; set; }

        /// <summary>
        /// Sign the user in with the Play Game Services.
        /// </summary>
        void SignIn();

        /// <summary>
        /// Sign out of the Play Game Services.
        /// </summary>
        void SignOut();

        /// <summary>
        /// Show the leaderboard associated with the Exponential Idle game.
        /// </summary>
        /// <returns>Whether the operation success.</returns>
        bool ShowLeaderboard();

        /// <summary>
        ///  Submit a score to the leaderboard.
        ///   The interpretation of the score is up to the app.
        /// </summary>
        /// <param name="score">The score value to submit to the leaderboard.</param>
        /// <param name="app">The <see cref="App"/> of the game, necessary to read save data.</param>
        void SubmitScore(double score, App app);
        /// <summary>
        /// Puzzle results carry the elapsed time in milliseconds and the move count together, and
        /// take a Session instead of the App that SubmitScore needs.
        /// </summary>
        void Submit15PuzzleEasyScore(double milliseconds, long moves, Session session);
        void Submit15PuzzleMediumScore(double milliseconds, long moves, Session session);
        void Submit15PuzzleHardScore(double milliseconds, long moves, Session session);

        void SubmitTorusPuzzleEasyScore(double milliseconds, long moves, Session session);
        void SubmitTorusPuzzleMediumScore(double milliseconds, long moves, Session session);
        void SubmitTorusPuzzleHardScore(double milliseconds, long moves, Session session);

        void SubmitArrowPuzzleEasyScore(double milliseconds, long moves, Session session);
        void SubmitArrowPuzzleMediumScore(double milliseconds, long moves, Session session);
        void SubmitArrowPuzzleHardScore(double milliseconds, long moves, Session session);
        /// <summary>
        /// Only the arrow puzzle has an Expert level; the 15 and torus puzzles stop at Hard.
        /// </summary>
        void SubmitArrowPuzzleExpertScore(double milliseconds, long moves, Session session);
    }
}
