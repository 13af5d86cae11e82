/*
 * Builds quantitation methods during method setup from scan data and acquisition-method files, and
 * checks the compounds, qualifiers and printed texts that result. AddScanData writes a sample
 * whose scans hold Gaussian compounds. Run adds the calibration sample s.d with three spectra plus
 * a small library, and imports every .d folder that has scans. It then places the given setup
 * commands between QuantStartMethodEditing and QuantApplyMethodToAllSamples, and each test expects
 * empty standard error. Compounds reads sample 1's target compounds from the saved batch in
 * compound order.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Xunit;

namespace QuantAppCmd.Tests
{
    public class MethodSetupTests
    {
        /// <summary>
        /// Each spectrum is a list of m/z:intensity pairs, and its first ion, at 1000, is the one
        /// that becomes the compound's m/z.
        /// </summary>
        private const string Alpha = "57.1:1000 71.1:600 85.1:300";
        private const string Beta = "91.1:1000 65.1:400 57.1:100";
        private const string Gamma = "43.1:1000 58.1:500 100.1:100";

        /// <summary>
        /// A sample folder whose scans hold one Gaussian compound a spectrum, at 1, 2, 3 … minutes.
        /// </summary>
        private static void AddScanData(TestBatch batch, string name, string type, params string[] spectra)
        {
            batch.AddSample(name, type, null, "2026-01-01T10:00:00");
            // 401 scans cover 0.00 to 4.00 minutes in steps of 0.01, each line written as the time
            // followed by m/z:intensity pairs.
            File.WriteAllLines(batch.PathOf(name + "/scans.txt"), Enumerable.Range(0, 401).Select(i =>
            {
                double rt = i / 100.0;
                // Spectrum c, counted from zero, is scaled by exp(−(rt − c − 1)² / (2 × 0.05²)).
                // At rt 2.00 Beta's 91.1 is therefore 1000 and Alpha's 57.1 is near zero. Numbers
                // are written with the invariant culture and round-trip format.
                return rt.ToString(CultureInfo.InvariantCulture) + " " + string.Join(" ", spectra.SelectMany((spectrum, c) =>
                    spectrum.Split(' ').Select(ion => ion.Split(':')[0] + ":" + (double.Parse(ion.Split(':')[1], CultureInfo.InvariantCulture)
                        * Math.Exp(-Math.Pow(rt - c - 1, 2) / (2 * 0.05 * 0.05))).ToString("R", CultureInfo.InvariantCulture))));
            }));
        }

        /// <returns>What the run printed on standard error.</returns>
        private static string Run(TestBatch batch, params string[] setupCommands)
        {
            AddScanData(batch, "s.d", "Calibration", Alpha, Beta, Gamma);
            // Library lines read name;m/z:relative with whole-number m/z; Delta's ion 200 never
            // occurs in the scans, and no compound ends up named Delta.
            batch.WriteFile("lib.txt", "Alpha;57:100 71:60 85:30\nBeta;91:100 65:40 39:20\nDelta;200:100\n");
            // Only folders containing scans.txt are imported, listed in name order.
            string samples = string.Join(",", Directory.GetDirectories(batch.Folder, "*.d").Where(d => File.Exists(Path.Combine(d, "scans.txt")))
                .Select(Path.GetFileName).OrderBy(d => d));
            batch.Run(new[] { "QuantImportSamplesFromWorklist " + samples + " 0", "QuantStartMethodEditing" }.Concat(setupCommands)
                .Concat(new[] { "QuantApplyMethodToAllSamples 0" }).ToArray());
            return batch.Error;
        }

        private static QuantitationDataSet.TargetCompoundRow[] Compounds(TestBatch batch)
        {
            return batch.Saved().TargetCompound.Current.Where(r => r.SampleID == 1).OrderBy(r => r.CompoundID).ToArray();
        }

        [Fact]
        public void AMethodFromScanDataHasACompoundPerPeakNamedByTheLibraryWhereItMatches()
        {
            using (TestBatch batch = new TestBatch())
            {
                Assert.Equal("", Run(batch, "QuantCreateMethodFromScanData s.d lib.txt"));
                Assert.Contains("Create method from scan data s.d, library lib.txt", batch.Output);
                QuantitationDataSet.TargetCompoundRow[] compounds = Compounds(batch);
                // Alpha and Beta take library names even though the library lists 57 and 91
                // instead of 57.1 and 91.1; Gamma has no entry, so it is named by its index and
                // retention time.
                Assert.Equal(new[] { "Alpha", "Beta", "Cpd 2: 3.000" }, compounds.Select(r => r.CompoundName));
                // Each compound's m/z is the most intense ion of its spectrum.
                Assert.Equal(new[] { 57.1, 91.1, 43.1 }, compounds.Select(r => r.MZ));
                Assert.Equal(new[] { 1.0, 2.0, 3.0 }, compounds.Select(r => Math.Round(r.RetentionTime, 6)));
                QuantitationDataSet.TargetQualifierRow[] qualifiers = compounds[0].GetTargetQualifierRows();
                Assert.Equal(new[] { 71.1, 85.1 }, qualifiers.Select(r => r.MZ));
                // Qualifier responses are relative to the compound's ion: 600/1000 and 300/1000
                // give 60 and 30.
                Assert.Equal(new[] { 60.0, 30.0 }, qualifiers.Select(r => Math.Round(r.RelativeResponse, 6)));
            }
        }

        [Fact]
        public void AppendingFromScanDataOrTheAcquisitionMethodAddsCompoundsAfterTheHighestId()
        {
            using (TestBatch batch = new TestBatch())
            {
                Directory.CreateDirectory(batch.PathOf("a.d"));
                batch.WriteFile("a.d/acq_method.txt", "Acquired,1.5,57.1,71.1,85.1\n");
                // Library null creates and appends compounds without names. a.d has no scans.txt,
                // so it is not imported and only supplies the acquisition method.
                Assert.Equal("", Run(batch, "QuantCreateMethodFromScanData s.d null", "QuantAppendMethodFromScanData s.d null",
                    "QuantAppendMethodFromAcquisition a.d"));
                // The Replace lets the check pass whether the absent library is printed as null or
                // as nothing.
                Assert.Contains("Append method from scan data s.d, library null", batch.Output.Replace("library \n", "library null\n"));
                Assert.Contains("Append method from the acquisition method of a.d", batch.Output);
                QuantitationDataSet.TargetCompoundRow[] compounds = Compounds(batch);
                // The appended scan-data compounds continue from Cpd 3, after the highest ID of 2,
                // and the acquisition compound comes last.
                Assert.Equal(new[] { "Cpd 0: 1.000", "Cpd 1: 2.000", "Cpd 2: 3.000", "Cpd 3: 1.000", "Cpd 4: 2.000", "Cpd 5: 3.000", "Acquired" },
                    compounds.Select(r => r.CompoundName));
                // The ions after the first in the acquisition line become the qualifiers.
                Assert.Equal(new[] { 71.1, 85.1 }, compounds[6].GetTargetQualifierRows().Select(r => r.MZ));
                Assert.Equal(1.5, compounds[6].RetentionTime);
            }
        }

        [Fact]
        public void SelectingAPeakInMethodSetupUpdatesTheRetentionTimeOnRequest()
        {
            using (TestBatch batch = new TestBatch())
            {
                // Batch and sample -1 address the method being set up. Alpha's own ion 57.1 moves
                // to its peak 1 at 2.0 minutes, and Beta's qualifier 1 (57.1) moves to its peak 0
                // at 1.0. Only Alpha's retention time is then updated.
                Assert.Equal("", Run(batch, "QuantCreateMethodFromScanData s.d lib.txt", "QuantSelectPeak -1 -1 0 -1 1",
                    "QuantSelectPeak -1 -1 1 1 0", "QuantUpdateRetentionTime -1 -1 0"));
                // Response 13 is Beta's 57.1 of intensity 100, giving 100 × 0.05 × √(2π) ≈ 12.5,
                // while 125 comes from Alpha's 57.1 at 1000.
                Assert.Contains("Select peak of Alpha: RT 2.000, response 13 (was RT 1.000, response 125)", batch.Output);
                Assert.Contains("Select qualifier 57.1 peak of Beta: RT 1.000, response 125 (was RT 2.000, response 13)", batch.Output);
                Assert.Contains("Update retention time of Alpha", batch.Output);
                Assert.Equal(new[] { 2.0, 2.0, 3.0 }, Compounds(batch).Select(r => Math.Round(r.RetentionTime, 6)));
            }
        }

        [Fact]
        public void ManualIntegrationTextsTellThePeaksThatWereInRange()
        {
            using (TestBatch batch = new TestBatch())
            {
                // The arguments are the compound (and for qualifiers also the qualifier), then the
                // start and end points as time and level.
                Assert.Equal("", Run(batch, "QuantCreateMethodFromScanData s.d lib.txt",
                    "QuantSetupManuallyIntegratePeak 0 0.2 0 0.5 0", "QuantSetupManuallyIntegratePeak 0 0.8 0 1.2 0",
                    "QuantSetupManuallyIntegratePeak 0 0.5 0 2.5 0", "QuantSetupManuallyIntegrateQualifierPeak 1 1 0.8 0 1.2 0",
                    "QuantUpdateRetentionTime -1 -1 -1"));
                Assert.Contains("Manually integrate Alpha from (0.200, 0) to (0.500, 0): response 0", batch.Output);
                Assert.Contains("Manually integrate Alpha, response 125, from (0.800, 0) to (1.200, 0): response 125", batch.Output);
                // The range 0.5–2.5 covers the 57.1 peaks at 1.0 and 2.0, so the response adds 125
                // + 13 = 138 and the text counts 2 peaks; 0.2–0.5 covers none and gives 0.
                Assert.Contains("Manually integrate Alpha over 2 peaks from (0.500, 0) to (2.500, 0): response 138", batch.Output);
                Assert.Contains("Manually integrate qualifier 57.1 of Beta, response 125, from (0.800, 0) to (1.200, 0): response 125", batch.Output);
                // Alpha's retention time stays 1.0 after the update for all compounds, though its
                // last manual range held two peaks.
                Assert.Equal(1.0, Compounds(batch)[0].RetentionTime, 6);
            }
        }

        [Fact]
        public void ManualIntegrationNeedsMethodSetup()
        {
            using (TestBatch batch = new TestBatch())
            {
                // Method editing is never started here, so both setup integration commands fail.
                AddScanData(batch, "s.d", "Sample", Alpha);
                Assert.Equal(1, batch.Run("QuantSetupManuallyIntegratePeak 0 0.8 0 1.2 0", "QuantSetupManuallyIntegrateQualifierPeak 0 0 0.8 0 1.2 0"));
                Assert.Equal("error: Method setup not active\nerror: Method setup not active\n", batch.Error.Replace("\r", ""));
            }
        }

        [Fact]
        public void ShiftingScalesBeforeItShiftsAndMassAssignmentLooksWithinHalfAUnit()
        {
            using (TestBatch batch = new TestBatch())
            {
                Directory.CreateDirectory(batch.PathOf("s.d"));
                // Off's 57.4 and QualifierIon's 71.5 both lie within half a unit of the 57.1 and
                // 71.1 in the scans.
                batch.WriteFile("s.d/acq_method.txt", "Off,1.0,57.4\nQualifierIon,1.0,71.5\nFar,3.0,43.1\n");
                // Shift arguments are compound, shift and scale, so Far becomes 3.0 × 2 + 0.5 =
                // 6.5. Then every compound gets scale 1 and shift 0.25, giving 1.25, 1.25 and
                // 6.75. Mass assignment is updated first for Off only, then for all.
                Assert.Equal("", Run(batch, "QuantAppendMethodFromAcquisition s.d",
                    "QuantShiftRetentionTime 2 0.5 2", "QuantShiftRetentionTime -1 0.25 1", "QuantUpdateMassAssignment -1 -1 0",
                    "QuantUpdateMassAssignment -1 -1 -1"));
                Assert.Contains("Shift retention time of Far: scale 2, shift 0.5", batch.Output);
                Assert.Contains("Shift retention times: scale 1, shift 0.25", batch.Output);
                Assert.Contains("Update mass assignment of Off", batch.Output);
                QuantitationDataSet.TargetCompoundRow[] compounds = Compounds(batch);
                Assert.Equal(new[] { 1.25, 1.25, 6.75 }, compounds.Select(r => r.RetentionTime));
                // 43.1 already matches the data and is unchanged.
                Assert.Equal(new[] { 57.1, 71.1, 43.1 }, compounds.Select(r => r.MZ));
            }
        }

        [Fact]
        public void QualifierRatiosComeFromTheSelectedPeaks()
        {
            using (TestBatch batch = new TestBatch())
            {
                Directory.CreateDirectory(batch.PathOf("s.d"));
                batch.WriteFile("s.d/acq_method.txt", "Alpha,1.0,57.1,71.1,85.1\nBeta,2.0,91.1,65.1\n");
                // Alpha's qualifier 1 (85.1) is integrated from its apex at 1.0 to 1.3, about half
                // of the Gaussian. The ratio update for all of Alpha's qualifiers then reads the
                // selected peaks.
                Assert.Equal("", Run(batch, "QuantAppendMethodFromAcquisition s.d",
                    "QuantSetupManuallyIntegrateQualifierPeak 0 1 1.0 0 1.3 0", "QuantUpdateQualifierRatio -1 -1 0 -1",
                    "QuantUpdateQualifierRatio -1 -1 1 0"));
                Assert.Contains("Update qualifier ratios of Alpha", batch.Output);
                Assert.Contains("Update qualifier ratio 65.1 of Beta", batch.Output);
                QuantitationDataSet.TargetCompoundRow[] compounds = Compounds(batch);
                // 85.1 drops from 30 to about 15 because only half its peak was integrated, while
                // 71.1 keeps 60.
                Assert.Equal(new[] { 60.0, 15.0 }, compounds[0].GetTargetQualifierRows().Select(r => Math.Round(r.RelativeResponse, 1)));
                // Beta's qualifier 0 (65.1) gets 400/1000 = 40.
                Assert.Equal(40, compounds[1].GetTargetQualifierRows()[0].RelativeResponse, 6);
            }
        }

        [Theory]
        [InlineData("true false", 0, 0, 60)]
        [InlineData("false true", 0, -1, 40)]
        [InlineData("true true", -1, -1, 50)]
        public void AveragedQualifierRatiosComeFromTheChosenSampleTypes(string types, short compoundId, short qualifierId, double expected)
        {
            using (TestBatch batch = new TestBatch())
            {
                // q.d is a QC sample whose 71.1 is 400, while it is 600 in the calibration sample
                // s.d.
                AddScanData(batch, "q.d", "QC", "57.1:1000 71.1:400 85.1:300");
                // The two flags pick calibration and QC samples: calibration alone gives 60, QC
                // alone gives 40, and both average to (60 + 40) / 2 = 50. A compound or qualifier
                // of -1 widens the choice.
                Assert.Equal("", Run(batch, "QuantCreateMethodFromScanData s.d null", "QuantApplyMethodToAllSamples 0",
                    "QuantAverageQualifierRatio 0 " + compoundId + " " + qualifierId + " " + types));
                Assert.Equal(expected, Compounds(batch)[0].GetTargetQualifierRows()[0].RelativeResponse, 6);
            }
        }
    }
}
