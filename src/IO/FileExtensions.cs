/*
 * Holds the dot-prefixed, lower-case extensions of image file formats as compile-time constants,
 * with both spellings for JPEG and TIFF.
 */
namespace BraroTec.ProcessingService.Common.IO
{
    public static class FileExtensions
    {
        public const string Jpeg = ".jpeg";
        public const string Jpg = ".jpg";
        public const string Png = ".png";
        public const string Raw = ".raw";
        public const string Tif = ".tif";
        public const string Tiff = ".tiff";
        public const string Pgm = ".pgm";
        public const string Pnm = ".pnm";
        public const string Bmp = ".bmp";
        public const string Gif = ".gif";
        public const string Wdp = ".wdp";
    }
}
