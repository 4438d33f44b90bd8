/*
 * Builds a debug popup whose rows are made at construction: editable entries, one checkbox, action
 * buttons and read-only labels, each tied to getter and setter closures over game state. Every
 * read and write of game state from these rows goes through TimeUpdater.SynchronizeWithGameThread
 * instead of running straight in the UI callback. Entry setters reject bad input by throwing; the
 * row's commit handler catches this, shows an error popup and then reloads the text from the
 * getter, so a rejected value snaps back to the current state. Currency rows for the active theory
 * and the active custom theory appear only if one is active when the popup opens.
 */
using ExponentialIdle.Controller;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BetaTestingPopup : PopupContentView {
        /// <summary>
        /// Used by the row helpers; the constructor's closures use the app parameter instead, which
        /// is the same object.
        /// </summary>
        readonly App _app;

        public BetaTestingPopup(App app) {
            _app = app;

            // InitializeComponent must run first because it creates OptionsLayout from the XAML,
            // and every Create helper below adds its row to it.
            InitializeComponent();
            Title = "Beta Testing Tools";

            // Accepts 0 to 10000 inclusive, so 0 is allowed; input such as "-1" or "abc" throws,
            // and SetValueInEntry catches it.
            CreateEntry("Time Scale", getter: () => app.TimeUpdater.TimeScale.ToString(), setter: text => {
                if (!double.TryParse(text, out var result) || result < 0 || result > 10000) throw new Exception();
                app.TimeUpdater.TimeScale = result;
            });
            // The cumulative value is set to the same number, so right after an edit it equals the
            // current value.
            CreateEntry("f(t)", getter: () => app.Function.Value.ToString(3), setter: text => {
                if (!BigNumber.TryParse(text, out var result) || result < BigNumber.Zero) throw new Exception();
                app.Function.Value = result;
                app.Function.CumulativeValue = result;
            });
            CreateEntry("b", getter: () => app.Function.B.ToString(3), setter: text => {
                // b must lie between 0.001 and 10^50000 inclusive.
                if (!BigNumber.TryParse(text, out var result) || result < BigNumber.From(0.001) || result > BigNumber.From(50000).Exp10()) throw new Exception();
                app.Function.B = result;
            });
            CreateEntry("μ", getter: () => app.PrestigeCurrency.Prestige.ToString(), setter: text => {
                if (!BigNumber.TryParse(text, out var result) || result < BigNumber.Zero) throw new Exception();
                app.PrestigeCurrency.Prestige = result;
            });
            CreateEntry("ψ", getter: () => app.PrestigeCurrency.Supremacy.ToString(), setter: text => {
                if (!BigNumber.TryParse(text, out var result) || result < BigNumber.Zero) throw new Exception();
                app.PrestigeCurrency.Supremacy = result;
            });
            // Capped at 1e10 and shown with zero decimals.
            CreateEntry("Tick ☆", getter: () => app.Stars.TickAmount.ToString(0), setter: text => {
                if (!BigNumber.TryParse(text, out var result) || result < BigNumber.Zero || result > BigNumber.From("1e10")) throw new Exception();
                app.Stars.TickAmount = result;
            });
            CreateEntry("Minigame ☆", getter: () => app.Stars.MinigameAmount.ToString(0), setter: text => {
                if (!BigNumber.TryParse(text, out var result) || result < BigNumber.Zero || result > BigNumber.From(1000000000)) throw new Exception();
                app.Stars.MinigameAmount = result;
            });
            // Parsed as an int, so "12.5" or BigNumber notation is rejected; the range is 0 to
            // 350.
            CreateEntry("Total σ", getter: () => app.Students.Amount.ToString(0), setter: text => {
                if (!int.TryParse(text, out var result) || result < 0 || result > 350) throw new Exception();
                app.Students.Amount = BigNumber.From(result);
                // Derives a matching pre-supremacy total from the student count; for 10 students
                // the exponent is 10*200+1000+1e-6 = 3000.000001, and the double Exp10 gives
                // 10^(10^3000.000001).
                app.Statistics.PreSupremacyCumulativeFunctionValue = (app.Students.Amount * BigNumber.From(200) + BigNumber.From(1000) + BigNumber.From(1e-6)).Exp10().Exp10();
                // The three cumulative values below are then reset to one.
                app.Statistics.PrePrestigeCumulativeFunctionValue = BigNumber.One;
                app.Statistics.PreGraduationCumulativeFunctionValue = BigNumber.One;
                app.Function.CumulativeValue = BigNumber.One;
            });

            // Read once here; the Reset Current Theory button later resets this captured theory,
            // even if another theory becomes active while the popup is open.
            var activeTheory = app.Theories.ActiveTheory;
            if (activeTheory != null) {
                foreach (var currency in activeTheory.CurrencyList) {
                    // Each iteration gets its own currency variable, so each row's closures edit
                    // only their own currency; values are capped at 10^2000.
                    CreateEntry(currency.Units, getter: () => currency.Value.ToString(), setter: text => {
                        if (!BigNumber.TryParse(text, out var result) || result < BigNumber.Zero || result > BigNumber.From(2000).Exp10()) throw new Exception();
                        currency.Value = result;
                    });
                }
            }

            // Captured once; the custom theory offline simulation below also uses this reference.
            var currentTheory = app.CustomTheories.ActiveCustomTheory;
            if (currentTheory != null) {
                foreach (var currency in currentTheory.CurrencyList) {
                    CreateEntry(currency.Units, getter: () => currency.Value.ToString(), setter: text => {
                        if (!BigNumber.TryParse(text, out var result) || result < BigNumber.Zero || result > BigNumber.From(2000).Exp10()) throw new Exception();
                        currency.Value = result;
                    });
                }
            }

            // Toggles a static flag on CustomTheoryRepository instead of per-app state.
            CreateCheckBox("Beta Repo", getter: () => CustomTheoryRepository.UseBetaUrl, setter: isChecked => CustomTheoryRepository.UseBetaUrl = isChecked);

            CreateAction("Unlock All Story Chapters", action: () => {
                foreach (var chapter in app.Story.ChapterList) {
                    chapter.IsUnlocked = true;
                }
            });
            CreateAction("Unlock All Achievements", action: () => {
                foreach (var achievement in app.Achievements.AchievementList) {
                    achievement.IsUnlocked = true;
                }
            });
            // Does nothing if no theory was active when the popup was built.
            CreateAction("Reset Current Theory", action: () => {
                if (activeTheory != null) {
                    activeTheory.Reset(ResetType.FullReset);
                    // Set after Reset, so the theory ends unlocked whatever Reset did to the flag.
                    activeTheory.IsUnlocked = true;
                    activeTheory.ClearGraphRequested?.Invoke();
                }
            });
            // Moves the session close time four hours back and records the current stars, prestige
            // count and supremacy count as the previous values, inside the synchronized block; the
            // catch-up import then runs after it.
            CreateAction("Simulate Offline Progress", action: () => {
                app.Session.SessionClosedTime = DateTime.UtcNow - TimeSpan.FromHours(4);
                app.Session.PreviousStarAmount = app.Stars.Amount;
                app.Session.PreviousPrestigeCount = app.Statistics.PrestigeCount;
                app.Session.PreviousSupremacyCount = app.Statistics.SupremacyCount;
            }, unsyncedAction: () => {
                app.TimeUpdater.Pause();
                AppUI.Instance.ImportCatchup();
            }, showConfirmationBox: false);
            // The synchronized part is empty; all work happens in the unsynced callback on the
            // calling thread.
            CreateAction("Simulate CT Offline Progress Only", action: () => { }, unsyncedAction: () => {
                // This simulates the offline progress in a blocking way. It doesn't show the catchup popup.
                // It is for testing how fast the simulation is.
                _app.TimeUpdater.Pause();

                // Four hours gives 14400 seconds; the Math.Max below cannot change a value that is
                // already positive.
                double catchupSeconds = TimeSpan.FromHours(4).TotalSeconds;
                catchupSeconds = Math.Max(0, catchupSeconds);

                // The step starts at Automation.Rate/1000 and widens so the loop runs at most
                // about 10000 times. For example, a rate of 100 gives 0.1, and 14400/0.1 = 144000
                // > 10000, so the step becomes 1.44. A rate of 0 makes the division infinite,
                // which also widens the step to 1.44, so the loop still ends.
                double deltaTicks = _app.Automation.Rate / 1000;
                int maxLoopCount = 10000;
                if (catchupSeconds / deltaTicks > maxLoopCount) {
                    deltaTicks = catchupSeconds / maxLoopCount;
                }

                // Only one speed of 1.0, so timeScale is always 1 here.
                var catchupSpeeds = new[] { 1.0 };
                double progressSeconds = 0;
                do {
                    double timeScale = catchupSpeeds[0];
                    double deltaSeconds = deltaTicks * timeScale;
                    // The last step is cut to the remainder plus 1e-8, so progressSeconds passes
                    // catchupSeconds and the loop ends instead of leaving a tiny floating-point
                    // leftover.
                    if (progressSeconds + deltaSeconds > catchupSeconds) deltaSeconds = catchupSeconds - progressSeconds + 1e-8;
                    // The tick gets ten times the step; with a 1.44 step, DoTick receives 14.4.
                    double remainingSeconds = deltaSeconds * 10;

                    if (currentTheory != null && !currentTheory.Paused) {
                        // The multiplier is 1.5 while a reward is active, otherwise 1.
                        currentTheory.DoTick(remainingSeconds, _app.Rewards.IsRewardActive ? 1.5 : 1);
                    }
                    if (currentTheory?.Paused == false && currentTheory.AutoBuyerAvailable && currentTheory.AutoBuyerActive) {
                        // Builds one buy amount per upgrade, all equal to UpgradesBuyAmount, to
                        // match UpgradeList one to one.
                        var buyAmounts = Enumerable.Repeat(currentTheory.UpgradesBuyAmount, currentTheory.UpgradeList.Count).ToList();
                        _app.Buyer.BuyAll(currentTheory.UpgradeList, buyAmounts, false);
                    }

                    progressSeconds += deltaSeconds;
                } while (progressSeconds < catchupSeconds);

                _app.TimeUpdater.Start();
            }, showConfirmationBox: false);
            CreateAction("Remove Rewards", action: () => {
                app.Rewards.Clear();
            });
            // Sums the cost cache entry counts of variables, upgrades, star bonuses, researches,
            // and each theory's regular, permanent and milestone upgrades; it is computed once
            // when the popup is built.
            CreateLabel("Cost Cache", getter: () => {
                var entryCounts = 0;
                foreach (var variable in app.Variables.VariableList) {
                    entryCounts += variable.CostCache.Count;
                }
                foreach (var upgrade in app.Upgrades.UpgradeList) {
                    entryCounts += upgrade.CostCache.Count;
                }
                foreach (var starBonus in app.StarBonuses.StarBonusList) {
                    entryCounts += starBonus.CostCache.Count;
                }
                foreach (var research in app.Researches.ResearchList) {
                    entryCounts += research.CostCache.Count;
                }
                foreach (var theory in app.Theories.TheoryList) {
                    foreach (var upgrade in theory.UpgradeList) {
                        entryCounts += upgrade.CostCache.Count;
                    }
                }
                foreach (var theory in app.Theories.TheoryList) {
                    foreach (var upgrade in theory.PermanentUpgradeList) {
                        entryCounts += upgrade.CostCache.Count;
                    }
                }
                foreach (var theory in app.Theories.TheoryList) {
                    foreach (var upgrade in theory.MilestoneUpgradeList) {
                        entryCounts += upgrade.CostCache.Count;
                    }
                }
                return entryCounts.ToString();
            });
            // GetTotalMemory(true) forces a collection before reporting the byte count, once at
            // build time.
            CreateLabel("Memory", getter: () => GC.GetTotalMemory(true).ToString());
        }

        /// <summary>
        /// Builds a labelled text row. Both Completed and Unfocused commit, so pressing return and
        /// then leaving the field runs the setter twice with the same text.
        /// </summary>
        void CreateEntry(string name, Func<string> getter, Action<string> setter) {
            var grid = new Grid { StyleClass = new[] { "OptionGrid" } };

            var label = new Label { StyleClass = new[] { "OptionLabel" }, Text = name + ":" };

            var entry = new Entry {
                StyleClass = new[] { "OptionEntry" },
                Text = _app.TimeUpdater.SynchronizeWithGameThread(() => getter()),
            };
            entry.Completed += (s, e) => SetValueInEntry();
            entry.Unfocused += (s, e) => SetValueInEntry();

            grid.Children.Add(label, 0, 0);
            grid.Children.Add(entry, 1, 0);
            OptionsLayout.Children.Add(grid);

            // The getter reload after the try runs on success as well, so the text is also
            // rewritten in the getter's formatting, for example three decimals for f(t).
            async void SetValueInEntry() {
                try {
                    _app.TimeUpdater.SynchronizeWithGameThread(() => setter(entry.Text));
                } catch (Exception) {
                    await ShowInfo(_app, "Error", "Invalid Input");
                }
                entry.Text = _app.TimeUpdater.SynchronizeWithGameThread(() => getter());
            }
        }
        /// <summary>
        /// Same pattern as CreateEntry for a boolean: both CheckedChanged and Unfocused apply the
        /// value, and afterwards the box is reloaded from the getter.
        /// </summary>
        void CreateCheckBox(string name, Func<bool> getter, Action<bool> setter) {
            var grid = new Grid { StyleClass = new[] { "OptionGrid" } };

            var label = new Label { StyleClass = new[] { "OptionLabel" }, Text = name + ":" };

            var checkBox = new CheckBox {
                StyleClass = new[] { "OptionCheckBox" },
                IsChecked = _app.TimeUpdater.SynchronizeWithGameThread(() => getter()),
            };
            checkBox.CheckedChanged += (s, e) => SetValueInCheckBox();
            checkBox.Unfocused += (s, e) => SetValueInCheckBox();

            grid.Children.Add(label, 0, 0);
            grid.Children.Add(checkBox, 1, 0);
            OptionsLayout.Children.Add(grid);

            async void SetValueInCheckBox() {
                try {
                    _app.TimeUpdater.SynchronizeWithGameThread(() => setter(checkBox.IsChecked));
                } catch (Exception) {
                    await ShowInfo(_app, "Error", "Invalid Input");
                }
                checkBox.IsChecked = _app.TimeUpdater.SynchronizeWithGameThread(() => getter());
            }
        }
        /// <summary>
        /// The value is read only once, here, and the row is never refreshed afterwards.
        /// </summary>
        void CreateLabel(string name, Func<string> getter) {
            var app = _app;

            var grid = new Grid { StyleClass = new[] { "OptionGrid" } };

            var label = new Label { StyleClass = new[] { "OptionLabel" }, Text = name + ":" };

            var labelValue = new Label {
                StyleClass = new[] { "OptionEntry" },
                Text = app.TimeUpdater.SynchronizeWithGameThread(() => getter()),
            };

            grid.Children.Add(label, 0, 0);
            grid.Children.Add(labelValue, 1, 0);
            OptionsLayout.Children.Add(grid);
        }
        /// <summary>
        /// The action runs inside the synchronized block, then unsyncedAction runs outside it; the
        /// confirmation popup is shown only when showConfirmationBox is true, which is the default.
        /// </summary>
        void CreateAction(string name, Action action, Action unsyncedAction = null, bool showConfirmationBox = true) {
            var button = new Button {
                StyleClass = new[] { "OptionButton" },
                Text = name,
            };

            button.Clicked += async (s, e) => {
                _app.TimeUpdater.SynchronizeWithGameThread(() => {
                    action?.Invoke();
                });
                unsyncedAction?.Invoke();
                if (showConfirmationBox) await ShowInfo(_app, "It's done", "Yes, it is.");
            };

            OptionsLayout.Children.Add(button);
        }

        /// <summary>
        /// Builds an information popup with one message line and pushes it through Popup.TryPush;
        /// callers await this before going on.
        /// </summary>
        async Task ShowInfo(App app, string title, string message) {
            var info = GenericPopup.CreateInformation(app);
            info.Title = title;
            info.Message1 = message;
            await Popup.TryPush(Navigation, info);
        }

        async void OnCloseClicked(object sender, EventArgs e) {
            // Closes this popup through Popup.PopAsync on the same Navigation stack.
            await Popup.PopAsync(Navigation);
        }
    }
}
