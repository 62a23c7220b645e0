/*
 * Renders a caller-supplied string as a QR code image: setDataItem stores the text and builds the
 * PNG that QrCodeImage exposes to the view, and until it is called the image stays null.
 */
using System;
using System.IO;
using Acr.UserDialogs;
using QRCoder;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

namespace ObreRo.ViewModels
{
    public class QRCodePaymentViewModel : BindableBase
    {
        string QRCodeLink;
        public QRCodePaymentViewModel()
        {
          
        }

        private Xamarin.Forms.ImageSource _qrCodeImage;
        public Xamarin.Forms.ImageSource QrCodeImage
        {
            get => _qrCodeImage;
            set => SetProperty(ref _qrCodeImage, value);
        }

        public void setDataItem(String item) {
            QRCodeLink = item;
            ShowQRCode(QRCodeLink);
        }

        private void ShowQRCode(string InputText)
        {

            try
            {
                // Same rendering as the driver QR page: null or empty input becomes an empty code
                // at ECC level H, 20 pixels per module, and a failure leaves the previous image in
                // place.
                if (string.IsNullOrEmpty(InputText))
                {
                    InputText = "";
                }
                var qrGenerator = new QRCodeGenerator();
                var qrCodeData = qrGenerator.CreateQrCode(InputText, QRCodeGenerator.ECCLevel.H);
                var qrCode = new PngByteQRCode(qrCodeData);
                byte[] qrCodeBytes = qrCode.GetGraphic(20);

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
