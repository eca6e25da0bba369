/*
 * Preview model that loads a bitmap from the preview URI and reads its EXIF orientation for the
 * view.
 */
using System;
using System.Windows.Media.Imaging;

namespace MelnoTec.DMS.ClientPlugin.Preview.Models;

    internal class ImagePreviewModel : PreviewModelBase
    {
        public ImagePreviewModel(MelnoTec.DMS.ClientPlugin.API.IPreviewInfo info)
            : base(info)
        {
            Image = BitmapFrame.Create(info.Uri);
            // Freezing makes the bitmap immutable so it can be read from other threads.
            Image.Freeze();

            ImageOrientation = 1;//UpperLeft

            try
            {
                BitmapMetadata metadata = Image.Metadata as BitmapMetadata;
                if (metadata != null && metadata.ContainsQuery("/app1/ifd/{ushort=274}" /* 274 <=> Exif=Orientation */))
                {
                    int orientation;
                    // Unparsable values and values outside 1 to 8 keep the default of 1, as does
                    // any exception while reading metadata.
                    if (int.TryParse(metadata.GetQuery("/app1/ifd/{ushort=274}")?.ToString(), out orientation)
                        && orientation > 0
                        && orientation <= 8)
                    {
                        ImageOrientation = orientation;
                    }
                }
            }
            catch (Exception)
            { // Skip exceptions in the case of wrong metadata - the image will appear normal
            }
        }

        public BitmapSource Image
        {
            get => GetValue<BitmapSource>();
            set => SetValue(value);
        }

        public int ImageOrientation
        {
            get => GetValue<int>();
            set => SetValue(value);
        }
    }
