/*
 * Opens the app's store page so the user can rate it. It builds a market URI from the running
 * package name, checks that the Play Store package is installed, and starts a view intent in a new
 * task. If no activity can handle the market link, it opens the web store page instead.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Application = Android.App.Application;
using Uri = Android.Net.Uri;

namespace ExponentialIdle.Droid
{
    public class AppRating : IAppRating
    {
        public void RateApp()
        {
            Context context = Application.Context;

            String marketUri = "market://details?id=" + context?.PackageName;
            try
            {
                // check whether Google Play is installed
                context.PackageManager.GetPackageInfo("com.android.vending", PackageInfoFlags.Activities);

                Intent intent = new Intent(Intent.ActionView, Uri.Parse(marketUri));
                // Or FLAG_ACTIVITY_NEW_DOCUMENT if you use Android 5.0 and higher
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearWhenTaskReset);
                context.StartActivity(intent);
            }
            catch (PackageManager.NameNotFoundException nfe)
            {
                // When the Play Store package is missing, the message is only written to the
                // console, and the browser fallback below does not run.
                Console.WriteLine(nfe.Message);
            }
            catch (ActivityNotFoundException e)
            {
                // if the market link cannot be handled, open url in browser
                String url = "https://play.google.com/store/apps/details?id=com.solvevel.exponentialidle";
                Intent intent = new Intent(Intent.ActionView, Uri.Parse(url));
                intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ResetTaskIfNeeded);
                context.StartActivity(intent);
            }
        }
    }
}
