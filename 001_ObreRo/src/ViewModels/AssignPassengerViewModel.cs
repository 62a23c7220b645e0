/*
 * Backs a screen for choosing which passengers are assigned to one stop of a driver route.
 * SetAllPassengersAsync copies the route's passengers into AllPassengers, marks the ones already
 * on the stop as selected, and shows only the selected ones. The filter methods then rebuild
 * PassengersList from AllPassengers by tab, search text or the vehicle's route label, and push it
 * into the ListView passed in through setPassengerList. Removals are tracked separately in
 * DeAssignedPassengersList. addPassengerToStop sends the selected IDs from AllPassengers and the
 * IDs from DeAssignedPassengersList in one request inside a progress dialog, and reports login
 * failures through MessagingCenter.
 */
using ObreRo.Model.Dratabex;
using ObreRo.Network;
using ObreRo.UIUtils;
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Prism.Mvvm;
using ObreRo.Model;

namespace ObreRo.ViewModels
{
    public class AssignPassengerViewModel : BindableBase
    {
        /// <summary>
        /// Set through setPassengerList. When it is set, every filter method assigns its rebuilt
        /// PassengersList to this ListView's ItemsSource directly. When it is null, the filters
        /// still update PassengersList.
        /// </summary>
        private ListView passengerList;
        /// <summary>
        /// Cached vehicle from GetVehicle, fetched only while null, so after one successful fetch
        /// the label filters reuse it. If the fetch returns nothing it stays null, and the next
        /// filter call tries again.
        /// </summary>
        private VehicleInfo vehicleTrackPoint;
        /// <summary>
        /// Taken from the management view model in SetAllPassengersAsync. The label filters read
        /// its OrgUnitId, so SetAllPassengersAsync must run before them.
        /// </summary>
        private DriverRoute selectedRoute;
        /// <summary>
        /// Progress dialog shared by ShowProgressDialog and DismissDialog.
        /// </summary>
        private IProgressDialog dialog;

        public VehicleInfo VehicleTrackPoint
        {
            get { return vehicleTrackPoint; }
            set { SetProperty(ref vehicleTrackPoint, value); }
        }

        /// <summary>
        /// Passengers currently shown. It is always replaced by a new collection rather than edited
        /// in place, so SetProperty sees a new reference and raises the change.
        /// </summary>
        private ObservableCollection<AssignViewModel> passengersList;

        public ObservableCollection<AssignViewModel> PassengersList
        {
            get { return passengersList; }
            set { SetProperty(ref passengersList, value); }
        }

        /// <summary>
        /// Passengers taken off the stop. Only addDeassignedPessanger and
        /// removeFromDeassignedPessanger change it, and getDeAssignedPassenderIds turns it into the
        /// request's deassign list.
        /// </summary>
        private ObservableCollection<AssignViewModel> deAssignedPassengersList;

        public ObservableCollection<AssignViewModel> DeAssignedPassengersList
        {
            get { return deAssignedPassengersList; }
            set { SetProperty(ref deAssignedPassengersList, value); }
        }

        /// <summary>
        /// Master list for the stop. Filters read from it and never remove from it, so IsSelected
        /// flags survive any filter and getAssignedPassenderIds sees every selection.
        /// </summary>
        private ObservableCollection<AssignViewModel> allPassengers;

        public ObservableCollection<AssignViewModel> AllPassengers
        {
            get { return allPassengers; }
            set { SetProperty(ref allPassengers, value); }
        }

        /// <summary>
        /// Only writes a log line when run.
        /// </summary>
        public Command SubscribeClicked { get; }

        public AssignPassengerViewModel()
        {
            SubscribeClicked = new Command(() =>
            {
                Log.Print("SubscribeClicked Command");
            });
        }

        public void setPassengerList(ListView list)
        {
            passengerList = list;
        }

        public bool isAlreadyRendered()
        {
            return false;
        }


        /// <summary>
        /// Resets all three lists, so any earlier deassignments are dropped. Each passenger from
        /// viewModel.AllPassengersList is wrapped once, and it is preselected when its ID appears
        /// in selectedStop.Passengers. The view ends up showing only the assigned passengers.
        /// </summary>
        public async Task SetAllPassengersAsync(ManagePassangerViewModel viewModel, StopViewModel selectedStop)
        {
            PassengersList = new ObservableCollection<AssignViewModel>();
            DeAssignedPassengersList = new ObservableCollection<AssignViewModel>();
            AllPassengers = new ObservableCollection<AssignViewModel>();
            selectedRoute = viewModel.getSelectedRoute();

            foreach (PassengerViewModel passenger in viewModel.AllPassengersList)
            {
                // Initializer order matters. Setting Passenger derives an ImageURL from the ID,
                // and the later ImageURL assignment replaces it with the source view model's URL.
                // Setting IsSelected also sets the checkbox image.
                AllPassengers.Add(new AssignViewModel
                {
                    Passenger = passenger.Passenger,
                    IsVisible = passenger.IsVisible,
                    ImageURL = passenger.ImageURL,
                    IsSelected = isContainedPassenger(passenger.Passenger.PassengerId, selectedStop.Passengers)
                });
            }

            await showAllAssigned();
        }

        /// <summary>
        /// Iterates over a copy so that removing entries does not break the enumeration. Every
        /// entry with the same PassengerId is removed, so repeated adds are cleared together.
        /// </summary>
        public async Task removeFromDeassignedPessanger(AssignViewModel deAssgined)
        {
            foreach (AssignViewModel passenger in DeAssignedPassengersList.ToList())
            {
                if (passenger.Passenger.PassengerId == deAssgined.Passenger.PassengerId)
                {
                    DeAssignedPassengersList.Remove(passenger);
                }
            }
        }
        
        /// <summary>
        /// Adds without checking for an existing entry with the same PassengerId, so one passenger
        /// can appear more than once and be sent more than once.
        /// </summary>
        public async Task addDeassignedPessanger(AssignViewModel deAssgined)
        {
            DeAssignedPassengersList.Add(deAssgined);
        }

        /// <summary>
        /// Tab "P" shows all passengers, "A" only selected ones, and any other value those whose
        /// Label matches the vehicle's label for the route's org unit. Non-empty search text first
        /// narrows AllPassengers by name, phone or QatarId; null or empty text skips the search.
        /// Example: tab "A" with "55" keeps selected passengers whose name, phone or QatarId
        /// contains "55".
        /// </summary>
        public async Task filterPassengerByPhoneNumber(string searchText, string tab)
        {
            if (tab == "P")
            {
                if (searchText == null || searchText == "")
                {
                    var passengerBusLable = AllPassengers.Where(x => x.Passenger != null);

                    if (passengerBusLable == null)
                    {
                        PassengersList = new ObservableCollection<AssignViewModel>();
                        return;
                    }

                    PassengersList = new ObservableCollection<AssignViewModel>(passengerBusLable);
                }
                else
                {
                    var passengers = await filterBySearchText(searchText);
                    if (passengers == null)
                    {
                        PassengersList = new ObservableCollection<AssignViewModel>();
                        return;
                    }
                    PassengersList = new ObservableCollection<AssignViewModel>(passengers);
                }

                if (passengerList != null)
                {
                    passengerList.ItemsSource = PassengersList;
                }
            }
            else if (tab == "A")
            {
                if (searchText == null || searchText == "")
                {
                    var passengerBusLable = AllPassengers.Where(x => x.Passenger != null && x.IsSelected == true);

                    if (passengerBusLable == null)
                    {
                        PassengersList = new ObservableCollection<AssignViewModel>();
                        return;
                    }

                    PassengersList = new ObservableCollection<AssignViewModel>(passengerBusLable);
                }
                else
                {
                    var passengers = await filterBySearchText(searchText);
                    var passengerBusLable = passengers.Where(x => x.Passenger != null && x.IsSelected == true);

                    if (passengerBusLable == null)
                    {
                        PassengersList = new ObservableCollection<AssignViewModel>();
                        return;
                    }
                    PassengersList = new ObservableCollection<AssignViewModel>(passengerBusLable);
                }
                if (passengerList != null)
                {
                    passengerList.ItemsSource = PassengersList;
                }
            }
            else
            {
                // The vehicle is fetched only when none is cached, and the first returned entry is
                // kept.
                if (VehicleTrackPoint == null)
                {
                    var data = await GetVehicle();
                    VehicleTrackPoint = data?.FirstOrDefault();
                }
                // With no vehicle or no labels this tab shows every passenger, whereas
                // filterPassengerByBusLableAsync shows none in that case.
                if (VehicleTrackPoint?.VehicleLabels != null)
                {
                    var routeVehicleLable = VehicleTrackPoint.VehicleLabels?.Where(x => x.OrgUnitId == selectedRoute.OrgUnitId).FirstOrDefault();
                    // A vehicle with labels but none for this route's org unit gives an empty
                    // list, whatever the search text.
                    if (routeVehicleLable == null)
                    {
                        PassengersList = new ObservableCollection<AssignViewModel>();
                    }
                    else if (searchText == null || searchText == "")
                    {
                        var passengerBusLable = AllPassengers.Where(x => x.Passenger != null && x.Passenger.Label == routeVehicleLable.Label);

                        if (passengerBusLable == null)
                        {
                            PassengersList = new ObservableCollection<AssignViewModel>();
                            return;
                        }

                        PassengersList = new ObservableCollection<AssignViewModel>(passengerBusLable);
                    }
                    else
                    {
                        var passengers = await filterBySearchText(searchText);
                        var passengerBusLable = passengers.Where(x => x.Passenger != null && x.Passenger.Label == routeVehicleLable.Label);

                        if (passengerBusLable == null)
                        {
                            PassengersList = new ObservableCollection<AssignViewModel>();
                            return;
                        }
                        PassengersList = new ObservableCollection<AssignViewModel>(passengerBusLable);
                    }
                }
                else
                {
                    PassengersList = new ObservableCollection<AssignViewModel>(AllPassengers);
                }
                if (passengerList != null)
                {
                    passengerList.ItemsSource = PassengersList;
                }

            }
        }

        /// <summary>
        /// Case-insensitive substring match on Name, PhoneNo and QatarId, all lowered before
        /// comparing; a passenger is kept if any one of them contains the text. Example: "ali"
        /// matches the name "Alia". Each passenger needs all three strings set, because each is
        /// lowered before matching.
        /// </summary>
        public async Task<ObservableCollection<AssignViewModel>> filterBySearchText(string searchText)
        {
            var passengers = new ObservableCollection<AssignViewModel>();
            foreach (AssignViewModel passenger in AllPassengers)
            {
                var name = passenger.Passenger.Name.ToLower();
                var phoneNo = passenger.Passenger.PhoneNo.ToLower();
                var qid = passenger.Passenger.QatarId.ToLower();
                if (name.Contains(searchText.ToLower()) || qid.Contains(searchText.ToLower()) || phoneNo.Contains(searchText.ToLower()))
                {
                    passengers.Add(passenger);
                }
            }

            return passengers;
        }

        /// <summary>
        /// Shows only passengers whose Label equals the vehicle's label for the selected route's
        /// org unit. A missing vehicle, missing labels, no label for the org unit, or a null label
        /// all give an empty list.
        /// </summary>
        public async Task filterPassengerByBusLableAsync()
        {
            if (VehicleTrackPoint == null)
            {
                var data = await GetVehicle();
                VehicleTrackPoint = data?.FirstOrDefault();
            }
            if (VehicleTrackPoint?.VehicleLabels != null)
            {
                var routeVehicleLable = VehicleTrackPoint.VehicleLabels?.Where(x => x.OrgUnitId == selectedRoute.OrgUnitId).FirstOrDefault();
                if (routeVehicleLable?.Label != null)
                {
                    var passengerBusLable = AllPassengers.Where(x => x.Passenger != null && x.Passenger.Label == routeVehicleLable.Label);

                    if (passengerBusLable == null)
                    {
                        PassengersList = new ObservableCollection<AssignViewModel>();
                        return;
                    }
                    PassengersList = new ObservableCollection<AssignViewModel>(passengerBusLable);
                }
                else
                {
                    PassengersList = new ObservableCollection<AssignViewModel>();
                }
            }
            else
            {
                PassengersList = new ObservableCollection<AssignViewModel>();
            }

            if (passengerList != null)
            {
                passengerList.ItemsSource = PassengersList;
            }
        }

        /// <summary>
        /// Copies AllPassengers into a new collection, so the shown list can later be rebuilt
        /// without touching the master list.
        /// </summary>
        public async Task showAllPassenger()
        {
            PassengersList = new ObservableCollection<AssignViewModel>(AllPassengers);
            if (passengerList != null)
            {
                passengerList.ItemsSource = PassengersList;
            }
        }

        /// <summary>
        /// Shows passengers marked IsSelected. SetAllPassengersAsync calls it last, so this is the
        /// initial view.
        /// </summary>
        public async Task showAllAssigned()
        {
            var passengerBusLable = AllPassengers.Where(x => x.Passenger != null && x.IsSelected == true);

            if (passengerBusLable == null)
            {
                PassengersList = new ObservableCollection<AssignViewModel>();
                return;
            }

            PassengersList = new ObservableCollection<AssignViewModel>(passengerBusLable);
            if (passengerList != null)
            {
                passengerList.ItemsSource = PassengersList;
            }
        }

        /// <summary>
        /// Linear scan by PassengerId over the whole list. It returns true if any entry matches,
        /// and false for an empty list.
        /// </summary>
        public bool isContainedPassenger(int passengerId, ObservableCollection<PassengerViewModel> passengers)
        {
            var passengerFound = false;
            foreach (var passenger in passengers)
            {
                if (passenger.Passenger.PassengerId == passengerId)
                {
                    passengerFound = true;
                }

            }
            return passengerFound;

        }

        /// <summary>
        /// A ListView raises this with a null item when the selection is cleared, so that case is
        /// ignored. Otherwise the tapped row's IsSelected flips, which also swaps its checkbox
        /// image.
        /// </summary>
        private async void Handle_list_itemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }

            var assignedPassenger = e.SelectedItem as AssignViewModel;
            assignedPassenger.IsSelected = !assignedPassenger.IsSelected;
        }

        public void SetLooserListeners()
        {
        }

        /// <summary>
        /// Reads the full passenger set, so selected passengers hidden by a filter are still sent
        /// as assigned.
        /// </summary>
        public List<int> getAssignedPassenderIds()
        {
            var assignPasseders = new List<int>();

            foreach (var passenger in AllPassengers)
            {
                if (passenger.IsSelected)
                {
                    assignPasseders.Add(passenger.Passenger.PassengerId);
                }
            }

            return assignPasseders;
        }

        /// <summary>
        /// Empty when nothing was deassigned. Together with the assigned list, it decides whether
        /// addPassengerToStop sends anything.
        /// </summary>
        public List<int> getDeAssignedPassenderIds()
        {
            var dessignPasseders = new List<int>();

            foreach (var passenger in DeAssignedPassengersList)
            {
                dessignPasseders.Add(passenger.Passenger.PassengerId);
            }

            return dessignPasseders;

        }

        /// <summary>
        /// Offline, it returns null without a message. With no selected and no deassigned
        /// passengers, it shows an error and returns null. Otherwise it posts the route, route
        /// instance, stop and both ID lists, and response stays null unless the success callback
        /// sets it. It uses the selectedRoute parameter here, not the field.
        /// </summary>
        public async Task<List<Passenger>> addPassengerToStop(DriverRoute selectedRoute, StopViewModel selectedStop)
        {
            List<Passenger> response = null;
            if (Helper.CheckConnectivity())
            {
                var assignedPassenderIds = getAssignedPassenderIds();
                var deAssignedPassenderIds = getDeAssignedPassenderIds();

                if ((assignedPassenderIds.Count == 0) && (deAssignedPassenderIds.Count == 0))
                {
                    ShowError("", "Please select passenger to assign on this stop");
                }
                else
                {
                    ShowProgressDialog("Saving...");
                    await DratabexApi.AssignPassengerToStop(new AssignPassengerRequest
                    {
                        routeId = selectedRoute.RouteId,
                        routeInstanceId = selectedRoute.RouteInstanceId,
                        pickStopId = selectedStop.Stop.Id,
                        assignPassengerIds = assignedPassenderIds,
                        deAssignPassengerIds = deAssignedPassenderIds

                    }, async (assignedPassengerResponse) =>
                     {
                         response = assignedPassengerResponse;
                     }, async (title, message) =>
                     {
                         DismissDialog();

                         // This exact message is broadcast through MessagingCenter instead of
                         // being shown; any other error is shown in a dialog.
                         if (message == "Invalid Login Id or Password.")
                         {
                             MessagingCenter.Send<AssignPassengerViewModel>(this, "Invalid Login Id or Password.");
                         }
                         else
                         {
                             ShowError(title, message);
                         }
                     });
                }
            }

            // Runs on every path, including when no dialog was opened.
            DismissDialog();

            return response;
        }

        public void DismissDialog()
        {
            // Posted to the main thread, and acts only when a dialog exists and IsShowing is true.
            // addPassengerToStop calls it both from the error callback and at the end.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (dialog != null && dialog.IsShowing)
                {
                    dialog.Dispose();
                }
            });
        }

        /// <summary>
        /// Unlike ShowError, this calls DialogUtil on the calling thread and uses the plain
        /// ShowDialog variant.
        /// </summary>
        public void ShowErrorDialog(string title, string message)
        {
            DialogUtil.ShowDialog(title, message);
        }

        public void ShowProgressDialog(string message)
        {
            // The dialog field is assigned only when this queued action runs on the main thread,
            // not when the method returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                dialog = DialogUtil.ShowProgress(message);
            });
        }

        public void ShowError(string title, string errorMsg)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                DialogUtil.ShowDialogWithOk(title, errorMsg);
            });
        }

        /// <summary>
        /// Returns null when offline or when the API reports an error. Only the login error is
        /// passed on, through MessagingCenter; other errors are dropped.
        /// </summary>
        public async Task<List<VehicleTrackPoint>> FindVehicle()
        {
            List<VehicleTrackPoint> vehiclePoint = null;
            if (Helper.CheckConnectivity())
            {
                await DratabexApi.FindVehicle(async (vehicleInfo) =>
                {
                    vehiclePoint = vehicleInfo;
                }, async (title, message) =>
                {
                    if (message == "Invalid Login Id or Password.")
                    {
                        MessagingCenter.Send<AssignPassengerViewModel>(this, "Invalid Login Id or Password.");
                    }

                });
            }

            return vehiclePoint;

        }

        /// <summary>
        /// Same pattern as FindVehicle but fetches the assigned vehicles; the label filters keep
        /// only the first entry.
        /// </summary>
        public async Task<List<VehicleInfo>> GetVehicle()
        {
            List<VehicleInfo> vehiclePoint = null;
            if (Helper.CheckConnectivity())
            {
                await DratabexApi.GetAssignedVehicle(async (vehicleInfo) =>
                {
                    vehiclePoint = vehicleInfo;
                }, async (title, message) =>
                {
                    if (message == "Invalid Login Id or Password.")
                    {
                        MessagingCenter.Send<AssignPassengerViewModel>(this, "Invalid Login Id or Password.");
                    }
                });
            }

            return vehiclePoint;

        }

    }
}
