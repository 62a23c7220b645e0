/*
 * Builds the row templates for this page's item lists, each showing fixed caption text mixed with
 * spans bound to properties of the row's item. All three templates go through one cell factory
 * that joins the spans into a single formatted label. The label colour comes from a resource
 * looked up on the page first, then on the application.
 */
using System;
using ObreRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddFuelPage : ContentPage
    {
        private Slider beforeSlider;
        private Slider afterSlider;

        /// <summary>
        /// Each read of this property creates a new template, and its factory runs once for every
        /// cell the list builds.
        /// </summary>
        private DataTemplate VehicleItemTemplate => new DataTemplate(() => CreateItemCell(
            new Span { Text = "Fleet No: " },
            CreateBoundSpan("FleetNo"),
            new Span { Text = ", " },
            new Span { Text = "Plate No: " },
            CreateBoundSpan("PlateNo")));

        private DataTemplate DriverItemTemplate => new DataTemplate(() => CreateItemCell(
            new Span { Text = "Name: " },
            CreateBoundSpan("Name"),
            new Span { Text = ", " },
            new Span { Text = "Emp #: " },
            CreateBoundSpan("EmployeeNo")));

        private DataTemplate UserItemTemplate => new DataTemplate(() => CreateItemCell(
            new Span { Text = "Name: " },
            CreateBoundSpan("UserName")));

        private ViewCell CreateItemCell(params Span[] spans)
        {
            var formattedText = new FormattedString();
            foreach (var span in spans)
            {
                formattedText.Spans.Add(span);
            }

            var label = new Label
            {
                Margin = new Thickness(0, 12),
                TextColor = GetCaptionLabelColor(),
                FormattedText = formattedText
            };

            return new ViewCell { View = label };
        }

        private static Span CreateBoundSpan(string path)
        {
            var span = new Span();
            // The path resolves against the binding context the span inherits from its cell, which
            // is the list item.
            span.SetBinding(Span.TextProperty, path);
            return span;
        }

        private Color GetCaptionLabelColor()
        {
            object value;
            // A page-level entry overrides the application one; an entry under this key that is
            // not a Color is skipped.
            if (Resources != null && Resources.TryGetValue("CaptionLabelColorLG", out value) && value is Color)
            {
                return (Color)value;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue("CaptionLabelColorLG", out value) && value is Color)
            {
                return (Color)value;
            }

            // With no usable resource, the label keeps the platform's default text colour.
            return Color.Default;
        }
    }
}
