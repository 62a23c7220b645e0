// Stand-in for Microcharts and Microcharts.Forms: charts as data (entries with label, value label and
// colour); ChartView holds a chart, and the device lists its entries. Nothing is drawn.
using System.Collections.Generic;
using SkiaSharp;
using Xamarin.Forms;

namespace Microcharts
{
    public enum Orientation { Default, Horizontal, Vertical }

    public class ChartEntry
    {
        public ChartEntry(float value) { Value = value; }

        public float Value { get; }
        public string Label { get; set; }
        public string ValueLabel { get; set; }
        public SKColor Color { get; set; }
    }

    public abstract class Chart
    {
        public IEnumerable<ChartEntry> Entries { get; set; }
        public bool IsAnimated { get; set; }
        public float LabelTextSize { get; set; }
    }

    public class BarChart : Chart
    {
        public Orientation LabelOrientation { get; set; }
        public Orientation ValueLabelOrientation { get; set; }
    }
}

namespace Microcharts.Forms
{
    public class ChartView : View
    {
        public static readonly BindableProperty ChartProperty = BindableProperty.Create(nameof(Chart), typeof(Chart), typeof(ChartView));

        public Chart Chart { get => (Chart)GetValue(ChartProperty); set => SetValue(ChartProperty, value); }
    }
}
