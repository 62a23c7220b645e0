/*
 * Lets a driver add an on-demand stop to a route. It first reverse-geocodes a coordinate into a
 * named location through DratabexApi, then posts a stop built from that location and the route's
 * instance id. When the server returns the new stop, the stop is merged into the routes saved
 * through HomeFacade; if the route is not found locally, the assigned routes are fetched again and
 * saved. ReverseGecode must run before addStop, and the constructor taking a DriverRoute must have
 * been used, since both getRouteName and addStop read selectedRoute.
 */
using Acr.UserDialogs;
using ObreRo.Facade;
using ObreRo.Model.Dratabex;
using ObreRo.Network;
using ObreRo.UIUtils;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace ObreRo.ViewModels
{
    public class AddStopViewModel: BindableBase
    {
        private readonly IAddRouteFacade addRouteFacade;
        private DriverRoute selectedRoute;
        public string LocationName
        {
            get { return _LocationName ?? ""; }
            set { SetProperty(ref _LocationName, value); }
        }
        private string _LocationName;
        private IProgressDialog dialog;
        private Stop addedStop;

        /// <summary>
        /// Result of the last reverse-geocode lookup. Only its first entry is used, by
        /// ReverseGecode, getUpdatedLocation and therefore addStop.
        /// </summary>
        private List<GeoCodeLocation> locations;

        public AddStopViewModel()
        {

        }

        public AddStopViewModel(DriverRoute route)
        {
            selectedRoute = route;
        }

        public string getRouteName()
        {
            // Requires the constructor that takes a route, because the parameterless one leaves
            // selectedRoute null.
            return selectedRoute.Name;
        }

        public async Task<GeoCodeLocation> ReverseGecode(double latitude, double longitude)
        {
            if (Helper.CheckConnectivity())
            {
                ShowProgressDialog("Loading");
                // locations is not cleared beforehand. When offline or when the request fails, the
                // result of an earlier lookup is still returned and LocationName is set from it.
                await DratabexApi.GetLocationName(latitude, longitude, passengerRoutes =>
                {
                    DismissDialog();
                    locations = passengerRoutes;
                    return Task.CompletedTask;
                }, (title, message) =>
                {
                    DismissDialog();
                    ShowError(title, message);
                    return Task.CompletedTask;
                });
            }
            if (locations != null && locations.Count > 0)
            {
                // Only the first match is used; its Name also updates the bound LocationName.
                LocationName = locations[0].Name;
                return locations[0];
            }
            return null;
        }

        public async Task saveUpdatedStop(Stop stop)
        {
            var allRoutes = new HomeFacade().LoadSavedRoutes();

            bool routeFound = false;
            if (allRoutes != null)
            {
                // Every saved route with a matching RouteInstanceId receives the stop, and the
                // list is saved back even when none matched.
                for (int r = 0; r < allRoutes.Count; r++)
                {
                    if (allRoutes[r].DriverRoute.RouteInstanceId == selectedRoute.RouteInstanceId)
                    {
                        var allStops = allRoutes[r].DriverRoute.Stops
                            .OrderBy(i => i.Order)
                            .ToList();

                        // The current last stop is moved past the new one. With orders 1,2,3 and a
                        // new stop of order 3, the old third stop becomes 4 and the re-sort gives
                        // 1,2,3(new),4. This requires the matched route to have at least one stop,
                        // since Last() throws on an empty list.
                        allStops.Last().Order = stop.Order + 1;

                        allStops.Add(stop);

                        var routeStops = allStops.OrderBy(m => m.Order).ToList();

                        var routes = allRoutes[r];

                        routes.DriverRoute.Stops = routeStops;

                        routeFound = true;
                    }
                }

                new HomeFacade().SaveRoutes(allRoutes);
            }
            if (!routeFound)
            {
                // With no local copy of this route, the whole assigned list is fetched from the
                // server and saved instead of being merged locally.
                await LoadAssignedRoutes(true);
            }
        }

        private async Task LoadAssignedRoutes(bool isNewAssigned = false)
        {
            var result = await new HomeFacade().GetDriverAssignedRoute();
            var filteredRoute = new ObservableCollection<HomeViewModel>();

            foreach (DriverRoute route in result)
            {
                filteredRoute.Add(new HomeViewModel { DriverRoute = route });
            }

            // The second ordering is OrderByDescending rather than ThenBy, so it becomes the
            // primary key. Because LINQ sorting is stable, routes with equal Status stay ordered
            // by how close their StartTime is to now.
            filteredRoute = new ObservableCollection<HomeViewModel>(filteredRoute.OrderBy(x => Math.Abs((x.DriverRoute.StartTime - DateTime.UtcNow).Ticks))
                .OrderByDescending(x => x.Status));

            new HomeFacade().SaveRoutes(filteredRoute);
        }

        public GeoCodeLocation getUpdatedLocation()
        {
            if (locations != null && locations.Count > 0)
            {
                return locations[0];
            }
            return null;
        }

        public async Task<Stop> addStop()
        {
            if (Helper.CheckConnectivity())
            {
                addedStop = null;
                ShowProgressDialog("Saving...");

                GeoCodeLocation location = getUpdatedLocation();

                // Without an earlier successful ReverseGecode call, locations is empty and no
                // request is sent.
                if (location == null)
                {
                    DismissDialog();
                    ShowError("Location Error", "Please try again later");
                    return null;
                }

                AddStopRequest addStopRequest = new AddStopRequest()
                {
                    name = location.Name,
                    lat = location.Lat,
                    lon = location.Lon,
                    routeInstanceId = selectedRoute.RouteInstanceId
                };

                await DratabexApi.AddNewStop(addStopRequest, addNewStopResponse => {
                    addedStop = addNewStopResponse.D;
                    return Task.CompletedTask;
                }, (title, message) =>
                {
                    DismissDialog();
                    if (message == "Invalid Login Id or Password.")
                    {
                        Xamarin.Forms.MessagingCenter.Send<AddStopViewModel>(this, "Invalid Login Id or Password.");
                    }
                    else
                    {
                        ShowError(title, message);
                    }
                    return Task.CompletedTask;
                });
                // addedStop is null when the request failed. In that case neither the
                // OnDemandRefresh preference nor the saved routes are changed.
                if (addedStop != null)
                {
                    Preferences.Set("OnDemandRefresh", true);
                    await saveUpdatedStop(addedStop);
                }
            }
            DismissDialog();
            return addedStop;
        }

        public void DismissDialog()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (dialog != null && dialog.IsShowing)
                {
                    dialog.Dispose();
                }
            });
        }
        public void ShowErrorDialog(string title, string message)
        {
            DialogUtil.ShowDialog(title, message);
        }

        public void ShowProgressDialog(string message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                dialog = DialogUtil.ShowProgress(message);
            });
        }
        public void ShowError(string title, string errorMsg)
        {
            // Unlike ShowErrorDialog, this is posted to the main thread and uses the OK-button
            // variant of the dialog.
            Device.BeginInvokeOnMainThread(() =>
            {
                DialogUtil.ShowDialogWithOk(title, errorMsg);
            });
        }
    }
}
