/*
 * Lets scripts play the click sound through the app's shared sound service.
 */
namespace ExponentialIdle.Js;

public static class SoundProxy
{
    public static void playClick()
    {
        AppServices.Instance.Sound.PlayClick();
    }
}
