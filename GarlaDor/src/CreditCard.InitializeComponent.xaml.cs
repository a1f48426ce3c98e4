/*
 * Builds a credit card payment screen entirely in code. The form has a card number entry masked
 * into four groups, month, year and security code entries side by side, a name entry, a save-card
 * switch with a yes/no label, and a slide-to-pay control, followed by a divider, a Bluetooth image
 * with a proximity hint and a coloured footer. The constructor runs InitializeComponent, which
 * creates every control, attaches the text, toggle and slide handlers, and assigns the finished
 * tree to Content. Two static helpers turn translation keys and image source names into values by
 * calling the markup extensions directly. Colours are read from the application resource
 * dictionary while the page is built.
 */
using GarlaDor.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarlaDor {
    public partial class CreditCard : CustomContentPage {
        /// <summary>
        /// Controls are held in fields, unlike the local layouts in InitializeComponent, so code
        /// elsewhere in this class can reach them after construction; each one is null until
        /// InitializeComponent has run.
        /// </summary>
        private StackLayout layoutMain;
        private CustomEntry edCardNo;
        private CustomEntry edMM;
        private CustomEntry edYY;
        private CustomEntry edCVV;
        private CustomEntry edCardOwner;
        private Label lblSaveCard;
        private CustomSwitch cbSaveCard;
        private Label lblSaveCardYesNo;
        private StackLayout sliderPay;
        private SlideToActView.SlideToActView sliderPayView;
        private Label MessageLbl;
        private Label lblScanning;
        private StackLayout pageFooter;

        /// <summary>
        /// Every field above is assigned inside InitializeComponent, so nothing in the constructor
        /// may touch them before this call.
        /// </summary>
        public CreditCard () {
            InitializeComponent ();
        }

        /// <summary>
        /// Creates a TranslateExtension for the key and calls ProvideValue with null for the
        /// service provider, then casts the result. A null result passes through the cast, but any
        /// non-string result throws InvalidCastException.
        /// </summary>
        private static string Translate (string key) {
            return (string)(new TranslateExtension { Text = key }).ProvideValue (null);
        }

        /// <summary>
        /// Works the same way as Translate, but for images: the source name goes through
        /// ImageResourceExtension and the result is cast to ImageSource, so a value of another type
        /// throws.
        /// </summary>
        private static ImageSource ImageResource (string source) {
            return (ImageSource)(new ImageResourceExtension { Source = source }).ProvideValue (null);
        }

        /// <summary>
        /// Builds the whole page in code instead of loading XAML, so the constructor must call this
        /// before any field below is used; every handler wired here (OnCardNumberChanged,
        /// OnMonthChanged, OnYearChanged, OnCodeChanged, OnOwnerChanged, Handle_cbSaveCardChanged,
        /// sliderPayView_Completed) has to exist on this partial class.
        /// </summary>
        private void InitializeComponent () {
            // Both values are set as bindable properties on the page itself; what the override
            // flag changes about back navigation is left to CustomContentPage.
            this.SetValue (NavigationPage.HasBackButtonProperty, true);
            this.SetValue (CustomContentPage.EnableBackButtonOverrideProperty, true);
            Title = Translate ("CreditCard");

            // Root vertical stack holding, in order, the form body, a divider line, the Bluetooth
            // block and the footer; Spacing 0 makes them touch. Each resource lookup here and
            // below casts to Color, so a missing key or a non-Color value throws while the page is
            // being built.
            var content = new StackLayout {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 10000,
                BackgroundColor = (Color)Application.Current.Resources["UsrArea"],
                Spacing = 0
            };

            // Horizontal wrapper whose 60-unit bottom margin leaves a gap between the form and the
            // divider below it.
            var layoutBody = new StackLayout {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness (0, 0, 0, 60)
            };

            // Fixed 270-unit column, centred horizontally, that holds every form row; the entries
            // fill this width unless given their own WidthRequest.
            layoutMain = new StackLayout {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 270,
                Spacing = 0
            };

            #region CardNumber
            var lbl_CardNumber = new Label {
                Text = Translate ("CardNumber"),
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)),
                Margin = new Thickness (0, 10, 0, 0)
            };

            layoutMain.Children.Add (lbl_CardNumber);

            // MaxLength 19 matches the mask below: 16 digits plus 3 spaces, e.g. "1234 5678 9012
            // 3456", so a fully masked number fits exactly.
            edCardNo = new CustomEntry {
                IsCurvedCornersEnabled = true,
                CornerRadius = 11,
                HeightRequest = 22,
                FontSize = 19,
                Placeholder = Translate ("CardNumber"),
                TextColor = Color.Black,
                CurvedBackgroundColor = (Color)Application.Current.Resources["LstColor"],
                BorderColor = (Color)Application.Current.Resources["UsrArea"],
                Margin = new Thickness (0, 0, 0, 10),
                Keyboard = Keyboard.Numeric,
                MaxLength = 19
            };
            edCardNo.TextChanged += OnCardNumberChanged;
            // The mask behavior is added after OnCardNumberChanged is subscribed; both react to
            // the same text edits on this entry.
            edCardNo.Behaviors.Add (new Resources.MaskedBehavior { Mask = "XXXX XXXX XXXX XXXX" });
            layoutMain.Children.Add (edCardNo);

            // Three equal star columns share the 270-unit width, with row 0 holding labels and row
            // 1 holding entries. Children.Add takes column then row, so (lbl_MM, 0, 0) is the
            // top-left label and (edCVV, 2, 1) is the bottom-right entry.
            var gridNumber = new Grid {
                RowSpacing = 0,
                Margin = new Thickness (0, 0, 0, 10),
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
                },

                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            #endregion

            #region MM
            var lbl_MM = new Label {
                Text = "MM",
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label))
            };

            gridNumber.Children.Add (lbl_MM, 0, 0);

            // Two characters at most, entered on a numeric keyboard; WidthRequest 100 is a
            // request, since the star column decides the final width.
            edMM = new CustomEntry {
                IsCurvedCornersEnabled = true,
                CornerRadius = 11,
                HeightRequest = 22,
                WidthRequest = 100,
                FontSize = 19,
                Placeholder = "MM",
                TextColor = Color.Black,
                CurvedBackgroundColor = (Color)Application.Current.Resources["LstColor"],
                BorderColor = (Color)Application.Current.Resources["UsrArea"],
                Keyboard = Keyboard.Numeric,
                MaxLength = 2
            };
            edMM.TextChanged += OnMonthChanged;
            gridNumber.Children.Add (edMM, 0, 1);
            #endregion

            #region YY
            var lbl_YY = new Label {
                Text = "YY",
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label))
            };

            gridNumber.Children.Add (lbl_YY, 1, 0);

            // Set up like the month entry, but placed in the second column and wired to
            // OnYearChanged.
            edYY = new CustomEntry {
                IsCurvedCornersEnabled = true,
                CornerRadius = 11,
                HeightRequest = 22,
                WidthRequest = 100,
                FontSize = 19,
                Placeholder = "YY",
                TextColor = Color.Black,
                CurvedBackgroundColor = (Color)Application.Current.Resources["LstColor"],
                BorderColor = (Color)Application.Current.Resources["UsrArea"],
                Keyboard = Keyboard.Numeric,
                MaxLength = 2
            };
            edYY.TextChanged += OnYearChanged;
            gridNumber.Children.Add (edYY, 1, 1);
            #endregion

            #region CVV
            var lbl_CVV = new Label {
                Text = Translate ("SecurityCode"),
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label))
            };

            gridNumber.Children.Add (lbl_CVV, 2, 0);

            // Limited to 3 characters. With no WidthRequest, it takes the width of the third
            // column.
            edCVV = new CustomEntry {
                IsCurvedCornersEnabled = true,
                CornerRadius = 11,
                HeightRequest = 22,
                FontSize = 19,
                Placeholder = Translate ("SecurityCode"),
                TextColor = Color.Black,
                CurvedBackgroundColor = (Color)Application.Current.Resources["LstColor"],
                BorderColor = (Color)Application.Current.Resources["UsrArea"],
                Keyboard = Keyboard.Numeric,
                MaxLength = 3
            };
            edCVV.TextChanged += OnCodeChanged;
            gridNumber.Children.Add (edCVV, 2, 1);
            #endregion

            layoutMain.Children.Add (gridNumber);

            #region CardOwner
            // Both this label and the entry's placeholder take their text from the FirstName key.
            var lbl_CardOwner = new Label {
                Text = Translate ("FirstName"),
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label))
            };

            layoutMain.Children.Add (lbl_CardOwner);

            // Uses the default keyboard for free text, and no MaxLength is set, so the entry does
            // not cap the length of the name.
            edCardOwner = new CustomEntry {
                IsCurvedCornersEnabled = true,
                CornerRadius = 11,
                HeightRequest = 22,
                FontSize = 19,
                Placeholder = Translate ("FirstName"),
                TextColor = Color.Black,
                CurvedBackgroundColor = (Color)Application.Current.Resources["LstColor"],
                BorderColor = (Color)Application.Current.Resources["UsrArea"],
                Margin = new Thickness (0, 0, 0, 10),
                Keyboard = Keyboard.Default
            };
            edCardOwner.TextChanged += OnOwnerChanged;
            layoutMain.Children.Add (edCardOwner);
            #endregion

            // The label gets the flexible star column, and the switch and the yes/no text each get
            // a fixed 50-unit column. The single 22-unit row matches the entries' HeightRequest.
            var layoutSaveCard = new Grid {
                Margin = new Thickness (0, 0, 0, 10),
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength (50, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength (50, GridUnitType.Absolute) }
                },

                RowDefinitions = {
                    new RowDefinition { Height = new GridLength (22, GridUnitType.Absolute) },
                }
            };

            lblSaveCard = new Label {
                Text = Translate ("SaveCard"),
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)),
                TextColor = Color.Black
            };

            layoutSaveCard.Children.Add (lblSaveCard, 0, 0);

            // Starts switched on and is drawn at 80% size so it fits the 22-unit row and the
            // 50-unit column.
            cbSaveCard = new CustomSwitch {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Scale = 0.8,
                IsToggled = true
            };

            cbSaveCard.Toggled += Handle_cbSaveCardChanged;
            layoutSaveCard.Children.Add (cbSaveCard, 1, 0);

            // Its initial "Yes" agrees with the switch starting toggled on;
            // Handle_cbSaveCardChanged is the only toggle hook wired here.
            lblSaveCardYesNo = new Label {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Text = Translate ("Yes"),
                FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)),
                TextColor = Color.Black
            };

            layoutSaveCard.Children.Add (lblSaveCardYesNo, 2, 0);
            layoutMain.Children.Add (layoutSaveCard);

            // Wraps the slider and the message label so both sit in one container that the
            // sliderPay field can show or hide together.
            sliderPay = new StackLayout {
                IsVisible = true
            };

            // A 50-unit height matches the 50x50 thumb image and the 25 corner radius used below;
            // half of 50 gives fully rounded ends.
            sliderPayView = new SlideToActView.SlideToActView {
                HeightRequest = 50,
            };
            // Finishing the slide raises SlideCompleted, and sliderPayView_Completed is the only
            // pay action wired on this page.
            sliderPayView.SlideCompleted += sliderPayView_Completed;

            // The thumb is a green pill-shaped frame with zero padding, so the 50x50 slider image
            // fills it.
            var thumbFrame = new Frame {
                CornerRadius = 25,
                HasShadow = false,
                BackgroundColor = (Color)Application.Current.Resources["GreenColor"],
                Padding = new Thickness (0),
                Content = new Image {
                    Source = ImageResource ("Images.Slider.png"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 50,
                    WidthRequest = 50
                }
            };
            sliderPayView.Thumb = thumbFrame;

            // The track carries the translated "Pay" text, centred inside the same green rounded
            // frame style.
            var trackBarFrame = new Frame {
                CornerRadius = 25,
                HasShadow = false,
                BackgroundColor = (Color)Application.Current.Resources["GreenColor"],
                Padding = new Thickness (0),
                Content = new Label {
                    Text = Translate ("Pay"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = Color.Black,
                }
            };
            sliderPayView.TrackBar = trackBarFrame;

            // The fill bar has no content, only the shared green colour and 25 radius, so it
            // blends with the track and thumb.
            var fillBarFrame = new Frame {
                CornerRadius = 25,
                HasShadow = false,
                BackgroundColor = (Color)Application.Current.Resources["GreenColor"],
                Padding = new Thickness (0)
            };
            sliderPayView.FillBar = fillBarFrame;

            sliderPay.Children.Add (sliderPayView);

            // Starts with no text; it is bold green and sits directly under the slider inside
            // sliderPay.
            MessageLbl = new Label {
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Green
            };

            sliderPay.Children.Add (MessageLbl);

            // Nesting order: sliderPay goes into layoutMain, layoutMain into layoutBody, and
            // layoutBody into the root stack.
            layoutMain.Children.Add (sliderPay);
            layoutBody.Children.Add (layoutMain);
            content.Children.Add (layoutBody);

            // A 1-unit black line dividing the form from the Bluetooth section; Fill lets it
            // stretch across the stack's width.
            var boxLine = new BoxView {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                WidthRequest = 1,
                HeightRequest = 1,
                Color = Color.Black
            };
            content.Children.Add (boxLine);

            // Two auto-height rows stacked with no spacing: the Bluetooth image in row 0 and the
            // guidance text in row 1.
            var layoutBluetooth = new Grid {
                RowSpacing = 0,
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var rowBluetooth = new Grid {
                BackgroundColor = (Color)Application.Current.Resources["UsrArea"]
            };

            // The image is kept at 60 units high with AspectFit, and the 15-unit top margin
            // separates it from the divider.
            var imgBluetooth = new Image {
                Source = ImageResource ("Images.BLUETOOTH.png"),
                Aspect = Aspect.AspectFit,
                HeightRequest = 60,
                Margin = new Thickness (0, 15, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = true,
            };

            rowBluetooth.Children.Add (imgBluetooth);
            layoutBluetooth.Children.Add (rowBluetooth, 0, 0);

            var rowScanning = new Grid {
                BackgroundColor = (Color)Application.Current.Resources["UsrArea"]
            };

            // Kept in a field and visible from the start, showing the GuideBeCloseToMachine text
            // in gray under the image.
            lblScanning = new Label {
                Text = Translate ("GuideBeCloseToMachine"),
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = true,
                TextColor = Color.Gray,
                VerticalTextAlignment = TextAlignment.Start,
                Margin = new Thickness (0, 0, 0, 10)
            };

            rowScanning.Children.Add (lblScanning);
            layoutBluetooth.Children.Add (rowScanning, 0, 1);
            content.Children.Add (layoutBluetooth);

            // An 80-unit strip in the BgColor resource, placed last in the root stack with End
            // alignment.
            pageFooter = new StackLayout {
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 80,
                BackgroundColor = (Color)Application.Current.Resources["BgColor"]
            };

            content.Children.Add (pageFooter);
            // Content is assigned only after the whole tree is assembled, so the page never shows
            // a partly built layout.
            Content = content;
        }
    }
}
