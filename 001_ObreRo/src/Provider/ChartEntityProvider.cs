/*
 * Turns the driver analytic records passed to the constructor into Microcharts bar charts, with
 * one bar per record. Each bar's height and value text come from the record's total payment, and
 * its label comes from its time-frame value. Both public methods rebuild entries from the same
 * stored list on every call and differ only in label orientation.
 */
using Microcharts;
using SkiaSharp;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ObreRo.Model.Ralmenia.response;

namespace ObreRo.Provider
{
    public class ChartEntityProvider
    {
        private readonly List<DriverAnalyticResponse> _driverAnalyticList;

        public ChartEntityProvider(List<DriverAnalyticResponse> driverAnalyticList)
        {
            _driverAnalyticList = driverAnalyticList;
        }
        
        /// <summary>
        /// A null input returns null rather than an empty list, so the chart's Entries ends up
        /// null. Every bar gets the same colour, which is read from the app's BarChartColor
        /// resource and converted through a hex string into a SkiaSharp colour.
        /// </summary>
        private List<ChartEntry> CreateChartEntries(List<DriverAnalyticResponse> chartDataList)
        {
            if (chartDataList == null) { return null; }
            var chartEntries = new List<ChartEntry>();
            chartDataList.ForEach(chartData => {
                chartEntries.Add(new ChartEntry((float)chartData.TotalPayment) 
                {
                    Label = chartData.TimeFrameValue,
                    ValueLabel = Convert.ToString(chartData.TotalPayment), 
                    Color = SKColor.Parse(((Color)Application.Current.Resources["BarChartColor"]).ToHex())
                });
            });
            return chartEntries;
        }

        public BarChart EarningPageBarChart() 
        {
            var chart = new BarChart 
            { 
                IsAnimated = false, 
                Entries = CreateChartEntries(_driverAnalyticList), 
                LabelTextSize = 30f, 
                ValueLabelOrientation = Orientation.Default, 
                LabelOrientation = Orientation.Horizontal, 
            };
            return chart;
        }

        public BarChart EarningGraphPageBarChart()
        {
            var chart = new BarChart
            {
                IsAnimated = false,
                Entries = CreateChartEntries(_driverAnalyticList),
                LabelTextSize = 30f,
                ValueLabelOrientation = Orientation.Vertical,
                LabelOrientation = Orientation.Vertical,
            };
            return chart;
        }

    }
}
