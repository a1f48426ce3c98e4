/*
 * Shows one tappable button for each entry in the equipment's credit charge list and lets a caller
 * wait for the user to pick an amount. The constructor builds the buttons, OnAppearing fills in
 * their labels, and OnSizeAllocated positions the labels. ShowModal pushes the page, then waits on
 * a worker thread for a tap or the overridden back action to signal the wait handle. It then pops
 * the page and returns whether a tap chose an amount, which Amount then holds.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarlaDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AmountSelector : CustomContentPage
    {
        Locale lang = TinyIoC.TinyIoCContainer.Current.Resolve<Locale>();
        ContentPage page;
        Equipment.EquipmentViewModel _eq;
        /// <summary>
        /// AutoReset means one Set releases one WaitOne and the handle then closes again; a Set
        /// made before the wait begins stays pending until a wait takes it.
        /// </summary>
        EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        /// <summary>
        /// Only a tap sets this to true; the back action and OnAppearing set it to false.
        /// </summary>
        bool _dialogOk;

        public Decimal Amount { get; set; }

        /// <summary>
        /// These parallel lists are indexed by the amount's position in CreditChargeList, so entry
        /// i of each list belongs to the i-th amount.
        /// </summary>
        readonly List<StackLayout> layoutButton = new List<StackLayout>();
        readonly List<Grid> gridButton = new List<Grid>();
        readonly List<Image> imageButton = new List<Image>();
        readonly List<Label> labelButton = new List<Label>();
        readonly List<TapGestureRecognizer> tapSelection = new List<TapGestureRecognizer>();

        public AmountSelector(ContentPage Page,GarlaDor.Equipment.EquipmentViewModel eq)
        {
            // This is Int16 because it is boxed as the CommandParameter, and the tap handler
            // unboxes it as Int16; unboxing to any other type throws.
            Int16 i = 0;

            InitializeComponent();
            page = Page;
            _eq = eq;
         
            // Without this override nothing but a tap signals the wait handle.
            if (EnableBackButtonOverride)
            {
                CustomBackButtonAction = async () =>
                {
                    _dialogOk = false;
                    waitHandle.Set();
                };
            }

            if (_eq.Eq.CreditChargeList != null)
            {
                foreach (string amount in _eq.Eq.CreditChargeList)
                {
                    layoutButton.Add(new StackLayout());
                    layoutButton[i].HorizontalOptions = LayoutOptions.Center;
                    layoutButton[i].VerticalOptions = LayoutOptions.FillAndExpand;
                    layoutButton[i].Spacing = 0;
                    layoutButtons.Children.Add(layoutButton[i]);


                    gridButton.Add(new Grid());
                    gridButton[i].HorizontalOptions = LayoutOptions.Center;
                    gridButton[i].VerticalOptions = LayoutOptions.CenterAndExpand;
                    gridButton[i].RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    gridButton[i].ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    layoutButton[i].Children.Add(gridButton[i]);


                    imageButton.Add(new Image());
                    imageButton[i].HeightRequest = 50;
                    imageButton[i].Source = ImageSource.FromResource("GarlaDor.Images.PaymentAccount.png");
                    imageButton[i].Aspect = Aspect.AspectFit;
                    imageButton[i].HorizontalOptions = LayoutOptions.Center;
                    imageButton[i].VerticalOptions = LayoutOptions.Center;
                    gridButton[i].Children.Add(imageButton[i], 0, 0);

                    labelButton.Add(new Label());
                    labelButton[i].TextColor = Color.Black;
                    labelButton[i].FontSize = 16;
                    labelButton[i].HorizontalOptions = LayoutOptions.Start;
                    labelButton[i].VerticalOptions = LayoutOptions.Center;
                    // The label shares cell 0,0 with the image, so it is drawn over the image;
                    // OnSizeAllocated sets its margin.
                    gridButton[i].Children.Add(labelButton[i], 0, 0);

                    tapSelection.Add(new TapGestureRecognizer());
                    // Each recognizer stores its own boxed copy of i, and the handler reads that
                    // parameter rather than the changing loop variable.
                    tapSelection[i].CommandParameter = i;
                    tapSelection[i].Tapped += async (s, e) =>
                    {
                        Int16 _i = (Int16)((TappedEventArgs)e).Parameter;
                        // List entries use "." as decimal mark and are read the same under any
                        // device locale.
                        Amount = decimal.Parse(_eq.Eq.CreditChargeList[_i], System.Globalization.CultureInfo.InvariantCulture);
                        _dialogOk = true;
                        waitHandle.Set();
                    };
                    gridButton[i].GestureRecognizers.Add(tapSelection[i]);

                    i++;
                }
            }
        }

        protected override void OnAppearing()
        {
            Int16 i=0;

            base.OnAppearing();
            _dialogOk = false;

            Title = lang.Native("Account") + " " + lang.Native("FillUp");

            if (_eq.Eq.CreditChargeList != null)
            {
                foreach (string amount in _eq.Eq.CreditChargeList)
                {
                    // The entry is parsed as invariant and formatted with N under the current
                    // culture, so "12.5" becomes 12.5m and shows as "12.50" under a culture such
                    // as en-US.
                    labelButton[i].Text = lang.Native("Account") + string.Format(" {0:N} {1} ", decimal.Parse(amount, System.Globalization.CultureInfo.InvariantCulture), _eq.Eq.Currency);
                    i++;
                }
            }
            else
            {
                // With no list there are no buttons, so no tap can signal the waiting ShowModal.
                var dialog = new Resources.InputAlertDialogBase(lang.Native("Error"), lang.Native("NoCreditConfigured"));
                dialog.ShowPopup();
                return;
            }
        }

        public async Task<bool> ShowModal()
        {
            await page.Navigation.PushAsync(this);

            // WaitOne blocks a thread-pool thread rather than the UI thread, so taps and the back
            // action can still run and call Set.
            await Task.Run(() =>
            {
                return waitHandle.WaitOne();
            });

            await page.Navigation.PopAsync();
            Parent = null;

            return _dialogOk;
        }

        protected override void OnSizeAllocated(double Width, double Height)
        {
            Int16 i=0;
            base.OnSizeAllocated(Width, Height);

            if (_eq.Eq.CreditChargeList != null)
            {
                foreach (string amount in _eq.Eq.CreditChargeList)
                {
                    // With a width of 400 the left margin is 190, which starts each label just
                    // left of the horizontal center.
                    labelButton[i].Margin = new Thickness(Width / 2 - 10,0,0,0);
                    i++;
                }
            }

        }
    }
}
