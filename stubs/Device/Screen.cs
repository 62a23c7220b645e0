// The console device's screen (not a stand-in for a package): walks what is visible, as the phone would draw it,
// into one line per element, and keeps each element with the texts it answers to for tap/type/pick.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Microcharts.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using Calendar = XamForms.Controls.Calendar;

namespace ConsoleDevice
{
    /// <summary>One thing on the screen: its line (Kind: Text; no Kind = not printed) and the texts it answers to.</summary>
    sealed class Shown
    {
        public string Kind;
        public string Text;
        public Element Element;
        public readonly List<string> Keys = new List<string>();
        /// <summary>Its own tap (tab, toolbar item, pin, segment, list item); else the tap goes to the element.</summary>
        public Action Tap;
        /// <summary>The list item it is part of.</summary>
        public Shown Item;
        public override string ToString() => Kind + ": " + Text;
    }

    sealed class Screen
    {
        public readonly List<string> Lines = new List<string>();
        /// <summary>Everything shown, in the order a tap looks: popup, page, toolbar, tabs, menu.</summary>
        public readonly List<Shown> All = new List<Shown>();
        /// <summary>The pages whose x:Names a command may use (top popup, shown page, menu page).</summary>
        public readonly List<Page> NamePages = new List<Page>();
        public Page Top;

        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        /// <summary>Reads the screen; call on the app thread.</summary>
        public static Screen Read()
        {
            var s = new Screen();
            var app = Application.Current;
            var main = app?.MainPage;
            if (main == null) { s.Lines.Add("page: (none)"); return s; }

            var names = new List<string>();
            var chain = new List<Page>();
            Follow(main, names, chain);
            var modals = main.Navigation.ModalStack;
            foreach (var modal in modals)
            {
                names.Add(">>");
                chain.Clear();
                Follow(modal, names, chain);
            }
            s.Lines.Add("page: " + string.Join(" > ", names).Replace("> >> >", ">>"));
            var top = chain.Last();
            s.Top = top;
            s.NamePages.Add(top);

            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            var popupShown = new List<Shown>();
            if (popup != null)
            {
                s.NamePages.Insert(0, popup);
                s.Walk(popup is ContentPage cp ? cp.Content : popup, popupShown, null);
            }

            var toolbar = chain.SelectMany(p => p.ToolbarItems).Distinct()
                .Where(t => !string.IsNullOrEmpty(t.Text ?? (t.IconImageSource as FileImageSource)?.File))
                .Select(t => new Shown { Kind = "toolbar", Text = t.Text ?? "[" + Source(t.IconImageSource) + "]", Element = t, Tap = () => ((IMenuItemController)t).Activate() })
                .ToList();
            foreach (var t in toolbar) Keys(t, t.Text, t.Element.AutomationId, t.Element.StyleId);
            if (toolbar.Count > 0) s.Lines.Add("toolbar: " + string.Join(" | ", toolbar.Select(t => t.Text)));

            var tabs = new List<Shown>();
            foreach (var tabbed in chain.OfType<TabbedPage>())
            {
                var line = new List<string>();
                foreach (var child in tabbed.Children)
                {
                    var title = string.IsNullOrEmpty(child.Title) ? child.GetType().Name : child.Title;
                    line.Add(child == tabbed.CurrentPage ? "[" + title + "]" : title);
                    var tab = new Shown { Kind = "tab", Text = title, Element = child, Tap = () => tabbed.CurrentPage = child };
                    Keys(tab, child.Title, child.AutomationId, child.StyleId);
                    tabs.Add(tab);
                }
                s.Lines.Add("tabs: " + string.Join(" | ", line));
            }

            var pageShown = new List<Shown>();
            if (top.Parent is NavigationPage) s.Walk(NavigationPage.GetTitleView(top), pageShown, null); // the navigation bar's title view
            s.Walk(top is ContentPage content ? content.Content : null, pageShown, null);
            s.Lines.AddRange(Printed(pageShown).Select(x => x.ToString()));

            var menuShown = new List<Shown>();
            var menuPage = chain.Select(Master).LastOrDefault(m => m != null);
            if (menuPage != null)
            {
                s.NamePages.Add(menuPage);
                s.Walk(menuPage is ContentPage mp ? mp.Content : null, menuShown, null);
                s.Lines.Add("menu:");
                s.Lines.AddRange(Printed(menuShown).Select(x => "  " + x));
            }

            if (popup != null)
            {
                s.Lines.Add("popup: " + Title(popup));
                s.Lines.AddRange(Printed(popupShown).Select(x => "  " + x));
            }

            s.All.AddRange(popupShown);
            s.All.AddRange(pageShown);
            s.All.AddRange(toolbar);
            s.All.AddRange(tabs);
            s.All.AddRange(menuShown);
            return s;
        }

/// <summary>The lines: list items show as one line with the texts inside them.</summary>
        static IEnumerable<Shown> Printed(List<Shown> shown) => shown.Where(x => x.Kind != null && x.Item == null);

#pragma warning disable CS0618 // MasterDetailPage is what the app uses
        static Page Master(Page page) => page is MasterDetailPage md ? md.Master : page is FlyoutPage f ? f.Flyout : null;

        /// <summary>Names the page and follows it to the page it shows: detail, navigation stack, current tab.</summary>
        static void Follow(Page page, List<string> names, List<Page> chain)
        {
            while (page != null)
            {
                chain.Add(page);
                switch (page)
                {
                    case NavigationPage nav:
                        var stack = nav.Navigation.NavigationStack;
                        foreach (var p in stack.Take(stack.Count - 1)) names.Add(Title(p));
                        page = nav.CurrentPage;
                        continue;
                    case MasterDetailPage md: names.Add(Title(md)); page = md.Detail; continue;
                    case FlyoutPage f: names.Add(Title(f)); page = f.Detail; continue;
                    case TabbedPage t: names.Add(Title(t)); page = t.CurrentPage; continue;
                    case IPageContainer<Page> c: names.Add(Title(page)); page = c.CurrentPage; continue;
                }
                names.Add(Title(page));
                return;
            }
        }
#pragma warning restore CS0618

        static string Title(Page page) => page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"");

        static void Keys(Shown s, params string[] keys)
        {
            foreach (var k in keys)
                if (!string.IsNullOrEmpty(k) && !s.Keys.Contains(k)) s.Keys.Add(k);
        }

        static string OneLine(string text) => (text ?? "").Replace("\r\n", "\n").Trim().Replace("\n", " / ");

        public static string Source(ImageSource source)
        {
            switch (source)
            {
                case null: return null;
                case FileImageSource f: return f.File;
                case UriImageSource u: return u.Uri?.ToString();
                case FontImageSource font: return font.Glyph;
                default: return source.GetType().Name.Replace("ImageSource", "").ToLowerInvariant();
            }
        }

        static string LabelText(Label label)
        {
            var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(sp => sp.Text)) : label.Text;
            return OneLine(text);
        }

        /// <summary>Adds the element (if visible) and what it contains, in drawing order.</summary>
        void Walk(Element element, List<Shown> into, Shown item)
        {
            if (element == null) return;
            if (element is VisualElement ve && !ve.IsVisible) return;
            if (element is VisualElement rendered) Launcher.Render(rendered);
            var s = new Shown { Element = element, Item = item };
            into.Add(s);
            switch (element)
            {
                case Label label:
                    var text = LabelText(label);
                    if (text.Length > 0) { s.Kind = "label"; s.Text = text; Keys(s, text); }
                    break;
                case Entry entry:
                    s.Kind = "entry";
                    s.Text = string.IsNullOrEmpty(entry.Text) ? "[" + entry.Placeholder + "]" : entry.IsPassword ? new string('*', entry.Text.Length) : OneLine(entry.Text);
                    Keys(s, entry.Placeholder, entry.IsPassword ? null : entry.Text);
                    break;
                case Editor editor:
                    s.Kind = "editor";
                    s.Text = string.IsNullOrEmpty(editor.Text) ? "[" + editor.Placeholder + "]" : OneLine(editor.Text);
                    Keys(s, editor.Placeholder, editor.Text);
                    break;
                case SearchBar search:
                    s.Kind = "search";
                    s.Text = string.IsNullOrEmpty(search.Text) ? "[" + search.Placeholder + "]" : search.Text;
                    Keys(s, search.Placeholder, search.Text);
                    break;
                case Button button:
                    s.Kind = "button";
                    s.Text = !string.IsNullOrEmpty(button.Text) ? OneLine(button.Text) : button.ImageSource != null ? "[" + Source(button.ImageSource) + "]" : "(blank)";
                    Keys(s, button.Text);
                    break;
                case ImageButton imageButton:
                    s.Kind = "button";
                    s.Text = "[" + Source(imageButton.Source) + "]";
                    Keys(s, Source(imageButton.Source));
                    break;
                case Switch toggle:
                    s.Kind = "switch"; s.Text = toggle.IsToggled ? "on" : "off";
                    break;
                case CheckBox check:
                    s.Kind = "check"; s.Text = check.IsChecked ? "on" : "off";
                    break;
                case Picker picker:
                    s.Kind = "picker";
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : null;
                    s.Text = selected ?? "[" + picker.Title + "]";
                    Keys(s, picker.Title, selected);
                    break;
                case DatePicker date:
                    s.Kind = "date"; s.Text = date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    Keys(s, s.Text);
                    break;
                case TimePicker time:
                    s.Kind = "time"; s.Text = new DateTime(time.Time.Ticks).ToString("HH:mm", CultureInfo.InvariantCulture);
                    Keys(s, s.Text);
                    break;
                case Image image:
                    var source = Source(image.Source);
                    if (source != null) { s.Kind = "image"; s.Text = source; Keys(s, source); }
                    break;
                case ActivityIndicator busy:
                    if (busy.IsRunning) { s.Kind = "busy"; s.Text = "..."; }
                    break;
                case Xamarin.Forms.WebView web:
                    s.Kind = "web";
                    s.Text = OneLine(Launcher.WebText(web) ?? (web.Source as UrlWebViewSource)?.Url ?? "");
                    break;
                case ListView list:
                    WalkList(list, into, s);
                    break;
                case ItemsView items:
                    WalkItems(items, into, s);
                    break;
                case Map map:
                    var pins = map.Pins.ToList();
                    if (map.GetType().GetProperty("CustomPins")?.GetValue(map) is IEnumerable custom)
                        pins.AddRange(custom.OfType<Pin>().Where(p => !pins.Contains(p)));
                    var center = map.VisibleRegion?.Center;
                    s.Kind = "map";
                    s.Text = (center == null ? "" : "at " + center.Value.Latitude.ToString(CultureInfo.InvariantCulture) + ", "
                        + center.Value.Longitude.ToString(CultureInfo.InvariantCulture) + " | ") + pins.Count + " pins";
                    foreach (var pin in pins)
                    {
                        var p = new Shown { Kind = "pin", Text = OneLine(pin.Label), Element = pin, Item = item, Tap = () => pin.SendMarkerClick() };
                        Keys(p, pin.Label, pin.Address);
                        into.Add(p);
                    }
                    break;
                case ChartView chart:
                    s.Kind = "chart";
                    s.Text = string.Join(", ", (chart.Chart?.Entries ?? Enumerable.Empty<Microcharts.ChartEntry>())
                        .Select(e => e.Label + "=" + (e.ValueLabel ?? e.Value.ToString(CultureInfo.InvariantCulture))));
                    break;
                case SegmentedControl.FormsPlugin.Abstractions.SegmentedControl segments:
                    s.Kind = "segments";
                    s.Text = string.Join(" | ", segments.Children.Select((o, i) => i == segments.SelectedSegment ? "[" + o.Text + "]" : o.Text));
                    Keys(s, segments.SelectedSegment >= 0 && segments.SelectedSegment < segments.Children.Count ? segments.Children[segments.SelectedSegment].Text : null);
                    foreach (var option in segments.Children)
                    {
                        var o = new Shown { Element = segments, Item = item, Tap = () => segments.Select(option.Text) };
                        Keys(o, option.Text);
                        into.Add(o);
                    }
                    break;
                case Calendar calendar:
                    s.Kind = "calendar";
                    s.Text = calendar.SelectedDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "[" + calendar.StartDate.ToString("yyyy-MM", CultureInfo.InvariantCulture) + "]";
                    break;
                case SwipeView swipe:
                    WalkChildren(swipe, into, item);
                    foreach (var swipeItem in new[] { swipe.LeftItems, swipe.RightItems, swipe.TopItems, swipe.BottomItems }.Where(x => x != null).SelectMany(x => x).OfType<SwipeItem>())
                    {
                        var w = new Shown { Kind = "swipe", Text = swipeItem.Text, Element = swipeItem, Item = item, Tap = swipeItem.OnInvoked };
                        Keys(w, swipeItem.Text, swipeItem.AutomationId, swipeItem.StyleId);
                        into.Add(w);
                    }
                    // Swipe items made of views: their content, as a swipe shows it (none while the swipe is disabled).
                    if (swipe.IsEnabled) foreach (var itemView in new[] { swipe.LeftItems, swipe.RightItems, swipe.TopItems, swipe.BottomItems }.Where(x => x != null).SelectMany(x => x).OfType<SwipeItemView>())
                        Walk(itemView, into, item);
                    break;
                default:
                    WalkChildren(element, into, item);
                    break;
            }
            Keys(s, element.AutomationId, element.StyleId);
        }

        void WalkChildren(Element element, List<Shown> into, Shown item)
        {
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Walk(child, into, item);
        }

        /// <summary>A ListView's rows through its templates (the cells ListView itself makes), grouped or not.</summary>
        void WalkList(ListView list, List<Shown> into, Shown s)
        {
            WalkHeader(list.Header, into);
            var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < rows.Count; g++)
                {
                    var header = new List<Shown>();
                    WalkCell(rows[g], header, null);
                    var texts = header.Where(x => x.Kind != null).Select(x => x.Text).ToList();
                    if (texts.Count > 0) into.Add(new Shown { Kind = "group", Text = string.Join(" | ", texts), Element = rows[g] });
                    var group = rows.GetGroup(g);
                    for (int i = 0; i < group.Count; i++)
                    {
                        int gi = g, ii = i;
                        var cell = group[i];
                        AddItem(into, cell, inner => WalkCell(cell, inner, null), () => list.NotifyRowTapped(gi, ii, cell));
                    }
                }
            }
            else
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    int ii = i;
                    var cell = rows[i];
                    AddItem(into, cell, inner => WalkCell(cell, inner, null), () => list.NotifyRowTapped(ii, cell));
                }
            }
            WalkHeader(list.Footer, into);
        }

        void WalkHeader(object header, List<Shown> into)
        {
            if (header is View view) Walk(view, into, null);
            else if (header is string text && text.Length > 0) into.Add(new Shown { Kind = "label", Text = OneLine(text), Keys = { text } });
        }

        void WalkCell(Cell cell, List<Shown> into, Shown item)
        {
            switch (cell)
            {
                case ViewCell vc: Walk(vc.View, into, item); break;
                case TextCell tc:
                    foreach (var t in new[] { tc.Text, tc.Detail }.Where(t => !string.IsNullOrEmpty(t)))
                        into.Add(new Shown { Kind = "label", Text = OneLine(t), Element = tc, Item = item, Keys = { t } });
                    break;
                case SwitchCell sc:
                    into.Add(new Shown { Kind = "label", Text = OneLine(sc.Text), Element = sc, Item = item, Keys = { sc.Text ?? "" } });
                    into.Add(new Shown { Kind = "switch", Text = sc.On ? "on" : "off", Element = sc, Item = item });
                    break;
                case EntryCell ec:
                    into.Add(new Shown { Kind = "label", Text = OneLine(ec.Label), Element = ec, Item = item, Keys = { ec.Label ?? "" } });
                    into.Add(new Shown { Kind = "entry", Text = string.IsNullOrEmpty(ec.Text) ? "[" + ec.Placeholder + "]" : ec.Text, Element = ec, Item = item, Keys = { ec.Placeholder ?? "" } });
                    break;
            }
        }

        /// <summary>One list item: its inner elements are walked (and kept for taps), the line shows their texts.</summary>
        void AddItem(List<Shown> into, Element root, Action<List<Shown>> walk, Action tap)
        {
            var s = new Shown { Kind = "item", Element = root, Tap = tap };
            var inner = new List<Shown>();
            into.Add(s);
            walk(inner);
            foreach (var x in inner) x.Item = x.Item ?? s;
            var texts = inner.Where(x => x.Kind != null && x.Kind != "item").Select(x => x.Kind == "label" ? x.Text : x.Kind + " " + x.Text).ToList();
            s.Text = string.Join(" | ", texts);
            Keys(s, s.Text, root.AutomationId);
            into.AddRange(inner);
        }

        /// <summary>A CollectionView's (or CarouselView's) items, each through its template with the item as its BindingContext.</summary>
        void WalkItems(ItemsView items, List<Shown> into, Shown s)
        {
            if (items is StructuredItemsView structured) WalkHeader(structured.Header, into);
            var list = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var groups = items is GroupableItemsView g && g.IsGrouped;
            if (list.Count == 0) WalkHeader(items.EmptyView, into);
            var views = itemViews.GetOrCreateValue(items);
            foreach (var entry in groups ? list.SelectMany(grp => (grp as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>()) : list)
            {
                if (entry == null) continue;
                var view = ItemView(items, views, entry);
                AddItem(into, view, inner => Walk(view, inner, null), () => SelectItem(items, entry));
            }
            if (items is StructuredItemsView structuredFooter) WalkHeader(structuredFooter.Footer, into);
        }

        static View ItemView(ItemsView items, Dictionary<object, View> views, object entry)
        {
            var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(entry, items) : items.ItemTemplate;
            if (views.TryGetValue(entry, out var view) && (view.GetValue(TemplateKey) == template)) return view;
            view = template?.CreateContent() as View ?? new Label { Text = entry.ToString() };
            view.SetValue(TemplateKey, template);
            view.BindingContext = entry;
            view.Parent = items;
            views[entry] = view;
            return view;
        }

        static readonly BindableProperty TemplateKey = BindableProperty.CreateAttached("DeviceTemplate", typeof(DataTemplate), typeof(Screen), null);

        static void SelectItem(ItemsView items, object entry)
        {
            switch (items)
            {
                case CarouselView carousel: carousel.CurrentItem = entry; break;
                case SelectableItemsView selectable when selectable.SelectionMode == SelectionMode.Single: selectable.SelectedItem = entry; break;
                case SelectableItemsView selectable when selectable.SelectionMode == SelectionMode.Multiple:
                    if (!selectable.SelectedItems.Contains(entry)) selectable.SelectedItems.Add(entry);
                    else selectable.SelectedItems.Remove(entry);
                    break;
            }
        }
    }
}
