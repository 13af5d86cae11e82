/*
 * Drives the command-line program through TestBatch over four calibration samples and one sample,
 * then checks the data set returned by batch.Saved(). Prepare builds the batch and returns its
 * exit code, and Levels and Peak read rows for sample id 5 (S, the last imported) or another
 * sample. Each test runs further commands on the same batch, so later assertions see every earlier
 * command.
 */
using System.Linq;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Xunit;

namespace QuantAppCmd.Tests
{
    public class CalibrationTests
    {
        /// <summary>
        /// Area of a one-unit response, made by height 1000 in AddSample; responses divided by it
        /// give 1, 2, 2, 4 for C1 to C4 and 3 for S.
        /// </summary>
        private const double UnitArea = 1000 * 0.05 * 2.5066282746310002;

        /// <summary>
        /// Calibration samples C1 (L1), C2 and C3 (L2), C4 (L3) with responses 1, 2, 2, 4 units and
        /// sample S with 3; compounds 0 and 1 alike; levels from the cal samples, compound 0's
        /// replicates merged, the level file read and the method applied.
        /// </summary>
        private static int Prepare(TestBatch batch, string levelFile)
        {
            batch.AddSample("C1.d", "Calibration", "L1", "2026-01-01T10:00:00", 1.0, 1000);
            batch.AddSample("C2.d", "Calibration", "L2", "2026-01-01T11:00:00", 1.0, 2000);
            batch.AddSample("C3.d", "Calibration", "L2", "2026-01-01T12:00:00", 1.0, 2000);
            batch.AddSample("C4.d", "Calibration", "L3", "2026-01-01T13:00:00", 1.0, 4000);
            batch.AddSample("S.d", "Sample", null, "2026-01-01T14:00:00", 1.0, 3000);
            batch.AddMethod("", 1.0, 1.0);
            batch.WriteFile("levels.csv", levelFile);
            // Order matters: the level file is read after QuantCleanUpCalibrationTable, so only
            // compound 0's duplicate L2 rows from C2 and C3 are merged, and compound 1 keeps both.
            // The result is 0 on success and 1 when a command fails.
            return batch.Run("QuantImportSamplesFromWorklist C1.d,C2.d,C3.d,C4.d,S.d 0", "QuantOpenAndApplyMethodFromFile m.xml",
                "QuantStartMethodEditing", "QuantCreateLevelsFromCalSamples 0", "QuantCleanUpCalibrationTable 0",
                "QuantCreateLevelsFromFile levels.csv", "QuantApplyMethodToAllSamples 0");
        }

        private static QuantitationDataSet.CalibrationRow[] Levels(BatchDataSet dataSet, short sampleId, short compoundId)
        {
            // Sorted by LevelID so the assertions can compare level names and values in order.
            return dataSet.Calibration.Current.Where(r => (short)r["SampleID"] == sampleId && r.CompoundID == compoundId).OrderBy(r => r.LevelID).ToArray();
        }

        private static QuantitationDataSet.PeakRow Peak(BatchDataSet dataSet, short sampleId, short compoundId)
        {
            return dataSet.Peak.Current.Single(r => (short)r["SampleID"] == sampleId && (short)r["CompoundID"] == compoundId);
        }

        [Fact]
        public void LevelsComeFromTheCalibrationSamplesReplicatesMergeAndTheLevelFileSetsConcentrations()
        {
            using (TestBatch batch = new TestBatch())
            {
                Assert.Equal(0, Prepare(batch, "Analyte 0,L1,1\nAnalyte 0,L2,2\nAnalyte 0,L3,4\nAnalyte 1,L2,2\nAnalyte 1,L4,8\n"));
                Assert.Contains("Create calibration levels from calibration samples", batch.Output);
                Assert.Contains("Clean up calibration table of Analyte 0", batch.Output);
                Assert.Contains("Create calibration levels from file levels.csv", batch.Output);
                BatchDataSet saved = batch.Saved();
                Assert.Equal(new[] { "L1", "L2", "L3" }, Levels(saved, 5, 0).Select(r => r.LevelName));
                Assert.Equal(new double[] { 1, 2, 4 }, Levels(saved, 5, 0).Select(r => r.LevelConcentration));
                // Compound 1 kept both L2 rows and gained L4 from the file; the file set both L2
                // rows to 2 and L4 to 8, and left L1 and L3, which it does not name, without a
                // concentration.
                Assert.Equal(new[] { "L1", "L2", "L2", "L3", "L4" }, Levels(saved, 5, 1).Select(r => r.LevelName));
                Assert.Equal(new[] { true, false, false, true, false }, Levels(saved, 5, 1).Select(r => r.IsLevelConcentrationNull()));
            }
        }

        [Theory]
        [InlineData("Analyte 0,L1,1\nNobody,L2,2\n", "unknown compound 'Nobody'")]
        [InlineData("Analyte 0,L1,1\nAnalyte 0,L2,two\n", "Line 2 of levels.csv is not")]
        public void ALevelFileWithAnUnknownCompoundOrABadNumberChangesNothing(string levelFile, string error)
        {
            using (TestBatch batch = new TestBatch())
            {
                // Even the valid first line's Analyte 0,L1 concentration is missing afterwards, so
                // one bad line keeps the whole file from being applied.
                Assert.Equal(1, Prepare(batch, levelFile));
                Assert.Contains(error, batch.Error);
                Assert.True(Levels(batch.Saved(), 5, 0).All(r => r.IsLevelConcentrationNull()));
            }
        }

        [Fact]
        public void CalibratingFitsTheLevelsAndGivesConcentrationsAndClearingEmptiesThem()
        {
            using (TestBatch batch = new TestBatch())
            {
                Assert.Equal(0, Prepare(batch, "Analyte 0,L1,1\nAnalyte 0,L2,2\nAnalyte 0,L3,4\nAnalyte 1,L1,1\nAnalyte 1,L2,2\nAnalyte 1,L3,4\n"));
                Assert.Equal(0, batch.Run("QuantCalibrate 0 null false"));
                Assert.Contains("Calibrate batch", batch.Output);
                BatchDataSet saved = batch.Saved();
                // Concentrations 1, 2, 4 against responses of 1, 2, 4 unit areas fit exactly:
                // slope UnitArea, intercept 0.
                Assert.All(saved.TargetCompound.Current, r => Assert.Equal(UnitArea, r.CurveSlope, 3));
                Assert.All(saved.TargetCompound.Current, r => Assert.Equal(0, r.CurveIntercept, 3));
                Assert.Equal(new double[] { 1, 2, 4 }, Levels(saved, 5, 0).Select(r => System.Math.Round(r.LevelResponse / UnitArea, 6)));
                // S's 3-unit response maps back to concentration 3, and C2 (sample 2) at 2 units
                // gives 2.
                Assert.Equal(3, Peak(saved, 5, 0).CalculatedConcentration, 6);
                Assert.Equal(2, Peak(saved, 2, 0).CalculatedConcentration, 6);

                // Clears compound 0 only: its slope, level responses and concentration become null
                // while compound 1 keeps its result of 3.
                Assert.Equal(0, batch.Run("QuantClearCalibration 0 0"));
                Assert.Contains("Clear calibration of {Analyte 0}", batch.Output);
                saved = batch.Saved();
                Assert.True(saved.GetCompoundRow(0, 5, 0).IsCurveSlopeNull());
                Assert.True(Levels(saved, 5, 0).All(r => r.IsLevelResponseNull()));
                Assert.True(Peak(saved, 5, 0).IsCalculatedConcentrationNull());
                Assert.Equal(3, Peak(saved, 5, 1).CalculatedConcentration, 6);

                // A null compound clears every compound, so compound 1 loses its curve too.
                Assert.Equal(0, batch.Run("QuantClearCalibration 0 null"));
                Assert.True(batch.Saved().GetCompoundRow(0, 5, 1).IsCurveSlopeNull());
                Assert.True(Peak(batch.Saved(), 5, 1).IsCalculatedConcentrationNull());
            }
        }

        [Fact]
        public void CalibratingWithAverageTakesTheMeanOfTheEarlierAndTheNewResponse()
        {
            using (TestBatch batch = new TestBatch())
            {
                Assert.Equal(0, Prepare(batch, "Analyte 0,L1,1\nAnalyte 0,L2,2\nAnalyte 0,L3,4\n"));
                // C1's compound 0 peak is zeroed, then only compound 0 is recalibrated with
                // averaging, so L1's response becomes (UnitArea + 0) / 2; compound 1's L1 stays
                // UnitArea.
                Assert.Equal(0, batch.Run("QuantCalibrate 0 null false", "QuantZeroOutPeak 0 1 0", "QuantCalibrate 0 0 true"));
                Assert.Contains("Calibrate {Analyte 0}", batch.Output);
                Assert.Equal(UnitArea / 2, Levels(batch.Saved(), 5, 0)[0].LevelResponse, 6);
                Assert.Equal(UnitArea, Levels(batch.Saved(), 5, 1)[0].LevelResponse, 6);

                Assert.Equal(0, batch.Run("QuantCalibrate 0 0 false"));
                // Without averaging, the new zero response replaces the earlier one.
                Assert.Equal(0, Levels(batch.Saved(), 5, 0)[0].LevelResponse, 6);
            }
        }

        [Fact]
        public void ASingleLevelGivesNoCurve()
        {
            using (TestBatch batch = new TestBatch())
            {
                Assert.Equal(0, Prepare(batch, "Analyte 0,L2,2\n"));
                Assert.Equal(0, batch.Run("QuantCalibrate 0 null false"));
                BatchDataSet saved = batch.Saved();
                // L2 is index 1 after L1, holding the merged 2-unit response, yet a single level
                // with a concentration gives no slope and no calculated concentration for S.
                Assert.Equal(2 * UnitArea, Levels(saved, 5, 0)[1].LevelResponse, 6);
                Assert.True(saved.GetCompoundRow(0, 5, 0).IsCurveSlopeNull());
                Assert.True(Peak(saved, 5, 0).IsCalculatedConcentrationNull());
            }
        }

        [Fact]
        public void ClearingResultsWithCalibrationRemovesPeaksAndCurves()
        {
            using (TestBatch batch = new TestBatch())
            {
                Assert.Equal(0, Prepare(batch, "Analyte 0,L1,1\nAnalyte 0,L2,2\nAnalyte 0,L3,4\n"));
                // With the calibration flag, clearing results also drops every peak row, the curve
                // and the level responses.
                Assert.Equal(0, batch.Run("QuantCalibrate 0 null false", "QuantClearResults 0 true"));
                Assert.Contains("Clear results and calibration", batch.Output);
                BatchDataSet saved = batch.Saved();
                Assert.Empty(saved.Peak.Current);
                Assert.True(saved.GetCompoundRow(0, 5, 0).IsCurveSlopeNull());
                Assert.True(Levels(saved, 5, 0).All(r => r.IsLevelResponseNull()));
            }
        }
    }
}
