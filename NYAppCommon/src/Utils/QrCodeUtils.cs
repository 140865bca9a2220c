using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using QRCoder;

namespace NYAppCommon.Utils
{
    /// <summary>
    /// QR code images for printed and exported sheets (the code from QRCoder, the PDF stamping with PDFsharp).
    /// </summary>
    public static class QrCodeUtils
    {
        /// <summary>
        /// The QR code of content as a width x height bitmap (BMP bytes: CenterForm writes them to a
        /// .bmp file for AxCell.AddImage).
        /// </summary>
        public static byte[] GenerateQrCode(string content, int width, int height)
        {
            using (var image = CreateQrCodeImage(content, width, height))
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Bmp);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Copies the PDF at sourceFilePath to destFilePath with the QR code of content (80 x 80) at the
        /// top of every page, 110 points left of the right edge: the place it has on a printed sheet.
        /// </summary>
        public static void AddQrCodeToPdf(string sourceFilePath, string destFilePath, string content)
        {
            byte[] png;
            using (var image = CreateQrCodeImage(content, 80, 80))
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                png = stream.ToArray();
            }
            using (var document = PdfReader.Open(sourceFilePath, PdfDocumentOpenMode.Modify))
            {
                foreach (PdfPage page in document.Pages)
                {
                    using (var gfx = XGraphics.FromPdfPage(page))
                    using (var stream = new MemoryStream(png))
                    using (var image = XImage.FromStream(stream))
                    {
                        gfx.DrawImage(image, page.Width.Point - 110, 0, 80, 80);
                    }
                }
                document.Save(destFilePath);
            }
        }

        private static Bitmap CreateQrCodeImage(string content, int width, int height)
        {
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(content, QRCodeGenerator.ECCLevel.M))
            using (var qrCode = new QRCode(data))
            using (var modules = qrCode.GetGraphic(10))
            {
                var image = new Bitmap(width, height);
                using (var g = Graphics.FromImage(image))
                {
                    // Nearest neighbour keeps the modules sharp when the code is scaled.
                    g.InterpolationMode = InterpolationMode.NearestNeighbor;
                    g.PixelOffsetMode = PixelOffsetMode.Half;
                    g.Clear(Color.White);
                    g.DrawImage(modules, 0, 0, width, height);
                }
                return image;
            }
        }
    }
}
