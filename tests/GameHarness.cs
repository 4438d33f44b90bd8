using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExponentialIdle.View;
using HeadlessDevice;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ExponentialIdle.Tests
{
    /// <summary>
    /// The game as the start runs it, on the headless phone of stubs/Device, with its preferences
    /// in a fresh file of its own. The constructor readies the phone; a test may then seed the
    /// preferences (SeedSave, or Xamarin.Essentials.Preferences.Set) before Start creates the app.
    /// Dispose sends the app to sleep (so it saves), stops its game thread, pops the popups and
    /// drops the preferences file, so the next test starts clean.
    /// </summary>
    public sealed class GameHarness : IDisposable
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        readonly string _previousPreferencesFile = Environment.GetEnvironmentVariable("PREFERENCES_FILE");

        public string PreferencesFile { get; } = Path.Combine(Path.GetTempPath(), $"game-{Guid.NewGuid():N}.json");
        public Screen Screen { get; } = new Screen();
        public AppUI UI { get; private set; }
        public App App => UI?.AppInstance;

        /// <summary>
        /// The page on the screen (under the popups).
        /// </summary>
        public Page Page => Platform.CurrentPage;

        public PopupPage TopPopup => PopupNavigation.Instance.PopupStack.LastOrDefault();

        /// <summary>
        /// The game's content of the top popup.
        /// </summary>
        public PopupContentView TopContent => TopPopup == null ? null : Descendants(TopPopup).OfType<PopupContentView>().FirstOrDefault();

        public GameHarness()
        {
            Environment.SetEnvironmentVariable("PREFERENCES_FILE", PreferencesFile);
            Platform.Init();
            Platform.RegisterAppStore<IAppRating>();
            ForgetEarlierGames();
        }

        /// <summary>
        /// A phone starts the game in a new process; here one process runs test after test, so what
        /// earlier games left in static state goes: popups that late work pushed after their test,
        /// and the keys of screen updates that Platform.Init dropped with the old queue (a key left
        /// behind would stop that update for good).
        /// </summary>
        public static void ForgetEarlierGames()
        {
            foreach (var popup in PopupNavigation.Instance.PopupStack)
                PopupNavigation.Instance.RemovePageAsync(popup, false);
            var tokens = (HashSet<string>)typeof(ExponentialIdle.View.MainThread)
                .GetField("_tokens", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .GetValue(null);
            lock (tokens)
                tokens.Clear();
            Platform.RunPending();
        }

        /// <summary>
        /// The app on a player's phone who has chosen the language and left a moment ago: it
        /// starts on its main page, without the language prompt or the offline-progress splash.
        /// </summary>
        public static GameHarness AtMainPage(Action<App> setUp = null, IGameServices services = null)
        {
            var harness = new GameHarness();
            try
            {
                harness.SeedSave(setUp).Start(services);
                if (!harness.RunUntil(() => harness.Page is MainPage))
                    throw new TimeoutException("The main page did not show.");
                return harness;
            }
            catch
            {
                // The test never gets the harness to dispose.
                harness.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Saves, as the game saves it, a game closed just now past the language prompt, after setUp has changed it.
        /// </summary>
        public GameHarness SeedSave(Action<App> setUp = null)
        {
            using var app = new App();
            app.Session.HasAskedToSelectLanguage = true;
            setUp?.Invoke(app);
            app.Session.SessionClosedTime = DateTime.UtcNow;
            Xamarin.Essentials.Preferences.Set(Serializer.GetCurrentStateName(), app.GetState());
            return this;
        }

        /// <summary>
        /// What the start does: creates the app and hands it to the phone.
        /// </summary>
        public GameHarness Start(IGameServices services = null)
        {
            UI = new AppUI(services ?? new EmptyGameServices());
            Platform.LoadApplication(UI);
            Platform.RunPending();
            return this;
        }

        public int RunPending() => Platform.RunPending();

        public bool RunUntil(Func<bool> condition, TimeSpan? timeout = null) => Platform.RunUntil(condition, timeout ?? Timeout);

        /// <summary>
        /// The screen as text (and it numbers the elements a finger can use).
        /// </summary>
        public string Render() => Screen.Render();

        /// <summary>
        /// The first element named name (x:Name) in the top popup, else on the page.
        /// </summary>
        public T Find<T>(string name) where T : Element
        {
            var layers = PopupNavigation.Instance.PopupStack.Reverse().Append(Page);
            foreach (Page layer in layers)
                foreach (Element element in Descendants(layer))
                    if (NameScope.GetNameScope(element)?.FindByName(name) is T found)
                        return found;
            return null;
        }

        /// <summary>
        /// Taps, through the screen, the first element whose line holds text, once it shows (some
        /// lists fill in after their popup opens).
        /// </summary>
        public void Tap(string text)
        {
            int number = 0;
            RunUntil(() =>
            {
                Render();
                number = Screen.Find(text);
                return number != 0;
            });
            if (number == 0)
                throw new InvalidOperationException($"Nothing to tap holds \"{text}\":\n{Render()}");
            Screen.Tap(number);
            RunPending();
        }

        /// <summary>
        /// Taps, through the screen, the element (or the tappable element it is inside).
        /// </summary>
        public void Tap(Element element)
        {
            Screen.Tap(Number(element));
            RunPending();
        }

        /// <summary>
        /// Slides a finger, through the screen, over squares of a board (a puzzle's grid), counted
        /// from 1 row by row; one square is a tap.
        /// </summary>
        public void Drag(Element board, params int[] squares)
        {
            int number = Number(board);
            Screen.Drag(squares.Select(k => $"{number}.{k}"));
            RunPending();
        }

        /// <summary>
        /// The number the screen gives the element (or the tappable element it is inside).
        /// </summary>
        public int Number(Element element)
        {
            Render();
            for (Element e = element; e != null; e = e.Parent)
            {
                int index = Screen.Targets.ToList().IndexOf(e);
                if (index >= 0)
                    return index + 1;
            }
            throw new InvalidOperationException($"{element} cannot be tapped on the screen:\n{Render()}");
        }

        /// <summary>
        /// Sends the app to sleep (it saves), as a phone does when it is left.
        /// </summary>
        public void Sleep()
        {
            UI.SendSleep();
            RunPending();
        }

        /// <summary>
        /// The player leaves and starts the app again: the app sleeps (it saves) and ends, and a
        /// new one starts on the same preferences.
        /// </summary>
        public GameHarness Restart(IGameServices services = null)
        {
            End();
            Platform.Init();
            Platform.RegisterAppStore<IAppRating>();
            ForgetEarlierGames();
            return Start(services);
        }

        void End()
        {
            Sleep();
            App.TimeUpdater.Pause();
            App.Dispose();
            PopupNavigation.Instance.PopAllAsync(false);
            RunPending();
        }

        public void Dispose()
        {
            if (UI != null)
                End();
            Environment.SetEnvironmentVariable("PREFERENCES_FILE", _previousPreferencesFile);
            File.Delete(PreferencesFile);
        }

        static IEnumerable<Element> Descendants(Element element)
        {
            yield return element;
            foreach (Element child in element.LogicalChildren)
                foreach (Element descendant in Descendants(child))
                    yield return descendant;
        }
    }
}
