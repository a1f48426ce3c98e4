// Stand-in for the Rg.Plugins.Popup package: popup pages shown over the current page, kept on
// PopupNavigation.Instance.PopupStack (top last), pushed and popped on the UI thread.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        internal static Android.Content.Context Context { get; private set; }

        // Must be called by the activity before any popup is shown.
        public static void Init(Android.Content.Context context)
        {
            Context = context;
        }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// Empty here; the real PopupPage adds members such as its animation and closing on a
    /// background tap.
    /// </summary>
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    /// <summary>
    /// The real interface also has Pushing, Pushed, Popping and Popped events, which are absent
    /// here.
    /// </summary>
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
        Task PopAllAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation : IPopupNavigation
    {
        readonly List<PopupPage> _stack = new List<PopupPage>();

        public static IPopupNavigation Instance { get; } = new PopupNavigation();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (_stack) return _stack.ToArray(); }
        }

        /// <summary>
        /// Ignores animate and draws nothing, unlike the real library, which animates the page and
        /// adds a native view for it over the activity's window.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (Popup.Context == null)
                throw new InvalidOperationException("Rg.Plugins.Popup.Popup.Init must be called before a popup is shown.");
            return Device.InvokeOnMainThreadAsync(() =>
            {
                lock (_stack)
                {
                    if (_stack.Contains(page))
                        throw new InvalidOperationException("The popup is already shown.");
                    _stack.Add(page);
                }
                if (page.Parent == null)
                    page.Parent = Application.Current;
                page.SendAppearing();
            });
        }

        public Task PopAsync(bool animate = true)
        {
            return Device.InvokeOnMainThreadAsync(() =>
            {
                PopupPage page;
                lock (_stack)
                {
                    if (_stack.Count == 0)
                        throw new InvalidOperationException("No popup is shown.");
                    page = _stack[_stack.Count - 1];
                    _stack.RemoveAt(_stack.Count - 1);
                }
                Remove(page);
            });
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            return Device.InvokeOnMainThreadAsync(() =>
            {
                lock (_stack)
                {
                    if (!_stack.Remove(page))
                        throw new InvalidOperationException("The popup is not shown.");
                }
                Remove(page);
            });
        }

        public Task PopAllAsync(bool animate = true)
        {
            return Device.InvokeOnMainThreadAsync(() =>
            {
                PopupPage[] pages;
                lock (_stack)
                {
                    if (_stack.Count == 0)
                        throw new InvalidOperationException("No popup is shown.");
                    pages = _stack.ToArray();
                    _stack.Clear();
                }
                for (int i = pages.Length - 1; i >= 0; i--)
                    Remove(pages[i]);
            });
        }

        void Remove(PopupPage page)
        {
            page.SendDisappearing();
            if (page.Parent == Application.Current)
                page.Parent = null;
        }
    }
}

// The app's files import this namespace but call none of its extensions.
namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>
    /// The real class holds extension methods such as PushPopupAsync on INavigation.
    /// </summary>
    public static class NavigationExtension
    {
    }
}
