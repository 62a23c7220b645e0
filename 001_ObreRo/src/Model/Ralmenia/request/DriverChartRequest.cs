/*
 * DriverChartRequest adds an EarningDate to every driver analytics field, and RankMap pairs a rank
 * code string with a Xamarin.Forms map, both set through its constructor.
 */
using ObreRo.Model.Ralmenia.response;
using System;

namespace ObreRo.Model.Ralmenia.request
{
    public class DriverChartRequest : DriverAnalyticResponse
    {
        public DateTime EarningDate { get; set; }
    }

    public class RankMap
    {
        public string RankCode { get; set; }
        public Xamarin.Forms.Maps.Map Map { get; set; }

        public RankMap(string rankCode, Xamarin.Forms.Maps.Map map)
        {
            RankCode = rankCode;
            Map = map;
        }
    }
}
