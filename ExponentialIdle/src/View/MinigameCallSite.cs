using System.Threading.Tasks;
using Xamarin.Forms;

namespace ExponentialIdle.View
{
    /// <summary>
    /// Every minigame is pushed from this one line, so Popup.TryPush, which keys its popups by call
    /// site, lets only one minigame be open at a time.
    /// </summary>
    public static class MinigameCallSite
    {
        public static Task<bool> ShowPopup(INavigation navigation, PopupContentView popup)
        {
            return Popup.TryPush(navigation, popup);
        }
    }
}
