/*
 * Checks PixelConverter's conversions between pixels, twips, points and inches at 300 and 96 DPI,
 * and checks that a DPI of zero converts as 300 does.
 */
using SolvoZa;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class PixelConverterTests
    {
        [Fact]
        public void ConvertsPixelsToTwipsAndBackAtTheGivenDpi()
        {
            // 300 DPI is the base: one inch of 300 pixels is 1440 twips, and 1440 twips are 300 pixels.
            PixelConverter at300 = new PixelConverter(300);
            Assert.Equal(1440, at300.ToTwips(300));
            Assert.Equal(300, at300.ToPixel(1440, PixelConverterUnit.Twips));
            Assert.Equal(1f, at300.ToInches(300), 3);

            // 96 DPI scales both ways: 96 pixels are an inch.
            PixelConverter at96 = new PixelConverter(96);
            Assert.Equal(1440, at96.ToTwips(96));
            Assert.Equal(96, at96.ToPixel(1440, PixelConverterUnit.Twips));
            // One inch is 72 points, so 96 pixels at 96 DPI give 72.
            Assert.Equal(72f, at96.ToPoint(96), 1);
            // 96 pixels at 96 DPI are one inch, which is 300 pixels at 300 DPI.
            Assert.Equal(300, at96.ToPixelNewDPI(96, 300));
        }

        [Fact]
        public void DpiOfZeroConvertsAsAt300Dpi()
        {
            PixelConverter none = new PixelConverter(0);
            Assert.Equal(1440, none.ToTwips(300));
            Assert.Equal(300, none.ToPixel(1440, PixelConverterUnit.Twips));
        }
    }
}
