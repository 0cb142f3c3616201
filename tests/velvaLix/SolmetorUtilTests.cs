/*
 * Builds tiny RawImages whose converted bytes can be worked out by hand and compares them byte for
 * byte. The tests cover mono depth reduction, Bayer demosaicing to colour and gray under both
 * filters, channel swaps and UYVY decoding. Image and Repeat keep the inputs and the expected
 * outputs short.
 */
using velvaLix;
using Xunit;

namespace Program.Tests.velvaLix
{
    /// <summary>SolmetorUtil's conversions (through the SDK's buffer converter) on images with known pixels.</summary>
    public class SolmetorUtilTests
    {
        /// <summary>
        /// The size is the data length, and the step is that length divided evenly over the rows: 8
        /// bytes at height 2 give a step of 4. Width and channels are passed as given.
        /// </summary>
        private static RawImage Image(string format, int width, int height, int channels, params byte[] data) =>
            new RawImage(data, width, height, channels, data.Length, data.Length / height, format);

        // Four pixels of 1023/512/4/256 (10-bit) or 4095/2048/16/1024 (12-bit) become 255/128/1/64.
        [Theory]
        [InlineData("Mono10", new byte[] { 0xFF, 0x03, 0x00, 0x02, 0x04, 0x00, 0x00, 0x01 })]
        [InlineData("Mono12", new byte[] { 0xFF, 0x0F, 0x00, 0x08, 0x10, 0x00, 0x00, 0x04 })]
        [InlineData("Mono10Packed", new byte[] { 0xFF, 0x03, 0x80, 0x01, 0x00, 0x40 })]
        [InlineData("Mono12Packed", new byte[] { 0xFF, 0x0F, 0x80, 0x01, 0x00, 0x40 })]
        public void MonoToGray8KeepsTheTopEightBits(string format, byte[] data)
        {
            // The packed formats hold two pixels in three bytes, so the same four pixels take six
            // bytes instead of eight. Either way the result has one byte per pixel, hence a step
            // of 2 for width 2.
            var gray = SolmetorUtil.MonoToGray8(Image(format, 2, 2, 1, data));

            Assert.Equal(("Mono8", 2), (gray.PixelFormat, gray.Step));
            Assert.Equal(new byte[] { 255, 128, 1, 64 }, gray.RawImageData);
        }

        // One Bayer cell of R 200, G 100, B 50 in each order.
        [Theory]
        [InlineData("BayerRG8", new byte[] { 200, 100, 100, 50 })]
        [InlineData("BayerBG8", new byte[] { 50, 100, 100, 200 })]
        [InlineData("BayerGR8", new byte[] { 100, 200, 50, 100 })]
        [InlineData("BayerGB8", new byte[] { 100, 50, 200, 100 })]
        [InlineData("BayerRG10", new byte[] { 0x20, 0x03, 0x90, 0x01, 0x90, 0x01, 0xC8, 0x00 })]
        public void BayerConvertsToColourAndGray(string format, byte[] data)
        {
            var cell = Image(format, 2, 2, 1, data);

            // Both filters must agree here because a single 2x2 cell gives every pixel the same
            // colour.
            foreach (var filter in new[] { BayerInterpolation.FilterSimple, BayerInterpolation.Filter3X3 })
            {
                Assert.Equal(Repeat(4, 50, 100, 200), SolmetorUtil.BayerToBGR(cell, filter).RawImageData);
                Assert.Equal(Repeat(4, 200, 100, 50), SolmetorUtil.BayerToRGB(cell, filter).RawImageData);
            }
            // 124 fits the usual luma weights: 0.299 × 200 + 0.587 × 100 + 0.114 × 50 = 124.2.
            Assert.Equal(Repeat(4, 124), SolmetorUtil.BayerToGray8(cell).RawImageData);
        }

        [Fact]
        public void BilinearBayerAveragesNeighboursWhereSimpleCopiesTheCell()
        {
            // BayerRG8 4x2: the red samples are 0 and 200, greens 100, blues 50.
            var image = Image("BayerRG8", 4, 2, 1, 0, 100, 200, 100, 100, 50, 100, 50);

            // Byte 3 is the red of pixel 1, a green site. The simple filter copies its cell's red,
            // 0, while the 3x3 filter averages the reds 0 and 200 on either side to 100.
            Assert.Equal(0, SolmetorUtil.BayerToRGB(image, BayerInterpolation.FilterSimple).RawImageData[3]);
            Assert.Equal(100, SolmetorUtil.BayerToRGB(image, BayerInterpolation.Filter3X3).RawImageData[3]);
        }

        [Fact]
        public void ColourOrderAndYuvConvert()
        {
            Assert.Equal(new byte[] { 30, 20, 10 }, SolmetorUtil.RGBToBGR(Image("RGB8", 1, 1, 3, 10, 20, 30)).RawImageData);
            Assert.Equal(new byte[] { 30, 20, 10 }, SolmetorUtil.BGRToRGB(Image("BGR8", 1, 1, 3, 10, 20, 30)).RawImageData);

            // UYVY with neutral chroma: grey pixels of the two luma values.
            var yuv = Image("YUV422Packed", 2, 1, 2, 128, 100, 128, 50);
            // The output has three bytes per pixel, so two pixels give six, and grey reads the
            // same in RGB and BGR order.
            Assert.Equal(new byte[] { 100, 100, 100, 50, 50, 50 }, SolmetorUtil.YUV422PackedToRGB(yuv).RawImageData);
            Assert.Equal(new byte[] { 100, 100, 100, 50, 50, 50 }, SolmetorUtil.YUV422PackedToBGR(yuv).RawImageData);
        }

        private static byte[] Repeat(int count, params byte[] pixel)
        {
            // The output holds count copies of the pixel: Repeat(4, 50, 100, 200) is 12 bytes, the
            // BGR of four pixels.
            var data = new byte[count * pixel.Length];
            for (int i = 0; i < data.Length; i++)
                data[i] = pixel[i % pixel.Length];
            return data;
        }
    }
}
