/*
 * Copies a Rank's name, code, available vehicle count and past-hour trip count into a new
 * RankDataViewModel; a null rank throws.
 */
using ObreRo.Model.Ralmenia.response;
using ObreRo.ViewModels.RankPage;
using Prism.Mvvm;

namespace ObreRo.Mapper
{
    public class MappingRankLocationPageViewModel : BindableBase
    {
        public static RankDataViewModel Map(Rank rank)
        {
            return new RankDataViewModel()
            {
                RankName = rank.RankName,
                RankCode = rank.RankCode,
                AvailableVehicleCount = rank.AvailableVehicleCount,
                TotalTripPast1Hour = rank.TotalTripPast1Hour
            };
        }
    }
}
