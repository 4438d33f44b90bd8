/*
 * Shows and drives the time-acceleration button: Update reads acceleration state from the app's
 * time object and applies it to the view through MainThread.InvokeOrQueue. Touch handlers change
 * that state only through TimeUpdater.SynchronizeWithGameThread. Init must run before Connect,
 * Update or any tap, since each one uses _app.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ExponentialIdle.Controller;

namespace ExponentialIdle.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AccelerationControl : ContentView
	{
		private App _app;

		/// <summary>
		/// Counts presses since the last long-press release; reaching 10 sets the hold-not-tap
		/// achievement flag on every later press.
		/// </summary>
		private int _accelerationTapCount;
		
		public AccelerationControl()
		{
			InitializeComponent();
		}

		public void Init(App app)
		{
			_app = app;

			_app.TimeUpdater.SynchronizeWithGameThread(() => Update());
		}
		
		public void Connect()
		{
			_app.TimeUpdater.TickCompleted += Update;
			// Refreshes once right away, so the view matches current state without waiting for the
			// next tick.
			_app.TimeUpdater.SynchronizeWithGameThread(() => Update());
		}
		public void Disconnect()
		{
			_app.TimeUpdater.TickCompleted -= Update;
		}

		public void Update()
		{
			// State is read here and captured by the queued lambda, so the UI applies these values
			// rather than reading them again later.
			bool accelerationEnabled = _app.Time.AccelerationEnabled;

			bool accelerationActive = _app.Time.AccelerationActive;
			BigNumber accelerationMultiplier = _app.Time.AccelerationMultiplier;

			MainThread.InvokeOrQueue(nameof(AccelerationControl), () =>
			{
				AccelerateButton.Opacity = accelerationActive ? 1 : 0.5;

				AccelerateLayout.IsVisible = accelerationEnabled;
				if (accelerationEnabled)
				{
					string multiplier = accelerationMultiplier.ToString(2, 1, BigNumber.ToStringRoundingRule.Down);
					// A multiplier that rounds down to 1.00 (e.g. 1.009) shows no label at all.
					if (multiplier != "1.00")
						AccelerateMultiplier.LaTeX = $"\\times {multiplier}";
					else
						AccelerateMultiplier.LaTeX = "";
				}
			});
		}

		private void OnAccelerateTapped(object sender, TouchActionEventArgs e)
		{
			if (e.Type == TouchActionType.Pressed)
			{
				ActivateAcceleration();

				if (++_accelerationTapCount >= 10)
					_app.TimeUpdater.SynchronizeWithGameThread(() => _app.Achievements.FlagHoldNotTap = true);
			}
			else if (e.Type == TouchActionType.Cancelled || e.Type == TouchActionType.Released || e.Type == TouchActionType.LongpressReleased)
			{
				// A soft release keeps the multiplier and grace period; only
				// HardDeactivateAcceleration resets them to One and 0.
				DeactivateAcceleration(false);
				if (e.Type == TouchActionType.LongpressReleased)
				{
					_accelerationTapCount = 0;
				}
			}
		}
		private void ActivateAcceleration()
		{
			_app.TimeUpdater.SynchronizeWithGameThread(() => _app.Time.AccelerationActive = true);
		}
		public void HardDeactivateAcceleration()
		{
			DeactivateAcceleration(true);
		}
		private void DeactivateAcceleration(bool hardDeactivate)
		{
			_app.TimeUpdater.SynchronizeWithGameThread(() =>
			{
				_app.Time.AccelerationActive = false;
				if (hardDeactivate)
				{
					_app.Time.AccelerationMultiplier = BigNumber.One;
					_app.Time.AccelerationGracePeriod = 0.0;
				}
			});
		}
	}
}
