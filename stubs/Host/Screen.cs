// The host's phone screen as text: what the pages in view show, and the touch on what a command names
// (an x:Name or field name of the page, popup or view shown, or the text of a button or dialog button).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace GarlaDor.Host
{
    class Screen
    {
        readonly StringBuilder _text = new StringBuilder();
        readonly Dictionary<Element, string> _names = new Dictionary<Element, string>();

        // The touchable things of the front layer (the front dialog, else the top popup, else the page), in screen order.
        readonly List<(Element Element, string Name, string Text)> _front = new List<(Element, string, string)>();
        PlatformDialog _dialog;

        public string Text => _text.ToString();

        // Reads the screen; call on the UI thread.
        public static Screen Read(FormsAppCompatActivity activity)
        {
            var screen = new Screen();
            var pages = activity.ShownPages;
            var page = pages.LastOrDefault(p => !(p is Rg.Plugins.Popup.Pages.PopupPage));
            if (page == null)
                return screen;
            screen._text.AppendLine($"== {page.GetType().Name}: {page.Title} ==");
            screen.Walk(page, screen._front);
            var menu = (page as SlideOverKit.MenuContainerPage)?.SlideMenu;
            if (menu?.IsShown == true)
            {
                screen._text.AppendLine("-- menu --");
                screen.Walk(menu, screen._front);
            }
            foreach (var popup in pages.OfType<Rg.Plugins.Popup.Pages.PopupPage>())
            {
                screen._text.AppendLine($"-- popup {popup.GetType().Name}: {popup.Title} --");
                screen._front.Clear();
                screen.Walk(popup, screen._front);
            }
            foreach (var dialog in activity.Dialogs)
            {
                screen._text.AppendLine($"-- dialog: {dialog.Title} / {dialog.Message} " +
                    string.Concat(dialog.Buttons.Select(b => $"[{b}]")) + " --");
                screen._dialog = dialog;
            }
            return screen;
        }

        void Walk(Element element, List<(Element, string, string)> items)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            AddNames(element);
            _names.TryGetValue(element, out var name);
            var text = TextOf(element);
            items.Add((element, name, text));
            var line = Describe(element, name, text);
            if (IsTappable(element))
                line = (line ?? (name != null ? name : "(" + element.GetType().Name + ")")) + " [tap]";
            if (line != null)
                _text.AppendLine(line);
            if (element is ListView list)
            {
                foreach (var part in new[] { list.Header, list.Footer }.OfType<View>())
                    Walk(part, items);
                for (int i = 0; i < list.TemplatedItems.Count; i++)
                    _text.AppendLine($"  row {i}: " + RowText(list.TemplatedItems[i]));
                return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, items);
        }

        static string Describe(Element element, string name, string text)
        {
            string label = name == null ? "" : " " + name;
            switch (element)
            {
                case Label _:
                    return string.IsNullOrEmpty(text) ? null : $"label{label}: {text}";
                case Button _:
                    return $"button{label}: [{text}]";
                case Entry entry:
                    var value = entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text;
                    return $"entry{label}: \"{value}\"" + (string.IsNullOrEmpty(entry.Text) ? $" ({entry.Placeholder})" : "");
                case Editor editor:
                    return $"editor{label}: \"{editor.Text}\"";
                case Picker picker:
                    return $"picker{label}: {picker.SelectedItem ?? "-"} (" + string.Join(" | ", picker.Items) + ")";
                case Switch toggle:
                    return $"switch{label}: " + (toggle.IsToggled ? "on" : "off");
                case CheckBox box:
                    return $"checkbox{label}: " + (box.IsChecked ? "on" : "off");
                case ActivityIndicator busy:
                    return busy.IsRunning ? $"busy{label}" : null;
                case WebView web:
                    return $"webview{label}: " + ((web.Source as UrlWebViewSource)?.Url ?? "(html)");
                case ListView list:
                    return $"list{label}: {list.TemplatedItems.Count} rows";
                case View view when view.GestureRecognizers.OfType<PanGestureRecognizer>().Any():
                    return $"slide{label}";
            }
            return null;
        }

        static string TextOf(Element element)
        {
            switch (element)
            {
                case Label l: return l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
                case Button b: return b.Text;
                default: return null;
            }
        }

        static bool IsTappable(Element element) =>
            element is View view && !(element is Button) && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        string RowText(Cell cell)
        {
            if (cell is TextCell textCell)
                return string.Join(" | ", new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t)));
            var items = new List<(Element, string, string)>();
            var inner = new Screen();
            if (cell is ViewCell viewCell && viewCell.View != null)
                inner.Walk(viewCell.View, items);
            return string.Join(" | ", items.Select(i => i.Item3).Where(t => !string.IsNullOrEmpty(t)));
        }

        // Names every element that a field of an element of the app's (or a stand-in's) own types holds.
        void AddNames(Element element)
        {
            for (var type = element.GetType(); type != null && type.Assembly != typeof(Element).Assembly; type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(element) is Element held && !_names.ContainsKey(held))
                        _names[held] = field.Name;
        }

        public void Tap(string name)
        {
            if (_dialog != null)
            {
                // A dialog is answered only by a button whose text equals the command exactly, and
                // while it is open every other command fails in Find.
                var button = _dialog.Buttons.FirstOrDefault(b => b == name) ?? throw new InvalidOperationException($"no button {name} in the dialog");
                _dialog.Answer(button);
                return;
            }
            var element = Find(name);
            switch (element)
            {
                case Button button:
                    button.SendClicked();
                    return;
                case ImageButton imageButton:
                    imageButton.SendClicked();
                    return;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return;
                case CheckBox box:
                    box.IsChecked = !box.IsChecked;
                    return;
            }
            if (SendTap(element as View))
                return;
            if (element is Label label && label.FormattedText != null)
            {
                var span = label.FormattedText.Spans.FirstOrDefault(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
                if (span != null)
                {
                    foreach (var tap in span.GestureRecognizers.OfType<TapGestureRecognizer>())
                        tap.SendTapped(label);
                    return;
                }
            }
            // A slider (such as "slide to pay") is swiped to its end.
            var pannable = Descendants(element).OfType<View>().FirstOrDefault(v => v.GestureRecognizers.OfType<PanGestureRecognizer>().Any());
            if (pannable != null)
            {
                var pan = pannable.GestureRecognizers.OfType<PanGestureRecognizer>().First();
                pan.SendPanStarted(pannable, 1);
                // The swipe is a single pan update of 10000 along x between start and completion,
                // where a real finger sends a stream of small updates.
                pan.SendPan(pannable, 10000, 0, 1);
                pan.SendPanCompleted(pannable, 1);
                return;
            }
            for (var parent = element.Parent; parent != null && !(parent is Page); parent = parent.Parent)
                if (SendTap(parent as View))
                    return;
            throw new InvalidOperationException($"{name} does not react to a tap");
        }

        static bool SendTap(View view)
        {
            var taps = view?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps == null || taps.Count == 0)
                return false;
            foreach (var tap in taps)
                tap.SendTapped(view);
            return true;
        }

        // Typing: the entry gets the focus, the text, the keyboard's done and loses the focus.
        public void Enter(string name, string text)
        {
            var input = Descendants(Find(name)).OfType<InputView>().FirstOrDefault()
                ?? throw new InvalidOperationException($"{name} takes no text");
            // IsFocused has no public setter, so it is set through its private key; the Focused
            // and Unfocused events fire, but no keyboard or native view takes the focus.
            var focus = (BindablePropertyKey)typeof(VisualElement).GetField("IsFocusedPropertyKey",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
            ((IElementController)input).SetValueFromRenderer(focus, true);
            // The whole text arrives in one set, so TextChanged fires once and not once per
            // keystroke as with a phone keyboard; text past MaxLength is cut, as the Android entry
            // does.
            input.SetValue(InputView.TextProperty, text.Length > input.MaxLength ? text.Substring(0, input.MaxLength) : text);
            (input as Entry)?.SendCompleted();
            ((IElementController)input).SetValueFromRenderer(focus, false);
        }

        public void Pick(string name, int index)
        {
            var element = Find(name);
            var property = element.GetType().GetProperty("SelectedIndex") ?? throw new InvalidOperationException($"{name} is no picker");
            property.SetValue(element, index);
        }

        public void Row(int index)
        {
            var list = _front.Select(i => i.Element).OfType<ListView>().FirstOrDefault(l => l.TemplatedItems.Count > 0)
                ?? throw new InvalidOperationException("no list with rows is shown");
            if (index < 0 || index >= list.TemplatedItems.Count)
                throw new InvalidOperationException($"the list has {list.TemplatedItems.Count} rows");
            list.NotifyRowTapped(index, list.TemplatedItems[index]);
        }

        Element Find(string name)
        {
            if (_dialog != null)
                throw new InvalidOperationException("a dialog is open");
            return _front.FirstOrDefault(i => i.Name == name).Element
                ?? _front.FirstOrDefault(i => i.Text?.Trim() == name).Element
                ?? throw new InvalidOperationException($"no {name} is shown");
        }

        static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));
    }
}
