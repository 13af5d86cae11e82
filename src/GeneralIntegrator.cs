using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// The "General" integrator, also the default. Its parameters string is
    /// "General;Threshold=100;AreaReject=5": the integrator first, then name=value pairs.
    /// </summary>
    public static class GeneralIntegrator
    {
        public const string Name = "General";

        private static readonly Dictionary<string, double> Defaults = new Dictionary<string, double>
        {
            { "Threshold", 0 },
            { "AreaReject", 0 },
        };

        /// <summary>
        /// Finds the peaks of a chromatogram. A peak's apex is higher than the scan before, not
        /// lower than the one after and above Threshold; its start and end are the nearest local
        /// minima each side and its baseline the line between them. Peaks under AreaReject percent
        /// of the largest area are dropped; the peak id is the index in time order.
        /// </summary>
        public static List<IChromPeak> FindPeaks(double[] x, double[] y, string parameters)
        {
            Dictionary<string, double> values = GetValues(parameters);
            List<IChromPeak> peaks = new List<IChromPeak>();
            for (int apex = 1; apex < y.Length - 1; apex++)
            {
                if (!(y[apex] > y[apex - 1] && y[apex] >= y[apex + 1] && y[apex] > values["Threshold"]))
                    continue;
                int start = apex - 1;
                while (start > 0 && y[start - 1] < y[start])
                    start--;
                int end = apex + 1;
                while (end < y.Length - 1 && y[end + 1] < y[end])
                    end++;
                peaks.Add(Integrate(x, y, start, end, x[start], y[start], x[end], y[end]));
            }
            double largest = peaks.Count == 0 ? 0 : peaks.Max(p => p.Area);
            return peaks.Where(p => p.Area >= largest * values["AreaReject"] / 100).ToList();
        }

        /// <summary>
        /// Integrates the scans between xStart and xEnd above the line from (xStart, yStart) to
        /// (xEnd, yEnd).
        /// </summary>
        public static IChromPeak ManualIntegrate(double[] x, double[] y, double xStart, double yStart, double xEnd, double yEnd)
        {
            int start = Array.FindIndex(x, v => v >= xStart);
            int end = Array.FindLastIndex(x, v => v <= xEnd);
            if (start < 0 || end < start)
                return new ChromPeak((xStart + xEnd) / 2, 0, 0);
            return Integrate(x, y, start, end, xStart, yStart, xEnd, yEnd);
        }

        private static IChromPeak Integrate(double[] x, double[] y, int start, int end, double x0, double y0, double x1, double y1)
        {
            Func<int, double> aboveBaseline = i => y[i] - (x1 == x0 ? y0 : y0 + (y1 - y0) * (x[i] - x0) / (x1 - x0));
            double area = 0;
            int apex = start;
            for (int i = start; i <= end; i++)
            {
                if (i > start)
                    area += (aboveBaseline(i) + aboveBaseline(i - 1)) / 2 * (x[i] - x[i - 1]);
                if (aboveBaseline(i) > aboveBaseline(apex))
                    apex = i;
            }
            return new ChromPeak(x[apex], area, aboveBaseline(apex));
        }

        public static bool AreParametersOfSameIntegratorType(string oldParameters, string newParameters)
        {
            return GetIntegrator(oldParameters) == GetIntegrator(newParameters);
        }

        /// <summary>
        /// The values that differ between two parameter strings, by name: { old, new }. A value a
        /// string leaves out takes the integrator's default.
        /// </summary>
        public static Dictionary<string, object[]> GetParameterDiffs(string integrator, string oldParameters, string newParameters)
        {
            Dictionary<string, double> oldValues = GetValues(oldParameters);
            Dictionary<string, double> newValues = GetValues(newParameters);
            Dictionary<string, object[]> diffs = new Dictionary<string, object[]>();
            foreach (string name in oldValues.Keys.Union(newValues.Keys))
            {
                double oldValue = oldValues.ContainsKey(name) ? oldValues[name] : 0;
                double newValue = newValues.ContainsKey(name) ? newValues[name] : 0;
                if (oldValue != newValue)
                    diffs.Add(name, new object[] { oldValue, newValue });
            }
            return diffs;
        }

        /// <returns>"name: old -> new" for each difference, joined by the list separator.</returns>
        public static string GetDiffsActionString(Dictionary<string, object[]> diffs)
        {
            return string.Join(ActionStrings.ValueListSeparator, diffs.Select(d => string.Format(CultureInfo.CurrentUICulture,
                "{0}: {1} -> {2}", d.Key, d.Value[0], d.Value[1])));
        }

        private static string GetIntegrator(string parameters)
        {
            string integrator = (parameters ?? string.Empty).Split(';')[0].Trim();
            return integrator.Length == 0 ? Name : integrator;
        }

        private static Dictionary<string, double> GetValues(string parameters)
        {
            Dictionary<string, double> values = new Dictionary<string, double>(Defaults);
            foreach (string field in (parameters ?? string.Empty).Split(';').Skip(1))
            {
                string[] pair = field.Split('=');
                if (pair.Length == 2)
                    values[pair[0].Trim()] = double.Parse(pair[1], CultureInfo.InvariantCulture);
            }
            return values;
        }
    }
}
