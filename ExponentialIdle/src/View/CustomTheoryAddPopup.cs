/*
 * Shows a popup that lists custom theories from a remote repository and installs one from a typed
 * URL. The constructor starts a background fetch of the repository's JSON list and turns each
 * entry into a descriptor. The result is handed back on the main thread: the full list is stored
 * in _allDescriptors and the visible list is rebuilt. Search edits refilter that stored list
 * without fetching it again. Only theories that are not installed, or that have a newer version
 * than the installed one, are shown.
 */
using Rg.Plugins.Popup.Pages;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    public partial class CustomTheoryAddPopup : PopupContentView
    {
        private App _app;

        /// <summary>
        /// The bound collection is cleared and refilled in place, so the binding set in OnAppearing
        /// keeps tracking it.
        /// </summary>
        private ObservableCollection<CustomTheoryAddViewModel> _context = new ObservableCollection<CustomTheoryAddViewModel>();
        /// <summary>
        /// Stays null until a fetch succeeds and is set back to null when one fails; while it is
        /// null, UpdateTheoryList shows the error frame.
        /// </summary>
        private List<CustomTheoryDescriptor> _allDescriptors;
        /// <summary>
        /// An empty filter matches every descriptor, because Contains("") is true.
        /// </summary>
        private string _filter = "";

        public CustomTheoryAddPopup(App app)
        {
            _app = app;

            InitializeComponent();

            Title = Localization.Get("CustomTheoryPopupTitle");

            DownloadTheoryList();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            BindableLayout.SetItemTemplate(TheoryLayout, CreateTheoryTemplate());
            BindableLayout.SetItemsSource(TheoryLayout, _context);
        }

        private async void OnDownload(object sender, System.EventArgs e)
        {
            // The popup to close is captured before the await, and it is popped only when Download
            // reports success.
            var poppedPopup = Popup.GetCurrentPopupPage();
            if (await CustomTheoryDownloader.Download(Navigation, _app, TheoryUrlEntry.Text))
            {
                await Popup.PopAsync(Navigation, poppedPopup);
            }
        }

        private void DownloadTheoryList()
        {
            // The blocking .Result calls run on a pool thread so the UI thread is not held. The
            // task is not awaited.
            _ = Task.Run(() =>
            {
                try
                {
                    var client = new HttpClient();
                    // A request that runs past five seconds throws, and the catch below then shows
                    // the error frame.
                    client.Timeout = System.TimeSpan.FromSeconds(5);

                    var url = CustomTheoryRepository.RepositoryJsonFile;

                    // No-cache asks for a fresh copy of the list rather than a cached one.
                    client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true };
                    using (var response = client.GetAsync(url).Result)
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            var bytes = response.Content.ReadAsByteArrayAsync().Result;
                            var str = Encoding.UTF8.GetString(bytes);
                            var repoList = JsonSerializer.Deserialize<List<RepoDescriptor>>(str);
                            var descriptors = new List<CustomTheoryDescriptor>();

                            foreach (var repo in repoList)
                            {
                                // Entries without an id are skipped.
                                if (string.IsNullOrEmpty(repo.id))
                                    continue;
                                // Version and ReleaseOrder fall back to 1 when they are missing or
                                // not integers: "3" gives 3, while "3a" or null gives 1.
                                CustomTheoryDescriptor descriptor = new CustomTheoryDescriptor()
                                {
                                    Url = CustomTheoryRepository.RepositoryUrl + repo.relativeUrl,
                                    Id = repo.id,
                                    Authors = repo.authors ?? null,
                                    Version = int.TryParse(repo.version, out int version) ? version : 1,
                                    ReleaseOrder = int.TryParse(repo.releaseOrder, out int releaseOrder) ? releaseOrder : 1,
                                    Description = repo.description ?? ""
                                };

                                if (repo.name != null)
                                {
                                    // The name map is keyed by language code and falls back to its
                                    // "default" entry. A missing "default" key throws, so the
                                    // catch replaces the whole list with the error frame.
                                    descriptor.Name = repo.name.TryGetValue(Localization.ActiveLanguage.Code, out string name) ? name : (repo.name["default"] ?? "");
                                }
                                else
                                {
                                    descriptor.Name = "";
                                }


                                descriptors.Add(descriptor);
                            }

                            // Fields and views are changed only on the main thread.
                            MainThread.InvokeOrQueue(() =>
                            {
                                _allDescriptors = descriptors;
                                UpdateTheoryList();
                            });
                        }
                        else
                        {
                            // Any other status shows the error frame, as a failed request does.
                            throw new System.Exception();
                        }
                    }
                }
                catch (System.Exception)
                {
                    // Any failure ends up here, whether from the network, a timeout, the JSON or a
                    // non-OK status.
                    MainThread.InvokeOrQueue(() =>
                    {
                        _allDescriptors = null;
                        UpdateTheoryList();
                    });
                }
            }).ConfigureAwait(false);
        }

        private void UpdateTheoryList()
        {
            List<CustomTheoryDescriptor> filteredDescriptors = null;
            var viewModels = new List<CustomTheoryAddViewModel>();

            if (_allDescriptors != null)
            {
                var filter = _filter.ToLower();
                // The filter is a case-insensitive substring match on name, authors (when present)
                // or description.
                filteredDescriptors = _allDescriptors.Where(d => (d.Name.ToLower().Contains(filter) ||
                                                                 (d.Authors != null && d.Authors.ToLower().Contains(filter)) ||
                                                                 d.Description.ToLower().Contains(filter))).ToList();
                _app.Sync(() =>
                {
                    foreach (var descriptor in filteredDescriptors)
                    {
                        bool installed = _app.CustomTheories.GetDescriptorById(descriptor.Id, out var installedDescriptor);
                        // An entry is offered as an update only if it is strictly newer. For
                        // example, installed 2 and repository 3 is shown as an update, while 2 and
                        // 2 is hidden.
                        bool newVersion = installed && descriptor.Version > installedDescriptor.Version;

                        if (!installed || newVersion)
                        {
                            viewModels.Add(new CustomTheoryAddViewModel(_app, Navigation, newVersion, descriptor));
                        }
                    }
                });
            }

            // Official theories sort before unofficial ones, and each group is ordered by release
            // order. A default release order known to CustomTheories overrides the descriptor's
            // own value. For example, an official theory with order 5 comes before an unofficial
            // one with order 1.
            viewModels.Sort((v0, v1) =>
            {
                int order0 = 0;
                int order1 = 0;

                if (!_app.CustomTheories.TryGetTheoryDefaultReleaseOrder(v0.Descriptor.Id, out order0))
                    order0 = v0.Descriptor.ReleaseOrder;
                if (!_app.CustomTheories.TryGetTheoryDefaultReleaseOrder(v1.Descriptor.Id, out order1))
                    order1 = v1.Descriptor.ReleaseOrder;

                if (v0.IsOfficial && v1.IsOfficial)
                    return order0.CompareTo(order1);

                if (v0.IsOfficial && !v1.IsOfficial)
                    return -1;
                if (!v0.IsOfficial && v1.IsOfficial)
                    return 1;

                return order0.CompareTo(order1);
            });

            _context.Clear();
            foreach (var viewModel in viewModels)
            {
                _context.Add(viewModel);
            }

            // With an active filter, the list frame stays visible even when nothing matches, so
            // the "no theories" frame appears only for an unfiltered empty result.
            var presentTheories = viewModels.Count != 0 || !string.IsNullOrEmpty(_filter);

            WaitingFrame.IsVisible = false;
            ErrorFrame.IsVisible = _allDescriptors == null;
            NoTheoriesFrame.IsVisible = _allDescriptors != null && !presentTheories;
            TheoryListFrame.IsVisible = _allDescriptors != null && presentTheories;
        }

        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke refilters immediately.
            _filter = e.NewTextValue;
            UpdateTheoryList();
        }

        private void OnSearchCompleted(object sender, System.EventArgs e)
        {
            // Completing the search reads the entry's current text and refilters with it.
            _filter = FilterEntry.Text;
            UpdateTheoryList();
        }
    }
}
