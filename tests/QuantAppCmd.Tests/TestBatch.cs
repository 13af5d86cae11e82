using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuantAppCmd.Tests
{
    /// <summary>
    /// A folder with a batch file, sample folders and other input, run through the program's start.
    /// </summary>
    public sealed class TestBatch : IDisposable
    {
        public TestBatch()
        {
            Folder = Path.Combine(Path.GetTempPath(), "quanttest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            BatchPath = Path.Combine(Folder, "my.batch.xml");
        }

        public string Folder { get; private set; }
        public string BatchPath { get; private set; }
        public string Output { get; private set; }
        public string Error { get; private set; }

        public string PathOf(string name)
        {
            return Path.Combine(Folder, name);
        }

        public void WriteFile(string name, string text)
        {
            File.WriteAllText(PathOf(name), text);
        }

        /// <summary>
        /// A sample folder; scans hold Gaussian peaks (rt, height) of m/z 100 with 50 % of them at
        /// m/z 120, on scans every 0.01 minute from 0 to 4.
        /// </summary>
        public string AddSample(string name, string type, string level, string acquired, params double[] peaks)
        {
            string folder = PathOf(name);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "sample_info.txt"), "SampleName=" + name + "\nSampleType=" + type
                + (level == null ? "" : "\nLevel=" + level) + "\nAcqDateTime=" + acquired + "\n");
            File.WriteAllLines(Path.Combine(folder, "scans.txt"), Enumerable.Range(0, 401).Select(i =>
            {
                double rt = i / 100.0, signal = 0;
                for (int p = 0; p < peaks.Length; p += 2)
                    signal += peaks[p + 1] * Math.Exp(-Math.Pow(rt - peaks[p], 2) / (2 * 0.05 * 0.05));
                return string.Format(CultureInfo.InvariantCulture, "{0} 100:{1} 120:{2} 150:1", rt, signal, signal / 2);
            }));
            return folder;
        }

        /// <summary>
        /// A method file m.xml with compound i "Analyte i" (m/z 100 at the i-th retention time, the
        /// General integrator and the extra elements) and its qualifier 0 (m/z 120).
        /// </summary>
        public string AddMethod(string extra, params double[] retentionTimes)
        {
            string ids = "<BatchID>-1</BatchID><SampleID>-1</SampleID><CompoundID>{0}</CompoundID>";
            WriteFile("m.xml", "<QuantitationDataSet>" + string.Concat(retentionTimes.Select((rt, i) => string.Format(CultureInfo.InvariantCulture,
                "<TargetCompound>" + ids + "<CompoundName>Analyte {0}</CompoundName><MZ>100</MZ><RetentionTime>{1}</RetentionTime>"
                + "<Integrator>General</Integrator>{2}</TargetCompound><TargetQualifier>" + ids + "<QualifierID>0</QualifierID>"
                + "<Transition>120</Transition><MZ>120</MZ><RelativeResponse>50</RelativeResponse></TargetQualifier>", i, rt, extra)))
                + "</QuantitationDataSet>");
            return PathOf("m.xml");
        }

        /// <summary>
        /// Runs the program on the batch file with the command lines; returns its exit code.
        /// </summary>
        public int Run(params string[] commands)
        {
            StringWriter output = new StringWriter(), error = new StringWriter();
            string current = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(Folder);
            try
            {
                int exitCode = Program.Run(BatchPath, new StringReader(string.Join("\n", commands)), output, error);
                Output = output.ToString();
                Error = error.ToString();
                return exitCode;
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
            }
        }

        /// <summary>
        /// The batch file as saved.
        /// </summary>
        public BatchDataSet Saved()
        {
            BatchDataSet dataSet = new BatchDataSet(new MethodDataSet());
            dataSet.ReadXml(BatchPath);
            return dataSet;
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
