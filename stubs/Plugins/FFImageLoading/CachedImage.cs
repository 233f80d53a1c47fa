// Stand-in for FFImageLoading.Forms and FFImageLoading.Svg.Forms: cached images are Forms Images (Source kept, nothing decoded).
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        /// <summary>
        /// Only stored here; FFImageLoading decodes the image at this size.
        /// </summary>
        public double DownsampleWidth { get; set; }

        public double DownsampleHeight { get; set; }
    }

    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            return new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString(value);
        }
    }
}

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : FFImageLoading.Forms.CachedImage
    {
    }
}

