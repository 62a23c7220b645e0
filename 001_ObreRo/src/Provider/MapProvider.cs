/*
 * Opens the device's maps app at the centre of a rank's polygon, after looking the rank up by code
 * in the active rank list. When no rank matches, nothing is launched.
 */
using ObreRo.Extensions;
using ObreRo.Model.Ralmenia.response;
using ObreRo.UseCases.Rank;
using ObreRo.ViewModels.RankPage;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;

namespace ObreRo.Provider
{
    public class MapProvider
    {
        public static async Task OpenMap(string rankCode, ObservableCollection<RankViewModel> activeRankList)
        {
            var rankUseCase = new RankUseCase(activeRankList);
            var rank = rankUseCase.GetRank(rankCode);
            if (rank != null)
            {
                await Launcher.OpenAsync(GetAddress(rank));
            }
        }

        static string GetAddress(Rank rank)
        {
            var center = GoogleMapExtension.GetCenter(rank.PolygonLatLng);
            var location = new Location(center.Value.Latitude, center.Value.Longitude);

            // iOS gets a Google Maps web query, Android gets a geo URI, and other platforms get an
            // empty string. Invariant culture keeps a dot as the decimal separator, so a latitude
            // is never written as 51,5 and confused with the comma between the two coordinates.
            return Xamarin.Forms.Device.RuntimePlatform switch
            {
                Xamarin.Forms.Device.iOS => $"http://maps.google.com/maps?q={ location.Latitude.ToString(CultureInfo.InvariantCulture)},{location.Longitude.ToString(CultureInfo.InvariantCulture)}",
                Xamarin.Forms.Device.Android => $"geo:0,0?q={ location.Latitude.ToString(CultureInfo.InvariantCulture)},{location.Longitude.ToString(CultureInfo.InvariantCulture)}",
                _ => string.Empty,
            };
        }
    }
}
