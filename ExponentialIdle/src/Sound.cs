/*
 * Plays the click sound and the looping music. PlayClick only releases a semaphore; a background
 * thread started in the constructor takes one release per click and plays the first of five pooled
 * players not already playing, so up to five clicks overlap and any more are dropped. On Android
 * below version 6 no player is created, so music stays null and clicks are skipped.
 */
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
				// Set before PlayMusic runs, since PlayMusic checks IsMusicEnabled and would not
				// start otherwise.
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

			_soundThread = new System.Threading.Thread(SoundThread);
			// Starts at zero, so the thread waits until the first click; each PlayClick adds one
			// wake-up.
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
					// Only a stopped player is started, so calling PlayMusic again does not
					// restart the track.
					if (!music.IsPlaying)
					{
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

		void SoundThread()
		{
			while (_soundThreadSemaphore.WaitOne())
			{
				foreach (var click in clicks)
				{
					if (!click.IsPlaying)
					{
						// Rewinds, since a pooled player has already played the click before.
						click.Seek(0);
						click.Play();
						break;
					}
				}
			}
		}
	}
}
