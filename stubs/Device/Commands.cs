// The console device's commands (not a stand-in for a package): what the phone's user does to the screen.
// Each runs on the app thread and returns null, or a message that the device prints after "!! ".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using DeviceBridge;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using Calendar = XamForms.Controls.Calendar;
using Segments = SegmentedControl.FormsPlugin.Abstractions.SegmentedControl;

namespace ConsoleDevice
{
    static class Commands
    {
        /// <summary>Transient overlays (toasts) read while looking for a dialog button; shown with the next screen.</summary>
        public static readonly List<Overlay> Stash = new List<Overlay>();

        static VisualElement focused;
        static readonly BindablePropertyKey isFocusedKey = (BindablePropertyKey)typeof(VisualElement)
            .GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);

        /// <summary>Moves the keyboard focus as a touch does: the field left gets Unfocused, the new one Focused.</summary>
        static void FocusOn(VisualElement element)
        {
            if (focused == element) return;
            var old = focused;
            focused = element;
            if (old != null) ((IElementController)old).SetValueFromRenderer(isFocusedKey, false);
            if (element != null) ((IElementController)element).SetValueFromRenderer(isFocusedKey, true);
        }

        public static string Run(string command, string rest)
        {
            if (command == "pick" || command == "back" || command == "move") FocusOn(null); // a touch elsewhere
            var tokens = Tokens(rest);
            switch (command)
            {
                case "screen": return null;
                case "tap": return Tap(Unquote(rest));
                case "type": return Type(tokens);
                case "enter": return Enter(Unquote(rest));
                case "pick": return Pick(tokens);
                case "back": return Back();
                case "answer": return Phone.Answer(Unquote(rest)) ? null : "nothing to answer";
                case "push": Phone.RaisePush(PushData(tokens)); return null;
                case "location":
                    if (!TryLatLon(tokens, out var lat, out var lon)) return "usage: location LAT LON";
                    Phone.Latitude = lat;
                    Phone.Longitude = lon;
                    return null;
                case "move": return Move(tokens);
                case "pull": return Pull();
                case "deny":
                    if (rest.Trim().Length == 0) return "usage: deny PERMISSION";
                    Phone.DeniedPermissions.Add(rest.Trim());
                    return null;
                default: return "unknown command: " + command;
            }
        }

        // ---- tap ----

        static string Tap(string text)
        {
            if (text.Length == 0) return "usage: tap TEXT";
            var open = Phone.TakeOverlays();
            Stash.AddRange(open.Where(o => o.Transient));
            var dialog = open.LastOrDefault(o => o.Answer != null);
            var option = dialog?.Options.FirstOrDefault(o => o == text) ?? dialog?.Options.FirstOrDefault(o => string.Equals(o, text, StringComparison.OrdinalIgnoreCase));
            if (option != null) { Phone.Answer(option); return null; }

            // Like a finger: of the things that show the text, the first that reacts to a tap.
            var screen = Screen.Read();
            Shown hit = null;
            for (int pass = 0; pass < passes.Length && hit == null; pass++)
                hit = Find(screen, text, s => TapAction(s) != null, pass) ?? Find(screen, text, s => true, pass);
            if (hit == null) return "not found: " + text;
            var action = TapAction(hit);
            if (action == null) return "nothing happens on: " + text + (hit.Element is VisualElement ve && !ve.IsEnabled ? " (disabled)" : "");
            if (!(hit.Element is InputView)) FocusOn(null);
            action();
            return null;
        }

        /// <summary>What a tap on a shown thing does: its own tap, else the nearest button/gesture/toggle/field from it
        /// up to its list item, else the list item's tap; null if nothing (or the button is disabled).</summary>
        static Action TapAction(Shown s)
        {
            if (s.Tap != null && s.Kind != "item") return s.Tap;
            var stop = s.Item?.Element;
            var root = s.Element is ViewCell cell ? cell.View : s.Element;
            for (var e = root; e != null && !(e is Page) && !(e is Cell) && !(e is ItemsView) && !(e is ListView); e = e.Parent)
            {
                if (e is VisualElement ve && !ve.IsEnabled && (e is Button || e is ImageButton)) return null;
                switch (e)
                {
                    case Button button: return button.SendClicked;
                    case ImageButton imageButton: return imageButton.SendClicked;
                    case Switch toggle: return () => Set(toggle, Switch.IsToggledProperty, !toggle.IsToggled);
                    case CheckBox check: return () => Set(check, CheckBox.IsCheckedProperty, !check.IsChecked);
                    case InputView input: return () => FocusOn(input);
                }
                if (e is View view && view.IsEnabled)
                {
                    var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    if (taps.Count > 0) return () => { foreach (var tap in taps) tap.SendTapped(view); };
                }
                if (e == stop || (s.Kind == "item" && e == root)) break;
            }
            return (s.Kind == "item" ? s : s.Item)?.Tap;
        }

        // ---- type, enter, pick ----

        static bool IsInput(Shown s) => s.Element is InputView || s.Element is EntryCell;

        static bool IsPickable(Shown s) =>
            (s.Element is Picker || s.Element is DatePicker || s.Element is TimePicker || s.Element is Switch || s.Element is CheckBox
             || s.Element is Segments || s.Element is Calendar || s.Element is SwitchCell) && s.Tap == null;

        static string Type(List<string> tokens)
        {
            var (field, text) = Split(Screen.Read(), tokens, IsInput);
            if (field == null) return "no field: " + string.Join(" ", tokens);
            if (field.Element is VisualElement ve && !ve.IsEnabled) return "disabled: " + string.Join(" ", tokens);
            switch (field.Element)
            {
                case InputView input: FocusOn(input); Set(input, InputView.TextProperty, text); break;
                case EntryCell cell: Set(cell, EntryCell.TextProperty, text); break;
            }
            return null;
        }

        static string Enter(string name)
        {
            var field = Find(Screen.Read(), name, IsInput);
            switch (field?.Element)
            {
                case Entry entry: entry.SendCompleted(); return null;
                case Editor editor: editor.SendCompleted(); return null;
                case SearchBar search: search.OnSearchButtonPressed(); return null;
                case EntryCell cell: ((IEntryCellController)cell).SendCompleted(); return null;
                default: return "no field: " + name;
            }
        }

        static string Pick(List<string> tokens)
        {
            var (field, value) = Split(Screen.Read(), tokens, IsPickable);
            if (field == null) return "no field: " + string.Join(" ", tokens);
            switch (field.Element)
            {
                case Picker picker:
                    var items = picker.Items.ToList();
                    var index = items.IndexOf(value);
                    if (index < 0) index = items.FindIndex(i => string.Equals(i, value, StringComparison.OrdinalIgnoreCase));
                    if (index < 0) index = items.FindIndex(i => i != null && i.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0);
                    if (index < 0) return "no option: " + value + " (options: " + string.Join(" | ", items) + ")";
                    Set(picker, Picker.SelectedIndexProperty, index);
                    return null;
                case DatePicker date:
                    if (!TryDate(value, out var day)) return "not a date (yyyy-MM-dd): " + value;
                    Set(date, DatePicker.DateProperty, day);
                    return null;
                case TimePicker time:
                    if (!TimeSpan.TryParseExact(value, new[] { "hh\\:mm", "h\\:mm", "hh\\:mm\\:ss" }, CultureInfo.InvariantCulture, out var span)) return "not a time (HH:mm): " + value;
                    Set(time, TimePicker.TimeProperty, span);
                    return null;
                case Switch toggle:
                    if (!TryOnOff(value, out var on)) return "not on/off: " + value;
                    Set(toggle, Switch.IsToggledProperty, on);
                    return null;
                case CheckBox check:
                    if (!TryOnOff(value, out var isChecked)) return "not on/off: " + value;
                    Set(check, CheckBox.IsCheckedProperty, isChecked);
                    return null;
                case SwitchCell switchCell:
                    if (!TryOnOff(value, out var cellOn)) return "not on/off: " + value;
                    switchCell.On = cellOn;
                    return null;
                case Segments segments:
                    return segments.Select(value) ? null : "no option: " + value;
                case Calendar calendar:
                    if (!TryDate(value, out var clicked)) return "not a date (yyyy-MM-dd): " + value;
                    calendar.PickDate(clicked);
                    return null;
            }
            return "cannot pick on: " + field.Kind;
        }

        // ---- back, move, push ----

        static string Back()
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                // Forms' own OnBackButtonPressed would pop a modal page; only a popup's own override is asked.
                var handler = popup.GetType().GetMethod("OnBackButtonPressed", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, System.Type.EmptyTypes, null);
                var own = handler != null && handler.DeclaringType.Assembly != typeof(Page).Assembly;
                if (!(own && popup.SendBackButtonPressed())) PopupNavigation.Instance.PopAsync();
                return null;
            }
            var main = Application.Current?.MainPage;
            if (main == null) return "nothing to go back to";
            var modal = main.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed()) main.Navigation.PopModalAsync();
                return null;
            }
            return main.SendBackButtonPressed() ? null : "nothing to go back to";
        }

        static string Move(List<string> tokens)
        {
            if (!TryLatLon(tokens, out var lat, out var lon)) return "usage: move LAT LON";
            var map = Screen.Read().All.Select(s => s.Element).OfType<Map>().FirstOrDefault();
            if (map == null) return "no map on the screen";
            return Launcher.MoveMap(map, lat, lon) ? null : "the map is not ready";
        }

        /// <summary>Pulls the shown page's content down: its pull-to-refresh layout, else its pull-to-refresh list, refreshes.</summary>
        static string Pull()
        {
            var layout = Inside<Refractored.XamForms.PullToRefresh.PullToRefreshLayout>(Screen.Read().Top);
            var list = Inside<ListView>(Screen.Read().Top);
            if (layout != null) layout.Refresh();
            else if (list != null && list.IsPullToRefreshEnabled) ((IListViewController)list).SendRefreshing();
            else return "nothing to pull on the screen";
            return null;
        }

        static T Inside<T>(Element e) where T : Element => e as T
            ?? ((IElementController)e)?.LogicalChildren.Select(Inside<T>).FirstOrDefault(x => x != null);

        static Dictionary<string, string> PushData(List<string> tokens)
        {
            var data = new Dictionary<string, string>();
            string last = null;
            foreach (var t in tokens)
            {
                var eq = t.IndexOf('=');
                if (eq > 0) data[last = t.Substring(0, eq)] = t.Substring(eq + 1);
                else if (last != null) data[last] += " " + t;
            }
            return data;
        }

        // ---- finding ----

        static readonly Func<string, string, bool>[] passes =
        {
            (key, text) => key == text,
            (key, text) => string.Equals(key, text, StringComparison.OrdinalIgnoreCase),
            (key, text) => key.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0,
        };

        /// <summary>The first shown thing whose text, placeholder, AutomationId or x:Name is the text: exact, then
        /// ignoring case, then an x:Name in the shown pages' name scopes, then containing it.</summary>
        static Shown Find(Screen screen, string text, Func<Shown, bool> filter)
        {
            for (int pass = 0; pass < passes.Length; pass++)
            {
                var hit = Find(screen, text, filter, pass);
                if (hit != null) return hit;
            }
            return null;
        }

        static Shown Find(Screen screen, string text, Func<Shown, bool> filter, int pass)
        {
            var hit = screen.All.FirstOrDefault(s => filter(s) && s.Keys.Any(k => passes[pass](k, text)));
            if (hit != null || pass != 1) return hit;
            foreach (var page in screen.NamePages)
            {
                if (!((NameScope.GetNameScope(page) as INameScope)?.FindByName(text) is Element named)) continue;
                hit = screen.All.FirstOrDefault(s => s.Element == named && filter(s));
                if (hit != null) return hit;
                var made = new Shown { Element = named };
                if (IsShown(named) && filter(made)) return made;
            }
            return null;
        }

        static bool IsShown(Element e)
        {
            for (; e != null; e = e.Parent)
                if (e is VisualElement ve && !ve.IsVisible) return false;
            return true;
        }

        /// <summary>FIELD VALUE: the longest leading words that name a field (exact or ignoring case), else the
        /// shortest that a field contains; the rest is the value.</summary>
        static (Shown, string) Split(Screen screen, List<string> tokens, Func<Shown, bool> filter)
        {
            for (int pass = 0; pass < passes.Length; pass++)
            {
                var counts = Enumerable.Range(1, tokens.Count).Reverse();
                if (pass == 2) counts = Enumerable.Range(1, tokens.Count);
                foreach (var k in counts.OrderBy(k => k == tokens.Count ? 1 : 0))
                {
                    var hit = Find(screen, string.Join(" ", tokens.Take(k)), filter, pass);
                    if (hit != null) return (hit, string.Join(" ", tokens.Skip(k)));
                }
            }
            // Else the first word may name the kind of field: `pick date 2024-05-06` picks the first date shown.
            var byKind = tokens.Count > 0 ? screen.All.FirstOrDefault(s => filter(s) && string.Equals(s.Kind, tokens[0], StringComparison.OrdinalIgnoreCase)) : null;
            return byKind == null ? (null, null) : (byKind, string.Join(" ", tokens.Skip(1)));
        }

        // ---- helpers ----

        /// <summary>Sets a value as a renderer does (bindings stay).</summary>
        static void Set(Element element, BindableProperty property, object value) =>
            ((IElementController)element).SetValueFromRenderer(property, value);

        static List<string> Tokens(string text)
        {
            var tokens = new List<string>();
            var current = new StringBuilder();
            bool quoted = false, any = false;
            foreach (var ch in text ?? "")
            {
                if (ch == '"') { quoted = !quoted; any = true; continue; }
                if (char.IsWhiteSpace(ch) && !quoted)
                {
                    if (any) tokens.Add(current.ToString());
                    current.Clear();
                    any = false;
                    continue;
                }
                current.Append(ch);
                any = true;
            }
            if (any) tokens.Add(current.ToString());
            return tokens;
        }

        static string Unquote(string text)
        {
            text = (text ?? "").Trim();
            return text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"' ? text.Substring(1, text.Length - 2) : text;
        }

        static bool TryLatLon(List<string> tokens, out double lat, out double lon)
        {
            lat = lon = 0;
            return tokens.Count == 2
                && double.TryParse(tokens[0].TrimEnd(','), NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                && double.TryParse(tokens[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lon);
        }

        static bool TryDate(string value, out DateTime date) =>
            DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
            || DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);

        static bool TryOnOff(string value, out bool on)
        {
            on = value.Equals("on", StringComparison.OrdinalIgnoreCase) || value.Equals("true", StringComparison.OrdinalIgnoreCase);
            return on || value.Equals("off", StringComparison.OrdinalIgnoreCase) || value.Equals("false", StringComparison.OrdinalIgnoreCase);
        }
    }
}
