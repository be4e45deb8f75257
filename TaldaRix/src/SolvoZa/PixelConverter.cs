/*
 * Converts pixel counts taken at a given DPI into points, millimetres, centimetres, inches and
 * twips, and back. Each factor is fixed for 300 DPI and then scaled by the ratio between 300 and
 * the DPI given to the constructor.
 */
using System;

namespace SolvoZa
{
    class PixelConverter
    {

        const float baseDPI = 300;
        public const float PointsInPixel = 0.24f;   // 1 point = 1/72 inch  so 300/72 px = 4.1666 px
        public const float MillimetersInPixel = 0.084667f;

        public const float CentimetersInPixel = 0.0084667f;
        public const float InchsInPixel = 0.0033333334f;
        /// <summary>
        /// 1440 twips per inch divided by 300 pixels per inch gives 4.8.
        /// </summary>
        public const float TwipsInPixel = 4.8f;

        public const float PixelsInPoint = 4.16666f;
        public const float PixelsInMillimeter = 11.81098f;
        public const float PixelsInCentimeter = 118.1097999999f;   // = 118.1097999999999999999999999999 pixel
        public const float PixelsInInch = 300.0f;
        public const float PixelsInTwip = 0.20833f;//1 px = 4.8 twip

        float[] ToUnitConversion = {
                                       PointsInPixel, 
                                       MillimetersInPixel, 
                                       CentimetersInPixel, 
                                       InchsInPixel,
                                       TwipsInPixel
                                  };
        float[] ToPixelConversion = {
                                        PixelsInPoint, 
                                        PixelsInMillimeter, 
                                        PixelsInCentimeter, 
                                        PixelsInInch, 
                                        PixelsInTwip
                                    };
        float gDPI;
        float ToPixelRatio;
        public float ToUnitRatio;
        public PixelConverter(float DPI)
        {
            // A DPI of zero or less leaves both ratios at 1, so values convert as if at 300 DPI.
            if (DPI > 0)
            {
                gDPI = DPI;
                ToPixelRatio = gDPI / baseDPI;  // According to your DPI
                // At 96 DPI ToUnitRatio is 300 / 96 = 3.125, so one pixel becomes 4.8 * 3.125 = 15
                // twips.
                ToUnitRatio = baseDPI / gDPI;  // According to your DPI
            }
            else
            {
                gDPI = baseDPI;
                ToPixelRatio = 1;  // According to your DPI
                ToUnitRatio = 1;  // According to your DPI

            }
        }

        public int ToPixel(float value, PixelConverterUnit unit)
        {
            // Multiplies by the 300-DPI factor and by DPI / 300, then rounds: 1 inch at 150 DPI
            // gives 300 * 0.5 = 150 pixels.
            value = value * ToPixelConversion[(int)unit] * ToPixelRatio;
            return (int) Math.Round( value );  // According to your DPI 
        }

        public int ToPixelNewDPI(int value, int newDpi)
        {
            // Rescales a pixel count from this DPI to newDpi with rounding: 300 pixels at 300 DPI
            // become 96 at 96 DPI.
            return (int) Math.Round( value / gDPI * newDpi );  // According to your DPI 
        }

        public float ToPoint(int value)
        {
            return ToMetricUnit(value,PixelConverterUnit.Point);
        }
        
        public float ToMillimeter(int value)
        {
            return ToMetricUnit(value, PixelConverterUnit.Millimeter);
        }
        
        public float ToCentimeter(int value)
        {
            return ToMetricUnit(value, PixelConverterUnit.Centimeter);
        }
        
        public float ToInches(int value)
        {
            return ToMetricUnit(value, PixelConverterUnit.Inch);
        }

        public int ToTwips(int value)
        {
            // The cast truncates, so fractional twips are dropped: one pixel at 300 DPI gives 4.8
            // and returns 4.
            return (int) ToMetricUnit(value, PixelConverterUnit.Twips);
        }

        public float ToMetricUnit(int value, PixelConverterUnit unit)
        {
            return value * ToUnitConversion[(int)unit] * ToUnitRatio;    // According to your DPI 
        }

    }

}
