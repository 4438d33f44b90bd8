/*
 * Shows a popup that describes a custom theory from a repository and lets the player download it.
 * When it appears, it fetches a JSON file stored beside the theory's URL and shows the description
 * for the active language, falling back to the "default" entry, or an error text on any failure. A
 * successful download closes this popup and the one beneath it.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.IO;
using System.Text;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Animations;

using Plugin.InAppBilling;

namespace ExponentialIdle.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CustomTheoryAddFromRepoPopup : PopupContentView
	{
		private App _app;
		private CustomTheoryDescriptor _descriptor;

		/// <summary>
		/// Maps the JSON "description" object, keyed by language code plus "default"; the lowercase
		/// name matches the JSON key because System.Text.Json compares names case-sensitively by
		/// default.
		/// </summary>
		private class RepoDescriptor{
			public System.Collections.Generic.Dictionary<string, string> description { get; set; }
		}

		public CustomTheoryAddFromRepoPopup(App app, CustomTheoryDescriptor descriptor)
		{
			PopupPage current = Popup.GetCurrentPopupPage();

			_app = app;
			_descriptor = descriptor;
			InitializeComponent();
			Title = _descriptor.Name;
			AuthorLabel.Text = _descriptor.Authors;
			SourceLabel.Text = _descriptor.Url;
		}

		public override async Task OnAppearingAsync()
		{
			await base.OnAppearingAsync();
			try{
				var client = new HttpClient();
				client.Timeout = TimeSpan.FromSeconds(5);

				// For example, a URL ending in "theory.js" becomes one ending in "theory.json".
				string url = Path.ChangeExtension(_descriptor.Url, ".json");

				client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue()
				{ NoCache = true };
				using (HttpResponseMessage response = await client.GetAsync(url))
				{
					// A non-OK status leaves the description label unchanged, with no error text.
					if (response.StatusCode == HttpStatusCode.OK)
					{
						byte[] buffer = response.Content.ReadAsByteArrayAsync().Result;
						RepoDescriptor rDescriptor = JsonSerializer.Deserialize<RepoDescriptor>(Encoding.UTF8.GetString(buffer));

						string lang = Localization.ActiveLanguage.Code;

						// A missing "default" key or a null description throws, and the catch
						// below shows the error text instead.
						DescriptionLabel.Text = rDescriptor.description.TryGetValue(lang, out string val) ? val : rDescriptor.description["default"];
					}
				}
			}
			catch (Exception){
				DescriptionLabel.Text = Localization.Get("CustomTheoryAddError");
			}
			// Runs after both success and failure, so the waiting frame is always replaced.
			WaitingFrame.IsVisible = false;
			DescriptionFrame.IsVisible = true;
		}	

		private async void OnDownloadClicked(object sender, EventArgs e)
		{
			AppServices.Instance.Sound.PlayClick();

			PopupPage current = Popup.GetCurrentPopupPage();
			PopupPage previous = Popup.GetPreviousPopupPage();

			// Both popups close only when the download reports true; otherwise both stay open.
			if (await CustomTheoryDownloader.Download(Navigation, _app, _descriptor.Url))
			{
				await Popup.PopAsync(Navigation, current);
				await Popup.PopAsync(Navigation, previous);
			}
		}
	}
}
