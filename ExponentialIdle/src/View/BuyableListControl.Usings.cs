using System;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

using static System.FormattableString;

namespace ExponentialIdle.View
{
	public partial class BuyableList : ContentView
	{
	}
}
