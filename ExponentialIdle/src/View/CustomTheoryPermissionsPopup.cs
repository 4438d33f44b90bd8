/*
 * Decides whether a custom theory descriptor needs the user's consent for its permissions, shows a
 * confirmation popup when it does, and returns the user's choice after the popup closes.
 */
using ExponentialIdle.Js;
using System;
using System.Threading.Tasks;

namespace ExponentialIdle.View
{
    public static class CustomTheoryPermissionsPopup
    {
        public static async Task<bool> CheckAndAskPermissions(App app,
            Xamarin.Forms.INavigation navigation, CustomTheoryDescriptor descriptor)
        {
            CustomTheoryDescriptor existingDescriptor = null;
            // The lookup runs through app.Sync, and on a hit the out parameter fills
            // existingDescriptor.
            var hasExisting = app.Sync(() => app.CustomTheories
                .GetDescriptorById(descriptor.Id, out existingDescriptor));

            // A prompt appears only when the permissions are new or changed and include
            // PERFORM_GAME_ACTIONS; identical permissions return true at once.
            if ((hasExisting && existingDescriptor.Permissions != descriptor.Permissions
                || !hasExisting && !string.IsNullOrEmpty(descriptor.Permissions))
                && (descriptor.Permissions?.Contains(PermissionsProxy.PERFORM_GAME_ACTIONS) ?? false))
            {
                bool confirmed = false;
                var confirmResult = new TaskCompletionSource<bool>();
                var p = GenericPopup.CreateConfirmation(app);
                p.Message1 = Localization.Get("CustomTheoryDownloadPerm") + '\n';
                if (descriptor.Permissions.Contains(PermissionsProxy.PERFORM_GAME_ACTIONS))
                {
                    p.Message1 += '\n' + Localization.Get("CustomTheoryDownloadPermPGA");
                }
                // Only button 1 counts as consent, so any other button leaves confirmed false.
                p.PrePopButtonAction = button =>
                {
                    if (button == 1)
                    {
                        confirmed = true;
                    }
                };
                // The wait finishes when the popup disappears, however it was closed.
                p.DisappearingAction = () =>
                {
                    confirmResult.TrySetResult(true);
                };
                await Popup.TryPush(navigation, p);
                await confirmResult.Task;
                return confirmed;
            }
            return true;
        }
    }
}
