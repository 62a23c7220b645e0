/*
 * Loads the trips of a shift from the Ralmenia API, newest first, into the shared trips field. It
 * then rebuilds TripsViewModel rows, each carrying a paid flag, and can map a header summary from
 * the same list, so each fetch must finish before the list is read. The class also builds payment
 * links. Trip fields are encoded in base 36, joined with commas and encrypted with TripleDES in
 * CBC mode using the class Key and IV. The Base64 result is put into a URL followed by the amount
 * and trip id in plain text.
 */
using Acr.UserDialogs;
using ObreRo.Model.Database;
using ObreRo.Model.Ralmenia.response;
using ObreRo.Model.Dratabex;
using ObreRo.Network;
using ObreRo.Utils;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using ObreRo.Mapper;
using ObreRo.Resources.Languages;

namespace ObreRo.ViewModels
{
    public class TripListPageViewModel : BaseViewModel
    {
        private IProgressDialog _dialog;
        /// <summary>
        /// GetCryptoTransform turns Key and IV into bytes with UTF-8, so their byte lengths must
        /// suit TripleDES: a 16- or 24-byte key and an 8-byte IV.
        /// </summary>
        private static readonly string Key = "REPLACE_WITH_24CHAR_KEY!";
        private static readonly string IV = "IV__HERE";
        private readonly DriverBean _driverData;
        /// <summary>
        /// Digit symbols for DecimalToArbitrarySystem. The 62 characters cap the radix at 62, and
        /// base 36 uses only 0-9 and A-Z.
        /// </summary>
        const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        /// <summary>
        /// Shift-level paid flag. It decides a row's IsShiftPaid only when no trip-type or non-cash
        /// rule decides it first.
        /// </summary>
        bool isShiftAmountPaid = false;
        private TripViewModel _tripViewModel;

        public bool IsShiftAmountPaid
        {
            get
            {
                return isShiftAmountPaid;
            }

            set
            {
                SetProperty(ref isShiftAmountPaid, value);
            }
        }
        public TripListPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            TripsViewModel = new ObservableCollection<TripListViewModel>();
            TripViewModel = new TripViewModel();
            _driverData = DbManager.Instance.FirstOrDefault<DriverBean>();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
        }
        private List<Trip> trips;
        public ObservableCollection<TripListViewModel> TripsViewModel { get; set; }
        public TripViewModel TripViewModel
        {
            get => _tripViewModel;
            set => SetProperty(ref _tripViewModel, value);
        }

        /// <summary>
        /// Get Trip values from api and retrive trip values.
        /// </summary>
        /// <param name="shiftId"></param>
        /// <returns></returns>
        private async Task DriverTripDataAsync(int shiftId)
        {
            // On success, trips is replaced by the results ordered by TripStartTime descending. On
            // error, the message is shown, any earlier list is emptied and the progress dialog
            // that getTripsForShidtID opened is disposed.
            await RalmeniaApi.GetDriverTripDataAsync(_driverData.SessionID, shiftId, async (driverTripData) =>
            {
                trips = driverTripData.OrderByDescending(t => t.TripStartTime).ToList();
            }, async (title, message) =>
            {
                DialogUtil.ShowDialog(title, message);
                trips?.Clear();
                _dialog.Dispose();
            });
        }

        /// <summary>
        /// Each read of this property creates a new command. The trips are reloaded before the
        /// header is mapped, so the header uses the freshly loaded list.
        /// </summary>
        public DelegateCommand<Shift> GetTripCommand => new DelegateCommand<Shift>(async (shift) =>
        {
            await SetTripViewModel(shift.ID);
            SetPageHeader(shift);
        });
        /// <summary>
        /// Sets the paid flag first, because the row rule below reads it. It then shows progress,
        /// fetches the trips and rebuilds every row.
        /// </summary>
        public async Task getTripsForShidtID(int shiftId, bool IsShiftPaid)
        {
            IsShiftAmountPaid = IsShiftPaid;
            _dialog = DialogUtil.ShowProgress("Loading Trips...");
            await DriverTripDataAsync(shiftId);
            TripsViewModel?.Clear();
            // Null means no fetch callback has stored a list yet, so the rows are left empty.
            if (trips == null)
            {
                return;
            }

            trips
                .ToList().ForEach(trip =>
                {
                    // Rule for IsShiftPaid: TripType 3 gives false and TripType 2 gives true.
                    // Otherwise a non-cash trip gives true, and any remaining trip takes the shift
                    // flag. Example: a type 1 trip with isNonCash false, in a shift where
                    // IsShiftAmountPaid is false, gives false. The same trip with isNonCash true
                    // gives true.
                    TripsViewModel.Add(new TripListViewModel
                    {
                        Trip = trip,
                        IsShiftPaid = (trip.TripType == 3 ? false : (trip.TripType == 2 ? true : (trip.isNonCash ? true : IsShiftAmountPaid)))
                    });
                });
            _dialog.Dispose();
        }
        private void SetPageHeader(Shift shift)
        {
            // Replaces the whole header object, so one TripViewModel change notification makes the
            // view rebind every header field.
            TripViewModel = MappingTripViewModel.Map(trips, shift);
        }
        /// <summary>
        /// Same fetch-and-rebuild as getTripsForShidtID, but without a progress dialog and using
        /// whatever IsShiftAmountPaid already holds.
        /// </summary>
        private async Task SetTripViewModel(int shiftId)
        {
            await DriverTripDataAsync(shiftId);

            TripsViewModel?.Clear();
            if (trips == null)
            {
                return;
            }

            trips
                .ToList().ForEach(trip =>
                {
                    TripsViewModel.Add(new TripListViewModel
                    {
                        Trip = trip,
                        IsShiftPaid = (trip.TripType == 3 ? false : (trip.TripType == 2 ? true : (trip.isNonCash ? true : IsShiftAmountPaid)))
                    });
                });
        }
        public void setIsShiftPaid(bool isShiftPaid)
        {
            IsShiftAmountPaid = isShiftPaid;
        }
        /// <summary>
        /// True only when an end time exists and less than 10 minutes have passed on the local
        /// clock. Example: an end of 09:55 gives true at 10:04, but false at 10:05, where the span
        /// is exactly 10. An end time in the future gives a negative span and so true.
        /// </summary>
        public bool checkForPaymentValitTime(DateTime? endTime)
        {
            if (endTime.HasValue)
            {
                DateTime currentDateTime = System.DateTime.Now;
                DateTime oldDateTime = endTime ?? DateTime.Now;
                TimeSpan ts = currentDateTime - oldDateTime;
                if (ts.TotalMinutes < 10) { return true; } else { return false; }
            }
            return false;
        }
        /// <summary>
        /// Needs TripEndTime to have a value, since .Value throws otherwise. The time part is the
        /// number of seconds since the local zeroDate. Example: one hour after zeroDate gives 3600
        /// seconds, which is written in base 36 as "2S0". Convert.ToInt64 rounds fractional values,
        /// so only the plain part keeps PayableAmount as written.
        /// </summary>
        public string paymentLink(Trip trip)
        {
            DateTime utcDate1 = trip.TripEndTime.Value;
            DateTime zeroDate = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Local);
            double t = utcDate1.Subtract(zeroDate).TotalSeconds;
            string time = trip.TripID + "," + ConvertToBase36(Convert.ToInt64(trip.UnitNo)) + "," + ConvertToBase36(Convert.ToInt64(t)) + "," +
                ConvertToBase36(Convert.ToInt64(trip.DriverID)) + "," + ConvertToBase36(Convert.ToInt64(trip.PayableAmount));

            string x = Encrypt(time);

            // Plain suffix added after the ciphertext: the amount, the trip id and a literal 1.
            // The full result is cipher,amount,tripId,1.
            string mod = trip.PayableAmount + "," + trip.TripID + ",1";

            string text = x + "," + mod;
            string url = "https://payments.example/download/" + text;
            return url;
        }
        /// <summary>
        /// Turns the UTF-8 bytes into TripleDES CBC ciphertext with PKCS7 padding and returns it as
        /// Base64. Decrypt reverses this only with the same Key and IV.
        /// </summary>
        public string Encrypt(string raw)
        {
            using (var csp = new TripleDESCryptoServiceProvider())
            {
                ICryptoTransform e = GetCryptoTransform(csp, true, Key, IV);
                var inputBuffer = Encoding.UTF8.GetBytes(raw);
                var output = Convert.ToBase64String(e.TransformFinalBlock(inputBuffer, 0, inputBuffer.Length));
                return output;
            }
        }
        public static string ConvertToBase36(long decimalNumber)
        {
            return DecimalToArbitrarySystem(decimalNumber, 36);
        }
        public string Decrypt(string encrypted)
        {
            using (var csp = new TripleDESCryptoServiceProvider())
            {
                ICryptoTransform d = GetCryptoTransform(csp, false, Key, IV);

                var inputBuffer = Convert.FromBase64String(encrypted);
                var output = Encoding.UTF8.GetString(d.TransformFinalBlock(inputBuffer, 0, inputBuffer.Length));

                return output;
            }
        }
        /// <summary>
        /// Both directions get the same mode, padding, key and IV, so Decrypt(Encrypt(s)) returns
        /// s. The Key and IV setters throw CryptographicException on lengths TripleDES does not
        /// accept.
        /// </summary>
        private static ICryptoTransform GetCryptoTransform(TripleDESCryptoServiceProvider csp, bool encrypting, string password, string initVector)
        {
            csp.Mode = CipherMode.CBC;
            csp.Padding = PaddingMode.PKCS7;

            csp.IV = Encoding.UTF8.GetBytes(initVector);
            csp.Key = Encoding.UTF8.GetBytes(password);

            if (encrypting)
            {
                return csp.CreateEncryptor();
            }
            return csp.CreateDecryptor();
        }
        /// <summary>
        /// Takes remainders least-significant first and writes them from the end of a 64-char
        /// buffer. Base 2 needs at most 63 digits for a long's magnitude, so the buffer is large
        /// enough. Example: 3600 in base 36 gives remainders 0, 28 ('S') and 2, which read as
        /// "2S0". Math.Abs throws OverflowException for long.MinValue.
        /// </summary>
        public static string DecimalToArbitrarySystem(long decimalNumber, int radix)
        {
            const int Base36StringMaxLenght = 64;

            if (radix < 2 || radix > Digits.Length)
                throw new ArgumentException("The radix must be >= 2 and <= " + Digits.Length);

            if (decimalNumber == 0)
                return "0";

            int index = Base36StringMaxLenght - 1;
            long currentNumber = Math.Abs(decimalNumber);
            char[] charArray = new char[64];

            while (currentNumber != 0)
            {
                int remainder = (int)(currentNumber % radix);
                charArray[index--] = Digits[remainder];
                currentNumber /= radix;
            }

            // Copies just the filled tail, from index+1 to the buffer's end.
            string result = new String(charArray, index + 1, Base36StringMaxLenght - index - 1);
            if (decimalNumber < 0)
            {
                result = "-" + result;
            }

            return result;
        }
        /// <summary>
        /// Returns the UTF-8 bytes of the same text as IV. Take(32) caps the result at 32 bytes.
        /// </summary>
        public static byte[] GenerateIV()
            => Encoding.UTF8.GetBytes("IV__HERE").Take(32).ToArray();
    }
    /// <summary>
    /// One list row. Its auto-properties raise no change notifications, so rows are rebuilt rather
    /// than edited.
    /// </summary>
    public class TripListViewModel : BindableBase
    {
        public Trip Trip { get; set; }
        public bool IsShiftPaid { get; set; }
    }
    public class TripViewModel : BindableBase
    {
        private string _totalAmount;
        private int _noOfTrips;
        private string _vehicleNo;
        private string _shiftDate;
        private int _shiftNo;

        /// <summary>
        /// The getter adds Language.Currency and a space in front. The setter stores and compares
        /// only the raw value. Example: setting "120" reads back as the currency text followed by "
        /// 120".
        /// </summary>
        public string TotalAmount { get => Language.Currency + " " + _totalAmount; set => SetProperty(ref _totalAmount, value); }
        public int NoOfTrips { get => _noOfTrips; set => SetProperty(ref _noOfTrips, value); }
        public string VehicleNo { get => _vehicleNo; set => SetProperty(ref _vehicleNo, value); }
        public string ShiftDate { get => _shiftDate; set => SetProperty(ref _shiftDate, value); }
        public int ShiftNo { get => _shiftNo; set => SetProperty(ref _shiftNo, value); }
    }
}
