/*
 * Drives the custom theory screens end to end on the headless device. Each test starts a fresh
 * game on its own thread, opens the theory selector, then taps, types and waits on rendered text.
 * RepositoryServer serves theory scripts and the theory list over HTTP on the loopback address,
 * and a test can override or hide any file through Files. The tests cover a theory fetched by
 * address, one installed from the list, one sent by an SdkServer over a socket, and the error
 * popups for a failed fetch, a missing file and an unparsable script. Game state is read through
 * _app.Sync, and every wait polls through Platform.RunUntil under one time limit.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ExponentialIdle.View;
using HeadlessDevice;
using Jint;
using Rg.Plugins.Popup.Services;
using TheorySdk;
using Xamarin.Forms;
using Xunit;

namespace ExponentialIdle.Tests
{
    /// <summary>
    /// Custom theories from their three sources, on the headless phone: by address and from the
    /// repository (stubs/CustomTheoryRepository, served on 127.0.0.1), and from the SDK stand-in.
    /// </summary>
    public class CustomTheorySourcesTests
    {
        /// <summary>
        /// Bound for every RunUntil wait; on timeout WaitFor and WaitForActiveTheory fail with the
        /// rendered screen as their message.
        /// </summary>
        private static readonly TimeSpan TimeLimit = TimeSpan.FromSeconds(20);

        private readonly Screen _screen = new Screen();
        private App _app;

        /// <summary>
        /// Starts the game on a phone whose main thread is a thread of its own (the device's
        /// synchronization context never becomes the test runner's), opens the theory selector as
        /// the custom theory panel does, and runs body there.
        /// </summary>
        private void OnPhone(Action body)
        {
            // Each run gets its own preferences file in the temp folder, passed through
            // PREFERENCES_FILE, so no test reads what another saved; the earlier value is restored
            // after the thread ends.
            var preferences = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var previousPreferences = Environment.GetEnvironmentVariable("PREFERENCES_FILE");
            ExceptionDispatchInfo failure = null;
            // Exceptions on the phone thread are captured and rethrown on the test thread after
            // Join with their original stack trace, so a failed assertion inside body fails the
            // test.
            var phone = new Thread(() =>
            {
                try
                {
                    Environment.SetEnvironmentVariable("PREFERENCES_FILE", preferences);
                    Platform.Init();
                    GameHarness.ForgetEarlierGames();
                    var ui = new AppUI(new EmptyGameServices());
                    Platform.LoadApplication(ui);
                    _app = ui.AppInstance;
                    try
                    {
                        // The first launch asks for the language.
                        Tap("Close");
                        _ = Popup.TryPush(Platform.CurrentPage.Navigation, new CustomTheorySelectorPopup(_app));
                        body();
                    }
                    finally
                    {
                        // Cleanup runs even when body fails: popups are closed, the app is
                        // disposed, pending work is run through RunPending, and only then is the
                        // preferences file deleted.
                        _ = PopupNavigation.Instance.PopAllAsync(false);
                        _app.Dispose();
                        Platform.RunPending();
                        File.Delete(preferences);
                    }
                }
                catch (Exception e)
                {
                    failure = ExceptionDispatchInfo.Capture(e);
                }
            });
            phone.Start();
            phone.Join();
            Environment.SetEnvironmentVariable("PREFERENCES_FILE", previousPreferences);
            failure?.Throw();
        }

        [Fact]
        public void TheoryAddedByAddressAppearsInTheSelectorAndStarts() => OnPhone(() =>
        {
            // The list's script is put under a new path, so it has to be fetched by that address.
            RepositoryServer.Files["/dev/theory.js"] = RepositoryServer.Read("/v1.4.40/community/two-rates.js");

            Tap("<add.png>");
            Download(RepositoryServer.Url + "dev/theory.js");
            // Waits for the success message, then closes its popup with the close button.
            Tap(Localization.Get("CustomTheoryAddSuccess"), Localization.Get("GenPopupClose"));

            Tap("Two Rates");
            var theory = WaitForActiveTheory();
            // A theory added this way gets an id prefixed local_ and is not marked official.
            Assert.Equal(("local_two_rates", "Two Rates", false), (theory.ScriptId, theory.Name, theory.IsOfficial));
            // Its tick runs with the game's, once the player has started playing.
            _app.Sync(() => _app.Statistics.PrestigeCount = 1);
            // Polls t in the theory's script context until it has moved past 0, then checks that
            // the context recorded no error.
            Assert.True(Platform.RunUntil(() => _app.Sync(() => theory.Services.Context.Evaluate("t").AsNumber()) > 0, TimeLimit));
            Assert.Null(theory.Services.Context.Error);
        });

        [Fact]
        public void RepositoryListLoadsAndATheoryInstallsFromIt() => OnPhone(() =>
        {
            Tap("<add.png>");
            // Two Rates showing means the list has loaded, so Linear Growth can be tapped from it.
            WaitFor("Two Rates");
            Tap("Linear Growth");
            // The description comes from the file beside the script.
            WaitFor("A first theory: the currency grows by a1 times a2 each second.");
            Tap(Localization.Get("CustomTheoryAddDownload"));
            WaitFor(Localization.Get("CustomTheoryAddSuccess"));

            CustomTheoryDescriptor descriptor = null;
            Assert.True(_app.Sync(() => _app.CustomTheories.GetDescriptorById("local_linear_growth", out descriptor)));
            // The descriptor keeps the download address, the official flag from the list and the
            // script text exactly as served.
            Assert.Equal(RepositoryServer.Url + "v1.4.40/official/linear-growth.js", descriptor.Url);
            Assert.True(descriptor.IsOfficial);
            Assert.Equal(RepositoryServer.Read("/v1.4.40/official/linear-growth.js"), descriptor.Script);
        });

        [Fact]
        public void SdkScriptStartsAsTheDevelopmentTheoryAndItsLogsComeBack() => OnPhone(() =>
        {
            var received = new ConcurrentQueue<(string Command, string Data)>();
            // Port 0 leaves the choice of port to SdkServer, which the test reads back through
            // sdk.Port and types in.
            using (var sdk = new SdkServer(0))
            {
                // Received may be called from the serving task, so messages go into a
                // ConcurrentQueue that the phone thread reads.
                sdk.Received = (command, data) => received.Enqueue((command, data));
                var serving = Task.Run(() => sdk.ServeAsync(RepositoryServer.Read("/v1.4.40/official/linear-growth.js")));

                Tap("<sdk.png>");
                WaitFor(Localization.Get("CustomTheorySdkConnect"));
                // Entries are chosen by their order on screen: 0 for the host, 1 for the port.
                TypeInto(0, "127.0.0.1");
                TypeInto(1, sdk.Port.ToString());
                Tap(Localization.Get("CustomTheorySdkConnect"));

                var theory = WaitForActiveTheory();
                Assert.Equal("local_linear_growth", theory.ScriptId);
                Assert.Contains(("Log", "Theory sent."), received);
                // A theory from the SDK has CustomTheoryDescriptor.SdkUrl as its address.
                Assert.True(_app.Sync(() => _app.CustomTheories.GetDescriptorById(theory.ScriptId, out var d) && d.Url == CustomTheoryDescriptor.SdkUrl));

                // Send returns an id that the Result message echoes. Result carries a JSON pair of
                // that id and the value as JSON text, "2" with its quotes for 1 + 1.
                var id = sdk.Send("ExecuteScript", "log('a1 is at level ' + a1.level); 1 + 1");
                Assert.True(Platform.RunUntil(() => received.Any(m => m.Command == "Result"), TimeLimit));
                Assert.Contains(("Log", "a1 is at level 0"), received);
                Assert.Equal(Tuple.Create(id, "\"2\""), JsonSerializer.Deserialize<Tuple<long, string>>(received.Single(m => m.Command == "Result").Data));

                // A script that is no theory is refused with the parser's error.
                sdk.Send("SetDevelopmentTheoryScript", "var id = 'x';\nvar name = ;");
                Assert.True(Platform.RunUntil(() => received.Any(m => m.Data.StartsWith("Error: ")), TimeLimit));
                Assert.Equal("Error: Unexpected token ';' (2:12)", received.First(m => m.Data.StartsWith("Error: ")).Data);
                // The refused script leaves the very same theory object active.
                Assert.Same(theory, _app.Sync(() => _app.CustomTheories.ActiveTheory));

                // Sent again, as at each connection, the theory carries on from where it was.
                sdk.Send("ExecuteScript", "a1.level = 3");
                sdk.Send("SetDevelopmentTheoryScript", RepositoryServer.Read("/v1.4.40/official/linear-growth.js"));
                // A valid script replaces the active theory object, yet the a1.level of 3 set just
                // before survives.
                Assert.True(Platform.RunUntil(() => _app.Sync(() => _app.CustomTheories.ActiveTheory) != theory, TimeLimit));
                Assert.Equal(3, _app.Sync(() => _app.CustomTheories.ActiveCustomTheory.Services.Context.Evaluate("a1.level").AsNumber()));

                // Disconnecting from the game's side ends ServeAsync; the test waits for that
                // before leaving the using block.
                _app.SdkConnection.Disconnect();
                Assert.True(Platform.RunUntil(() => serving.IsCompleted, TimeLimit));
            }
        });

        [Fact]
        public void FailedDownloadAndMalformedScriptShowTheirErrors() => OnPhone(() =>
        {
            RepositoryServer.Files["/dev/malformed.js"] = "var id = 'x';\nvar name = ;";
            // A null entry hides the list, so opening the add screen shows the fetch error; the
            // finally removes the entry so later tests see the list again.
            RepositoryServer.Files["/v1.4.40/theories.json"] = null;
            try
            {
                Tap("<add.png>");
                WaitFor(Localization.Get("CustomTheoryAddErrorFetch"));
            }
            finally
            {
                RepositoryServer.Files.TryRemove("/v1.4.40/theories.json", out _);
            }

            // dev/missing.js is in neither Files nor the folder, so the server answers 404.
            Download(RepositoryServer.Url + "dev/missing.js");
            Tap(Localization.Get("CustomTheoryAddError"), Localization.Get("GenPopupClose"));

            Download(RepositoryServer.Url + "dev/malformed.js");
            Tap(Localization.Get("CustomTheoryAddErrorParse"), Localization.Get("GenPopupClose"));

            // None of the failed attempts leaves a descriptor behind.
            Assert.Empty(_app.Sync(() => _app.CustomTheories.Descriptors));
        });

        /// <summary>
        /// Waits for the download screen, types the address into its first entry and taps download.
        /// </summary>
        private void Download(string url)
        {
            WaitFor(Localization.Get("CustomTheoryAddDownload"));
            TypeInto(0, url);
            Tap(Localization.Get("CustomTheoryAddDownload"));
        }

        private CustomTheory WaitForActiveTheory()
        {
            CustomTheory theory = null;
            // The theory is captured inside the predicate, so it is returned as soon as the active
            // theory is a CustomTheory.
            Assert.True(Platform.RunUntil(() => (theory = _app.Sync(() => _app.CustomTheories.ActiveTheory as CustomTheory)) != null, TimeLimit), _screen.Render());
            return theory;
        }

        /// <summary>
        /// Types into the entry of that index on the top layer of the screen.
        /// </summary>
        private void TypeInto(int entry, string text)
        {
            _screen.Render();
            // Render first so Targets matches the current screen; Type numbers targets from 1, so
            // the chosen Entry's index in Targets is shifted by one.
            _screen.Type(_screen.Targets.Select((e, i) => (e, i)).Where(t => t.e is Entry).ElementAt(entry).i + 1, text);
        }

        private void WaitFor(string text)
        {
            Assert.True(Platform.RunUntil(() => _screen.Render().Contains(text), TimeLimit), _screen.Render());
        }

        /// <summary>
        /// Waits for the text, then taps what shows button (the text itself by default).
        /// </summary>
        private void Tap(string text, string button = null)
        {
            WaitFor(text);
            // button defaults to text, so a visible label is tapped directly.
            _screen.Tap(_screen.Find(button ?? text));
        }
    }

    /// <summary>
    /// A static HTTP server on 127.0.0.1 serving stubs/CustomTheoryRepository, and Files on top.
    /// The game reads the repository address once, so the port is taken and the address set
    /// before any test runs.
    /// </summary>
    internal static class RepositoryServer
    {
        /// <summary>
        /// Paths here, with their leading slash, take precedence over files on disk; a null value
        /// makes the path answer 404.
        /// </summary>
        public static readonly ConcurrentDictionary<string, string> Files = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Ends with a slash, so tests append paths without a leading one.
        /// </summary>
        public static string Url;

        private static string _root;

        /// <summary>
        /// ModuleInitializer runs Start when the test assembly loads, before any test. This matters
        /// because the game reads CUSTOM_THEORY_REPOSITORY_URL only once.
        /// </summary>
        [ModuleInitializer]
        internal static void Start()
        {
            // Port 0 takes any free loopback port, and the chosen one goes into Url and the
            // environment variable.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            Environment.SetEnvironmentVariable("CUSTOM_THEORY_REPOSITORY_URL", Url);
            _root = Path.Combine(Root(), "stubs", "CustomTheoryRepository");

            // The accept loop runs for the life of the process, and each connection is served on a
            // task of its own.
            Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        public static string Read(string path)
        {
            return File.ReadAllText(_root + path);
        }

        /// <summary>
        /// Handles one request per connection. It takes the path as the second word of the request
        /// line, skips headers up to the blank line, and answers with Connection: close.
        /// </summary>
        private static async Task Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                var path = (await reader.ReadLineAsync()).Split(' ')[1];
                while (!string.IsNullOrEmpty(await reader.ReadLineAsync()))
                { }

                // A file set to null is missing, even where the stand-in repository holds it.
                byte[] body = Files.TryGetValue(path, out string text) ? (text == null ? null : Encoding.UTF8.GetBytes(text))
                    : File.Exists(_root + path) ? File.ReadAllBytes(_root + path) : null;
                // A 404 gets Content-Length 0 and an empty body, so the two writes stay the same
                // for either answer.
                var head = body == null ? "404 Not Found" : "200 OK";
                var response = Encoding.ASCII.GetBytes($"HTTP/1.1 {head}\r\nContent-Length: {body?.Length ?? 0}\r\nConnection: close\r\n\r\n");
                await stream.WriteAsync(response);
                await stream.WriteAsync(body ?? Array.Empty<byte>());
            }
        }

        /// <summary>
        /// CallerFilePath gives this source file's path at build time; two levels up is the folder
        /// above tests, where the repository files are looked for.
        /// </summary>
        private static string Root([CallerFilePath] string path = null)
        {
            return Path.GetDirectoryName(Path.GetDirectoryName(path));
        }
    }
}
