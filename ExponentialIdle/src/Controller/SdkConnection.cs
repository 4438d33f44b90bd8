/*
 * Links an external SDK tool, over a line-based TCP connection, to the app's development custom
 * theory. Incoming lines are JSON triples of id, command and data. "SetDevelopmentTheoryScript"
 * parses a script and installs it as the development theory. "ExecuteScript" evaluates code inside
 * that theory and replies with a Result. When the active theory's descriptor carries the SDK URL,
 * its logging, error and reset hooks are routed back over the same connection, and every outgoing
 * message takes the next _messageId.
 */
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ExponentialIdle.View;

namespace ExponentialIdle.Controller
{
	public class SdkConnection : IDisposable
	{
		public string IpAddress { get; set; } = "";
		public int Port { get; set; } = 5555;
		public bool IsConnected => _tcpClient != null && _tcpClient.IsConnected;

		private App _app;
		private TcpClient _tcpClient;
		private string _previousError;
		private CustomTheory _developmentTheory;
		/// <summary>
		/// Counter stamped on each outgoing command and post-incremented, so the first message sent
		/// carries id 0.
		/// </summary>
		private long _messageId;

		public SdkConnection(App app)
		{
			_app = app;
			_app.CustomTheories.ActiveTheoryChanged += OnActiveTheoryChanged;
		}

		public async Task Connect()
		{
			// Any earlier client is disposed first, so repeated Connect calls never leave two
			// clients receiving messages.
			Disconnect();

			_tcpClient = new TcpClient();
			_tcpClient.MessageReceived += OnMessageReceived;

			try
			{
				await _tcpClient.ConnectAsync(IpAddress, Port);
			}
			catch (NullReferenceException)
			{
				// A null reference or disposed object during connecting only tears the client
				// down, while any other exception is rethrown after cleanup.
				Disconnect();
			}
			catch (ObjectDisposedException)
			{
				Disconnect();
			}
			catch (Exception)
			{
				Disconnect();
				throw;
			}
		}

		public void Disconnect()
		{
			if (_tcpClient != null)
			{
				_tcpClient.Dispose();
			}
			_tcpClient = null;
		}

		public void Dispose()
		{
			Disconnect();
		}

		private void OnErrorReported(string error)
		{
			// Only an error that differs from the last one sent is forwarded, so an error raised
			// twice in a row produces one message. Installing a new script clears the remembered
			// error.
			if (error != _previousError)
			{
				SendErrorCommand(error);
				_previousError = error;
			}
		}

		private void SendErrorCommand(string error)
		{
			SendLogCommand("Error: " + error);
		}

		private void SendLogCommand(string message)
		{
			SendCommand("Log", message);
		}

		private void SendResult(long id, string result)
		{
			// The result pair is serialized once here and then embedded as the data string of the
			// outer command, so the receiver decodes JSON twice.
			SendCommand("Result", JsonSerializer.Serialize(Tuple.Create(id, result)));
		}

		private void SendCommand(string key, string value)
		{
			// Without a client the message is dropped rather than queued.
			if (_tcpClient != null)
			{
				var command = Tuple.Create(_messageId++, key, value);
				_tcpClient.SendMessage(JsonSerializer.Serialize(command));
			}
		}

		public void OnMessageReceived(string message)
		{
			try
			{
				// Malformed JSON, a null payload or an unknown command is silently ignored by the
				// catch below.
				var obj = JsonSerializer.Deserialize<Tuple<long, string, string>>(message);
				var id = obj.Item1;
				var command = obj.Item2;
				var data = obj.Item3;
				switch (command)
				{
					case "SetDevelopmentTheoryScript":
						{
							SendLogCommand("Theory sent.");
							SetDevelopmentTheoryScript(data);
							break;
						}

					case "ExecuteScript":
						{
							var result = ExecuteScript(data);
							SendResult(id, result);
							break;
						}
				}
			}
			catch (Exception)
			{ }
		}

		private void OnActiveTheoryChanged()
		{
			// Only a custom theory whose descriptor URL equals the SDK URL counts as the
			// development theory, and that URL is forced onto every script received here.
			if (_app.CustomTheories.ActiveTheory is CustomTheory ct
				&& _app.CustomTheories.GetDescriptorById(ct.ScriptId, out CustomTheoryDescriptor descriptor)
				&& descriptor.Url == CustomTheoryDescriptor.SdkUrl)
			{
				_developmentTheory = ct;
				SetServices(_developmentTheory.Services);
			}
			else
			{
				_developmentTheory = null;
			}
		}

		private void SetServices(Js.Services services)
		{
			services.Context.MessageLogged = SendLogCommand;
			services.Context.ErrorReported = OnErrorReported;
			// Lets the running theory ask for a reset, which reloads the current development
			// script with its saved state removed.
			services.ResetTheoryRequested = theory => ResetTheory(theory);
		}

		private void SetDevelopmentTheoryScript(string script, bool resetTheory = false, Action onCompleted = null)
		{
			CustomTheoryDescriptor descriptor = null;

			try
			{
				// Throw exception if script cannot be interpreted as custom theory
				descriptor = CustomTheoryDescriptorJsParser.Parse(script);
				descriptor.Url = CustomTheoryDescriptor.SdkUrl;
			}
			catch (Exception e)
			{
				SendErrorCommand(e.Message);
			}

			if (descriptor != null)
			{
				// Popups and theory changes run on the main thread. onCompleted is invoked on
				// every path, including parse failure, because ResetTheory blocks until it fires.
				MainThread.InvokeOrQueue(async () =>
				{
					try
					{
						bool requestAccepted = true;
						CustomTheoryDescriptor existingDescriptor = null;

						// Ask user whether they really wish to overwrite the dev theory
						if (_app.Sync(() => _app.CustomTheories.GetDescriptorById(descriptor.Id, out existingDescriptor))
							&& CustomTheoryRepository.IsFromRepository(existingDescriptor.Url)
							&& !CustomTheoryRepository.IsFromRepository(descriptor.Url)
							&& !await ShowWillEventuallyNeedResetPopup(Xamarin.Forms.Application.Current.MainPage.Navigation, _app))
						{
							SendErrorCommand("Theory not updated: User refused to apply the theory.");
							requestAccepted = false;
						}

						// Ask user for permissions if theory requires permissions
						if (requestAccepted && !await CustomTheoryPermissionsPopup.CheckAndAskPermissions(_app, Xamarin.Forms.Application.Current.MainPage.Navigation, descriptor))
						{
							SendErrorCommand("Theory not updated: User refused the requested permissions.");
							requestAccepted = false;
						}

						if (requestAccepted)
						{
							_app.Sync(() =>
							{
								// A running development theory is stopped, and so saved, before it is
								// replaced, so the restart carries on from where it was.
								if (resetTheory || _developmentTheory != null)
								{
									_app.CustomTheories.StopActiveTheory();
								}
								if (resetTheory)
								{
									// Removing the saved state makes the restarted theory begin
									// from scratch instead of resuming.
									_app.CustomTheories.RemoveState(descriptor.Id);
								}

								_previousError = null;

								// Set or overwrite existing development theory and restart it
								_app.CustomTheories.AddOrReplaceDescriptor(descriptor);
								Serializer customTheoryDescriptorSerializer = new Serializer();
								// Persists the updated descriptor list before the theory starts.
								customTheoryDescriptorSerializer.Serialize(_app.CustomTheories.Descriptors);
								// The callback wires the new theory's services to this connection
								// as it starts.
								_app.CustomTheories.StartTheory(descriptor.Id, s => SetServices(s));
							});
						}
					}
					catch (Exception e)
					{
						SendErrorCommand(e.Message);
					}

					onCompleted?.Invoke();
				});
			}
			else
			{
				onCompleted?.Invoke();
			}
		}

		private void ResetTheory(Theory theory)
		{
			// Null when no development theory is active, in which case the reset request does
			// nothing.
			string script = _app.Sync(() => _developmentTheory?.Script);
			if (script != null)
			{
				// Starts at zero, so WaitOne blocks until the completion callback releases it
				// once.
				var semaphore = new Semaphore(0, 1);
				_app.AntiSync(() =>
				{
					SetDevelopmentTheoryScript(script, true, () =>
					{
						// Actions executed from AntiSync will block (Sync) but not wait for (AntiSync) other actions:
						// This might lead to situations where the Sync to set a Double property is
						// executed AFTER theory reset - thus not changing the property to the desired value.
						// As a workaround, we manually wait for SetDevelopmentTheoryScript is completed before releasing the semaphore.
						// The semaphore is needed as an action cannot be awaited in AntiSync.

						semaphore.Release();
					});

					semaphore.WaitOne();
				});
			}
		}

		private string ExecuteScript(string script)
		{
			return _app.Sync(() =>
			{
				if (_developmentTheory != null)
				{
					var context = _developmentTheory.Services.Context;
					try
					{
						// A null evaluation result becomes the JSON text "null", and a string
						// result is returned quoted.
						var result = context.Evaluate(script)?.ToString();

						return JsonSerializer.Serialize(result);
					}
					catch (Exception e)
					{
						SendErrorCommand(context.GetErrorMessage(e));
					}
				}
				else
				{
					SendErrorCommand("You cannot execute a command in this theory.");
				}
				// Reached on failure, and the caller still sends a Result carrying a null payload
				// for the request id.
				return null;
			});
		}

		private async static Task<bool> ShowWillEventuallyNeedResetPopup(Xamarin.Forms.INavigation navigation, App app)
		{
			bool pressedYes = false;
			TaskCompletionSource<bool> confirmResult = new TaskCompletionSource<bool>();

			var popup = GenericPopup.CreateConfirmation(app);
			popup.Message1 = Localization.Get("CustomTheoryAddConfirmExploit2");
			popup.PrePopButtonAction = (int button) =>
			{
				if (button == 1)
				{
					pressedYes = true;
				}
			};
			// Closing the popup completes the wait whatever button was pressed, and only button 1
			// counts as confirmation.
			popup.DisappearingAction = () => confirmResult.TrySetResult(true);
			await Popup.TryPush(navigation, popup);
			await confirmResult.Task;

			return pressedYes;
		}
	}
}
