/*
 * Downloads a custom theory script from a URL, parses it into a descriptor and installs it into
 * the app's custom theory collection, guiding the user with popups. The ProgressPopup gets three
 * delegates: the download-and-install work, cancellation, and a completion step that shows the
 * outcome. The work delegate passes its outcome to the completion step through the shared locals
 * descriptor and errorMessage. Download awaits a TaskCompletionSource that completes only when the
 * last popup closes, so callers wait for the user's acknowledgement and not just the download.
 * Every read and write of app.CustomTheories here goes through app.Sync.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ExponentialIdle.View
{
  public static class CustomTheoryDownloader
  {
    /// <summary>
    /// Returns true only when a theory was installed and its success popup has closed; the SDK URL,
    /// a refusal, a cancellation or any error yield false.
    /// </summary>
    public static async Task<bool> Download(INavigation navigation, App app, string url)
    {
      var downloadCancellationTokenSource = new CancellationTokenSource();
      var downloadCancellationToken = downloadCancellationTokenSource.Token;

      CustomTheoryDescriptor descriptor = null;
      string errorMessage = null;
      // Completed from popup callbacks; TrySetResult keeps the first value and ignores later
      // attempts.
      TaskCompletionSource<bool> result = new TaskCompletionSource<bool>();
      // The SDK URL is never downloaded: an information popup is shown and false is returned once
      // it closes.
      if (url == CustomTheoryDescriptor.SdkUrl)
      {
        await ShowSdkPopup(navigation, app);
        result.TrySetResult(false);
      }
      else
      {
        var progressPopup = new ProgressPopup(app,
          async delegate
          {
            try
            {
              // A malformed URL throws here and falls to the general catch, giving the generic
              // add-error message.
              url = new Uri(url).AbsoluteUri;

              var byteData = await DownloadAsync(url, downloadCancellationToken);
              string dataString;
              try
              {
                // Any exception from decoding through saving is reported as a parse error, so the
                // outer handlers only see download failures.
                dataString = System.Text.Encoding.UTF8.GetString(byteData);
                descriptor = CustomTheoryDescriptorJsParser.Parse(dataString);
                descriptor.Url = url;

                CustomTheoryDescriptor existingDescriptor = null;
                CustomTheoryState existingState = null;
                app.Sync(() =>
                {
                  app.CustomTheories.GetDescriptorById(descriptor.Id, out existingDescriptor);
                  app.CustomTheories.GetStateById(descriptor.Id, out existingState);
                });
                // Falls back to the saved state's URL when only progress remains for this id; null
                // means a brand-new theory, and neither reset then applies.
                string oldUrl = existingDescriptor?.Url ?? existingState?.Url;

                // Check if we need a reset
                bool needsReset = oldUrl != null && !CustomTheoryRepository.IsFromRepository(oldUrl) && CustomTheoryRepository.IsFromRepository(url);
                // Example: an old URL outside the repository replaced by a repository URL sets
                // needsReset and wipes the saved state; moving from a non-official to an official
                // URL only clears Tau.
                bool needsResetTau = oldUrl != null && !CustomTheoryRepository.IsOfficial(oldUrl) && CustomTheoryRepository.IsOfficial(url);

                // Check theory permission
                if (!await CustomTheoryPermissionsPopup.CheckAndAskPermissions(app, navigation, descriptor))
                {
                  // With descriptor null and errorMessage still null, the completion step resolves
                  // false without showing any popup.
                  descriptor = null;
                  return;
                }

                // Confirm importing
                if (needsReset && !await ShowNeedsResetPopup(navigation, app))
                {
                  descriptor = null;
                  return;
                }

                // Apply changes
                app.Sync(() =>
                {
                  // A running theory with this id is stopped before its descriptor is replaced and
                  // restarted after saving, so it runs with the new descriptor.
                  bool restartTheory = app.CustomTheories.ActiveTheory is CustomTheory customTheory && customTheory.ScriptId == descriptor.Id;
                  if (restartTheory)
                    app.CustomTheories.StopActiveTheory();

                  app.CustomTheories.AddOrReplaceDescriptor(descriptor);
                  if (needsReset)
                    app.CustomTheories.RemoveState(descriptor.Id);
                  if (needsResetTau && app.CustomTheories.GetStateById(descriptor.Id, out var state))
                    state.Tau = null;

                  Serializer s = new Serializer();
                  // The whole descriptor list is serialized after every change.
                  s.Serialize(app.CustomTheories.Descriptors);

                  if (restartTheory)
                    app.CustomTheories.StartTheory(descriptor.Id);
                });
              }
              catch
              {
                errorMessage = Localization.Get("CustomTheoryAddErrorParse");
              }
            }
            catch (HttpRequestException e)
            {
              errorMessage = e.Message;
            }
            catch (TimeoutException)
            {
              errorMessage = Localization.Get("CustomTheoryAddTimeout");
            }
            catch (TaskCanceledException)
            {
              // Nothing to do here, the user has just canceled the operation
            }
            catch (Exception)
            {
              errorMessage = Localization.Get("CustomTheoryAddError");
            }
          },
          () =>
          {
            // Cancelling aborts GetAsync with a TaskCanceledException, which leaves descriptor and
            // errorMessage both null.
            downloadCancellationTokenSource.Cancel();
          },
          async delegate
          {
            // A non-null descriptor means the install succeeded, because every refusal path sets
            // it back to null.
            if (descriptor != null)
            {
              var popup = GenericPopup.CreateInformation(app);
              popup.Title = descriptor.Name;
              popup.Message1 = Localization.Get("CustomTheoryAddSuccess");
              popup.DisappearingAction = delegate
              {
                result.TrySetResult(true);
              };

              await Popup.TryPush(navigation, popup);
            }
            else if (errorMessage != null)
            {
              var popup = GenericPopup.CreateInformation(app);
              popup.Title = Localization.Get("RewardsPopupPermErrTitle");
              popup.Message1 = errorMessage;
              popup.DisappearingAction = delegate
              {
                result.TrySetResult(false);
              };

              await Popup.TryPush(navigation, popup);
            }
            else
            {
              // Reached after a cancellation or a declined prompt, where there is nothing to
              // report.
              result.TrySetResult(false);
            }
          });

        progressPopup.Title = Localization.Get("CustomTheoryPopupTitle2");
        progressPopup.Message = Localization.Get("CustomTheoryAddDownloading");
        await Popup.TryPush(navigation, progressPopup);
      }

      return await result.Task;
    }

    private static async Task ShowSdkPopup(INavigation navigation, App app)
    {
      var confirmResult = new TaskCompletionSource<bool>();
      var popup = GenericPopup.CreateInformation(app);
      popup.Title = Localization.Get("CustomTheoryPopupTitle");
      popup.Message1 = Localization.Get("CustomTheoryDownloadFromSDK");
      popup.DisappearingAction = delegate
      {
        // The value is ignored; the task only signals that the popup has closed.
        confirmResult.TrySetResult(false);
      };
      await Popup.TryPush(navigation, popup);

      await confirmResult.Task;
    }

    private static async Task<bool> ShowNeedsResetPopup(INavigation navigation, App app)
    {
      bool pressedYes = false;
      var confirmResult = new TaskCompletionSource<bool>();
      var popup = GenericPopup.CreateConfirmation(app);
      popup.Message1 = Localization.Get("CustomTheoryAddConfirmExploit");
      // Only button 1 counts as yes; any other button or a plain dismissal leaves pressedYes
      // false. It is read only after the popup disappears.
      popup.PrePopButtonAction = delegate (int button)
      {
        if (button == 1)
          pressedYes = true;
      };
      popup.DisappearingAction = delegate
      {
        confirmResult.TrySetResult(true);
      };
      await Popup.TryPush(navigation, popup);

      await confirmResult.Task;

      return pressedYes;
    }

    private static async Task<byte[]> DownloadAsync(string url, CancellationToken cancellationToken)
    {
      // A new client per call with a 15-second timeout; the no-cache header asks for a fresh copy
      // of the script.
      HttpClient httpClient = new HttpClient
      {
        Timeout = TimeSpan.FromSeconds(15)
      };
      httpClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true };
      using (HttpResponseMessage httpResponse = await httpClient.GetAsync(url, cancellationToken))
      {
        // Any status other than 200, even another 2xx code, throws a plain Exception, which
        // Download reports as the generic add error.
        if (httpResponse.StatusCode != HttpStatusCode.OK)
          throw new Exception();

        return await httpResponse.Content.ReadAsByteArrayAsync();
      }
    }
  }
}
