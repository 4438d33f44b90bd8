/*
 * Lists custom theories in a popup, merging saved theory states with descriptors that have no
 * state yet, sorting them and refreshing their shown values on every tick. The constructor builds
 * the list once, OnAppearing binds it and subscribes to tick, id-invalidation and active-theory
 * events, and OnDisappearing removes those same handlers. UpdateTheoryList rebuilds the view
 * models inside _app.Sync on the main thread. A background task then re-parses each descriptor's
 * script to refresh names and descriptions. OnTickCompleted combines the per-item update actions
 * and queues them on the main thread.
 */
using ExponentialIdle.Controller;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CustomTheorySelectorPopup : PopupContentView
	{
		App _app;

		/// <summary>
		/// Bound as the layout's items source, so it is cleared and refilled in place rather than
		/// replaced, keeping the binding valid.
		/// </summary>
		ObservableCollection<CustomTheoryViewModel> _context = new ObservableCollection<CustomTheoryViewModel>();

		public CustomTheorySelectorPopup (App app)
		{
            this._app = app;
            
			InitializeComponent ();			

            this.Title = Localization.Get("CustomTheoryPopupTitle");

            UpdateTheoryList();
		}

        public override void OnAppearing()
        {
            base.OnAppearing();

            BindableLayout.SetItemsSource(TheoryLayout, _context);

            // Each subscription here is paired with a removal in OnDisappearing; without it a
            // closed popup would keep rebuilding its list on every event.
            _app.TimeUpdater.TickCompleted += OnTickCompleted;
            _app.CustomTheories.IdsInvalidated += OnIdsInvalidated;
            _app.CustomTheories.ActiveTheoryChanged += OnActiveTheoryChanged;
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();

            _app.TimeUpdater.TickCompleted -= OnTickCompleted;
            _app.CustomTheories.IdsInvalidated -= OnIdsInvalidated;
            _app.CustomTheories.ActiveTheoryChanged -= OnActiveTheoryChanged;
        }

        void OnIdsInvalidated()
        {
            UpdateTheoryList();
        }

        void OnActiveTheoryChanged()
        {
            UpdateTheoryList();
        }

        void UpdateTheoryList()
        {
            // The rebuild touches the bound collection and frame visibility, so it runs through
            // the main-thread queue.
            MainThread.InvokeOrQueue(() =>
            {
                // Step 1: Prepare the updated collection
                List<CustomTheoryViewModel> viewModels = new List<CustomTheoryViewModel>();

                _app.Sync(() =>
                {
                    // Step 1a: Add the custom theories

                    foreach (CustomTheoryState state in _app.CustomTheories.States)
                    {
                        // If the active theory is not a CustomTheory the cast yields null and no
                        // state is marked active.
                        CustomTheory activeTheory = _app.CustomTheories.ActiveTheory as CustomTheory;

                        string symbol = _app.CustomTheories.GetSymbol(state);
                        bool isActive = activeTheory != null && activeTheory.ScriptId == state.Id;

                        Func<BigNumber> GetTau = null;
                        Func<int> GetCompletion = null;
                        // The name is read through a closure so that a rename made later in step 4
                        // is seen on the next read.
                        Func<string> GetName = () => state.Name;

                        // An active theory reports live tau and completion from the running
                        // theory, while an inactive one reports the values stored in its state. A
                        // getter stays null when the theory lacks support or the state holds no
                        // value (Tau null, Completion negative).
                        if (isActive)
                        {
                            if (activeTheory.IsTauSupported())
                            {
                                GetTau = () => _app.CustomTheories.GetEffectiveTau(activeTheory);
                            }

                            if (activeTheory.IsCompletionSupported())
                            {
                                GetCompletion = () => activeTheory.GetCompletion();
                            }
                        }
                        else
                        {
                            if (state.Tau != null)
                            {
                                GetTau = () => _app.CustomTheories.GetEffectiveTau(state);
                            }

                            if (state.Completion >= 0)
                            {
                                GetCompletion = () => state.Completion;
                            }
                        }

                        // The third argument is false for state entries and true for the
                        // descriptor-only entries added below.
                        viewModels.Add(new CustomTheoryViewModel(_app, Navigation, false, state.IsOfficial, state.Url, state.Id, GetName, symbol, GetTau, GetCompletion));
                    }

                    foreach (CustomTheoryDescriptor descriptor in _app.CustomTheories.Descriptors)
                    {
                        // Descriptors that already have a state were listed above, so they are
                        // skipped to avoid a duplicate entry.
                        if (!_app.CustomTheories.IsDescriptorInState(descriptor))
                        {
                            string symbol = _app.CustomTheories.GetSymbol(descriptor);
                            Func<string> GetName = () => descriptor.Name;

                            viewModels.Add(new CustomTheoryViewModel(_app, Navigation, true, descriptor.IsOfficial, descriptor.Url, descriptor.Id, GetName, symbol, null, null));
                        }
                    }

                    // Sorts official entries first by ReleaseOrder, then IsFromRepository entries
                    // by ReleaseOrder, then the rest by Name with null names last. For example,
                    // official A, a non-official repository entry B, local "x" and a local entry
                    // with a null name sort as A, B, "x", null.
                    viewModels.Sort((v0, v1) =>
                    {
                        if (v0.IsOfficial && v1.IsOfficial)
                        {
                            return v0.ReleaseOrder.CompareTo(v1.ReleaseOrder);
                        }
                        else if (v0.IsOfficial && !v1.IsOfficial)
                        {
                            return -1;
                        }
                        else if (!v0.IsOfficial && v1.IsOfficial)
                        {
                            return 1;
                        }
                        else if (v0.IsFromRepository && v1.IsFromRepository)
                        {
                            return v0.ReleaseOrder.CompareTo(v1.ReleaseOrder);
                        }
                        else if (v0.IsFromRepository && !v1.IsFromRepository)
                        {
                            return -1;
                        }
                        else if (!v0.IsFromRepository && v1.IsFromRepository)
                        {
                            return 1;
                        }
                        else if (v0.Name != null && v1.Name != null)
                        {
                            return v0.Name.CompareTo(v1.Name);
                        }
                        else if (v0.Name != null && v1.Name == null)
                        {
                            return -1;
                        }
                        else if (v0.Name == null && v1.Name != null)
                        {
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                    });

                    // Step 2: Update the old collection
                    _context.Clear();

                    foreach (CustomTheoryViewModel viewModel in viewModels)
                    {
                        _context.Add(viewModel);
                    }

                    // Pushes current values into the new view models at once instead of waiting
                    // for the next tick.
                    OnTickCompleted();
                });

                // Step 3: Show or hide empty text
                bool hasItem = _context.Count > 0;
                // Exactly one frame is shown: the list when it has items, the info frame when it
                // is empty.
                TheoryListFrame.IsVisible = hasItem;
                InfoFrame.IsVisible = !hasItem;
            });

            // Step 4: Update theory names
            System.Threading.Tasks.Task.Run(() =>
            {
                // Snapshots are copied under Sync so the loop below works on lists that other code
                // cannot change during iteration.
                List<CustomTheoryState> states = _app.Sync(() => new List<CustomTheoryState>(_app.CustomTheories.States));

                List<CustomTheoryDescriptor> descriptors = _app.Sync(() => new List<CustomTheoryDescriptor>(_app.CustomTheories.Descriptors));

                foreach (CustomTheoryDescriptor descriptor in descriptors)
                {
                    // Only the script read is synchronized; parsing runs outside Sync so the lock
                    // is not held while parsing.
                    string script = _app.Sync(() => descriptor.Script);
                    CustomTheoryDescriptor newDescriptor = CustomTheoryDescriptorJsParser.Parse(
                        script
                    );

                    // Copies the parsed name and description back under Sync and gives every state
                    // with the same Id the new name, which the name getters built above read.
                    _app.Sync(() =>
                    {
                        descriptor.Name = newDescriptor.Name;
                        descriptor.Description = newDescriptor.Description;

                        foreach (CustomTheoryState state in states)
                        {
                            if (state.Id == descriptor.Id)
                            {
                                state.Name = descriptor.Name;
                            }
                        }
                    });
                }

            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The actions returned by each view model are combined with +=. The combined action stays
        /// null when the list is empty or no item returns one, and then nothing is queued. It is
        /// queued under the "CustomTheorySelector" key.
        /// </summary>
        void OnTickCompleted()
        {
            Action action = null;

            foreach (CustomTheoryViewModel viewModel in _context)
            {
                action += viewModel.Update();
            }

            if (action != null)
            {
                MainThread.InvokeOrQueue("CustomTheorySelector", action);
            }
        }

        /// <summary>
        /// Each tap handler plays a click sound before pushing its popup onto this popup's
        /// Navigation.
        /// </summary>
        async void OnAddTapped(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            await Popup.TryPush(Navigation, new CustomTheoryAddPopup(_app));
        }

        async void OnSdkTapped(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            await Popup.TryPush(Navigation, new CustomTheorySdkPopup(_app));
        }

        async void OnInfoTapped(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            await Popup.TryPush(Navigation, new CustomTheoryInfoPopup());
        }

        async void OnCloseClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            // Closes this popup; OnDisappearing then removes the event handlers.
            await Popup.PopAsync(Navigation);
        }
    }
}
