using System.Drawing.Imaging;

namespace BLUE.Global.Tools
{
    /// <summary>
    /// Represents an image filter, containing a number of image attribute values.
    /// </summary>
    public class ImageFilter
    {

        private ImageAttributes _attributes;
        private int? _brightness;

        /// <summary>
        /// The attributes that define this image filter.
        /// </summary>
        public ImageAttributes Attributes
        {
            get => _attributes;
            set => _attributes = value;
        }

        /// <summary>
        /// Constructs a blank image filter.
        /// </summary>
        public ImageFilter() : this(new ImageAttributes())
        {

        }

        /// <summary>
        /// Constructs an image filter from existing attribute values.
        /// </summary>
        /// <param name="iAttributes">The attributes that define this filter.</param>
        public ImageFilter(ImageAttributes iAttributes)
        {
            _attributes = iAttributes;
        }

        /// <summary>
        /// This is either null or a value clamped to 0 to 100. Out-of-range input is pinned to the
        /// nearest bound and never rejected.
        /// </summary>
        public int? Brightness
        {
            get => _brightness;
            set
            {
                if (value.HasValue)
                {
                    _brightness = Utils.Clamp(value.Value, 0, 100);
                }
                else
                {
                    _brightness = value;
                }
            }
        }

    }
}
