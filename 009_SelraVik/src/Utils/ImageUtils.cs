/*
 * Encodes a System.Drawing image as PNG into an in-memory byte array, whatever format the image
 * originally had.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
namespace SelraVik.Utils
{
    public class ImageUtils
    {
        public static byte[] ImageToByteArray(Image image)
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
