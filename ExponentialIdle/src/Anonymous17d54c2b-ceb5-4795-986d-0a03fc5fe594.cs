using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms.Internals;
using System.Net.Http;
using System.Threading;
using Plugin.SimpleAudioPlayer;

namespace ExponentialIdle
{
	/// <summary>
	/// Plays looping music and short clicks. Each click is a semaphore permit handled on a worker
	/// thread, so PlayClick never blocks on the player.
	/// </summary>
	public class Sound
	{
		ISimpleAudioPlayer music;
		public bool IsMusicEnabled
		{
			get
			{
				return _isMusicEnabled;
			}

			set
			{
				// The field is set before PlayMusic because PlayMusic checks IsMusicEnabled.
				_isMusicEnabled = value;
				if (_isMusicEnabled)
				{
					PlayMusic();
				}
				else
				{
					PauseMusic();
				}
			}
		}
		public bool IsSoundEnabled { get; set; } = true;

		bool _isMusicEnabled = true;

		List<ISimpleAudioPlayer> clicks = new List<ISimpleAudioPlayer>();
		bool _isSoundSupported = true;

		public Sound()
		{
			try
			{
				// On Android with a major version below 6, sound is turned off. No players are
				// created, music stays null and clicks stays empty.
				if (Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform == Plugin.DeviceInfo.Abstractions.Platform.Android && Plugin.DeviceInfo.CrossDeviceInfo.Current.VersionNumber.Major < 6)
				{
					_isSoundSupported = false;
				}

				if (_isSoundSupported)
				{
					for (int i = 0; i < 5; i++)
					{
						clicks.Add(CrossSimpleAudioPlayer.CreateSimpleAudioPlayer());
					}
					music = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
					// A failed load is ignored. The players remain and may play nothing.
					try
					{
						foreach (var click in clicks)
						{
							click.Load("click.wav");
							click.Volume = 0.2;
						}
						music.Load("music.mp3");
					}
					catch (Exception)
					{
					}
				}
			}
			catch (NotImplementedException)
			{
			}

			// The worker thread starts even when sound is unsupported. In that case PlayClick
			// never releases a permit, so the thread just waits.
			_soundThread = new System.Threading.Thread(SoundThread);
			// Each permit is one pending click. Release throws once the count would pass
			// int.MaxValue, and PlayClick swallows that.
			_soundThreadSemaphore = new System.Threading.Semaphore(0, int.MaxValue);
			_soundThread.Start();
		}

		public void PlayClick()
		{
			if (_isSoundSupported && IsSoundEnabled)
			{
				try
				{
					_soundThreadSemaphore.Release();
				}
				catch (Exception) { }
			}
		}

		private readonly System.Threading.Thread _soundThread;
		private readonly System.Threading.Semaphore _soundThreadSemaphore;

		public void PlayMusic()
		{
			if (music != null && IsMusicEnabled)
			{
				try
				{
					music.Volume = 1;
					if (!music.IsPlaying)
					{
						// Loop is set only when starting playback, so a resume keeps the looping
						// already set.
						music.Loop = true;
						music.Play();
					}
				}
				catch (Exception)
				{
				}
			}
		}

		public void PauseMusic()
		{
			if(music != null)
			{
				try
				{
					// The volume is zeroed as well as paused. PlayMusic sets it back to 1, so the
					// two must change together.
					music.Volume = 0;
					if (music.IsPlaying)
					{
						music.Pause();
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Uses the first of the five click players that is idle and rewinds it, so up to five
		/// clicks can overlap. If all five are busy, the permit is used up and that click is
		/// dropped.
		/// </summary>
		void SoundThread()
		{
			while (_soundThreadSemaphore.WaitOne())
			{
				foreach (var click in clicks)
				{
					if (!click.IsPlaying)
					{
						click.Seek(0);
						click.Play();
						break;
					}
				}
			}
		}
	}
	public class UI
	{
		/// <summary>
		/// Applies only to Scale, never to FontScale. It is read when the constructor or
		/// UpdateScale runs, so a later change takes effect only after the next UpdateScale.
		/// </summary>
		public static double NonFontScalingFactor = 1;
		
		public double Scale { get; private set; }
		public double FontScale { get; private set; }

		public UI()
		{
			Scale = 1;
			var displayInfo = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
			if (Xamarin.Essentials.DeviceInfo.Idiom == Xamarin.Essentials.DeviceIdiom.Tablet)
			{
				double dimension = Math.Min(displayInfo.Width, displayInfo.Height);
				// On tablets, the shorter side in device-independent units divided by 500, clamped
				// to 1..2. Example: 1536 px at density 2 gives 768 / 500 = 1.536.
				FontScale = Math.Min(Math.Max(1, (dimension / displayInfo.Density)/ 500), 2);
				Scale = FontScale * NonFontScalingFactor;
            }
            else
            {
				// On phones, width in device-independent units, capped at 350, divided by 350,
				// with a floor of 0.8. Example: 720 px at density 2.75 gives 261.8 / 350 ≈ 0.75,
				// which becomes 0.8.
				FontScale = Math.Max(0.8, Math.Min(displayInfo.Width / displayInfo.Density, 350) / 350);
				Scale = FontScale * NonFontScalingFactor;
			}
		}

		public void UpdateScale(Options.UISizes uiSize)
		{
			Scale = 1;
			var displayInfo = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
			if (Xamarin.Essentials.DeviceInfo.Idiom == Xamarin.Essentials.DeviceIdiom.Tablet)
			{
				double dimension = Math.Min(displayInfo.Width, displayInfo.Height);
				Scale = Math.Min(Math.Max(1, (dimension / displayInfo.Density) / 500), 2);
				
				Scale = Math.Max(1, Math.Min(Scale, 2));
				// Large keeps the full tablet boost, Medium keeps half of it, and any other size
				// keeps none. Example: 1.536 with Medium gives 1 + 0.536 × 0.5 = 1.268. Phones
				// ignore uiSize.
				double uiMultiplier = (uiSize == Options.UISizes.Large) ? 1 : (uiSize == Options.UISizes.Medium) ? 0.5 : 0;
				FontScale = 1 + ((Scale - 1) * uiMultiplier);

				Scale = FontScale * NonFontScalingFactor;
			}
			else
			{
				FontScale = Math.Max(0.8, Math.Min(displayInfo.Width / displayInfo.Density, 350) / 350);
				Scale = FontScale * NonFontScalingFactor;
			}
		}
	}

	public class TouchActionEventArgs : EventArgs
	{
		public TouchActionEventArgs(long id, TouchActionType type, Xamarin.Forms.Point location,
										Xamarin.Forms.Point absoluteLocation, bool isInContact)
		{
			Id = id;
			Type = type;
			Location = location;
			AbsoluteLocation = absoluteLocation;
			IsInContact = isInContact;
		}

		public long Id { private set; get; }

		public TouchActionType Type { private set; get; }

		public Xamarin.Forms.Point Location { private set; get; }

		public Xamarin.Forms.Point AbsoluteLocation { private set; get; }

		public bool IsInContact { private set; get; }
	}

	public class TouchEffect : Xamarin.Forms.RoutingEffect
	{
		public event TouchActionEventHandler TouchAction;
		public bool Capture { set; get; } = true;
		public int LongPressTime { get; set; } = 500;
		public int LongPressRepeatTime { get; set; } = 100;

		/// <summary>
		/// Xamarin.Forms resolves this as group name plus effect name, so it must match the
		/// platform effect's registration.
		/// </summary>
		public TouchEffect() : base("ExponentialIdle.TouchEffect")
		{
		}

		public bool LongPressRepeat { get; set; }

		/// <summary>
		/// Shared by all TouchEffect instances and guarded by the lock, since it can be set and
		/// read from different threads.
		/// </summary>
		static int _pointerCount = 0;
		static Object _pointerCountMutex = new object();
		public static void SetPointerCount(int count)
		{
			lock (_pointerCountMutex)
			{
				 _pointerCount = count;
			}
		}

        public static int GetPointerCount()
        {
			int ret = 0;
			lock (_pointerCountMutex)
			{
				ret = _pointerCount;
			}
			return ret;
		}

		public void OnTouchAction(Xamarin.Forms.Element element, TouchActionEventArgs args)
		{
			// Does nothing when there are no subscribers. The element is passed as the sender.
			TouchAction?.Invoke(element, args);
		}

		/// <summary>
		/// Attached properties default to null. They are stored on the view, not the effect, so
		/// each view carries its own commands.
		/// </summary>
		public static readonly Xamarin.Forms.BindableProperty PressedCommandProperty =
			Xamarin.Forms.BindableProperty.CreateAttached("PressedCommand", typeof(System.Windows.Input.ICommand), typeof(TouchEffect), (object)null);

		public static System.Windows.Input.ICommand GetPressedCommand(Xamarin.Forms.BindableObject view)
		{
			return (System.Windows.Input.ICommand)view.GetValue(PressedCommandProperty);
		}

		public static void SetPressedCommand(Xamarin.Forms.BindableObject view, System.Windows.Input.ICommand value)
		{
			view.SetValue(PressedCommandProperty, value);
		}

		public static readonly Xamarin.Forms.BindableProperty PressedCommandParameterProperty =
			Xamarin.Forms.BindableProperty.CreateAttached("PressedCommandParameter", typeof(object), typeof(TouchEffect), (object)null);

		public static object GetPressedCommandParameter(Xamarin.Forms.BindableObject view)
		{
			return view.GetValue(PressedCommandParameterProperty);
		}

		public static void SetPressedCommandParameter(Xamarin.Forms.BindableObject view, object value)
		{
			view.SetValue(PressedCommandParameterProperty, value);
		}

		public static readonly Xamarin.Forms.BindableProperty ReleasedCommandProperty =
			Xamarin.Forms.BindableProperty.CreateAttached("ReleasedCommand", typeof(System.Windows.Input.ICommand), typeof(TouchEffect), (object)null);

		public static System.Windows.Input.ICommand GetReleasedCommand(Xamarin.Forms.BindableObject view)
		{
			return (System.Windows.Input.ICommand)view.GetValue(ReleasedCommandProperty);
		}

		public static void SetReleasedCommand(Xamarin.Forms.BindableObject view, System.Windows.Input.ICommand value)
		{
			view.SetValue(ReleasedCommandProperty, value);
		}

		public static readonly Xamarin.Forms.BindableProperty ReleasedCommandParameterProperty =
			Xamarin.Forms.BindableProperty.CreateAttached("ReleasedCommandParameter", typeof(object), typeof(TouchEffect), (object)null);

		public static object GetReleasedCommandParameter(Xamarin.Forms.BindableObject view)
		{
			return view.GetValue(ReleasedCommandParameterProperty);
		}

		public static void SetReleasedCommandParameter(Xamarin.Forms.BindableObject view, object value)
		{
			view.SetValue(ReleasedCommandParameterProperty, value);
		}

		public static readonly Xamarin.Forms.BindableProperty LongPressReleasedCommandProperty =
			Xamarin.Forms.BindableProperty.CreateAttached("LongPressReleasedCommand", typeof(System.Windows.Input.ICommand), typeof(TouchEffect), (object)null);

		public static System.Windows.Input.ICommand GetLongPressReleasedCommand(Xamarin.Forms.BindableObject view)
		{
			return (System.Windows.Input.ICommand)view.GetValue(LongPressReleasedCommandProperty);
		}

		public static void SetLongPressReleasedCommand(Xamarin.Forms.BindableObject view, System.Windows.Input.ICommand value)
		{
			view.SetValue(LongPressReleasedCommandProperty, value);
		}

		public static readonly Xamarin.Forms.BindableProperty LongPressReleasedCommandParameterProperty =
			Xamarin.Forms.BindableProperty.CreateAttached("LongPressReleasedCommandParameter", typeof(object), typeof(TouchEffect), (object)null);

		public static object GetLongPressReleasedCommandParameter(Xamarin.Forms.BindableObject view)
		{
			return view.GetValue(LongPressReleasedCommandParameterProperty);
		}

		public static void SetLongPressReleasedCommandParameter(Xamarin.Forms.BindableObject view, object value)
		{
			view.SetValue(LongPressReleasedCommandParameterProperty, value);
		}
		public static readonly Xamarin.Forms.BindableProperty LongPressCommandProperty =
			Xamarin.Forms.BindableProperty.CreateAttached("LongPressCommand", typeof(System.Windows.Input.ICommand), typeof(TouchEffect), (object)null);

		public static System.Windows.Input.ICommand GetLongPressCommand(Xamarin.Forms.BindableObject view)
		{
			return (System.Windows.Input.ICommand)view.GetValue(LongPressCommandProperty);
		}

		public static void SetLongPressCommand(Xamarin.Forms.BindableObject view, System.Windows.Input.ICommand value)
		{
			view.SetValue(LongPressCommandProperty, value);
		}

		public static readonly Xamarin.Forms.BindableProperty LongPressCommandParameterProperty =
			Xamarin.Forms.BindableProperty.CreateAttached("LongPressCommandParameter", typeof(object), typeof(TouchEffect), (object)null);

		public static object GetLongPressCommandParameter(Xamarin.Forms.BindableObject view)
		{
			return view.GetValue(LongPressCommandParameterProperty);
		}

		public static void SetLongPressCommandParameter(Xamarin.Forms.BindableObject view, object value)
		{
			view.SetValue(LongPressCommandParameterProperty, value);
		}
	}
}
