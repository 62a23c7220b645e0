/*
 * Turns a rank's demand text, or a vehicle count, into a theme color and an arrow icon name.
 */
using Xamarin.Forms;

namespace ObreRo.UseCases.Rank
{
    public class RankDemandUseCase
    {
        private const string HIGH_DEMAND_IMAGE_SOURCE = "arrow_up_icon";
        private const string LOW_DEMAND_IMAGE_SOURCE = "arrow_down_icon";

        public static Color GetDemandColor(string rankDemand)
        {
            // Matches are exact and case-sensitive. Anything other than Very High or Medium, null
            // included, gets the low-demand color.
            switch (rankDemand)
            {
                    case "Very High":
                        return (Color) Application.Current.Resources["RankDemandHighColor"];
                    case "Medium":
                        return (Color) Application.Current.Resources["RankDemandMediumColor"];
                    default:
                        return (Color) Application.Current.Resources["RankDemandLowColor"];
            }
        }

        public static Color GetHighDemandColor(int noOfVehicles)
        {
            // Zero or negative counts get the navigation color instead of the high-demand one.
            if (noOfVehicles <= 0)
                return (Color) Application.Current.Resources["NavigationPrimary"];

            return (Color) Application.Current.Resources["RankDemandHighColor"];
        }

        public static string GetDemandImageSource(string rankDemand)
        {
            // Only Very High shows the up arrow, so Medium shares the down arrow with low demand.
            return rankDemand == "Very High" ? HIGH_DEMAND_IMAGE_SOURCE : LOW_DEMAND_IMAGE_SOURCE;
        }
    }
}
