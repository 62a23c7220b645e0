/*
 * Loads the first stored driver record, encodes its Id as a PNG QR code, and passes the name and
 * image to the dashboard delegate. The constructor chains three steps on a background task: load
 * the record, build the stream, then update the UI on the main thread. The two fields carry state
 * from one step to the next. A null stream makes the UI show an error text instead of the name and
 * code.
 */
using System.IO;
using System.Threading.Tasks;
using ObreRo.Model.Database;
using ObreRo.Model.Dratabex;
using QRCoder;
using Xamarin.Forms;

namespace ObreRo.Dashboard.Dratabex
{
    public class DratabexDriverDashboardViewModel
    {
        private DratabexDriver _dratabexDriver;
        private MemoryStream _qrCodeMemoryStream;
        private readonly IDratabexDriverDashboardDelegate _driverDashboardDelegate;
        
        public DratabexDriverDashboardViewModel(IDratabexDriverDashboardDelegate driverDashboardDelegate)
        {
            _driverDashboardDelegate = driverDashboardDelegate;

            // ContinueWith is given no options, so each step runs even if the one before faulted.
            // A failed load leaves the driver null, the QR step returns early, and SetUi shows the
            // error text.
            Task.Run(LoadDriverInfo)
                .ContinueWith(_ => { LoadQrCodeStream(); })
                .ContinueWith(_ => { SetUi(); });
        }

        private void LoadDriverInfo()
        {
            _dratabexDriver = DbManager.Instance.FirstOrDefault<DratabexDriver>();
        }

        private void LoadQrCodeStream()
        {
            // With no stored driver, the ?. yields null and the method returns, leaving the stream
            // null.
            if (string.IsNullOrWhiteSpace(_dratabexDriver?.Id.ToString()))
            {
                return;
            }

            using (var qrGenerator = new QRCodeGenerator())
            using (var qrCodeData = qrGenerator.CreateQrCode(
                _dratabexDriver.Id.ToString(),
                QRCodeGenerator.ECCLevel.Q
            ))
            using (var qrCode = new PngByteQRCode(qrCodeData))
            {
                // GetGraphic(20) draws each QR module as a 20-pixel square and returns the PNG
                // bytes.
                var bytes = qrCode.GetGraphic(20);
                _qrCodeMemoryStream = new MemoryStream(bytes);
            }
        }
        
        private void SetUi()
        {
            Device.InvokeOnMainThreadAsync(() =>
            {
                if (_qrCodeMemoryStream == null)
                {
                    _driverDashboardDelegate.SetDriverName("Failed to generate QR code. Please contact admin.");
                    return;
                }
                
                _driverDashboardDelegate.SetDriverName(_dratabexDriver.Name);
                // The resolver hands back the same MemoryStream instance each time the image asks
                // for it.
                _driverDashboardDelegate.SetQrCode(() => _qrCodeMemoryStream);
            });
        }
    }
}
