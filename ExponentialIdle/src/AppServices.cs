/*
 * Bundles the game services passed to the constructor with sound, purchase, ad and UI helpers
 * created per instance; this class never assigns the static Instance.
 */
namespace ExponentialIdle
{
    public class AppServices
    {
        public static AppServices Instance;

        public IGameServices GameServices { get; private set; }

        public Sound Sound { get; } = new Sound();

        public InAppPurchase InAppPurchase { get; } = new InAppPurchase();

        public Ads Ads { get; } = new Ads();

        public UI UI { get; } = new UI();

        public AppServices(IGameServices gameServices)
        {
            GameServices = gameServices;
        }
    }
}
