// Stand-in for SegmentedControl.FormsPlugin: a row of options; changing SelectedSegment (the device's
// `pick` sets it, by the option's text through Select) raises ValueChanged with the new index.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SegmentedControl.FormsPlugin.Abstractions
{
    public class ValueChangedEventArgs : EventArgs
    {
        public int NewValue { get; set; }
    }

    public class SegmentedControlOption : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SegmentedControlOption));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    }

    public class SegmentedControl : View
    {
        public static readonly BindableProperty SelectedSegmentProperty = BindableProperty.Create(nameof(SelectedSegment), typeof(int), typeof(SegmentedControl), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SegmentedControl)b).ValueChanged?.Invoke(b, new ValueChangedEventArgs { NewValue = (int)n }));
        public static readonly BindableProperty TintColorProperty = BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(SegmentedControl), Color.Default);
        public static readonly BindableProperty SelectedTextColorProperty = BindableProperty.Create(nameof(SelectedTextColor), typeof(Color), typeof(SegmentedControl), Color.Default);

        public int SelectedSegment { get => (int)GetValue(SelectedSegmentProperty); set => SetValue(SelectedSegmentProperty, value); }
        public Color TintColor { get => (Color)GetValue(TintColorProperty); set => SetValue(TintColorProperty, value); }
        public Color SelectedTextColor { get => (Color)GetValue(SelectedTextColorProperty); set => SetValue(SelectedTextColorProperty, value); }

        public IList<SegmentedControlOption> Children { get; } = new List<SegmentedControlOption>();

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        /// <summary>The user tapped the option with this text; false if there is none.</summary>
        public bool Select(string text)
        {
            for (int i = 0; i < Children.Count; i++)
                if (string.Equals(Children[i].Text, text, StringComparison.OrdinalIgnoreCase)) { SelectedSegment = i; return true; }
            return false;
        }
    }
}
