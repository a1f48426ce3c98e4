// Stand-in for the SlideOverKit package: a page with a slide-in menu view. ShowMenu/HideMenu set
// the menu's IsShown; the host shows the menu's content over the page while it is shown.
using System;
using Xamarin.Forms;

namespace SlideOverKit
{
    public enum MenuOrientation
    {
        LeftToRight,
    }

    public class SlideMenuView : ContentView
    {
        public static readonly BindableProperty IsShownProperty =
            BindableProperty.Create(nameof(IsShown), typeof(bool), typeof(SlideMenuView), false);

        public bool IsShown
        {
            get => (bool)GetValue(IsShownProperty);
            internal set => SetValue(IsShownProperty, value);
        }

        // Colour of the dimmed page behind the shown menu.
        public Color BackgroundViewColor { get; set; } = Color.Transparent;

        // The edge the menu slides in from.
        public MenuOrientation MenuOrientations { get; set; } = MenuOrientation.LeftToRight;

        // Whether the menu covers the whole height of the screen.
        public bool IsFullScreen { get; set; }

        // Space left above the menu (e.g. for a status bar).
        public double TopMargin { get; set; }
    }

    public class MenuContainerPage : ContentPage
    {
        SlideMenuView _slideMenu;

        public SlideMenuView SlideMenu
        {
            get => _slideMenu;
            set
            {
                if (_slideMenu != null)
                    _slideMenu.Parent = null;
                _slideMenu = value;
                if (value != null)
                    value.Parent = this;
            }
        }

        public void ShowMenu()
        {
            if (_slideMenu == null)
                throw new InvalidOperationException("SlideMenu is not set.");
            _slideMenu.IsShown = true;
        }

        public void HideMenu()
        {
            if (_slideMenu != null)
                _slideMenu.IsShown = false;
        }
    }
}
