/*
 * Wraps a System.Drawing image read from a stream, keeps the format it was decoded in, and can
 * scale the image in place and encode it back to a stream or a byte array. FromStream is the only
 * way to create an instance. ResizeImage swaps in a new image and disposes the old one. ToStream
 * and ToBytes encode whatever image is held at that moment, in the decode format when an encoder
 * for it is installed and otherwise as PNG. The instance owns the held image and releases it in
 * Dispose.
 */
using System;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace CysaRix.SiteColumns
{
    public class IUImage : IDisposable
    {
        System.Drawing.Image _image;
        /// <summary>
        /// Set once from RawFormat at construction and not changed by ResizeImage; stays null if
        /// reading RawFormat threw.
        /// </summary>
        ImageFormat _imageFormat;

        private IUImage(System.Drawing.Image img)
        {
            _image = img;
            InitImageFormat(img);
        }

        System.Drawing.Image Image
        {
            get { return _image; }
        }

        public Size Size
        {
            get { return Image.Size; }
        }

        public ImageFormat ImageFormat
        {
            get { return GetImageFormat(); }
        }

        public static IUImage FromStream(System.IO.Stream stream)
        {
            var img = System.Drawing.Image.FromStream(stream);
            var image = new IUImage(img);
            return image;
        }

        public MemoryStream ToStream()
        {
            var stream = new MemoryStream();
            _image.Save(stream, this.ImageFormat);
            // Rewound, so that a reader (SPFileCollection.Add) gets the image from its start.
            stream.Position = 0;
            return stream;
        }

        public byte[] ToBytes()
        {
            byte[] bytes = null;
            using (var stream = this.ToStream())
            {
                bytes = stream.ToArray();
            }
            return bytes;
        }

        public void ResizeImage(Size size, bool thumbnailMethod)
        {
            Image image = this.Image;
            if (thumbnailMethod)
            {
                _image = image.GetThumbnailImage(size.Width, size.Height, new Image.GetThumbnailImageAbort(ThumbnailCallback), IntPtr.Zero);
            }
            else
            {
                // The Bitmap constructor already scales the image; the bicubic redraw then paints
                // over it at the same size for better quality.
                Bitmap thumbnail = new Bitmap(image, size.Width, size.Height);

                using (Graphics graphics = Graphics.FromImage(thumbnail))
                {
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                    graphics.DrawImage(image, 0, 0, size.Width, size.Height);
                }

                _image = thumbnail;
            }
            // Disposed only after the replacement has been drawn from it.
            image.Dispose();
        }

        public void Dispose()
        {
            if (_image != null)
            {
                _image.Dispose();
            }
        }

        private ImageFormat GetImageFormat()
        {
            // Example: a JPEG stays JPEG because an encoder with its Guid is installed, while a
            // null format, or one without an encoder such as MemoryBmp, is saved as PNG.
            ImageFormat format = _imageFormat != null && FindEncoder(_imageFormat) != null ? _imageFormat : ImageFormat.Png;
            return format;
        }

        internal ImageCodecInfo FindEncoder(ImageFormat format)
        {
            foreach (var codec in ImageCodecInfo.GetImageEncoders())
            {
                if (codec.FormatID.Equals(format.Guid))
                {
                    return codec;
                }
            }
            return null;
        }

        private void InitImageFormat(System.Drawing.Image img)
        {
            try
            {
                _imageFormat = img.RawFormat;
            }
            catch
            {
            }
        }

        private static bool ThumbnailCallback()
        {
            return false;
        }
    }
}
