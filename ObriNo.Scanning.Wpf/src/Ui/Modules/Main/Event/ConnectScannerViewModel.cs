/*
 * Lists a download link on port 8088, with a matching QR code, for each IPv4 address on the
 * private networks the network monitor finds, so the links can be shown in an overlay. Initialize
 * rebuilds the list from scratch. Each AppDownloadViewModel builds its frozen QR drawing once, in
 * its constructor. The host closes the overlay through the Close action it assigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

using ObriNo.Core.UI.Infrastructure;
using ObriNo.Scanning.Wpf.Infrastructure;

using Caliburn.Micro;

using Net.Codecrete.QrCodeGenerator;


namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
    public class ConnectScannerViewModel : NotifyObject, IOverlayViewModel
    {
        private readonly INetworkMonitor _networkMonitor;

        private readonly IObservableCollection<AppDownloadViewModel> _availableAdapters =
            new BindableCollection<AppDownloadViewModel>();

        public ConnectScannerViewModel(INetworkMonitor networkMonitor)
        {
            _networkMonitor = networkMonitor;
        }

        /// <summary>
        /// Assigned by whoever shows the overlay; CloseOverlay does nothing while it is null.
        /// </summary>
        public Action Close { get; set; }

        public IObservableCollection<AppDownloadViewModel> AvailableAdapters => _availableAdapters;

        public void CloseOverlay()
        {
            Close?.Invoke();
        }

        public void Initialize()
        {
            try
            {
                // Cleared first so that repeated calls replace the list rather than append to it.
                // IPv6 addresses are skipped, and a network with two IPv4 addresses yields two
                // entries. If finding networks or building entries throws, the exception is caught
                // here and callers see no failure.
                _availableAdapters.Clear();
                var networks = _networkMonitor.FindPrivateNetworks();
                _availableAdapters.AddRange(networks.SelectMany(
                    n => n.Addresses.Where(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        .Select(a => new AppDownloadViewModel($"http://{a}:8088"))));
            }
            catch (Exception e)
            {
            }
        }
    }

    public class AppDownloadViewModel
    {
        public AppDownloadViewModel(string address)
        {
            Address = address;
            DownloadQrCode = GenerateQrCode(address);
        }

        public string Address { get; }
        public DrawingImage DownloadQrCode { get; }


        private static DrawingImage GenerateQrCode(string text)
        {
            var qrCode = QrCode.EncodeText(text, QrCode.Ecc.Medium);
            var drawing = new DrawingGroup();
            const int pixelSize = 40;
            const int margin = 2;

            using (var context = drawing.Open())
            {
                var background = new SolidColorBrush(Colors.White);
                var foreground = new SolidColorBrush(Colors.Black);
                // Scales the module grid plus a margin on both sides to 40 units: a 21-module code
                // spans 25 units, giving a scale of 1.6.
                var scale = pixelSize / (double)(qrCode.Size + 2 * margin);
                context.PushTransform(new ScaleTransform(scale, scale));
                Draw(qrCode, context, margin, foreground, background);
                context.Pop();
            }

            var image = new DrawingImage(drawing);
            // Freezing makes the image immutable, which WPF requires before a drawing can be used
            // on a thread other than the one that created it.
            image.Freeze();
            return image;
        }

        /// <summary>
        /// Drawing units are QR modules. The background square is the size plus twice the border,
        /// and each dark module is a 1x1 square shifted by the border. A null background leaves the
        /// area unfilled.
        /// </summary>
        public static void Draw(QrCode qrCode, DrawingContext drawingContext, int borderWidth, Brush foreground,
            Brush background)
        {
            var size = qrCode.Size;
            if (background != null)
            {
                drawingContext.DrawRectangle(background, null,
                    new System.Windows.Rect(0, 0, size + 2 * borderWidth, size + 2 * borderWidth));
            }

            for (var y = 0; y < size; y++)
            {
                for (var x = 0; x < size; x++)
                {
                    if (qrCode.GetModule(x, y))
                    {
                        var point = new System.Windows.Rect(x + borderWidth, y + borderWidth, 1, 1);
                        drawingContext.DrawRectangle(foreground, null, point);
                    }
                }
            }
        }
    }
}
