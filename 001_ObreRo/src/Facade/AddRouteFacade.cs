/*
 * Ensures the attendance and trip-status tables exist when constructed. It also turns the
 * callback-based reverse-geocoding call into an awaitable that returns the location list, or null
 * when offline or when no success callback ran.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ObreRo;
using ObreRo.Model.Database;
using ObreRo.Model.Dratabex;
using ObreRo.Network;
using ObreRo.UIUtils;
using ObreRo.ViewModels;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObreRo.Facade
{
    public class AddRouteFacade : BaseFacade, IAddRouteFacade, IBasePageDelegate
    {
        /// <summary>
        /// Creating the tables up front lets TableExists-guarded reads and writes on them find a
        /// table.
        /// </summary>
        public AddRouteFacade()
        {
            if (!DbManager.Instance.TableExists<DTOAttendance>())
            {
                DbManager.Instance.CreateTable<DTOAttendance>();
            }
            if (!DbManager.Instance.TableExists<DTOTripStatus>())
            {
                DbManager.Instance.CreateTable<DTOTripStatus>();
            }
        }

        public async Task<List<GeoCodeLocation>> GetLocationName(double latitude, double longitude)
        {
            // Stays null unless the success callback assigns it; an API error only shows a titled
            // dialog through ShowError.
            List<GeoCodeLocation>? locations = null;

            if (UIUtils.Helper.CheckConnectivity())
            {
                await DratabexApi.GetLocationName(latitude, longitude,
                    passengerRoutes =>
                    {
                        locations = passengerRoutes;
                        return Task.CompletedTask;
                    },
                    (title, message) =>
                    {
                        ShowError(title, message);
                        return Task.CompletedTask;
                    });
            }
            return locations;
        }

    }
}
