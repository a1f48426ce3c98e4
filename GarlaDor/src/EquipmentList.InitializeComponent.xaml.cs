/*
 * Builds the equipment page's whole view tree in code, with a header above three AbsoluteLayout
 * panels (empty, device list and detail) stacked in slMain. All three panels start with IsVisible
 * false, so only the header shows until other code makes a panel visible. The helper methods build
 * the separator, scanning area and footer that each panel repeats, and every call creates new
 * views, because one view can only have one parent. Colours, texts and images are looked up
 * through the application resources and markup extensions, so these must be available before
 * InitializeComponent runs.
 */
using SlideOverKit;
using Xamarin.Forms;
using GarlaDor.Resources;

namespace GarlaDor
{
    public partial class EquipmentList : MenuContainerPage
    {
        private StackLayout slMain;
        private StackLayout layoutHelp;
        private Image imgHelp;
        private Image imgLogo;
        private StackLayout layoutOverflow;
        private Image imgOverflow;
        /// <summary>
        /// The empty, list and detail panels; each fills its own AbsoluteLayout through
        /// proportional bounds (0, 0, 1, 1).
        /// </summary>
        private AbsoluteLayout emptyView;
        private Label lblScanningEmptyView;
        private AbsoluteLayout lstView;
        private ListView devices;
        private Label lblScanningLstView;
        private AbsoluteLayout detailView;
        private StackLayout layoutImage;
        private StackLayout layoutText;
        private Label lblName;
        private Label lblClosed;
        private Label lblPrice;
        private CustomEntry ecPrice;
        private Label lblPriceValue;
        private PickerView pickerPrice;
        private Label lblCurrency;
        private Label lblDescription;
        private StackLayout btnLayout;
        private Grid btnContinue;
        private Image imgContinue;
        private Label txtContinue;
        private Image btnUnlock;
        private Grid imgBluetooth;
        private Label lblScanningDetailView;
        /// <summary>
        /// imgSelectedMethod and imgLblGrid are both placed in column 2 of the payment grid, so
        /// they overlap there; with star widths 20:10:40:10:20 that column gets 40 of the 100
        /// shares.
        /// </summary>
        private Image imgSelectedMethod;
        private Grid imgLblGrid;
        private Image imgSelectedMethodGrid;
        private Label lblSelectedMethodGrid;
        private Image imgSelectMethod;
        /// <summary>
        /// Busy overlay of the detail view; these views are added after detailArea so they draw on
        /// top of it, and all start hidden.
        /// </summary>
        private ContentView actIndBackground;
        private ActivityIndicator actInd;
        private Button btnCancel;

        private void InitializeComponent()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            // Main layout, drawn with an offset on iOS
            slMain = new StackLayout
            {
                BackgroundColor = ResourceColor("BgColor"),
                Spacing = 0,
                Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 30, 0, 0) : new Thickness(0, 0, 0, 0)
            };

            // Header with help, logo and menu
            StackLayout header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start
            };

            layoutHelp = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            imgHelp = new Image
            {
                Source = ImageResource("Images.INFO.png"),
                Aspect = Aspect.AspectFit,
                HeightRequest = 30
            };
            layoutHelp.Children.Add(imgHelp);
            header.Children.Add(layoutHelp);

            imgLogo = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20)
            };
            header.Children.Add(imgLogo);

            layoutOverflow = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            imgOverflow = new Image
            {
                Source = ImageResource("Images.MENU.png"),
                Aspect = Aspect.AspectFit,
                HeightRequest = 20
            };
            layoutOverflow.Children.Add(imgOverflow);
            header.Children.Add(layoutOverflow);

            slMain.Children.Add(header);

            // Empty view
            emptyView = new AbsoluteLayout
            {
                IsVisible = false
            };
            StackLayout emptyArea = new StackLayout
            {
                BackgroundColor = ResourceColor("UsrArea"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 10000,
                Spacing = 0
            };
            AbsoluteLayout.SetLayoutFlags(emptyArea, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(emptyArea, new Rectangle(0, 0, 1, 1));
            emptyArea.Children.Add(new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10, 35, 10, 20)
            });
            emptyArea.Children.Add(CreateSeparator());
            emptyArea.Children.Add(CreateScanningGrid(out lblScanningEmptyView));
            emptyArea.Children.Add(CreateFooter());
            emptyView.Children.Add(emptyArea);
            slMain.Children.Add(emptyView);

            // Device list view
            lstView = new AbsoluteLayout
            {
                IsVisible = false
            };
            StackLayout listArea = new StackLayout
            {
                BackgroundColor = ResourceColor("UsrArea"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1000,
                Spacing = 0
            };
            AbsoluteLayout.SetLayoutFlags(listArea, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(listArea, new Rectangle(0, 0, 1, 1));

            StackLayout listContainer = new StackLayout
            {
                Padding = new Thickness(5, 10, 5, 10)
            };
            devices = new ListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                RowHeight = 100,
                BackgroundColor = ResourceColor("UsrArea"),
                ItemTemplate = CreateDeviceTemplate()
            };
            devices.ItemSelected += devices_ItemSelected;
            devices.ItemTapped += devices_ItemTapped;
            listContainer.Children.Add(devices);
            listArea.Children.Add(listContainer);
            listArea.Children.Add(CreateSeparator());
            listArea.Children.Add(CreateScanningGrid(out lblScanningLstView));
            listArea.Children.Add(CreateFooter());
            lstView.Children.Add(listArea);
            slMain.Children.Add(lstView);

            // Detail view of the selected equipment
            detailView = new AbsoluteLayout
            {
                IsVisible = false
            };
            StackLayout detailArea = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1000,
                BackgroundColor = ResourceColor("UsrArea"),
                Spacing = 0
            };
            AbsoluteLayout.SetLayoutFlags(detailArea, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(detailArea, new Rectangle(0, 0, 1, 1));

            layoutImage = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 120,
                Padding = new Thickness(10, 35, 10, 20)
            };
            Image equipmentImage = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            equipmentImage.SetBinding(Xamarin.Forms.Image.SourceProperty, "Image");
            layoutImage.Children.Add(equipmentImage);
            detailArea.Children.Add(layoutImage);

            layoutText = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Margin = new Thickness(0, 0, 0, 20)
            };

            lblName = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                LineBreakMode = LineBreakMode.NoWrap
            };
            lblName.SetBinding(Label.TextProperty, "Name");
            layoutText.Children.Add(lblName);

            lblClosed = new Label
            {
                Text = Translate("Closed"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                FontSize = 20,
                Margin = new Thickness(2, 0, 0, 0),
                LineBreakMode = LineBreakMode.NoWrap
            };
            layoutText.Children.Add(lblClosed);

            StackLayout priceLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 0
            };

            lblPrice = new Label
            {
                Text = Translate("Price"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                FontSize = 20,
                LineBreakMode = LineBreakMode.NoWrap
            };
            priceLayout.Children.Add(lblPrice);

            ecPrice = new CustomEntry
            {
                IsVisible = true,
                HeightRequest = 22,
                FontSize = 19,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                CurvedBackgroundColor = ResourceColor("LstColor"),
                BorderColor = ResourceColor("UsrArea"),
                Keyboard = Keyboard.Numeric,
                WidthRequest = 110
            };
            ecPrice.SetValue(CustomEntry.IsCurvedCornersEnabledProperty, true);
            ecPrice.SetValue(CustomEntry.CornerRadiusProperty, 11d);
            ecPrice.Unfocused += ecPrice_Unfocused;
            priceLayout.Children.Add(ecPrice);

            lblPriceValue = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                FontSize = 20,
                IsVisible = false,
                LineBreakMode = LineBreakMode.NoWrap
            };
            priceLayout.Children.Add(lblPriceValue);

            pickerPrice = new PickerView
            {
                HeightRequest = 140,
                WidthRequest = 80
            };
            priceLayout.Children.Add(pickerPrice);

            lblCurrency = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                FontSize = 20,
                Margin = new Thickness(2, 0, 0, 0),
                LineBreakMode = LineBreakMode.NoWrap
            };
            lblCurrency.SetBinding(Label.TextProperty, "Currency");
            priceLayout.Children.Add(lblCurrency);

            layoutText.Children.Add(priceLayout);

            lblDescription = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                FontSize = 20,
                LineBreakMode = LineBreakMode.NoWrap
            };
            lblDescription.SetBinding(Label.TextProperty, "Description");
            layoutText.Children.Add(lblDescription);

            btnLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 30, 0, 5)
            };

            btnContinue = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            imgContinue = new Image
            {
                HeightRequest = 50,
                Source = ImageResource("Images.ButtonGreen.png"),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            btnContinue.Children.Add(imgContinue, 0, 0);
            txtContinue = new Label
            {
                Text = Translate("Continue"),
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            btnContinue.Children.Add(txtContinue, 0, 0);
            btnLayout.Children.Add(btnContinue);

            btnUnlock = new Image
            {
                Source = ImageResource("Images.unlock.png"),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(20, 0, 0, 0)
            };
            btnLayout.Children.Add(btnUnlock);

            layoutText.Children.Add(btnLayout);
            detailArea.Children.Add(layoutText);

            detailArea.Children.Add(CreateSeparator());

            imgBluetooth = CreateScanningGrid(out lblScanningDetailView);
            detailArea.Children.Add(imgBluetooth);

            // Selected payment method
            StackLayout paymentFooter = CreateFooter();
            Grid paymentGrid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            imgSelectedMethod = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 15, 0, 15)
            };
            paymentGrid.Children.Add(imgSelectedMethod, 2, 0);

            imgLblGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            imgSelectedMethodGrid = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 15, 0, 0)
            };
            imgLblGrid.Children.Add(imgSelectedMethodGrid, 0, 0);
            lblSelectedMethodGrid = new Label
            {
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 12
            };
            imgLblGrid.Children.Add(lblSelectedMethodGrid, 0, 1);
            paymentGrid.Children.Add(imgLblGrid, 2, 0);

            imgSelectMethod = new Image
            {
                Source = ImageResource("Images.ContinueArrow.png"),
                Aspect = Aspect.AspectFit,
                HeightRequest = 35,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            paymentGrid.Children.Add(imgSelectMethod, 4, 0);

            paymentFooter.Children.Add(paymentGrid);
            detailArea.Children.Add(paymentFooter);
            detailView.Children.Add(detailArea);

            // Busy overlay
            actIndBackground = new ContentView
            {
                BackgroundColor = Color.FromHex("#222222"),
                Opacity = 0.8,
                IsVisible = false
            };
            AbsoluteLayout.SetLayoutFlags(actIndBackground, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(actIndBackground, new Rectangle(0, 0, 1, 1));
            detailView.Children.Add(actIndBackground);

            actInd = new ActivityIndicator
            {
                IsVisible = false,
                Color = Color.LightBlue,
                Scale = Device.RuntimePlatform == Device.iOS ? 3 : 1
            };
            AbsoluteLayout.SetLayoutFlags(actInd, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(actInd, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            detailView.Children.Add(actInd);

            btnCancel = new Button
            {
                Text = Translate("Cancel"),
                IsVisible = false
            };
            btnCancel.Clicked += btnCancel_Clicked;
            AbsoluteLayout.SetLayoutFlags(btnCancel, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(btnCancel, new Rectangle(0.5, 0.75, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            detailView.Children.Add(btnCancel);

            slMain.Children.Add(detailView);

            Content = slMain;
        }

        /// <summary>
        /// The label is handed back through out so each panel keeps its own field for its scanning
        /// hint.
        /// </summary>
        private static Grid CreateScanningGrid(out Label scanningLabel)
        {
            // Row 0 holds the Bluetooth image and row 1 the hint label, both sized to their
            // content.
            Grid scanningGrid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            Grid imageGrid = new Grid
            {
                BackgroundColor = ResourceColor("UsrArea")
            };
            imageGrid.Children.Add(new Image
            {
                Source = ImageResource("Images.BLUETOOTH.png"),
                Aspect = Aspect.AspectFit,
                HeightRequest = 60,
                Margin = new Thickness(0, 15, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = true
            });
            scanningGrid.Children.Add(imageGrid, 0, 0);

            Grid labelGrid = new Grid
            {
                BackgroundColor = ResourceColor("UsrArea")
            };
            scanningLabel = new Label
            {
                Text = Translate("GuideBeCloseToMachine"),
                TextColor = Color.Gray,
                IsVisible = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 0, 0, 10)
            };
            labelGrid.Children.Add(scanningLabel);
            scanningGrid.Children.Add(labelGrid, 0, 1);

            return scanningGrid;
        }

        /// <summary>
        /// Inside a vertical stack, the horizontal Fill stretches this one-unit box into a
        /// full-width black line.
        /// </summary>
        private static BoxView CreateSeparator()
        {
            return new BoxView
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                WidthRequest = 1,
                HeightRequest = 1,
                Color = Color.Black
            };
        }

        /// <summary>
        /// The detail view adds its payment-method grid into this 80-unit footer; the other panels
        /// leave it empty.
        /// </summary>
        private static StackLayout CreateFooter()
        {
            return new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Vertical,
                HeightRequest = 80,
                BackgroundColor = ResourceColor("BgColor")
            };
        }

        private static Color ResourceColor(string key)
        {
            // The indexer throws if the key is missing, and the cast throws if the resource is not
            // a Color.
            return (Color)Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            TranslateExtension translation = new TranslateExtension()
            {
                Text = key
            };
            // The extension is called directly from code instead of from XAML, so null is passed
            // as the service provider.
            return (string)translation.ProvideValue(null);
        }

        private static ImageSource ImageResource(string source)
        {
            ImageResourceExtension image = new ImageResourceExtension()
            {
                Source = source
            };
            return (ImageSource)image.ProvideValue(null);
        }
    }
}
