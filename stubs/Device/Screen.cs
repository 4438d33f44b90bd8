// Stand-in for the phone's screen and finger: the screen is printed as text, and lines typed at
// it touch it.
//
// Render prints the visible texts of the current page and of the popups on top of it (labels,
// buttons, entries, LaTeX views, switches and check boxes, the items of collection views as
// their templates would draw them). Only the top layer takes touches: each element there that a
// finger can use gets a number, with the texts inside it on its line.
//
// Lines: "N" taps element N (button click, tap gestures, touch-effect press and release, switch
// or check box toggle), "N text" types text into entry N and completes it (or sets slider N),
// "press N" and "release N" hold and lift a finger, "drag N dy" presses N, moves the finger dy
// units down (up when negative) and lifts it, "back" presses the back button, "home" (and back
// with nothing to go back to) puts the app in the background until the next line opens it
// again, an empty line prints the screen again and "quit" sends the app to sleep and ends. A
// board (the tiles of a puzzle, each moved to its square) prints its tiles in their order on the
// screen, a hidden one as "·"; "N.k" taps square k of board N and "drag N.a N.b …" slides a
// finger over squares.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace HeadlessDevice
{
    public class Screen
    {
        readonly List<Element> _targets = new List<Element>();
        readonly Dictionary<Element, Touch> _held = new Dictionary<Element, Touch>();
        // The finger stays where it pressed: "release N" lifts the element that had number N at
        // the press, even if what it pressed has since hidden it (as peeking behind a popup does).
        readonly Dictionary<int, Element> _pressedNumbers = new Dictionary<int, Element>();
        bool _isInBackground;
        readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _itemViews =
            new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        /// <summary>
        /// The elements numbered by the last Render, element N at index N - 1.
        /// </summary>
        public IReadOnlyList<Element> Targets => _targets;

        public string Render()
        {
            _targets.Clear();
            var text = new StringBuilder();
            Page page = Platform.CurrentPage;
            if (page == null)
                return "(nothing on the screen)\n";

            List<PopupPage> popups = PopupNavigation.Instance.PopupStack.Where(p => p.IsVisible).ToList();
            Page top = popups.LastOrDefault(p => !p.InputTransparent) ?? page;

            text.AppendLine($"== {page.GetType().Name} {page.Title}".TrimEnd());
            Walk(page, page == top, null, text);
            foreach (PopupPage popup in popups)
            {
                text.AppendLine($"== popup {popup.Title}".TrimEnd());
                Walk(popup, popup == top, null, text);
            }
            return text.ToString();
        }

        /// <summary>
        /// The number that the last Render gave the first element whose line holds text, or 0.
        /// </summary>
        public int Find(string text)
        {
            for (int i = 0; i < _targets.Count; i++)
            {
                var parts = new List<string>();
                Walk(_targets[i], false, parts, new StringBuilder());
                if (parts.Any(p => p.Contains(text)))
                    return i + 1;
            }
            return 0;
        }

        public void Tap(int number)
        {
            Element element = Target(number);
            Touch touch = Touch.Press(element);
            touch?.Release();

            switch (element)
            {
                case Button button:
                    button.SendPressed();
                    button.SendReleased();
                    button.SendClicked();
                    break;
                case ImageButton imageButton:
                    imageButton.SendPressed();
                    imageButton.SendReleased();
                    imageButton.SendClicked();
                    break;
                case Switch toggle when touch == null:
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case CheckBox checkBox when touch == null:
                    checkBox.IsChecked = !checkBox.IsChecked;
                    break;
            }
            if (element is View view)
                foreach (TapGestureRecognizer tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                    tap.SendTapped(view);
        }

        /// <summary>
        /// Types text into an entry or editor, as the keyboard does, and completes it; on a
        /// slider, moves it to the value.
        /// </summary>
        public void Type(int number, string text)
        {
            switch (Target(number))
            {
                case Entry entry:
                    entry.Text = text;
                    entry.SendCompleted();
                    break;
                case Editor editor:
                    editor.Text = text;
                    editor.SendCompleted();
                    break;
                case Slider slider:
                    slider.Value = double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                default:
                    throw new ArgumentException($"Element {number} takes no text.");
            }
        }

        public void Press(int number)
        {
            Element element = Target(number);
            _pressedNumbers[number] = element;
            if (element is Button button)
                button.SendPressed();
            Touch touch = Touch.Press(element);
            if (touch != null)
                _held[element] = touch;
        }

        public void Release(int number)
        {
            Element element = _pressedNumbers.Remove(number, out Element pressed) ? pressed : Target(number);
            if (_held.Remove(element, out Touch touch))
                touch.Release();
            if (element is Button button)
            {
                button.SendReleased();
                button.SendClicked();
            }
        }

        /// <summary>
        /// Puts a finger on the first square ("N.k": square k of board N), slides it over the
        /// others in turn and lifts it.
        /// </summary>
        public void Drag(IEnumerable<string> squares)
        {
            var points = new List<Point>();
            Element board = null;
            foreach (string square in squares)
            {
                string[] parts = square.Split('.');
                if (parts.Length != 2 || !int.TryParse(parts[0], out int number) || !int.TryParse(parts[1], out int k))
                    throw new ArgumentException($"\"{square}\" is no square: type N.k for square k of board N.");
                board = board ?? Target(number);
                if (board != Target(number) || !IsBoard(board))
                    throw new ArgumentException($"Element {number} is no board, or not the first one named.");
                List<View> cells = Cells((Layout)board).ToList();
                if (k < 1 || k > cells.Count)
                    throw new ArgumentException($"Board {number} has no square {k}.");
                View cell = cells[k - 1], shown = cells.First(c => c.Width > 0);
                points.Add(new Point(cell.X + cell.TranslationX + shown.Width / 2, cell.Y + cell.TranslationY + shown.Height / 2));
            }
            Touch touch = Touch.Press(board, points[0]) ?? throw new ArgumentException("The board takes no touch.");
            foreach (Point point in points.Skip(1))
                touch.MoveTo(point, 4);
            touch.Release();
        }

        /// <summary>
        /// Presses element N, moves the finger dy units down (up when negative), in steps of at
        /// most 20, and lifts it.
        /// </summary>
        public void Drag(int number, double dy)
        {
            var view = Target(number) as VisualElement;
            var start = new Point((view?.Width ?? 0) / 2, (view?.Height ?? 0) / 2);
            Touch touch = Touch.Press(view, start) ?? throw new ArgumentException($"Element {number} takes no touch.");
            touch.MoveTo(start.Offset(0, dy), (int)Math.Ceiling(Math.Abs(dy) / 20));
            touch.Release();
        }

        /// <summary>
        /// The back button, as the Android host takes it: the top popup gets it and closes unless
        /// it keeps it; with no popup, the page gets it. Returns false when nothing took it (the
        /// phone would then put the app in the background).
        /// </summary>
        public bool Back()
        {
            bool taken = true;
            Rg.Plugins.Popup.Popup.SendBackPressed(() => taken = Application.Current?.MainPage?.SendBackButtonPressed() ?? false);
            return taken;
        }

        /// <summary>
        /// Sends the app to sleep, as a phone does when it is left (the app saves then).
        /// </summary>
        public void Quit()
        {
            Application.Current?.SendSleep();
            Platform.RunPending();
        }

        /// <summary>
        /// Does what the line says and writes what follows; returns false after quit.
        /// </summary>
        public bool Execute(string line, TextWriter output)
        {
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                // Opening the app again brings it back from the background first.
                if (_isInBackground && words.FirstOrDefault() != "quit")
                {
                    _isInBackground = false;
                    Application.Current?.SendResume();
                    Platform.RunPending();
                }
                if (words.Length == 0)
                    output.Write(Render());
                else if (words[0] == "quit")
                {
                    Quit();
                    return false;
                }
                else if (words[0] == "back" || words[0] == "home")
                {
                    // With nothing to go back to, the phone puts the app in the background.
                    if (words[0] == "home" || !Back())
                    {
                        Application.Current?.SendSleep();
                        _isInBackground = true;
                        output.WriteLine("(the app is in the background: the next line opens it again)");
                    }
                }
                else if ((words[0] == "press" || words[0] == "release") && words.Length == 2 && int.TryParse(words[1], out int held))
                {
                    if (words[0] == "press")
                        Press(held);
                    else
                        Release(held);
                }
                else if (words[0] == "drag" && words.Length == 2 && words[1].Split(' ') is var drag && drag.Length == 2
                    && int.TryParse(drag[0], out int dragged) && double.TryParse(drag[1], out double dy))
                    Drag(dragged, dy);
                else if (words[0] == "drag" && words.Length == 2)
                    Drag(words[1].Split(' ', StringSplitOptions.RemoveEmptyEntries));
                else if (words[0].Contains('.') && words.Length == 1)
                    Drag(words);
                else if (int.TryParse(words[0], out int number))
                {
                    if (words.Length == 2)
                        Type(number, words[1]);
                    else
                        Tap(number);
                }
                else
                    output.WriteLine("Type N, N text, press N, release N, drag N dy, back, home, quit, or an empty line.");
            }
            catch (ArgumentException e)
            {
                output.WriteLine(e.Message);
            }
            return true;
        }

        /// <summary>
        /// The phone in a terminal: reads lines from input on a thread of its own and runs them,
        /// one at a time, on the main thread (which this must be called on), printing the screen
        /// after each once the app has had a moment to answer. Ends after quit or at the end of
        /// input.
        /// </summary>
        public void RunConsole(TextReader input, TextWriter output)
        {
            bool isRunning = true;
            var answered = new AutoResetEvent(false);

            void Answer(string line)
            {
                isRunning = isRunning && Execute(line, output);
                if (isRunning && line.Trim().Length > 0)
                    Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
                    {
                        output.Write(Render());
                        answered.Set();
                        return false;
                    });
                else
                    answered.Set();
            }

            var reader = new Thread(() =>
            {
                string line;
                while (isRunning && (line = input.ReadLine()) != null)
                {
                    Platform.BeginInvokeOnMainThread(() => Answer(line));
                    answered.WaitOne();
                }
                Platform.BeginInvokeOnMainThread(() => Answer("quit"));
            }) { IsBackground = true };

            Platform.RunUntil(() => false, TimeSpan.FromMilliseconds(300));
            output.Write(Render());
            reader.Start();
            Platform.Run(() => !isRunning);
        }

        Element Target(int number)
        {
            if (number < 1 || number > _targets.Count)
                throw new ArgumentException($"There is no element {number} on the screen.");
            Element element = _targets[number - 1];
            // What the screen showed may have gone since (hidden, covered or closed): a finger
            // can no longer reach it.
            var shown = _targets.ToList();
            Render();
            bool isShown = _targets.Contains(element);
            _targets.Clear();
            _targets.AddRange(shown);
            if (!isShown)
                throw new ArgumentException($"Element {number} is no longer on the screen.");
            if (element is VisualElement visual && !visual.IsEnabled)
                throw new ArgumentException($"Element {number} is disabled.");
            return element;
        }

        /// <summary>
        /// Writes the element's texts: into parts when inside a numbered element, else a line
        /// each. A numbered element gets its line, with the texts inside it; the numbered
        /// elements inside it follow on lines of their own.
        /// </summary>
        void Walk(Element element, bool isTouchable, List<string> parts, StringBuilder lines)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                if (parts != null && IsBoard(element.Parent))
                    parts.Add("·");
                return;
            }
            bool isTransparent = element is VisualElement v && v.InputTransparent;
            bool childrenTouchable = isTouchable && !(isTransparent && (element as Layout)?.CascadeInputTransparent != false);

            if (isTouchable && !isTransparent && IsTarget(element))
            {
                _targets.Add(element);
                string number = $"[{_targets.Count}] ";
                var inside = new List<string>();
                var after = new StringBuilder();
                AddText(element, inside, true);
                foreach (Element child in Children(element))
                    Walk(child, childrenTouchable, inside, after);
                if (element is VisualElement target && !target.IsEnabled)
                    inside.Add("(disabled)");
                lines.AppendLine(number + string.Join(" | ", inside));
                lines.Append(after);
                return;
            }

            if (parts != null)
                AddText(element, parts, true);
            else
            {
                var own = new List<string>();
                AddText(element, own, false);
                foreach (string text in own)
                    lines.AppendLine("    " + text);
            }
            foreach (Element child in Children(element))
                Walk(child, childrenTouchable, parts, lines);
        }

        static bool IsTarget(Element element) =>
            element is Button || element is ImageButton || element is Entry || element is Editor || element is Switch
            || element is CheckBox || element is Slider || Touch.FindEffect(element) != null
            || (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any());

        static void AddText(Element element, List<string> texts, bool withImages)
        {
            // Fully faded out (or inside what is) cannot be seen.
            for (Element e = element; e != null; e = e.Parent)
                if (e is VisualElement faded && faded.Opacity == 0)
                    return;
            string text = null;
            switch (element)
            {
                case Label label:
                    text = label.FormattedText?.ToString() ?? label.Text;
                    break;
                case Button button:
                    text = string.IsNullOrEmpty(button.Text) && withImages ? ImageName(button.ImageSource) : button.Text;
                    break;
                case ImageButton imageButton:
                    text = ImageName(imageButton.Source);
                    break;
                case Image image when withImages:
                    text = ImageName(image.Source) + (image.Rotation % 360 != 0 ? $" turned {image.Rotation % 360:0}°" : "");
                    break;
                case Entry entry:
                    text = string.IsNullOrEmpty(entry.Text) ? $"entry ({entry.Placeholder})" : $"entry \"{(entry.IsPassword ? "****" : entry.Text)}\"";
                    break;
                case Editor editor:
                    text = $"editor \"{editor.Text}\"";
                    break;
                case Switch toggle:
                    text = toggle.IsToggled ? "[on]" : "[off]";
                    break;
                case CheckBox checkBox:
                    text = checkBox.IsChecked ? "[x]" : "[ ]";
                    break;
                case Slider slider:
                    text = $"slider {slider.Value:0.###} ({slider.Minimum:0.###} to {slider.Maximum:0.###})";
                    break;
                case ProgressBar progressBar:
                    text = $"progress {progressBar.Progress:P0}";
                    break;
                case ActivityIndicator indicator when indicator.IsRunning:
                    text = "(working)";
                    break;
                default:
                    // The LaTeX views of CSharpMath.
                    text = element.GetType().GetProperty("LaTeX")?.GetValue(element) as string;
                    break;
            }
            if (!string.IsNullOrWhiteSpace(text))
                texts.Add(text.Trim().Replace("\n", " / "));
        }

        /// <summary>
        /// A board: a layout whose tiles all stand in one place, each moved to its square by
        /// translation (the puzzles' grids).
        /// </summary>
        static bool IsBoard(Element element)
        {
            var tiles = (element as Layout)?.LogicalChildren.OfType<View>().ToList();
            var shown = tiles?.Where(t => t.IsVisible).ToList();
            return tiles != null && shown.Count > 1 && tiles.Any(t => t.TranslationX != 0 || t.TranslationY != 0)
                && shown.All(t => t.X == shown[0].X && t.Y == shown[0].Y);
        }

        /// <summary>
        /// The tiles of a board in their order on the screen, row by row.
        /// </summary>
        static IEnumerable<View> Cells(Layout board) =>
            board.LogicalChildren.OfType<View>().OrderBy(t => Math.Round(t.TranslationY)).ThenBy(t => Math.Round(t.TranslationX));

        static string ImageName(ImageSource source) => source is FileImageSource file ? $"<{file.File}>" : null;

        /// <summary>
        /// The children on the screen: the logical ones, or for a collection view the views of
        /// its items, made from its item template as a phone's renderer would make them.
        /// </summary>
        IEnumerable<Element> Children(Element element)
        {
            if (IsBoard(element))
                return Cells((Layout)element);
            if (!(element is ItemsView itemsView))
                return element.LogicalChildren;

            Dictionary<object, View> views = _itemViews.GetValue(itemsView, _ => new Dictionary<object, View>());
            var shown = new List<Element>();
            var items = (itemsView.ItemsSource ?? Array.Empty<object>()).Cast<object>().Where(i => i != null).ToList();
            foreach (object item in items)
            {
                if (!views.TryGetValue(item, out View view))
                {
                    DataTemplate template = itemsView.ItemTemplate is DataTemplateSelector selector
                        ? selector.SelectTemplate(item, itemsView)
                        : itemsView.ItemTemplate;
                    view = template?.CreateContent() as View ?? new Label { Text = item.ToString() };
                    view.BindingContext = item;
                    view.Parent = itemsView;
                    views[item] = view;
                }
                shown.Add(view);
            }
            foreach (object gone in views.Keys.Except(items).ToList())
                views.Remove(gone);
            return shown;
        }
    }
}
