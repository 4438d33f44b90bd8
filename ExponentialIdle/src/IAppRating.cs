namespace ExponentialIdle
{
    /// <summary>
    /// Opens the store page of the game so the player can rate it. The platform registers it with
    /// the DependencyService.
    /// </summary>
    public interface IAppRating
    {
        void RateApp();
    }
}
