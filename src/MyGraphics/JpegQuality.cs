/*
 * Saves an image as a JPEG file at a chosen quality. It finds the JPEG encoder among the installed
 * GDI+ image encoders and passes it a single Quality parameter. It returns true on success, and
 * any exception during the search or the save is turned into false.
 */
using System;
using System.Text;
using System.Drawing.Imaging;

namespace MyGraphics
{
    static class JpegQuality
    {
        public static bool SaveAsJpeg(System.Drawing.Image saveImg ,string path, int q)
        {
            //品質を指定してJpegファイルを出力する関数(int qが品質)
            try
            {
                // The Quality parameter takes a long value from 0 to 100; higher values give
                // better quality and larger files.
                long quality = q;
                ImageCodecInfo ici = null;
                foreach (ImageCodecInfo enc in ImageCodecInfo.GetImageEncoders())
                {
                    if (enc.FormatID == ImageFormat.Jpeg.Guid)
                    {
                        ici = enc;
                        break;
                    }
                }

                using (EncoderParameter ep = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality))
                using (EncoderParameters eps = new EncoderParameters(1))
                {
                    // The array has exactly one slot, matching EncoderParameters(1), so quality is
                    // the only setting passed to the encoder.
                    eps.Param[0] = ep;

                    saveImg.Save(path, ici, eps);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
