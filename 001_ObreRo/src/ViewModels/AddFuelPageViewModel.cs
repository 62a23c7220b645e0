/*
 * Backs a form that records one fuel fill-up: vehicle, driver and filling user, fuel type, grade,
 * station, price, volume, fuel economy, distance, gauge readings before and after filling with
 * optional photos, and the fill time. The fleet, employee and user fields search once their text
 * reaches four characters, and picking a suggestion writes its text back into the field. Choosing
 * a fuel type loads its grades and stations, choosing a grade or date loads prices, and a picked
 * price times the volume fills the price field. Setters write ids into the shared FuelRequest as
 * selections change, and SubmitCommand copies the remaining fields, runs Validate and sends the
 * request. The progress dialog opened in the constructor stays up until OnNavigatedTo has loaded
 * the fuel list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ObreRo.Model.Dratabex;
using ObreRo.Network;
using ObreRo.UIUtils;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ObreRo.ViewModels
{
    public class AddFuelPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the most recently shown progress dialog. Each command that shows one overwrites
        /// this field and disposes it when it finishes or fails, and the one opened in the
        /// constructor is closed by BindData.
        /// </summary>
        IProgressDialog dialog = null;

        /// <summary>
        /// One token source is shared by the vehicle, driver and user searches. Each of them
        /// cancels the current token and makes a new one before any other check, so starting any
        /// search cancels the token handed to whichever search ran before.
        /// </summary>
        private CancellationTokenSource cts = null;

        private ObservableCollection<VehicleInfo> vehicles;
        private string fleetNo;
        private VehicleInfo selectedVehicle;
        private bool showFleets;
        private bool showNoFleetData;

        private bool showNoEmployeeData;

        private bool showNoUserData;

        private ObservableCollection<FuelStation> fuelStations;
        private FuelStation selectedFuelStation;

        private ObservableCollection<FuelPrice> fuelPrices;
        private FuelPrice selectedFuelPrice;

        private ObservableCollection<FuelType> fuelTypes;

        private FuelType selectedFuelType;

        private FuelTypeGrade fuelTypeGrade;
        /// <summary>
        /// Typed as object because its value is whatever property of FuelTypeGrade the fuel type
        /// name selects by reflection; SelectedFuelTypeGrade is one item of it and is read the same
        /// way.
        /// </summary>
        private object fuelTypeGrades;

        private object selectedFuelTypeGrade;

        private FuelRequest fuelInfo;

        private ObservableCollection<DriverInfo> drivers;
        private string employeeId;
        private DriverInfo selectedDriver;
        private bool showEmployees;

        private ObservableCollection<UserInfo> userIds;
        private string filledById;
        private UserInfo selectedUserId;
        
        private bool showUsers;

        private string volume;
        private string price;
        private string fuelEconomy;
        private string vehicleDistance;
        private ImageSource beforeImage;
        private ImageSource afterImage;
        private int afterFillingFuelIndicator;
        private int beforeFillingFuelIndicator;
        private string reference;
        /// <summary>
        /// Date and time start at the moment the view model is built; they are stored directly in
        /// the fields, so the FilledDate setter and its price fetch do not run at construction.
        /// </summary>
        private DateTime? filledDate = DateTime.Now;
        private TimeSpan? filledTime = DateTime.Now.TimeOfDay;


        public AddFuelPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            Title = "Add Fuel";
            // Left open until BindData has loaded the fuel types after navigation.
            dialog = DialogUtil.ShowProgress("Loading...");
            // Selection setters write ids straight into FuelInfo, so it is created here, with an
            // empty upload list, before any binding can fire them.
            FuelInfo = new FuelRequest() { fuelIndicatorUploads = new List<FuelIndicatorUpload>()};

        }

        /// <summary>
        /// Each read of a command property builds a new DelegateCommand, so no state lives in the
        /// command itself; it is kept in fields such as cts and dialog.
        /// </summary>
        public DelegateCommand SubmitCommand => new DelegateCommand(async () =>
        {
            try
            {
                // FuelEconomy is not part of this check. If any required text is null or empty,
                // nulls become empty strings, which raises change notifications for those fields,
                // and the command ends before the progress dialog or any request.
                if (string.IsNullOrEmpty(FleetNo) || string.IsNullOrEmpty(EmployeeId) || string.IsNullOrEmpty(Volume) || string.IsNullOrEmpty(Price) || string.IsNullOrEmpty(VehicleDistance))
                {
                    FleetNo = FleetNo ?? string.Empty;
                    EmployeeId = EmployeeId ?? string.Empty;
                    Volume = Volume ?? string.Empty;
                    Price = Price ?? string.Empty;
                    FuelEconomy = "0";
                    VehicleDistance = VehicleDistance ?? string.Empty;

                    return;
                }
                dialog = DialogUtil.ShowProgress("Loading...");
                FuelInfo.fleetNo = FleetNo;
                FuelInfo.employeeNo = EmployeeId;
                // Non-numeric text, or a decimal economy or distance, makes Convert throw a
                // FormatException, which the catch below reports.
                FuelInfo.volume = Convert.ToDouble(Volume ?? "0");
                FuelInfo.price = Convert.ToDouble(Price ?? "0");
                FuelInfo.fuelEconomy = Convert.ToInt32(FuelEconomy??"0");
                FuelInfo.vehicleDistance = Convert.ToInt32(VehicleDistance ?? "0");
                // filledBy is the picked user's id, or null when a name was only typed and not
                // picked, which Validate rejects.
                FuelInfo.filledBy = SelectedUserId?.Id;
                FuelInfo.beforeFillingFuelIndicator = BeforeFillingFuelIndicator;
                FuelInfo.afterFillingFuelIndicator = AfterFillingFuelIndicator;
                FuelInfo.reference = Reference;
                // A price id of 0 means no price row was picked; Validate does not check it.
                FuelInfo.fuelPriceId = SelectedFuelPrice?.Id ?? 0;
                // A fleet number typed but not picked leaves no vehicle, and Validate reports it.
                FuelInfo.vehicleId = SelectedVehicle?.Id ?? 0;


                // The time is built from the date part of FilledDate and the hours, minutes and
                // seconds of FilledTime, dropping milliseconds. Example: FilledTime 14:05:30 gives
                // 14:05:30 on the chosen day, which the pattern writes on a 12-hour clock with an
                // AM/PM designator, as 2:05:30 PM in an English culture. If either value is null,
                // filledTime keeps whatever it held before.
                if (FilledDate.HasValue && FilledTime.HasValue)
                {
                    var filledDate = new DateTime(FilledDate.Value.Year, FilledDate.Value.Month, FilledDate.Value.Day, FilledTime.Value.Hours, FilledTime.Value.Minutes, FilledTime.Value.Seconds);
                    FuelInfo.filledTime = Helper.UTCDateToString(filledDate,"yyyy-MM-dd h:mm:ss tt");
                }
                // Validate shows its own error dialog; on false nothing is sent and the progress
                // dialog is only closed below.
                if (Validate())
                {
                    await DratabexApi.AddFuel(FuelInfo, async (addFuelResponse) =>
                    {
                        // S carries the status and M the message; any status other than these two
                        // does nothing here.
                        if (addFuelResponse.S == "INVALID")
                        {
                            DialogUtil.ShowDialog(addFuelResponse.S, addFuelResponse.M);
                        }
                        if (addFuelResponse.S == "SUCCESS")
                        {
                            ShowToast("Added Successfully!");
                            // Navigation back happens only on success, so a rejected request keeps
                            // the form and its entered values.
                            await NavigationService.GoBackAsync();
                        }
                        
                    }, (title, message) =>
                    {
                        // This exact message is broadcast through MessagingCenter with the text
                        // itself as the key and this view model as sender; any other error shows a
                        // generic toast.
                        if (message == "Invalid Login Id or Password.")
                        {
                            MessagingCenter.Send(this, message);
                        }
                        else
                        {
                            ShowToast("Something went wrong.");
                        }

                        return Task.CompletedTask;

                    });
                }

                // Reached after the awaited request and its callbacks, or straight after a failed
                // Validate.
                dialog.Dispose();
            }
            catch (FormatException)
            {
                // FormatException comes from the Convert calls above; the progress dialog is
                // closed before the error is shown.
                dialog.Dispose();
                DialogUtil.ShowDialog("ERROR", "Volume and price must be numbers, and fuel economy and distance whole numbers.");
            }
            catch (Exception e)
            {
                dialog.Dispose();
                Console.WriteLine(e.Message);
            }
        });

        public DelegateCommand CancelCommand => new DelegateCommand(async () =>
        {
            await NavigationService.GoBackAsync();
        });

        /// <summary>
        /// The string parameter picks the slot: "B" is the before-filling gauge and any other value
        /// the after-filling one.
        /// </summary>
        public DelegateCommand<string> CameraCommand => new DelegateCommand<string>(async (param) =>
        {
            try
            {
                dialog = DialogUtil.ShowProgress("Loading...");
                // Returns null when the capture is cancelled; LoadPhotoAsync and
                // AddFuelIndicatorToRequest then leave the preview and the uploads unchanged.
                var photo = await MediaPicker.CapturePhotoAsync();

                // Must run before AddFuelIndicatorToRequest, which needs the Base64 text it
                // returns.
                var image = await LoadPhotoAsync(photo,param);
                AddFuelIndicatorToRequest(param, image, photo);
                dialog.Dispose();
            }
            catch (PermissionException e)
            {
                // Xamarin.Essentials throws PermissionException when the needed permission is
                // denied.
                dialog.Dispose();
                DialogUtil.ShowDialog("ERROR","Permission not granted");
            }
            catch (Exception e)
            {
                dialog.Dispose();
                Console.WriteLine(e.Message);
                Log.Print(e.Message);
            }
        });

        public DelegateCommand<string> ChooseCommand => new DelegateCommand<string>(async (param) =>
        {
            try
            {
                dialog = DialogUtil.ShowProgress("Loading...");
                
                // Picks from the gallery; a cancelled pick gives null and is handled as in
                // CameraCommand.
                var photo = await MediaPicker.PickPhotoAsync();

                var image = await LoadPhotoAsync(photo,param);
                AddFuelIndicatorToRequest(param, image, photo);
                dialog.Dispose();
            }
            catch (PermissionException e)
            {
                dialog.Dispose();
                DialogUtil.ShowDialog("ERROR", "Permission not granted");
            }
            catch (Exception e)
            {
                dialog.Dispose();
                Console.WriteLine(e.Message);
            }
        });

        public DelegateCommand<string> SearchVehiclesCommand => new DelegateCommand<string>(async (param) =>
        {
                // Cancellation happens before any check, so even a call that then skips the search
                // cancels the pending one.
                if (cts != null){
                    cts.Cancel();
                }
                cts = new CancellationTokenSource();
            try
            {
                // At least four characters are needed: "AB1" does nothing, "AB12" searches.
                if (!string.IsNullOrEmpty(FleetNo) && FleetNo.Length >3)
                {
                    // Skips the search when the text equals the picked vehicle's fleet number,
                    // which is the case right after SelectedVehicle writes it back into FleetNo.
                    if (FleetNo != SelectedVehicle?.FleetNo)
                    {
                        await DratabexApi.SearchVehiclesByFleetNo(FleetNo, (vehiclesInfo) => {
                            Vehicles =  new ObservableCollection<VehicleInfo>(vehiclesInfo);
                            // The Vehicles setter has just set ShowFleets from the result, so an
                            // empty result shows the no-data note and a non-empty one hides it.
                            ShowNoFleetData = !ShowFleets;
                            return Task.CompletedTask;
                        },(title,message)=>
                        {
                            // Other errors are ignored here, leaving the previous suggestions in
                            // place.
                            if (message == "Invalid Login Id or Password.")
                            {
                                MessagingCenter.Send(this, message);
                            }

                            return Task.CompletedTask;

                        }, cts.Token);
                    }
                }

            }
            catch (Exception e)
            {
                dialog.Dispose();
                Console.WriteLine(e.Message);
            }

        });

        public DelegateCommand<string> SearchDriversCommand => new DelegateCommand<string>(async (param) =>
        {
            if (cts != null){
                    cts.Cancel();
                }
                cts = new CancellationTokenSource();
            try
            {
                if (!string.IsNullOrEmpty(EmployeeId) && EmployeeId.Length >3)
                {
                 
                    // Drivers are searched only for a picked vehicle, whose id goes with the
                    // search; with no vehicle picked, typing an employee number sends nothing.
                    if (EmployeeId != SelectedDriver?.EmployeeNo && SelectedVehicle!=null)
                    {
                        await DratabexApi.SearchDriversByEmployeeId(EmployeeId,SelectedVehicle.Id, (employeesInfo) => {
                            Drivers= new ObservableCollection<DriverInfo>(employeesInfo);
                            // Set after Drivers, whose setter computes ShowEmployees, so an empty
                            // result shows the no-data note.
                            ShowNoEmployeeData = !ShowEmployees;
                            return Task.CompletedTask;
                        },(title,message)=>
                        {
                            if (message == "Invalid Login Id or Password.")
                            {
                                MessagingCenter.Send(this, message);
                            }

                            return Task.CompletedTask;

                        },cts.Token);
                    }
                }
               
            }
            catch (Exception e)
            {
                dialog.Dispose();
                Console.WriteLine(e.Message);
            }

        });

        public DelegateCommand<string> SearchUserCommand => new DelegateCommand<string>(async (param) =>
        {
            if (cts != null){
                    cts.Cancel();
                }
                cts = new CancellationTokenSource();
            try
            {
                if (!string.IsNullOrEmpty(FilledById) && FilledById.Length >3)
                {
                    // Compared with UserName, the value SelectedUserId writes back into
                    // FilledById, so picking a user does not search again.
                    if (FilledById != SelectedUserId?.UserName)
                    {
                        await DratabexApi.SearchByUserId(FilledById, (usersInfo) => {
                            UserIds = new ObservableCollection<UserInfo>(usersInfo);
                            ShowNoUserData = !ShowUsers;
                            return Task.CompletedTask;
                        },(title,message)=>
                        {
                            if (message == "Invalid Login Id or Password.")
                            {
                                MessagingCenter.Send(this, message);
                            }

                            return Task.CompletedTask;

                        }, cts.Token);
                    }
                }
               
            }
            catch (Exception e)
            {
                dialog.Dispose();
                Console.WriteLine(e.Message);
            }
        });

        public DelegateCommand<string> PlusCommand => new DelegateCommand<string>((param) =>
        {
            try
            {
                // Readings move in steps of 5. "A" changes the after-filling reading and any other
                // value the before-filling one.
                if (param == "A")
                {
                    // No step is added once the reading is 100 or more: 95 becomes 100, and 100
                    // stays 100.
                    AfterFillingFuelIndicator += AfterFillingFuelIndicator >= 100 ? 0 : 5;
                }
                else
                {
                    BeforeFillingFuelIndicator += BeforeFillingFuelIndicator >= 100 ? 0 : 5; ;
                }

            }
            catch (Exception e)
            {
                dialog.Dispose();
                Console.WriteLine(e.Message);
            }
        });

        public DelegateCommand<string> MinusCommand => new DelegateCommand<string>((param) =>
        {
            try
            {
                if (param == "A")
                {
                    // Subtracts 5 only while above 0: 5 becomes 0 and 0 stays 0, so readings
                    // changed only through these commands stay multiples of 5 from 0 to 100.
                    AfterFillingFuelIndicator -= AfterFillingFuelIndicator > 0 ? 5 : 0;
                }
                else
                {
                    BeforeFillingFuelIndicator -= BeforeFillingFuelIndicator > 0 ? 5 : 0;
                }

            }
            catch (Exception e)
            {
                dialog.Dispose();
                Console.WriteLine(e.Message);
            }
        });

        public DelegateCommand GetFuelStationsCommand => new DelegateCommand(async () =>
        {
            try
            {
                dialog = DialogUtil.ShowProgress("Loading...");
                // The dialog opens even with no fuel type and is closed below either way.
                if (SelectedFuelType != null)
                {
                    // Clearing the selection runs the SelectedFuelStation setter, which resets
                    // FuelInfo.stationId to 0, so a station picked for the previous fuel type is
                    // not kept in the request.
                    FuelStations = null;
                    SelectedFuelStation = null;
                    // Stations are fetched by the fuel type's Code.
                    await DratabexApi.GetFuelsStationsByFuelTypeID(SelectedFuelType.Code, (fuelStations) =>
                    {
                        FuelStations =new  ObservableCollection<FuelStation>(fuelStations);
                        return Task.CompletedTask;
                    }, (title, message) =>
                    {
                        if (message == "Invalid Login Id or Password.")
                        {
                            MessagingCenter.Send(this, message);
                        }

                        return Task.CompletedTask;
                    });
                }
                dialog.Dispose();
            }
            catch (Exception e)
            {
                dialog.Dispose();
                Console.WriteLine(e.Message);
            }
        });

        public DelegateCommand GetFuelPricesCommand => new DelegateCommand(async () =>
        {
            try
            {
                // Prices need a fuel type, a grade and a filled date. The grade is read from
                // FuelInfo.grade, which the SelectedFuelTypeGrade setter fills before it runs this
                // command.
                if (SelectedFuelType != null && SelectedFuelTypeGrade!=null && FuelInfo!=null)
                {
                    if (FilledDate.HasValue)
                    {
                        dialog = DialogUtil.ShowProgress("Loading...");
                        // Only FilledDate is sent, formatted with the same pattern as the
                        // submitted fill time; FilledTime plays no part in the price lookup.
                        await DratabexApi.GetFuelPrices(SelectedFuelType.Name, FuelInfo.grade, Helper.UTCDateToString(FilledDate.Value,"yyyy-MM-dd h:mm:ss tt"), (fuelPrices) =>
                        {
                            // The list is replaced while SelectedFuelPrice keeps its current
                            // value.
                            FuelPrices = new ObservableCollection<FuelPrice>(fuelPrices);
                            return Task.CompletedTask;
                        }, (title, message) =>
                        {
                            if (message == "Invalid Login Id or Password.")
                            {
                                MessagingCenter.Send(this, message);
                            }

                            return Task.CompletedTask;
                        });
                        dialog.Dispose();
                    }
                }
               
            }
            catch (Exception e)
            {
                dialog.Dispose();
                Console.WriteLine(e.Message);
            }
        });

        public ObservableCollection<VehicleInfo> Vehicles {
            get => vehicles;
            set{
                SetProperty(ref vehicles, value);
                // ShowFleets follows the list: true only for a non-null list with at least one
                // item.
                ShowFleets = Vehicles != null && Vehicles.Any();
            } 
        }

        public string FleetNo 
        { 
            get => fleetNo; 
            set{
                // Clearing the text empties the suggestions and hides both the list and the
                // no-data note.
                if (string.IsNullOrEmpty(value))
                {
                    Vehicles = new ObservableCollection<VehicleInfo>();
                    ShowFleets = Vehicles != null && Vehicles.Any();
                    ShowNoFleetData = false;
                }
                // The value is stored before the search runs, so the search reads the new text.
                SetProperty(ref fleetNo, value);
                // Every change to four or more characters starts a search, including the
                // write-back from SelectedVehicle, where the search command cancels pending work
                // and then skips.
                if (!string.IsNullOrEmpty(value) && value.Length > 3)
                {
                    SearchVehiclesCommand.Execute(null);
                }
            } 
        }

        /// <summary>
        /// Fixed text for the no-data note.
        /// </summary>
        public string NoResultFound {
            get =>"No result found";
        }

        public VehicleInfo SelectedVehicle {
            get => selectedVehicle;
            set{
                SetProperty(ref selectedVehicle, value);
                // Picking a suggestion hides the list and puts the vehicle's fleet number into
                // FleetNo; setting null clears FleetNo, which empties the suggestions.
                ShowFleets = false;
                ShowNoFleetData = false;
                FleetNo = SelectedVehicle?.FleetNo;
            } 
        }

        public bool ShowFleets 
        { 
            get => showFleets; 
            set => SetProperty(ref showFleets, value);
        }
        public bool ShowNoFleetData 
        { 
            get => showNoFleetData; 
            set => SetProperty(ref showNoFleetData, value);
        }

        public bool ShowNoEmployeeData
        {
            get => showNoEmployeeData;
            set => SetProperty(ref showNoEmployeeData, value);
        }

        public bool ShowNoUserData
        {
            get => showNoUserData;
            set => SetProperty(ref showNoUserData, value);
        }

        public ObservableCollection<FuelStation> FuelStations {
            get => fuelStations;
            set => SetProperty(ref fuelStations, value);
        }

        public FuelStation SelectedFuelStation
        {
            get => selectedFuelStation;
            set{
                SetProperty(ref selectedFuelStation, value);
                // A cleared station writes 0, which Validate reports as a missing station.
                FuelInfo.stationId = SelectedFuelStation?.Id ?? 0;
            } 
        }

        public ObservableCollection<FuelPrice> FuelPrices {
            get => fuelPrices;
            set => SetProperty(ref fuelPrices, value);
        }
        public FuelPrice SelectedFuelPrice
        {
            get => selectedFuelPrice;
            set{
                SetProperty(ref selectedFuelPrice, value);
                // Price is recalculated as unit price times volume whenever a price is picked and
                // Volume parses as a number. Example: unit price 1.5 and Volume "40" give Price
                // "60". If Volume is empty or does not parse, Price keeps its value.
                if (SelectedFuelPrice!=null)
                { 
                    if(!string.IsNullOrEmpty(Volume?.Trim()) && double.TryParse(Volume, out var vol))
                    {
                        Price = (SelectedFuelPrice.Price * vol).ToString();
                    }
                }
            } 
        }
        public ObservableCollection<FuelType> FuelTypes {
            get => fuelTypes;
            set => SetProperty(ref fuelTypes, value);
        }

        public FuelType SelectedFuelType {
            get => selectedFuelType;
            set{
                SetProperty(ref selectedFuelType, value);
                // Grades are looked up by reflection on a FuelTypeGrade property named after the
                // fuel type with spaces removed. Example: the name "Super Plus" reads the property
                // SuperPlus. With no such property the grade list becomes null.
                // With no fuel type selected there is no grade list.
                FuelTypeGrades = FuelTypeGrade?.GetType()?.GetProperty(SelectedFuelType?.Name?.Replace(" ", "") ?? "")?.GetValue(FuelTypeGrade);
                // Code and Name are copied into the request; with no fuel type they become 0 and
                // an empty string.
                FuelInfo.fuelType = SelectedFuelType?.Code??0;
                FuelInfo.fuelTypeStr = SelectedFuelType?.Name ?? "";
                // Reloads stations for the new type, which also clears the picked station.
                GetFuelStationsCommand.Execute();
            } 
        }

        public FuelTypeGrade FuelTypeGrade
        {
            get => fuelTypeGrade;
            set => SetProperty(ref fuelTypeGrade, value);
        }
        public object FuelTypeGrades {
            get => fuelTypeGrades;
            set => SetProperty(ref fuelTypeGrades, value);
        }
        public object SelectedFuelTypeGrade
        {
            get => selectedFuelTypeGrade;
            set
            {
                SetProperty(ref selectedFuelTypeGrade, value);
                // Code and Name are read by reflection because the grade item is an object; a
                // missing or null Code gives 0, and a missing Name gives null.
                FuelInfo.grade = (int?)SelectedFuelTypeGrade?.GetType()?.GetProperty("Code")?.GetValue(SelectedFuelTypeGrade)??0;
                FuelInfo.gradeStr = SelectedFuelTypeGrade?.GetType()?.GetProperty("Name")?.GetValue(SelectedFuelTypeGrade)?.ToString();
                // Runs after the grade is stored, since the price command reads FuelInfo.grade.
                GetFuelPricesCommand.Execute();
            }
        }
        /// <summary>
        /// Selection setters write into this object, so it is expected to be non-null whenever they
        /// run.
        /// </summary>
        public FuelRequest FuelInfo {
            get => fuelInfo;
            set => SetProperty(ref fuelInfo, value);
        }

        public ObservableCollection<DriverInfo> Drivers {
            get => drivers;
            set{
                SetProperty(ref drivers, value);
                ShowEmployees = Drivers != null && Drivers.Any();
            }   
        }

        public string EmployeeId
        {
            get => employeeId;
            set{
                // Same pattern as FleetNo: empty text clears the driver suggestions, and four or
                // more characters start a search.
                if (string.IsNullOrEmpty(value))
                {
                    Drivers = new ObservableCollection<DriverInfo>();
                    ShowEmployees =Drivers!=null && Drivers.Any();
                    ShowNoEmployeeData = false; 
                }
                SetProperty(ref employeeId, value);
                if (!string.IsNullOrEmpty(value) && value.Length > 3)
                {
                    SearchDriversCommand.Execute(null);
                }
            } 
        }

        public DriverInfo SelectedDriver
        {
            get => selectedDriver;
            set{
                    SetProperty(ref selectedDriver, value);
                    ShowEmployees = false;
                    ShowNoEmployeeData = false;
                    // Writing EmployeeNo back makes the driver search skip, and driverId follows
                    // the pick, becoming 0 when the pick is cleared.
                    EmployeeId = SelectedDriver?.EmployeeNo;
                    FuelInfo.driverId = SelectedDriver?.Id ?? 0;
            } 
        }

        public bool ShowEmployees 
        {
            get => showEmployees;
            set => SetProperty(ref showEmployees, value);
        }

        public ObservableCollection<UserInfo> UserIds {
            get => userIds;
            set
            {
                SetProperty(ref userIds, value);
                ShowUsers = UserIds != null && UserIds.Any();
            }
        }

        public string FilledById
        {
            get => filledById;
            set{
                // Same pattern as FleetNo: empty text clears the user suggestions, and four or
                // more characters start a search.
                if (string.IsNullOrEmpty(value))
                {
                    UserIds = new ObservableCollection<UserInfo>();
                    ShowUsers = UserIds != null && UserIds.Any();
                    ShowNoUserData = false; 
                }
                SetProperty(ref filledById, value);
                if (!string.IsNullOrEmpty(value) && value.Length > 3)
                {
                    SearchUserCommand.Execute(null);
                }
            }
        }

        public UserInfo SelectedUserId {
            get => selectedUserId;
            set {
                SetProperty(ref selectedUserId, value);
                ShowUsers = false;
                ShowNoUserData = false;
                // Writes UserName back into the field; the user's Id is only copied into the
                // request at submit time.
                FilledById = SelectedUserId?.UserName;
            }
        }
        public bool ShowUsers
        {
            get => showUsers;
            set => SetProperty(ref showUsers, value);
        }


        public string Volume 
        { 
            get => volume; 
            set{ 
                SetProperty(ref volume, value);
                // Same recalculation as in SelectedFuelPrice, so changing the volume after a price
                // is picked updates Price.
                if (SelectedFuelPrice!=null)
                {
                    if(!string.IsNullOrEmpty(Volume?.Trim()) && double.TryParse(Volume, out var vol))
                    {
                        Price = (SelectedFuelPrice.Price * vol).ToString();
                    }
                }
            } 
        }
        public string Price { get => price; set => SetProperty(ref price, value); }
        public string FuelEconomy { get => fuelEconomy; set => SetProperty(ref fuelEconomy, value); }
        public string VehicleDistance { get => vehicleDistance; set => SetProperty(ref vehicleDistance, value); }
        public DateTime? FilledDate 
        { 
            get => filledDate;
            set{
                SetProperty(ref filledDate, value);
                // A new date may change the prices, so they are fetched again; the fetch does
                // nothing until a fuel type and grade are picked.
                GetFuelPricesCommand.Execute();
            }
        }
        public TimeSpan? FilledTime { get => filledTime; set => SetProperty(ref filledTime, value); }
        public ImageSource BeforeImage { get => beforeImage; set => SetProperty(ref beforeImage, value); }
        public ImageSource AfterImage { get => afterImage; set => SetProperty(ref afterImage, value); }
        public int AfterFillingFuelIndicator { get => afterFillingFuelIndicator; set => SetProperty(ref afterFillingFuelIndicator, value); }
        public int BeforeFillingFuelIndicator { get => beforeFillingFuelIndicator; set => SetProperty(ref beforeFillingFuelIndicator, value); }
        public string Reference { get => reference; set => SetProperty(ref reference, value); }

        /// <summary>
        /// Runs after construction; the fuel list loaded here feeds the type picker and the grade
        /// reflection.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedTo(parameters);
                BindData();
            }
            catch (Exception e)
            {
                dialog.Dispose();
            }

        }

        private async void BindData()
        {
            // The response gives the fuel types and one FuelTypeGrade object whose properties hold
            // the grade lists per type; until it arrives, picking a type yields no grades.
            await DratabexApi.GetFuelsList((fuels) =>
            {
                FuelTypes = new ObservableCollection<FuelType>(fuels.Fuels);
                FuelTypeGrade = fuels.FuelTypeGrade;
                return Task.CompletedTask;
            }, (title,message)=>
            {
                if (message == "Invalid Login Id or Password.")
                {
                    MessagingCenter.Send(this, message);
                }
                return Task.CompletedTask;
            });
                
            
            // Closes the dialog opened by the constructor once the request completes, whichever
            // callback ran.
            dialog.Dispose();
        }

        private void AddFuelIndicatorToRequest(string param,string image, FileResult photo)
        {
            // "B" maps to the before-filling file name and anything else to the after-filling one.
            // Each slot holds at most one upload, so a retake replaces the earlier photo; a
            // cancelled retake keeps it.
            if (photo == null) return;
            var fileName = param == "B" ? "BeforeFillingFuelIndicatorFile" : "AfterFillingFuelIndicatorFile";

            if (FuelInfo.fuelIndicatorUploads.Any(x=>x.fileName== fileName))
            {
                FuelInfo.fuelIndicatorUploads.Remove(FuelInfo.fuelIndicatorUploads.FirstOrDefault(x=>x.fileName== fileName));
            }

            // Content is the Base64 text from LoadPhotoAsync, and the picker's content type fills
            // both mimeType and type.
            FuelInfo.fuelIndicatorUploads.Add(new FuelIndicatorUpload()
            {
                fileContent = image,
                fileName = fileName,
                mimeType = photo.ContentType,
                type = photo.ContentType
            });
        }

        private async Task<string> LoadPhotoAsync(FileResult photo,string param)
        {
            // A cancelled pick returns an empty string and leaves the preview as it was.
            if (photo == null)
                return "";

            using var stream = await photo.OpenReadAsync();
            using var memoryStream = new MemoryStream();
            // The whole photo is copied into memory, since the same bytes serve both the preview
            // and the Base64 text.
            stream.CopyTo(memoryStream);
            byte[] bytes = memoryStream.ToArray();
            // The factory wraps the kept byte array in a fresh stream on each call, so the preview
            // does not depend on the streams disposed when this method ends.
            var imageSource = ImageSource.FromStream(() => new MemoryStream(bytes));
            if (param == "B")
            {
                BeforeImage = imageSource;
            }
            else
            {
                AfterImage = imageSource;
            }
            return Convert.ToBase64String(bytes); ;
        }

        /// <summary>
        /// Checks the assembled request in a fixed order and stops at the first failure, showing
        /// its message in an error dialog. The after-filling reading must lie from 1 to 100 and not
        /// be below the before-filling one, which must also lie from 1 to 100. Example: before 30
        /// and after 25 fails on the comparison; before 0 and after 50 passes it and then fails as
        /// a missing before reading.
        /// </summary>
        bool Validate()
        {
            if (FuelInfo.vehicleId == 0)
            {
                DialogUtil.ShowDialog("ERROR", "Vehicle Id is missing.");
                return false;
            }

            if (FuelInfo.driverId == 0)
            {
                DialogUtil.ShowDialog("ERROR", "Driver Id is missing.");
                return false;
            }
            if (FuelInfo.volume == 0)
            {
                DialogUtil.ShowDialog("ERROR", "Volume is missing.");
                return false;
            }
            // filledBy is null when no user was picked.
            if (FuelInfo.filledBy == null || FuelInfo.filledBy == 0)
            {
                DialogUtil.ShowDialog("ERROR", "Filled by user is missing.");
                return false;
            }
            if (FuelInfo.price == null || FuelInfo.price == 0)
            {
                DialogUtil.ShowDialog("ERROR", "Price is missing.");
                return false;
            }
            // Empty when the filled date or time was unset at submit and no earlier submit set it.
            if(string.IsNullOrEmpty(FuelInfo.filledTime))
            {
                DialogUtil.ShowDialog("ERROR", "Filled Time is missing.");
                return false;
            }
            if(FuelInfo.stationId == 0)
            {
                DialogUtil.ShowDialog("ERROR", "Fuel filling station is missing.");
                return false;
            }
            if(FuelInfo.afterFillingFuelIndicator == 0 || FuelInfo.afterFillingFuelIndicator>100 )
            {
                DialogUtil.ShowDialog("ERROR", "Fuel indicator after filling is missing.");
                return false;
            }
            if(FuelInfo.afterFillingFuelIndicator < FuelInfo.beforeFillingFuelIndicator)
            {
                DialogUtil.ShowDialog("ERROR", "After fuel indicator should not be less than before filling fuel indicator.");
                return false;
            }
            if(FuelInfo.beforeFillingFuelIndicator == 0 || FuelInfo.beforeFillingFuelIndicator > 100)
            {
                DialogUtil.ShowDialog("ERROR", "Fuel indicator Before filling is missing.");
                return false;
            }

            return true;
        }
        /// <summary>
        /// Runs the toast on the main thread, so callers inside request callbacks need not be on
        /// it.
        /// </summary>
        private void ShowToast(string message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ToastUtil.Show(message);
            });
        }
    }
}
