/*
 * Tests the static pixel helpers of ImageProcessor (decoding raw samples, windowing to 8-bit grey,
 * the 3x3 median, flips and rotation with matching point mapping) and MeasureGeometry's length and
 * angle helpers. LittleEndian packs integers into two-byte little-endian sample buffers for the
 * decoding tests. The length test changes the shared CommonConfig unit and decimals and restores
 * them in a finally block, which is why this class sits in the "CommonConfig" collection.
 */
using Ray.Aproject.ConfigModule;
using Ray.Aproject.ImageViewModule.Imaging;
using Xunit;

namespace RIOView.Tests
{
    /// <summary>
    /// Lengths read the configured unit and decimals, so these share a collection with the config tests.
    /// </summary>
    [Collection("CommonConfig")]
    public class ImageTests
    {
        /// <summary>
        /// Each value becomes its low byte then its high byte, keeping only 16 bits: 4095 gives
        /// 0xFF, 0x0F.
        /// </summary>
        private static byte[] LittleEndian(params int[] values)
        {
            byte[] data = new byte[values.Length * 2];
            for (int i = 0; i < values.Length; i++)
            {
                data[i * 2] = (byte)(values[i] & 0xFF);
                data[i * 2 + 1] = (byte)((values[i] >> 8) & 0xFF);
            }
            return data;
        }

        [Fact]
        public void SixteenBitPixelsAreWindowedToGrey()
        {
            int offset;
            // 16 bits, unsigned, six samples: an unsigned decode reports offset 0 and returns the
            // values unchanged.
            ushort[] samples = ImageProcessor.DecodeSamples(LittleEndian(0, 1000, 1500, 2000, 3000, 4095), 16, false, 6, out offset);
            Assert.Equal(0, offset);
            Assert.Equal(new ushort[] { 0, 1000, 1500, 2000, 3000, 4095 }, samples);

            // Window 1000..2000: below is black, above white, the centre mid grey.
            byte[] grey = ImageProcessor.ApplyWindow(samples, 1500, 1000, false);
            // Centre 1500 and width 1000 span 1000..2000, so sample 1000 sits on the lower edge
            // and maps to 0.
            Assert.Equal(0, grey[0]);
            Assert.Equal(0, grey[1]);
            // 1500 is halfway up the window, about 127.5 of 255, so the range allows for either
            // rounding.
            Assert.InRange(grey[2], 126, 129);
            Assert.Equal(255, grey[3]);
            Assert.Equal(255, grey[5]);
        }

        [Fact]
        public void SignedSamplesAreShiftedWithTheirOffset()
        {
            int offset;
            // -1000 goes in as its 16-bit two's complement; the signed decode adds 32768, giving
            // 31768 and 33768.
            ushort[] samples = ImageProcessor.DecodeSamples(LittleEndian(-1000 & 0xFFFF, 1000), 16, true, 2, out offset);
            Assert.Equal(32768, offset);
            Assert.Equal(32768 - 1000, samples[0]);
            Assert.Equal(32768 + 1000, samples[1]);
            // The window centre must be shifted by the same offset as the samples; width 2000 then
            // spans -1000..1000, so the two samples hit black and white.
            byte[] grey = ImageProcessor.ApplyWindow(samples, 0 + offset, 2000, false);
            Assert.Equal(0, grey[0]);
            Assert.Equal(255, grey[1]);
        }

        [Fact]
        public void InvertTurnsTheWindowedValuesOver()
        {
            ushort[] samples = { 0, 100, 255 };
            // Centre 128 and width 256 span 0..256, so sample 0 is black normally and white when
            // inverted.
            byte[] normal = ImageProcessor.ApplyWindow(samples, 128, 256, false);
            byte[] inverted = ImageProcessor.ApplyWindow(samples, 128, 256, true);
            for (int i = 0; i < samples.Length; i++)
            {
                Assert.Equal(255 - normal[i], inverted[i]);
            }
            Assert.Equal(255, inverted[0]);
        }

        [Fact]
        public void MedianRemovesALoneBrightPixelAndKeepsAnEdge()
        {
            // A single bright pixel is one of nine values in any 3x3 window, so every median is 0.
            ushort[] pixels = new ushort[5 * 5];
            pixels[2 * 5 + 2] = 4000;
            Assert.All(ImageProcessor.Median3x3(pixels, 5, 5, 1), p => Assert.Equal(0, p));

            // Left two columns dark, right three bright: the edge stays where it is.
            ushort[] edge = new ushort[5 * 5];
            for (int i = 0; i < edge.Length; i++)
            {
                // i % 5 is the column: in column 1 the window holds six zeros and three bright
                // values (median 0), in column 2 three zeros and six bright (median 1000), so the
                // edge does not move.
                edge[i] = (ushort)(i % 5 >= 2 ? 1000 : 0);
            }
            Assert.Equal(edge, ImageProcessor.Median3x3(edge, 5, 5, 1));
        }

        [Fact]
        public void FlipsAndTurnMovePixelsWhereOverlayPointsGo()
        {
            // 3 x 2 image:  1 2 3 / 4 5 6
            ushort[] pixels = { 1, 2, 3, 4, 5, 6 };
            // A horizontal flip reverses each row; a vertical flip swaps the two rows.
            Assert.Equal(new ushort[] { 3, 2, 1, 6, 5, 4 }, ImageProcessor.Flip(pixels, 3, 2, 1, true));
            Assert.Equal(new ushort[] { 4, 5, 6, 1, 2, 3 }, ImageProcessor.Flip(pixels, 3, 2, 1, false));

            int width = 3;
            int height = 2;
            // Width and height are passed by ref because a quarter turn swaps them; reading old
            // columns bottom to top gives the rows 4 1 / 5 2 / 6 3.
            ushort[] turned = ImageProcessor.Apply(ImageOperation.Rotate, pixels, ref width, ref height, 1, 255);
            Assert.Equal(2, width);
            Assert.Equal(3, height);
            Assert.Equal(new ushort[] { 4, 1, 5, 2, 6, 3 }, turned);

            // The centre of the pixel holding 3 (x 2, y 0) lands on the centre of its new place.
            double x = 2.5;
            double y = 0.5;
            // MapPoint takes the size before the turn (3 x 2); the centre (2.5, 0.5) moves to
            // (1.5, 2.5), and turned[2 * 2 + 1] holds 3.
            ImageProcessor.MapPoint(ImageOperation.Rotate, ref x, ref y, 3, 2);
            Assert.Equal(3, turned[(int)y * width + (int)x]);
            // UnmapPoint reverses the mapping, so the point returns to where it started within six
            // decimals.
            ImageProcessor.UnmapPoint(ImageOperation.Rotate, ref x, ref y, 3, 2);
            Assert.Equal(2.5, x, 6);
            Assert.Equal(0.5, y, 6);
        }

        [Fact]
        public void LengthIsInPixelsUntilCalibratedThenInTheConfiguredUnitAndDecimals()
        {
            // CommonConfig.Handle is shared by the whole collection, so the old unit and decimals
            // are saved and put back in finally.
            CommonConfig config = CommonConfig.Handle;
            UnitOfLengthType oldUnit = config.UnitOfLength;
            string oldCiphers = config.CiphersString;
            try
            {
                config.UnitOfLength = UnitOfLengthType.INCH;
                config.CiphersString = "0.000";
                // Coordinates are flat x, y pairs: (0,0) to (30,40) is 50, (30,40) to (30,100) is
                // 60, 110 in total.
                double pixels = MeasureGeometry.PathLength(new double[] { 0, 0, 30, 40, 30, 100 });
                Assert.Equal(110, pixels, 6);
                // Spacing 0 means uncalibrated, so the length stays in pixels despite the INCH
                // setting, with the three decimals of "0.000".
                Assert.Equal("110.000 px", MeasureGeometry.FormatLength(pixels, 0));

                // A 50-pixel line drawn over a 10 mm reference gives 0.2 mm per pixel: 22 mm.
                double spacing = MeasureGeometry.CalibrationSpacing(MeasureGeometry.Distance(0, 0, 30, 40), 10);
                Assert.Equal(0.2, spacing, 6);
                // 110 px × 0.2 mm = 22 mm, and 22 / 25.4 ≈ 0.866 in.
                Assert.Equal("0.866 in", MeasureGeometry.FormatLength(pixels, spacing));
                config.UnitOfLength = UnitOfLengthType.MM;
                config.CiphersString = "0.00";
                Assert.Equal("22.00 mm", MeasureGeometry.FormatLength(pixels, spacing));
                // With the pixel unit the calibration is ignored, but the current two decimals
                // still apply.
                config.UnitOfLength = UnitOfLengthType.PIXCEL;
                Assert.Equal("110.00 px", MeasureGeometry.FormatLength(pixels, spacing));
                // A zero-length reference line gives spacing 0 instead of dividing by zero.
                Assert.Equal(0, MeasureGeometry.CalibrationSpacing(0, 10));
            }
            finally
            {
                config.UnitOfLength = oldUnit;
                config.CiphersString = oldCiphers;
            }
        }

        [Fact]
        public void AnglesOfTheAngleAndCobbTools()
        {
            // The middle point is the vertex: arms toward (10,0) and (0,10) give 90°, toward
            // (10,0) and (-10,10) give 135°.
            Assert.Equal(90, MeasureGeometry.Angle(10, 0, 0, 0, 0, 10), 6);
            Assert.Equal(135, MeasureGeometry.Angle(10, 0, 0, 0, -10, 10), 6);
            // Cobb: the angle between two lines, whichever way they were drawn.
            Assert.Equal(45, MeasureGeometry.LineAngle(0, 0, 10, 0, 0, 0, -10, -10), 6);
        }
    }
}
