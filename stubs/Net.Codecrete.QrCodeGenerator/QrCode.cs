// Stand-in for the Net.Codecrete.QrCodeGenerator library (not served here): the QrCode members that the
// scanning app's ConnectScannerViewModel calls. It hands the encoding on to QRCoder and exposes the module
// matrix without a quiet zone.
using System;
using QRCoder;

namespace Net.Codecrete.QrCodeGenerator
{
    public sealed class QrCode
    {
        /// <summary>The error correction level of a QR code.</summary>
        public enum Ecc
        {
            Low,
            Medium,
            Quartile,
            High
        }

        private readonly bool[,] _modules;

        private QrCode(bool[,] modules)
        {
            _modules = modules;
            Size = modules.GetLength(0);
        }

        /// <summary>Width and height in modules, without a quiet zone.</summary>
        public int Size { get; }

        /// <summary>True for a dark module; false for a light one or one outside the code.</summary>
        public bool GetModule(int x, int y)
        {
            return x >= 0 && x < Size && y >= 0 && y < Size && _modules[y, x];
        }

        public static QrCode EncodeText(string text, Ecc ecc)
        {
            if (text == null) throw new ArgumentNullException(nameof(text));

            using (var data = QRCodeGenerator.GenerateQrCode(text, ToLevel(ecc)))
            {
                var matrix = data.ModuleMatrix;
                // QRCoder adds a quiet zone around the symbol, whose side is 17 + 4 * version modules.
                var size = 17 + 4 * data.Version;
                var quietZone = (matrix.Count - size) / 2;
                var modules = new bool[size, size];
                for (var y = 0; y < size; y++)
                {
                    for (var x = 0; x < size; x++)
                    {
                        modules[y, x] = matrix[y + quietZone][x + quietZone];
                    }
                }

                return new QrCode(modules);
            }
        }

        private static QRCodeGenerator.ECCLevel ToLevel(Ecc ecc)
        {
            switch (ecc)
            {
                case Ecc.Low: return QRCodeGenerator.ECCLevel.L;
                case Ecc.Quartile: return QRCodeGenerator.ECCLevel.Q;
                case Ecc.High: return QRCodeGenerator.ECCLevel.H;
                default: return QRCodeGenerator.ECCLevel.M;
            }
        }
    }
}
