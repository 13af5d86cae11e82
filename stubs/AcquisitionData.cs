// Stand-in for the instrument's data-access library (not the real library): reads a sample folder
// NAME.d in a plain text layout, with only the members the project calls.
//   sample_info.txt  key=value lines (SampleName, SampleType, Level, AcqDateTime in ISO 8601)
//   scans.txt        one scan a line: "rt mz:abundance mz:abundance ..." (rt in minutes)
//   acq_method.txt   one compound a line: "name,rt,quantMz[,qualifierMz...]"
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Agilent.MassSpectrometry.DataAnalysis
{
    public sealed class AcquisitionData
    {
        private readonly string folder;
        private double[] scanTimes;
        private double[][] scanMz;
        private double[][] scanAbundances;

        private AcquisitionData(string folder)
        {
            if (!Directory.Exists(folder))
                throw new DirectoryNotFoundException("Sample folder not found: " + folder);
            this.folder = folder;
        }

        public static AcquisitionData Open(string folder)
        {
            return new AcquisitionData(folder);
        }

        /// <summary>
        /// The key=value pairs of sample_info.txt (empty when the file is missing).
        /// </summary>
        public Dictionary<string, string> ReadSampleInfo()
        {
            Dictionary<string, string> info = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string path = Path.Combine(folder, "sample_info.txt");
            if (File.Exists(path))
                foreach (string line in File.ReadAllLines(path))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                        info[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            return info;
        }

        /// <summary>
        /// The compounds of acq_method.txt: name, retention time, quantifier m/z and qualifier m/z values.
        /// </summary>
        public List<Tuple<string, double, double, double[]>> ReadAcquisitionMethod()
        {
            var compounds = new List<Tuple<string, double, double, double[]>>();
            foreach (string line in File.ReadAllLines(Path.Combine(folder, "acq_method.txt")))
            {
                if (line.Trim().Length == 0)
                    continue;
                string[] fields = line.Split(',');
                double[] numbers = fields.Skip(1).Select(f => double.Parse(f, CultureInfo.InvariantCulture)).ToArray();
                compounds.Add(Tuple.Create(fields[0].Trim(), numbers[0], numbers[1], numbers.Skip(2).ToArray()));
            }
            return compounds;
        }

        /// <summary>
        /// The scan times in minutes.
        /// </summary>
        public double[] ScanTimes
        {
            get
            {
                LoadScans();
                return scanTimes;
            }
        }

        /// <summary>
        /// Per scan, the sum of abundances within ±0.5 of mz; mz of 0 or less gives the total ion
        /// chromatogram.
        /// </summary>
        public double[] GetChromatogram(double mz)
        {
            LoadScans();
            double[] signal = new double[scanTimes.Length];
            for (int i = 0; i < signal.Length; i++)
                for (int j = 0; j < scanMz[i].Length; j++)
                    if (mz <= 0 || Math.Abs(scanMz[i][j] - mz) <= 0.5)
                        signal[i] += scanAbundances[i][j];
            return signal;
        }

        /// <summary>
        /// The spectrum of the scan nearest the retention time.
        /// </summary>
        public void GetSpectrum(double retentionTime, out double[] mz, out double[] abundances)
        {
            LoadScans();
            int nearest = 0;
            for (int i = 1; i < scanTimes.Length; i++)
                if (Math.Abs(scanTimes[i] - retentionTime) < Math.Abs(scanTimes[nearest] - retentionTime))
                    nearest = i;
            mz = scanMz[nearest];
            abundances = scanAbundances[nearest];
        }

        private void LoadScans()
        {
            if (scanTimes != null)
                return;
            List<double> times = new List<double>();
            List<double[]> mzs = new List<double[]>();
            List<double[]> abundances = new List<double[]>();
            foreach (string line in File.ReadAllLines(Path.Combine(folder, "scans.txt")))
            {
                string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 0)
                    continue;
                times.Add(double.Parse(fields[0], CultureInfo.InvariantCulture));
                string[][] pairs = fields.Skip(1).Select(f => f.Split(':')).ToArray();
                mzs.Add(pairs.Select(p => double.Parse(p[0], CultureInfo.InvariantCulture)).ToArray());
                abundances.Add(pairs.Select(p => double.Parse(p[1], CultureInfo.InvariantCulture)).ToArray());
            }
            scanTimes = times.ToArray();
            scanMz = mzs.ToArray();
            scanAbundances = abundances.ToArray();
        }
    }
}
