/*
 * Adds a lookup of place names for a coordinate to the base page feedback.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ObreRo.Model.Dratabex;

namespace ObreRo.Facade
{
    public interface IAddRouteFacade : IBasePageDelegate
    {
        Task<List<GeoCodeLocation>> GetLocationName(double latitude, double longitude);
    }
}
