/*
 * Shows a QR code for the stored driver: the constructor loads the first DratabexDriver and
 * renders its Tag into a PNG image exposed through QrCodeImage.
 */
using System;
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using ObreRo.Model.Dratabex;
using ObreRo.Network;
using ObreRo.Views;
using Newtonsoft.Json;
using Prism.Navigation;
using QRCoder;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using ObreRo.Model.Database;
using Prism.Commands;

namespace ObreRo.ViewModels
{
    public class QRCodePageViewModel : BaseViewModel
    {
        DratabexDriver driver;

        public QRCodePageViewModel(INavigationService navigationService)
          : base(navigationService)
        {
            driver = DbManager.Instance.FirstOrDefault<DratabexDriver>();

            ShowQRCode(driver.Tag);
        }

        private Xamarin.Forms.ImageSource _qrCodeImage;
        public Xamarin.Forms.ImageSource QrCodeImage
        {
            get => _qrCodeImage;
            set => SetProperty(ref _qrCodeImage, value);
        }

        private void ShowQRCode(string InputText)
        {

            try
            {
                // Null or empty text is encoded as an empty string rather than skipped, so an
                // image is still produced.
                if (string.IsNullOrEmpty(InputText))
                {
                    InputText = "";
                }
                var qrGenerator = new QRCodeGenerator();
                // ECC level H is the QR standard's highest error correction, recovering about 30%
                // of a damaged code; GetGraphic(20) draws each module 20 pixels wide.
                var qrCodeData = qrGenerator.CreateQrCode(InputText, QRCodeGenerator.ECCLevel.H);
                var qrCode = new PngByteQRCode(qrCodeData);
                byte[] qrCodeBytes = qrCode.GetGraphic(20);

                // The factory returns a fresh MemoryStream over the same bytes on each call, so
                // the image can be loaded more than once; an exception anywhere above leaves
                // QrCodeImage unchanged.
                QrCodeImage = ImageSource.FromStream(() =>
                {
                    return new MemoryStream(qrCodeBytes);
                });

            }
            catch (Exception ex)
            {
            }


        }
    }
}
