using System.Collections.Generic;
using Xamarin.Forms;

namespace GarlaDor.Resources
{
    /**
    * <summary>
    * Assists in formatting the display when a vaild mask is used.
    * </summary>
    */
    public class MaskedBehavior : Behavior<Entry>
    {
        /// <summary>
        /// Maps each literal (non-'X') mask index to its character; null when the mask is empty,
        /// which disables formatting.
        /// </summary>
        IDictionary<int, char> _positions;

        private string _mask = "";
        public string Mask
        {
            get { return _mask; }
            set
            {
                _mask = value;
                // Rebuilt on every assignment so a changed mask takes effect for the next
                // keystroke.
                SetPositions();
            }
        }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        private void SetPositions()
        {
            if (string.IsNullOrEmpty(Mask))
            {
                _positions = null;
                return;
            }

            var dict = new Dictionary<int, char>();

            for (int i = 0; i < Mask.Length; ++i)
            {
                // The placeholder character is 'X'
                if (Mask[i] != 'X')
                {
                    dict.Add(i, Mask[i]);
                }
            }

            _positions = dict;
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            var entry = sender as Entry;
            string text = entry.Text;

            // If the input is empty or there are no defined positions just return.
            if (string.IsNullOrWhiteSpace(text) || _positions == null)
                return;

            // If text exceeds mask length then trunk off the backspaced entry.
            if (text.Length > _mask.Length)
            {
                // Only the last character is dropped, so a paste longer than the mask by several
                // characters is cut one per TextChanged event as each assignment re-fires the
                // handler.
                entry.Text = text.Remove(text.Length - 1);
                return;
            }

            // Inspect each of the positions for the defined seperator characters
            // if the input is currently at the given position.
            foreach (var item in _positions)
            {
                // A literal is only checked once the text reaches its index; e.g. mask "XX/XX"
                // with text "123" inserts '/' at index 2, giving "12/3".
                if (text.Length >= item.Key + 1)
                {
                    var value = item.Value.ToString();
                    // Insert lengthens the text without re-checking the mask length, so the result
                    // can exceed it until the next event trims it.
                    if (text.Substring(item.Key, 1) != value)
                        text = text.Insert(item.Key, value);
                }
            }

            // Assigning only on change avoids re-raising TextChanged with identical text.
            if (entry.Text != text)
                entry.Text = text;
        }
    }
}
