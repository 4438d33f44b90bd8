using System;
using ExponentialIdle;
using ExponentialIdle.View;
using HeadlessDevice;

namespace ExponentialIdle.Start
{
    /// <summary>
    /// Does the host's part that MainActivity and Android do: starts the phone stand-in, sets the
    /// prices MainActivity sets, creates the application with the game's own EmptyGameServices, and
    /// runs the dispatcher and the text screen until "quit", which sends the app to sleep.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Platform.Init();
            Platform.RegisterAppStore<IAppRating>();

            Session.DefaultRemoveAdsLocalizedPrice = "1.99CA$";
            Session.DefaultDonate1LocalizedPrice = "0.99CA$";
            Session.DefaultDonate2LocalizedPrice = "2.99CA$";
            Session.DefaultDonate3LocalizedPrice = "4.99CA$";

            var app = new AppUI(new EmptyGameServices());
            Platform.LoadApplication(app);

            new Screen().RunConsole(Console.In, Console.Out);

            // The sound thread never ends on its own.
            Environment.Exit(0);
        }
    }
}
