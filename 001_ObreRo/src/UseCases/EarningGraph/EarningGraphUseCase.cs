/*
 * Derives the earnings graph's header text and weekday labels from the list of analytics responses
 * passed to the constructor. The list is kept by reference and scanned again on every call, so
 * later changes to it show up in later results.
 */
using System.Collections.Generic;
using System.Linq;
using ObreRo.Model.Ralmenia.response;
using ObreRo.ViewModels;

namespace ObreRo.UseCases.EarningGraph
{
    public class EarningGraphUseCase
    {
        private readonly List<DriverAnalyticResponse> _analyticResponseList;

        public EarningGraphUseCase(List<DriverAnalyticResponse> analyticResponseList)
        {
            _analyticResponseList = analyticResponseList;
        }

        public string GetEarningDate()
        {
            // Spans the earliest start to the latest end across all entries. Min and Max throw
            // InvalidOperationException on an empty list.
            return
               $"{_analyticResponseList.Min(c => c.StartDateTime):dd MMM} - {_analyticResponseList.Max(c => c.EndDateTime):dd MMM}";
        }

        public string GetTotalPayment()
        {
            return
                $"{_analyticResponseList.Sum(c => c.TotalPayment):N}";
        }

        public WeekDayViewModel SetWeekDayViewModel()
        {
            // Each label is the first letter of the abbreviated day name, for seven days in a row
            // from the earliest start, in the current culture. A Monday start in English gives M T
            // W T F S S.
            var startDateTime = _analyticResponseList.Min(x => x.StartDateTime);

            return new WeekDayViewModel
            {
                WeekDay1 = $"{startDateTime.AddDays(0):ddd}".ToCharArray().First().ToString(),
                WeekDay2 = $"{startDateTime.AddDays(1):ddd}".ToCharArray().First().ToString(),
                WeekDay3 = $"{startDateTime.AddDays(2):ddd}".ToCharArray().First().ToString(),
                WeekDay4 = $"{startDateTime.AddDays(3):ddd}".ToCharArray().First().ToString(),
                WeekDay5 = $"{startDateTime.AddDays(4):ddd}".ToCharArray().First().ToString(),
                WeekDay6 = $"{startDateTime.AddDays(5):ddd}".ToCharArray().First().ToString(),
                WeekDay7 = $"{startDateTime.AddDays(6):ddd}".ToCharArray().First().ToString()
            };
        }
    }
}
