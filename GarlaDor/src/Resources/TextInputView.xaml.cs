/*
 * Builds a popup-style view with a title and one of three bodies, chosen by constructor: plain
 * text, text plus a hyperlink, or a tappable list of strings. Each constructor sets which of
 * ContentLabel, LinkLabel and SelectList are visible, then calls SetContent, which reads that
 * visibility to pick the body height and attach the close-button tap. Tapping the close button and
 * tapping a list row both raise CloseButtonEventHandler. For a row tap, SelectedIndex is set
 * first, so a subscriber can read it.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;

namespace GarlaDor.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextInputView : ContentView
    {
        public EventHandler CloseButtonEventHandler { get; set;}

        /// <summary>
        /// Stays 0 for the text constructors; the list constructor sets it to -1 until a row is
        /// tapped.
        /// </summary>
        public int SelectedIndex { get; set; }

        private ObservableCollection<List> _list = new ObservableCollection<List>();

        public ObservableCollection<List> List
        {
            get { return _list; }
        }

        public TextInputView(string titleText, string contentText)
        {
            InitializeComponent();
            TitleLabel.Text = titleText;
            ContentLabel.Text = contentText;
            ContentLabel.IsVisible = true;
            LinkLabel.IsVisible = false;
            SelectList.IsVisible = false;
            this.SetContent();
        }
        public TextInputView(string titleText, string contentText, string HyperlinkText, string HyperlinkUrl)
        {
            InitializeComponent();
            TitleLabel.Text = titleText;
            ContentLabel.Text = contentText;
            ContentLabel.IsVisible = true;
            LinkLabel.IsVisible = true;           
            SelectList.IsVisible = false;
            Hyperlink.Text = HyperlinkText;
            Hyperlink.Url = HyperlinkUrl;
            this.SetContent();
        }
        public TextInputView(string titleText, List<string> list)
        {
            InitializeComponent();
            TitleLabel.Text = titleText;          
            ContentLabel.IsVisible = false;
            LinkLabel.IsVisible = false;
            SelectList.IsVisible = true;
            SelectedIndex = -1;
            // Binding before filling works because ObservableCollection notifies the list of each
            // Add that follows.
            SelectList.ItemsSource = _list;
            foreach (var text in list)
            {
                _list.Add(new List() { listText = text });
            }
            this.SetContent();
        }

        private void SetContent()
        {            
            // This relies on the constructors setting visibility before the call. For text, the
            // area becomes 150 only once the label measures under 100, so a 40-high label gives
            // 150. The list body gets a fixed 200.
            if (ContentLabel.IsVisible)
            {
                ContentLabel.SizeChanged += (sender, e) =>
                {
                    if (ContentLabel.Height < 100)
                    {
                        layoutText.HeightRequest = 150;
                    }
                };
            }
            else
            {                           
                layoutText.HeightRequest = 200;
            }
            var tapGesture = new TapGestureRecognizer();
            // The tapped view is disabled before the handler is raised.
            tapGesture.Tapped += async (s, e) =>
            {
                (s as View).IsEnabled = false;                
                this.CloseButton_Clicked(e);
            };
            CloseButton.GestureRecognizers.Add(tapGesture);
        }

        private void CloseButton_Clicked(EventArgs e)
        {
            CloseButtonEventHandler?.Invoke(this, e);
        }

        void list_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection re-enters this handler with a null item, which the check
            // skips, so rows never stay highlighted.
            if (e.SelectedItem != null)
            {
                SelectList.SelectedItem = null;
            }
        }

        async void list_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // This is set before raising the event so subscribers see the tapped row's index.
            SelectedIndex = e.ItemIndex;
            this.CloseButtonEventHandler?.Invoke(this, e);
        }
    }
}
