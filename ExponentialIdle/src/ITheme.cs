/*
 * Declares setters that apply Xamarin.Forms colors to main, image and entry theming targets.
 */
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;

using Xamarin.Forms;

namespace ExponentialIdle
{
    public interface ITheme
    {
        void SetMainColor(Color color);
        void SetImageColor(Color color);
        void SetEntryColor(Color highlight, Color background);
    }
}
