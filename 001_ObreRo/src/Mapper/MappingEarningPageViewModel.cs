/*
 * Builds an EarningViewModel for a date range from driver analytic responses. All totals and the
 * online time come from one AnalyticUseCase wrapping the list. The range bounds are copied, with
 * the end shifted by Add24Hours.
 */
using AutoMapper;
using ObreRo.Extensions;
using ObreRo.Model.Ralmenia.response;
using ObreRo.UseCases.DriverEarning;
using ObreRo.ViewModels;
using Prism.Mvvm;
using System;
using System.Collections.Generic;

namespace ObreRo.Mapper
{
    public class MappingEarningPageViewModel : BindableBase
    {
        public static EarningViewModel Map(List<DriverAnalyticResponse> driverAnalyticListData, DateTime startDate, DateTime endDate)
        {
            var analyticUseCase = new AnalyticUseCase(driverAnalyticListData);
            // GetOnlineTime runs twice: once for OnlineTime and once as the input to
            // GetOnlineTimeValue.
            var earningViewModel = new EarningViewModel()
            {
                TotalPayment = analyticUseCase.GetTotalPayment(),
                CashPayment = analyticUseCase.GetCashPayment(),
                NonCashPayment = analyticUseCase.GetNonCashPayment(),
                TotalTip = analyticUseCase.GetTotalTip(),
                NoOfTrips = analyticUseCase.GetNoOfTrips(),

                StartDateTime = startDate,
                EndDateTime = endDate.Add24Hours(),
                EarningDate = analyticUseCase.GetEarningDate(startDate, endDate),
                OnlineTime = analyticUseCase.GetOnlineTime(),
                OnlineTimeValue = analyticUseCase.GetOnlineTimeValue(analyticUseCase.GetOnlineTime())
            };
            return earningViewModel;
        }
    }
}
