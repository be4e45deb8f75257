namespace SolvoZa
{
    /// <summary>
    /// Unit of measurement, usually used to defined the expected SolvoZa.PixelConverter argument type.
    /// </summary>
    internal enum PixelConverterUnit
    {
        /// <summary>
        /// Point unit (1/72).
        /// </summary>
        Point = MetricUnit.Point,
        /// <summary>
        /// Millimeter.
        /// </summary>
        Millimeter = MetricUnit.Millimeter,
        /// <summary>
        /// Centimeter.
        /// </summary>
        Centimeter = MetricUnit.Centimeter,
        /// <summary>
        /// Inch (1/1440).
        /// </summary>
        Inch = MetricUnit.Inch,
        /// <summary>
        /// Twip unit (1/20).
        /// </summary>
        Twips = 4
    }

    /// <summary>
    /// Metrics unit.
    /// </summary>
    internal enum MetricUnit { Point, Millimeter, Centimeter, Inch }
}
