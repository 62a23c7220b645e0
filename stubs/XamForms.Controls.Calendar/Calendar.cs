// Stand-in for XamForms.Controls.Calendar: the selected date and the look settings the app gives it, and
// the date and arrow taps (raised by the device's `pick` through PickDate / ClickLeftArrow / ClickRightArrow).
using System;
using Xamarin.Forms;

namespace XamForms.Controls
{
    public class DateTimeEventArgs : EventArgs
    {
        public DateTime Date { get; set; }
    }

    public class Calendar : ContentView
    {
        public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(Calendar), null, BindingMode.TwoWay);
        public static readonly BindableProperty TitleLabelFontSizeProperty = BindableProperty.Create(nameof(TitleLabelFontSize), typeof(double), typeof(Calendar), 24.0);

        public DateTime? SelectedDate { get => (DateTime?)GetValue(SelectedDateProperty); set => SetValue(SelectedDateProperty, value); }
        public double TitleLabelFontSize { get => (double)GetValue(TitleLabelFontSizeProperty); set => SetValue(TitleLabelFontSizeProperty, value); }

        public DayOfWeek StartDay { get; set; }
        /// <summary>
        /// These look settings are plain properties here, so they draw nothing and cannot be bound.
        /// In XamForms.Controls.Calendar they are bindable properties that style its rendered grid
        /// of day buttons, and this stub renders no grid at all.
        /// </summary>
        public Color SelectedBackgroundColor { get; set; }
        public Color DatesBackgroundColor { get; set; }
        public Color DatesBackgroundColorOutsideMonth { get; set; }
        public Color TitleRightArrowTextColor { get; set; }
        public Color TitleLeftArrowTextColor { get; set; }
        public Color SelectedTextColor { get; set; }
        public Color TitleLabelTextColor { get; set; }
        public int SelectedBorderWidth { get; set; }
        public int BorderWidth { get; set; }
        public int DisabledBorderWidth { get; set; }
        public bool DisableDatesLimitToMaxMinRange { get; set; }
        public string TitleLabelFontFamily { get; set; }

        public event EventHandler<DateTimeEventArgs> DateClicked;
        public event EventHandler<DateTimeEventArgs> LeftArrowClicked;
        public event EventHandler<DateTimeEventArgs> RightArrowClicked;

        /// <summary>The month shown; the arrows move it.</summary>
        public DateTime StartDate { get; set; } = DateTime.Today;

        /// <summary>The user tapped a date: it becomes the selected date and DateClicked fires.</summary>
        public void PickDate(DateTime date)
        {
            SelectedDate = date;
            StartDate = date;
            DateClicked?.Invoke(this, new DateTimeEventArgs { Date = date });
        }

        public void ClickLeftArrow()
        {
            StartDate = new DateTime(StartDate.Year, StartDate.Month, 1).AddMonths(-1);
            LeftArrowClicked?.Invoke(this, new DateTimeEventArgs { Date = StartDate });
        }

        public void ClickRightArrow()
        {
            StartDate = new DateTime(StartDate.Year, StartDate.Month, 1).AddMonths(1);
            RightArrowClicked?.Invoke(this, new DateTimeEventArgs { Date = StartDate });
        }
    }
}
