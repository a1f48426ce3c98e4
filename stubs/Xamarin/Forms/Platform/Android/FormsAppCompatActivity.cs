// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: the activity that shows a Forms
// Application on the (simulated) screen. It forwards the activity lifecycle to the Application, sends
// Appearing/Disappearing and a screen-sized layout to the pages that come into view, enables their
// elements as their renderers would (attaching each WebView), shows DisplayAlert/DisplayActionSheet as
// dialogs and handles the back button.
using System;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application _application;
        bool _stopped;
        List<Page> _shown = new List<Page>();
        readonly HashSet<WebView> _webViews = new HashSet<WebView>();

        // The dialogs open on top of everything, the last one in front.
        public List<PlatformDialog> Dialogs { get; } = new List<PlatformDialog>();

        // The pages in view after the last frame: the main (or top modal) page with the pages it holds, then the popups.
        public IReadOnlyList<Page> ShownPages => _shown;

        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
                Show(new PlatformDialog(Dialogs, args.Title, args.Message, new[] { args.Accept, args.Cancel },
                    answer => args.SetResult(answer != null && answer == args.Accept))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
                Show(new PlatformDialog(Dialogs, args.Title, null, args.Buttons.Concat(new[] { args.Destruction, args.Cancel }),
                    answer => args.SetResult(answer ?? args.Cancel))));
            UiThread.Idle += Refresh;
        }

        void Show(PlatformDialog dialog) => UiThread.Post(() => Dialogs.Add(dialog));

        protected override void OnStart()
        {
            base.OnStart();
            if (_stopped)
                _application?.SendResume();
            else
                _application?.SendStart();
            _stopped = false;
        }

        protected override void OnStop()
        {
            base.OnStop();
            _application?.SendSleep();
            _stopped = true;
        }

        // The activity's window goes, and its dialogs and popups with it.
        public override void Finish()
        {
            base.Finish();
            UiThread.Idle -= Refresh;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            Dialogs.Clear();
            if (PopupNavigation.Instance.PopupStack.Count > 0)
                PopupNavigation.Instance.PopAllAsync();
        }

        // Back closes the front dialog, else the top popup, else the top modal page, else goes back in the
        // main page's navigation; on the first page it leaves the app.
        public override void OnBackPressed()
        {
            if (Dialogs.Count > 0)
            {
                Dialogs.Last().Answer(null);
                return;
            }
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                PopupNavigation.Instance.PopAsync();
                return;
            }
            var modals = _application?.NavigationProxy.ModalStack;
            if (modals?.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed())
                    _application.NavigationProxy.PopModalAsync();
                return;
            }
            if (_application?.MainPage?.SendBackButtonPressed() == true)
                return;
            base.OnBackPressed();
        }

        // One frame: the pages that came into view appear and are laid out on the screen, those gone disappear.
        void Refresh()
        {
            if (_application?.MainPage == null)
                return;
            var shown = new List<Page>();
            var modals = _application.NavigationProxy.ModalStack;
            AddWithInnerPages(shown, modals.Count > 0 ? modals[modals.Count - 1] : _application.MainPage);
            foreach (var popup in PopupNavigation.Instance.PopupStack)
                AddWithInnerPages(shown, popup);
            // Every element in view has its renderer: it is measured natively and a page's alerts show.
            foreach (var element in shown.SelectMany(Descendants).OfType<VisualElement>())
            {
                element.IsPlatformEnabled = true;
                if (element is WebView webView && _webViews.Add(webView))
                    WebViewStandIn.Attach(webView);
            }
            foreach (var page in _shown.Except(shown).Reverse())
                page.SendDisappearing();
            foreach (var page in shown.Except(_shown))
            {
                page.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
                page.SendAppearing();
            }
            _shown = shown;
        }

        static void AddWithInnerPages(List<Page> pages, Page page)
        {
            while (page != null)
            {
                pages.Add(page);
                page = (page as IPageContainer<Page>)?.CurrentPage ?? (page as FlyoutPage)?.Detail;
            }
        }

        static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));
    }

    // An Android dialog showing a DisplayAlert or DisplayActionSheet; Answer(null) is the back button.
    public class PlatformDialog
    {
        readonly List<PlatformDialog> _shownIn;
        readonly Action<string> _answer;

        public PlatformDialog(List<PlatformDialog> shownIn, string title, string message, IEnumerable<string> buttons, Action<string> answer)
        {
            _shownIn = shownIn;
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => b != null).ToList();
            _answer = answer;
        }

        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }

        public void Answer(string button)
        {
            _shownIn.Remove(this);
            _answer(button);
        }
    }
}
