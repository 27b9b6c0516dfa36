using System;

namespace Ray.Aproject.ImageViewModule.Imaging
{
    /// <summary>
    /// The operations an image view applies to its pixels, in the order the user chose them.
    /// </summary>
    public enum ImageOperation
    {
        Rotate,
        HorizontalFlip,
        VerticalFlip,
        Median,
        Sharpen
    }

    /// <summary>
    /// Pixel rules of the image views, on plain arrays (no WPF): the window, invert, the
    /// geometric operations and the 3x3 filters. Pixels are stored row by row, each pixel as
    /// `channels` samples (1 for grey, 3 for RGB).
    /// </summary>
    public static class ImageProcessor
    {
        #region Decode

        /// <summary>
        /// The samples of uncompressed little endian pixel data (8 or 16 bits allocated). Signed
        /// 16-bit samples are shifted by `offset` (32768) so they fit a ushort; the window must be
        /// shifted by the same amount.
        /// </summary>
        public static ushort[] DecodeSamples(byte[] data, int bitsAllocated, bool isSigned, int count, out int offset)
        {
            offset = bitsAllocated > 8 && isSigned ? 32768 : 0;
            ushort[] result = new ushort[count];
            if (bitsAllocated > 8)
            {
                for (int i = 0; i < count && i * 2 + 1 < data.Length; i++)
                {
                    int value = data[i * 2] | (data[i * 2 + 1] << 8);
                    result[i] = (ushort)(isSigned ? (short)value + offset : value);
                }
            }
            else
            {
                for (int i = 0; i < count && i < data.Length; i++)
                {
                    result[i] = data[i];
                }
            }
            return result;
        }

        #endregion

        #region Window

        /// <summary>
        /// Maps the samples through the window (DICOM linear VOI): values at or below
        /// center - width/2 become 0, values at or above center + width/2 become 255.
        /// Invert turns the result over (255 - value).
        /// </summary>
        public static byte[] ApplyWindow(ushort[] pixels, double center, double width, bool invert)
        {
            byte[] result = new byte[pixels.Length];
            if (width < 1)
            {
                width = 1;
            }
            double low = center - 0.5 - (width - 1) / 2.0;
            double high = center - 0.5 + (width - 1) / 2.0;

            for (int i = 0; i < pixels.Length; i++)
            {
                double x = pixels[i];
                int value;
                if (x <= low)
                {
                    value = 0;
                }
                else if (x > high)
                {
                    value = 255;
                }
                else
                {
                    value = (int)Math.Round(((x - (center - 0.5)) / (width - 1) + 0.5) * 255.0);
                    value = Math.Max(0, Math.Min(255, value));
                }
                result[i] = (byte)(invert ? 255 - value : value);
            }
            return result;
        }

        /// <summary>
        /// The full range of the samples as a window (used when the file gives none).
        /// </summary>
        public static void GetFullWindow(ushort[] pixels, out double center, out double width)
        {
            int min = int.MaxValue;
            int max = int.MinValue;
            for (int i = 0; i < pixels.Length; i++)
            {
                if (pixels[i] < min) { min = pixels[i]; }
                if (pixels[i] > max) { max = pixels[i]; }
            }
            if (pixels.Length == 0)
            {
                min = 0;
                max = 255;
            }
            width = Math.Max(1, max - min + 1);
            center = min + width / 2.0;
        }

        #endregion

        #region Operations

        /// <summary>
        /// Applies one operation; width and height follow a rotation.
        /// </summary>
        public static ushort[] Apply(ImageOperation operation, ushort[] src, ref int width, ref int height, int channels, int maxValue)
        {
            switch (operation)
            {
                case ImageOperation.Rotate:
                    ushort[] rotated = Rotate90(src, width, height, channels);
                    int temp = width;
                    width = height;
                    height = temp;
                    return rotated;
                case ImageOperation.HorizontalFlip:
                    return Flip(src, width, height, channels, true);
                case ImageOperation.VerticalFlip:
                    return Flip(src, width, height, channels, false);
                case ImageOperation.Median:
                    return Median3x3(src, width, height, channels);
                case ImageOperation.Sharpen:
                    return Sharpen(src, width, height, channels, maxValue);
            }
            return src;
        }

        /// <summary>
        /// Turns the image 90 degrees clockwise: the new width is the old height, and the pixel at
        /// (x, y) moves to (height - 1 - y, x).
        /// </summary>
        public static ushort[] Rotate90(ushort[] src, int width, int height, int channels)
        {
            ushort[] dst = new ushort[src.Length];
            int newWidth = height;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int from = (y * width + x) * channels;
                    int to = (x * newWidth + (height - 1 - y)) * channels;
                    for (int c = 0; c < channels; c++)
                    {
                        dst[to + c] = src[from + c];
                    }
                }
            }
            return dst;
        }

        /// <summary>
        /// Mirrors the image left-right (horizontal) or top-bottom.
        /// </summary>
        public static ushort[] Flip(ushort[] src, int width, int height, int channels, bool horizontal)
        {
            ushort[] dst = new ushort[src.Length];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int from = (y * width + x) * channels;
                    int to = horizontal ? (y * width + (width - 1 - x)) * channels : ((height - 1 - y) * width + x) * channels;
                    for (int c = 0; c < channels; c++)
                    {
                        dst[to + c] = src[from + c];
                    }
                }
            }
            return dst;
        }

        /// <summary>
        /// 3x3 median; the border pixels use the neighbours inside the image.
        /// </summary>
        public static ushort[] Median3x3(ushort[] src, int width, int height, int channels)
        {
            ushort[] dst = new ushort[src.Length];
            ushort[] window = new ushort[9];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    for (int c = 0; c < channels; c++)
                    {
                        int count = 0;
                        for (int dy = -1; dy <= 1; dy++)
                        {
                            int yy = y + dy;
                            if (yy < 0 || yy >= height) { continue; }
                            for (int dx = -1; dx <= 1; dx++)
                            {
                                int xx = x + dx;
                                if (xx < 0 || xx >= width) { continue; }
                                window[count++] = src[(yy * width + xx) * channels + c];
                            }
                        }
                        Array.Sort(window, 0, count);
                        dst[(y * width + x) * channels + c] = window[count / 2];
                    }
                }
            }
            return dst;
        }

        /// <summary>
        /// Sharpens with the 3x3 kernel 5 at the centre and -1 at the four side neighbours,
        /// clamped to 0..maxValue. Border pixels stay as they are.
        /// </summary>
        public static ushort[] Sharpen(ushort[] src, int width, int height, int channels, int maxValue)
        {
            ushort[] dst = (ushort[])src.Clone();
            int stride = width * channels;
            for (int y = 1; y < height - 1; y++)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    for (int c = 0; c < channels; c++)
                    {
                        int i = (y * width + x) * channels + c;
                        int value = 5 * src[i] - src[i - channels] - src[i + channels] - src[i - stride] - src[i + stride];
                        dst[i] = (ushort)Math.Max(0, Math.Min(maxValue, value));
                    }
                }
            }
            return dst;
        }

        /// <summary>
        /// Moves a point (image coordinates of the image before the operation, of the given size)
        /// the way the operation moves the pixels; filters leave it alone.
        /// </summary>
        public static void MapPoint(ImageOperation operation, ref double x, ref double y, int width, int height)
        {
            double oldX = x;
            switch (operation)
            {
                case ImageOperation.Rotate:
                    x = height - y;
                    y = oldX;
                    break;
                case ImageOperation.HorizontalFlip:
                    x = width - x;
                    break;
                case ImageOperation.VerticalFlip:
                    y = height - y;
                    break;
            }
        }

        /// <summary>
        /// Undoes MapPoint: width and height are the size before the operation.
        /// </summary>
        public static void UnmapPoint(ImageOperation operation, ref double x, ref double y, int width, int height)
        {
            double oldX = x;
            switch (operation)
            {
                case ImageOperation.Rotate:
                    x = y;
                    y = height - oldX;
                    break;
                case ImageOperation.HorizontalFlip:
                    x = width - x;
                    break;
                case ImageOperation.VerticalFlip:
                    y = height - y;
                    break;
            }
        }

        /// <summary>
        /// A smaller copy (nearest pixel) whose longer side is at most maxSide, for thumbnails.
        /// </summary>
        public static ushort[] Downsample(ushort[] src, int width, int height, int channels, int maxSide, out int newWidth, out int newHeight)
        {
            double scale = Math.Min(1.0, (double)maxSide / Math.Max(width, height));
            newWidth = Math.Max(1, (int)(width * scale));
            newHeight = Math.Max(1, (int)(height * scale));
            ushort[] dst = new ushort[newWidth * newHeight * channels];
            for (int y = 0; y < newHeight; y++)
            {
                int sy = Math.Min(height - 1, (int)(y / scale));
                for (int x = 0; x < newWidth; x++)
                {
                    int sx = Math.Min(width - 1, (int)(x / scale));
                    for (int c = 0; c < channels; c++)
                    {
                        dst[(y * newWidth + x) * channels + c] = src[(sy * width + sx) * channels + c];
                    }
                }
            }
            return dst;
        }

        #endregion
    }
}
