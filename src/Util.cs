/*
 * Holds a chromatographic peak type fixed at construction and small static helpers: StringUtil
 * joins strings and formats numbers, and PeakUtil filters a peak list to a time window.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// A chromatographic peak: its apex time, area and height.
    /// </summary>
    public interface IChromPeak
    {
        double CenterX { get; }
        double Area { get; }
        double Height { get; }
    }

    public sealed class ChromPeak : IChromPeak
    {
        public ChromPeak(double centerX, double area, double height)
        {
            CenterX = centerX;
            Area = area;
            Height = height;
        }

        public double CenterX { get; private set; }
        public double Area { get; private set; }
        public double Height { get; private set; }
    }

    public static class StringUtil
    {
        public static string Concat(string[] values, string delimiter)
        {
            return string.Join(delimiter, values);
        }

        public static string FormatValue(double value, string format)
        {
            // Uses the current UI culture, so the decimal separator follows the user's interface
            // language rather than the invariant culture.
            return value.ToString(format, CultureInfo.CurrentUICulture);
        }
    }

    public static class PeakUtil
    {
        /// <returns>The peaks whose CenterX lies between xStart and xEnd.</returns>
        public static List<IChromPeak> GetPeaksInRange(List<IChromPeak> peaks, double xStart, double xEnd)
        {
            // Both ends are inclusive and input order is kept; an xStart above xEnd gives an empty
            // list, and the input list is left unchanged.
            return peaks.Where(p => xStart <= p.CenterX && p.CenterX <= xEnd).ToList();
        }
    }
}
