/*
 * Implements a four-digit PIN entry page: the entry ed1 collects the digits while four images show
 * each slot as full, focused or empty. ShowModal pushes the page and blocks a pool thread on an
 * auto-reset wait handle. PinFinished, when a fourth character arrives, or the back-button action
 * signals that handle. ShowModal then pops the page and returns whether a PIN was completed. Each
 * text change runs UpdatePinImages, which compares the new length with OldPinLength to redraw the
 * slots. Tapping a slot image cuts the text back to that slot.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Services;
using System.Threading;
using TinyIoC;

namespace GarlaDor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PINEntry : CustomContentPage
	{
		// Our PIN
		private string _pin = "";

		// For the dialog when appearing
		private bool _dialogOk = false;

		// To do the wait...
		private EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

		/// <summary>
		/// Length seen at the previous UpdatePinImages call; starting at 0 lets the first typed
		/// character take the incremental branch.
		/// </summary>
		private int OldPinLength;

		// Local record of locale object
		Locale lang = TinyIoCContainer.Current.Resolve<Locale>();

		// constructor
		public PINEntry ()
		{
			// Must run before CreateTapGestures, because the imgPin controls that receive the
			// recognizers are created here from the XAML.
			InitializeComponent ();

			CreateTapGestures();

			Title = lang.Native("CardPin");

			// The handler is only installed when the base page enables the override; it leaves
			// _pin empty and _dialogOk false, so ShowModal returns false.
			if (EnableBackButtonOverride)
			{
				// Back button is pressed
				CustomBackButtonAction = async () =>
				{
					_pin = "";
					_dialogOk = false;
					// Releases the WaitOne inside ShowModal.
					waitHandle.Set();
				};
			}
		}

		/// <summary>
		/// The title shows the price with two decimals, so a price of 12.5 in EUR gives the Buy
		/// text followed by " 12.50 EUR".
		/// </summary>
		public PINEntry(Equipment.Equipment eq, string orderid)
		{
			lang = TinyIoCContainer.Current.Resolve<Locale>();
			_pin = "";
			waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
			InitializeComponent();

			// Title is the amount to pay
			Title = lang.Native("Buy") + String.Format(" {0} {1}", eq.Price.ToString("N2"), eq.Currency);


			CreateTapGestures();

			if (EnableBackButtonOverride)
			{
				// Back button is pressed
				CustomBackButtonAction = async () =>
				{
					_pin = "";
					_dialogOk = false;
					waitHandle.Set();
				};
			}
		}


		public new string PIN
		{
			get { return _pin; }
		}

		public new string Message
		{
			set { lblMessage.Text = value; }
		}

		public string CardEnding
		{
			set { lblCardNo.Text = value; }
		}

		/// <summary>
		/// The wait runs on a pool thread so the UI thread can keep handling input. Being
		/// auto-reset, one Set releases one wait. If Set happens before WaitOne, the handle stays
		/// signalled and the wait returns at once.
		/// </summary>
		public async Task<bool> ShowModal (Application app)
		{
			// Push the page on... note false means don't animated...
			await app.MainPage.Navigation.PushAsync (this, false);

			// Now wait...
			await Task.Run (() => waitHandle.WaitOne ());

			// Pop the page off, we are done...
			await Navigation.PopAsync ();

			Parent = null;

			// True only when PinFinished ran, because OnAppearing and the back action both reset
			// it to false.
			return _dialogOk;
		}

		private void UpdatePinImages()
		{
			// Incremental branches cover single-character steps and change only two slots. Jumps
			// fall to the full update below. For example, tapping slot 2 with "123" gives 3→1,
			// which no branch matches, so case 1 draws full, focused, empty, empty.
			if (ed1.Text.Length == 1 && OldPinLength == 0)
			{
				// Changing from empty to 1 char
				imgPin1.Source = ImageSource.FromResource("GarlaDor.Images.PinFull.PNG");
				imgPin2.Source = ImageSource.FromResource("GarlaDor.Images.PinFocused.PNG");
			}
			else
			if (ed1.Text.Length == 2 && OldPinLength == 1)
			{
				// Changing from 1 to 2 chars
				imgPin2.Source = ImageSource.FromResource ("GarlaDor.Images.PinFull.PNG");
				imgPin3.Source = ImageSource.FromResource ("GarlaDor.Images.PinFocused.PNG");
			}
			else
			if (ed1.Text.Length == 3 && OldPinLength == 2)
			{
				// Changing from 2 to 3 chars
				imgPin3.Source = ImageSource.FromResource ("GarlaDor.Images.PinFull.PNG");
				imgPin4.Source = ImageSource.FromResource ("GarlaDor.Images.PinFocused.PNG");
			}
			else
			if (ed1.Text.Length == 4 && OldPinLength == 3)
			{
				// Changing from 3 to 4 chars
				imgPin4.Source = ImageSource.FromResource ("GarlaDor.Images.PinFull.PNG");
			}
			else
			if (ed1.Text.Length == 3 && OldPinLength == 4)
			{
				// Changing from 4 to 3 chars
				imgPin4.Source = ImageSource.FromResource ("GarlaDor.Images.PinFocused.PNG");
			}
			else
			if (ed1.Text.Length == 2 && OldPinLength == 3)
			{
				// Changing from 3 to 2 chars
				imgPin3.Source = ImageSource.FromResource ("GarlaDor.Images.PinFocused.PNG");
				imgPin4.Source = ImageSource.FromResource ("GarlaDor.Images.PinEmpty.PNG");
			}
			else
			if (ed1.Text.Length == 1 && OldPinLength == 2)
			{
				// Changing from 2 to 1 char
				imgPin2.Source = ImageSource.FromResource ("GarlaDor.Images.PinFocused.PNG");
				imgPin3.Source = ImageSource.FromResource ("GarlaDor.Images.PinEmpty.PNG");
			}
			else
			if (ed1.Text.Length == 0 && OldPinLength == 1)
			{
				// Changing from 1 to 0 chars
				imgPin1.Source = ImageSource.FromResource ("GarlaDor.Images.PinFocused.PNG");
				imgPin2.Source = ImageSource.FromResource ("GarlaDor.Images.PinEmpty.PNG");
			}
			else
			{
				// Full update
				switch (ed1.Text.Length)
				{
				case 0:
					imgPin1.Source = ImageSource.FromResource ("GarlaDor.Images.PinFocused.PNG");
					imgPin2.Source = ImageSource.FromResource ("GarlaDor.Images.PinEmpty.PNG");
					imgPin3.Source = ImageSource.FromResource ("GarlaDor.Images.PinEmpty.PNG");
					imgPin4.Source = ImageSource.FromResource ("GarlaDor.Images.PinEmpty.PNG");
					break;
				case 1:
					imgPin1.Source = ImageSource.FromResource ("GarlaDor.Images.PinFull.PNG");
					imgPin2.Source = ImageSource.FromResource ("GarlaDor.Images.PinFocused.PNG");
					imgPin3.Source = ImageSource.FromResource ("GarlaDor.Images.PinEmpty.PNG");
					imgPin4.Source = ImageSource.FromResource ("GarlaDor.Images.PinEmpty.PNG");
					break;
				case 2:
					imgPin1.Source = ImageSource.FromResource ("GarlaDor.Images.PinFull.PNG");
					imgPin2.Source = ImageSource.FromResource ("GarlaDor.Images.PinFull.PNG");
					imgPin3.Source = ImageSource.FromResource ("GarlaDor.Images.PinFocused.PNG");
					imgPin4.Source = ImageSource.FromResource ("GarlaDor.Images.PinEmpty.PNG");
					break;
				case 3:
					imgPin1.Source = ImageSource.FromResource ("GarlaDor.Images.PinFull.PNG");
					imgPin2.Source = ImageSource.FromResource ("GarlaDor.Images.PinFull.PNG");
					imgPin3.Source = ImageSource.FromResource ("GarlaDor.Images.PinFull.PNG");
					imgPin4.Source = ImageSource.FromResource ("GarlaDor.Images.PinFocused.PNG");
					break;
				// Covers length 4 or more, with all slots full.
				default:
					imgPin1.Source = ImageSource.FromResource ("GarlaDor.Images.PinFull.PNG");
					imgPin2.Source = ImageSource.FromResource ("GarlaDor.Images.PinFull.PNG");
					imgPin3.Source = ImageSource.FromResource ("GarlaDor.Images.PinFull.PNG");
					imgPin4.Source = ImageSource.FromResource ("GarlaDor.Images.PinFull.PNG");
					break;
				}
			}
			// Must run on every path so the next call compares against the current length.
			OldPinLength = ed1.Text.Length;
		}

		// Text entry change event for ed1 - main entry
		void Handle_ed1TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
		{
			UpdatePinImages();
			// Any length of 4 or more completes the PIN, and each further change at that length
			// calls PinFinished again.
			if (ed1.Text.Length > 3)
				PinFinished();
		}

		// Set up all tap gestures for pin digits
		private void CreateTapGestures()
		{
			// Tapping slot n keeps the first n-1 characters, so slot 1 clears everything. With
			// "123", tapping slot 2 leaves "1". Tapping a slot past the current text leaves it
			// unchanged and only refocuses.
			TapGestureRecognizer tgr = new TapGestureRecognizer();
			tgr.Tapped += async (s, e) => 
			{ 
				if (ed1.Text.Length > 0)
					ed1.Text = ed1.Text.Substring(0, 0);
				ed1.Focus();
			};
			imgPin1.GestureRecognizers.Add(tgr);
			TapGestureRecognizer tgr2 = new TapGestureRecognizer();
			tgr2.Tapped += async (s, e) => 
			{ 
				if (ed1.Text.Length > 1)
					ed1.Text = ed1.Text.Substring(0, 1);
				ed1.Focus();
			};
			imgPin2.GestureRecognizers.Add(tgr2);
			TapGestureRecognizer tgr3 = new TapGestureRecognizer();
			tgr3.Tapped += async (s, e) => 
			{ 
				if (ed1.Text.Length > 2)
					ed1.Text = ed1.Text.Substring(0, 2);
				ed1.Focus();
			};
			imgPin3.GestureRecognizers.Add(tgr3);
			TapGestureRecognizer tgr4 = new TapGestureRecognizer();
			tgr4.Tapped += async (s, e) => 
			{ 
				if (ed1.Text.Length > 3)
					ed1.Text = ed1.Text.Substring(0, 3);
				ed1.Focus();
			};
			imgPin4.GestureRecognizers.Add(tgr4);
		}

		// on appearing we set focus
		protected override void OnAppearing()
		{
			base.OnAppearing ();

			// Each appearance starts with no PIN and no success, so a value from an earlier
			// display is not returned again.
			_pin = "";
			_dialogOk = false;
			ed1.Text = "";

			// If no modal dialogs are showing, give focus to control
			var popupStack = PopupNavigation.Instance.PopupStack;
			// The entry gets focus only when Rg.Plugins.Popup's stack is empty; otherwise it is
			// unfocused.
			if (popupStack.Count == 0)
			{
				ed1.Focus ();
			}
			else
			{
				ed1.Unfocus ();
			}
		}

		// PIN is 4 digits so we done when we get length 4
		private void PinFinished()
		{
			// The PIN is copied and _dialogOk set before the handle is signalled, so ShowModal
			// reads both once the wait ends.
			_pin = ed1.Text;
			ed1.Unfocus ();

			// Ok for dialog to return true
			_dialogOk = true;

			waitHandle.Set ();
		}

		// Do iPhones and Android re-positioning
		bool SizeAdjusted = false;
		protected override void OnSizeAllocated (double Width, double Height)
		{
			base.OnSizeAllocated (Width, Height);

			// The margin is adjusted only on the first size allocation; later rotations or resizes
			// keep it. A height above 600 gives a bottom margin of 150.
			if (SizeAdjusted == false) {
				SizeAdjusted = true;

				// Adjust margins for iPhones
				if (Height > 600) {
					layoutMain.Margin = new Thickness (0, 0, 0, 150);
				}
			}
		}
	}
}
