// Stand-in for the library search engine (not the real engine): reads a library file with one
// entry a line, "name;mz:abundance mz:abundance ...", and scores a spectrum against each entry by
// the cosine of their abundance vectors on unit m/z bins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Agilent.MassSpectrometry.DataAnalysis
{
    public sealed class LibrarySearch
    {
        private readonly List<Tuple<string, Dictionary<int, double>>> entries = new List<Tuple<string, Dictionary<int, double>>>();

        public LibrarySearch(string libraryPath)
        {
            foreach (string line in File.ReadAllLines(libraryPath))
            {
                int separator = line.IndexOf(';');
                if (separator < 0)
                    continue;
                string[] pairs = line.Substring(separator + 1).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                entries.Add(Tuple.Create(line.Substring(0, separator).Trim(), Bin(
                    pairs.Select(p => double.Parse(p.Split(':')[0], CultureInfo.InvariantCulture)).ToArray(),
                    pairs.Select(p => double.Parse(p.Split(':')[1], CultureInfo.InvariantCulture)).ToArray())));
            }
        }

        /// <returns>The name of the best entry scoring at least 0.5, else null.</returns>
        public string Search(double[] mz, double[] abundances)
        {
            Dictionary<int, double> spectrum = Bin(mz, abundances);
            string best = null;
            double bestScore = 0.5;
            foreach (var entry in entries)
            {
                double score = Cosine(spectrum, entry.Item2);
                if (score >= bestScore)
                {
                    best = entry.Item1;
                    bestScore = score;
                }
            }
            return best;
        }

        private static Dictionary<int, double> Bin(double[] mz, double[] abundances)
        {
            Dictionary<int, double> bins = new Dictionary<int, double>();
            for (int i = 0; i < mz.Length; i++)
            {
                int bin = (int)Math.Round(mz[i]);
                bins[bin] = (bins.ContainsKey(bin) ? bins[bin] : 0) + abundances[i];
            }
            return bins;
        }

        private static double Cosine(Dictionary<int, double> a, Dictionary<int, double> b)
        {
            double dot = a.Where(p => b.ContainsKey(p.Key)).Sum(p => p.Value * b[p.Key]);
            double norm = Math.Sqrt(a.Values.Sum(v => v * v)) * Math.Sqrt(b.Values.Sum(v => v * v));
            return norm == 0 ? 0 : dot / norm;
        }
    }
}
