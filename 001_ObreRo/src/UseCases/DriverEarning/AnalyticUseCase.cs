/*
 * Sums the fields of a list of driver analytic records for an earnings summary. Money totals use
 * the N format specifier, so the current culture's group separator and two decimals apply; for
 * example, 1234.5 becomes 1,234.50 under an English culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreRo.Extensions;
using ObreRo.Model.Ralmenia.response;

namespace ObreRo.UseCases.DriverEarning
{
    public class AnalyticUseCase
    {
        private readonly List<DriverAnalyticResponse> _driverAnalyticListData;

        public AnalyticUseCase(List<DriverAnalyticResponse> driverAnalyticListData)
        {
            _driverAnalyticListData = driverAnalyticListData;
        }

        public string GetTotalPayment() => $"{_driverAnalyticListData.Sum(d => d.TotalPayment):N}";
        public string GetCashPayment() => $"{_driverAnalyticListData.Sum(d => d.CashPayment):N}";
        public string GetNonCashPayment() => $"{_driverAnalyticListData.Sum(d => d.NonCashPayment):N}";
        public string GetTotalTip() => $"{_driverAnalyticListData.Sum(d => d.TotalTip):N}";
        public int GetNoOfTrips() => _driverAnalyticListData.Sum(d => d.TotalTrips);
        public string GetEarningDate(DateTime startDate, DateTime endDate) => $"{startDate:dd MMM yyyy} - {endDate:dd MMM yyyy}";
        public double GetOnlineTime() => _driverAnalyticListData.Sum(d => d.TotalOnlineTimeMin);
        /// <summary>
        /// Minutes are split by integer division. For example, 135.7 becomes 2 h 15 m because the
        /// int casts drop the fractional minute.
        /// </summary>
        public string GetOnlineTimeValue(double onlineTime) => $"{(int)onlineTime / 60} h {(int)(onlineTime % 60)} m";
    }
}
