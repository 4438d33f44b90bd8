/*
 * Builds the popup's visual tree at run time from the markup embedded for this type, then binds
 * each named element in that markup to its matching field. Loading must happen first, since the
 * lookups search the name scope the loaded markup creates.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    public partial class RewardsPopup : PopupContentView
    {
        /// <summary>
        /// Sets up the view the same way compiled markup would, for when that path is not used.
        /// </summary>
        private void __InitComponentRuntime()
        {
            // Creates the child elements and registers their names on this view.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::ExponentialIdle.View.RewardsPopup));
            // Each lookup's type argument must match the element type declared under that name in
            // the markup.
            WatchAdLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>((global::Xamarin.Forms.Element)this, "WatchAdLabel");
            TimeLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>((global::Xamarin.Forms.Element)this, "TimeLabel");
            MaxRewardLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>((global::Xamarin.Forms.Element)this, "MaxRewardLabel");
            WatchAdButtonLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>((global::Xamarin.Forms.Element)this, "WatchAdButtonLayout");
            WatchAdButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>((global::Xamarin.Forms.Element)this, "WatchAdButton");
            WaitingAdIndicator = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ActivityIndicator>((global::Xamarin.Forms.Element)this, "WaitingAdIndicator");
            // This lookup resolves to the project's own control type rather than a built-in one.
            RemoveAdsToggle = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::ExponentialIdle.View.ToggleControl>((global::Xamarin.Forms.Element)this, "RemoveAdsToggle");
            RestorePurchasesButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>((global::Xamarin.Forms.Element)this, "RestorePurchasesButton");
            // The three lock images are fetched the same way as the other elements.
            FifteenLock = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>((global::Xamarin.Forms.Element)this, "FifteenLock");
            TorusLock = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>((global::Xamarin.Forms.Element)this, "TorusLock");
            ArrowLock = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>((global::Xamarin.Forms.Element)this, "ArrowLock");
        }
    }
}
