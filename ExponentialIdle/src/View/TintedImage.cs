/*
 * Image with a UseTint flag whose setter reports each new value through TintUpdated.
 */
using System;
using Xamarin.Forms;

namespace ExponentialIdle.View
{
	public class TintedImage : Image
	{
		private bool _useTint;

		public bool UseTint
		{
			get => _useTint;
			set
			{
				_useTint = value;
				TintUpdated?.Invoke(value);
			}
		}

		public Action<bool> TintUpdated;
	}
}
