/*
 * Subclasses the Xamarin.Forms.Maps Map control, adding only two constructors.
 */
using Xamarin.Forms.Maps;

namespace ObreRo.UseCases
{
    public class CustomizedMap : Map
    {
        public CustomizedMap()
        {
        }

        public CustomizedMap(MapSpan region)
        {

        }
    }
}
