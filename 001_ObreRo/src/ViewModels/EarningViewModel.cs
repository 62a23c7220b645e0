using System;

namespace ObreRo.ViewModels
{
    /// <summary>
    /// Earnings summary for one period (filled by MappingEarningPageViewModel); with only the
    /// start and end set it is the period the earnings graph is loaded for.
    /// </summary>
    public class EarningViewModel
    {
        public string TotalPayment { get; set; }
        public string CashPayment { get; set; }
        public string NonCashPayment { get; set; }
        public string TotalTip { get; set; }
        public int NoOfTrips { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public string EarningDate { get; set; }
        public double OnlineTime { get; set; }
        public string OnlineTimeValue { get; set; }
    }
}
