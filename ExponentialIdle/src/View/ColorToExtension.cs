using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ExponentialIdle.View
{
    public static class ColorToExtension
    {
        /// <summary>
        /// Blends each channel from one colour to the other over the given time and hands every
        /// step to the callback. The task ends true when the animation was cancelled.
        /// </summary>
        public static Task<bool> ColorTo(this VisualElement self, Color fromColor, Color toColor, Action<Color> callback, uint length = 250, Easing easing = null)
        {
            Color transform(double t) => Color.FromRgba(
                fromColor.R + t * (toColor.R - fromColor.R),
                fromColor.G + t * (toColor.G - fromColor.G),
                fromColor.B + t * (toColor.B - fromColor.B),
                fromColor.A + t * (toColor.A - fromColor.A));

            var taskCompletionSource = new TaskCompletionSource<bool>();
            self.Animate(nameof(ColorTo), transform, callback, 16, length, easing ?? Easing.Linear, (color, cancelled) => taskCompletionSource.SetResult(cancelled));
            return taskCompletionSource.Task;
        }
    }
}
