/*
 * Totals for a driver over one time frame, labelled by TimeFrameType and TimeFrameValue and
 * bounded by StartDateTime and EndDateTime. It covers trips, cash and non-cash payment, total
 * payment, tips and online minutes, stored as given and not computed from each other.
 */
using Microcharts;
using SkiaSharp;
using System;

namespace ObreRo.Model.Ralmenia.response
{
    public class DriverAnalyticResponse
    {
        public string TimeFrameType { get; set; }
        public string TimeFrameValue { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public int TotalTrips { get; set; }
        public double CashPayment { get; set; }
        public double NonCashPayment { get; set; }
        public double TotalPayment { get; set; }
        public double TotalTip { get; set; }
        public double TotalOnlineTimeMin { get; set; }
        public int TimeDay { get; set; }
    }

}
