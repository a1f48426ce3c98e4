/*
 * Turns an Equipment object into display-ready text and images for a list row, then raises change
 * notifications so bound views refresh. ReadData copies the fields, picks a state icon, and then
 * chooses one of four presentations in priority order: disabled, closed, busy or available.
 * Localized text comes from a Locale resolved from the TinyIoC container when the view model is
 * created. The properties are plain auto-properties, so bindings update only through the
 * notifications ReadData raises.
 */
using System.ComponentModel;
using Xamarin.Forms;
using System.Runtime.CompilerServices;

using TinyIoC;


namespace GarlaDor.Equipment
{
    public class EquipmentViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;

        public Equipment Eq { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string PriceCurrency { get; set; }
        public decimal Price { get; set; }
        public string PriceList { get; set; }
        public string Currency { get; set; }
        public string State { get; set; }
        public string Rssi { get; set; }
        public string Ident { get; set; }
        public ImageSource Image { get; set; }
        public ImageSource StateImg { get; set; }
        public double FontSize { get; set; }
        public Thickness ImageMarginSize { get; set; }
        public double ImageSize { get; set; }
        public decimal EquipmentCount { get; set; }
        public Thickness RowMarginSize { get; set; }

        /// <summary>
        /// Resolved once per instance, when the view model is constructed.
        /// </summary>
        private Locale lang = TinyIoCContainer.Current.Resolve<Locale>();

        public async void ReadData(Equipment eq)
        {
            Eq = eq;
            Name = eq.Name;
            Currency = eq.Currency;
            Price = eq.Price;
            PriceList = eq.PriceList;
            Rssi = eq.Rssi.ToString();
            Ident = eq.RealMAC.ToString();
            State = eq.State.ToString();
            EquipmentCount = eq.EquipmentCount;

            // The icon depends only on State, apart from the four-way choice below, so a disabled
            // but active item still gets the busy icon.
            if (eq.State == EquipmentState.Active)
            {
                StateImg = busyImg;
            }
            else
            {
                StateImg = idleImg;
            }

            // Order matters: disabled wins over closed, and closed wins over busy, so a closed,
            // active item shows the closed image and opening time.
            if (eq.Status == EquipmentStatus.Disabled)
            {
                Image = eq.ImageDisabledLittle;
                Description = lang.Native("Disabled");
                PriceCurrency = "";
            }
            else if (!eq.EquipmentOpen)
            {
                Image = eq.ImageClosedLittle;
                // The OpensAt text is a format string that receives OpeningTime as {0}.
                Description = string.Format(lang.Native("OpensAt"), eq.OpeningTime);
                PriceCurrency = lang.Native("Closed");
            }
            else if (eq.State == EquipmentState.Active)
            {
                Image = eq.ImageOccupiedLittle;
                Description = lang.Native("Busy");
                PriceCurrency = "";
            }
            else
            {
                Image = eq.ImageLittle;
                Description = eq.Description;
                // Price 1234.5 with currency "EUR" gives "1,234.50 EUR " under an English culture,
                // with a trailing space.
                PriceCurrency = string.Format("{0:N} {1} ", eq.Price, eq.Currency);
            }


            // Eq, FontSize, ImageSize and the margin properties get no notification here.
            OnPropertyChanged("Name");
            OnPropertyChanged("Currency");
            OnPropertyChanged("Price");
            OnPropertyChanged("PriceList");
            OnPropertyChanged("Rssi");
            OnPropertyChanged("Ident");
            OnPropertyChanged("State");
            OnPropertyChanged("Image");
            OnPropertyChanged("StateImg");
            OnPropertyChanged("Description");
            OnPropertyChanged("PriceCurrency");
            OnPropertyChanged("EquipmentCount");
        }

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = "")
        {
            var changing = PropertyChanging;
            if (changing == null)
            {
                return;
            }
            changing.Invoke(this, new System.ComponentModel.PropertyChangingEventArgs(propertyName));
        }

        /// <summary>
        /// The handler is copied to a local so that an unsubscribe between the null check and the
        /// call can't leave it null.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var changed = PropertyChanged;
            if (changed == null)
            {
                return;
            }
            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Static, so both icons load once and are shared by every instance.
        /// </summary>
        static ImageSource idleImg = ImageSource.FromResource("GarlaDor.Images.Play.png");
        static ImageSource busyImg = ImageSource.FromResource("GarlaDor.Images.Busy.png");

    }
}
