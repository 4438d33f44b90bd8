// Stand-in for Rg.Plugins.Popup's navigation: the stack of popups over the application's pages.
// A pushed popup gets the application as parent (for its resources) and the main page's size,
// then appears; a removed one disappears and Popped is raised. Calls from another thread are
// carried to the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page, bool isAnimated)
        {
            Page = page;
            IsAnimated = isAnimated;
        }

        public PopupPage Page { get; }
        public bool IsAnimated { get; }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        event EventHandler<PopupNavigationEventArgs> Pushed;
        event EventHandler<PopupNavigationEventArgs> Popped;

        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation : IPopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> _stack = new List<PopupPage>();

        public event EventHandler<PopupNavigationEventArgs> Pushed;
        public event EventHandler<PopupNavigationEventArgs> Popped;

        /// <summary>
        /// A copy, bottom first, so it can be read from any thread and walked while popups change.
        /// </summary>
        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (_stack)
                    return _stack.ToList();
            }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (Device.IsInvokeRequired)
                return Device.InvokeOnMainThreadAsync(() => PushAsync(page, animate));
            lock (_stack)
            {
                if (_stack.Contains(page))
                    throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before pushing it again.");
                _stack.Add(page);
            }

            page.Parent = Application.Current;
            if (Application.Current?.MainPage is Page main)
                page.Layout(main.Bounds);
            page.SendAppearing();
            Pushed?.Invoke(this, new PopupNavigationEventArgs(page, animate));
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage top = PopupStack.LastOrDefault();
            if (top == null)
                throw new IndexOutOfRangeException("No popup page to pop.");
            return RemovePageAsync(top, animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            foreach (PopupPage page in PopupStack.Reverse())
                await RemovePageAsync(page, animate);
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (Device.IsInvokeRequired)
                return Device.InvokeOnMainThreadAsync(() => RemovePageAsync(page, animate));
            lock (_stack)
            {
                if (!_stack.Remove(page))
                    throw new InvalidOperationException("The page has not been pushed yet or has been removed already.");
            }

            page.SendDisappearing();
            Popped?.Invoke(this, new PopupNavigationEventArgs(page, animate));
            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>
    /// The popup stack is one for the application, so the navigation these are called on is not
    /// used and may be null.
    /// </summary>
    public static class NavigationExtensions
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true) =>
            PopupNavigation.Instance.PushAsync(page, animate);

        public static Task PopPopupAsync(this INavigation navigation, bool animate = true) =>
            PopupNavigation.Instance.PopAsync(animate);

        public static Task PopAllPopupAsync(this INavigation navigation, bool animate = true) =>
            PopupNavigation.Instance.PopAllAsync(animate);

        public static Task RemovePopupPageAsync(this INavigation navigation, PopupPage page, bool animate = true) =>
            PopupNavigation.Instance.RemovePageAsync(page, animate);
    }
}

namespace Rg.Plugins.Popup
{
    /// <summary>
    /// What the host calls when the phone's back button is pressed.
    /// </summary>
    public static class Popup
    {
        /// <summary>
        /// With a popup open, the top one gets the back button; unless it handles it, it is
        /// removed. Returns whether a popup was open; with none, backPressedHandler runs.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var stack = PopupNavigation.Instance.PopupStack;
            if (stack.Count > 0)
            {
                PopupPage top = stack.Last();
                if (!top.SendBackButtonPressed())
                    Device.BeginInvokeOnMainThread(async () => await PopupNavigation.Instance.RemovePageAsync(top));
                return true;
            }

            backPressedHandler?.Invoke();
            return false;
        }
    }
}
