/*
 * Runs the command-line quantitation program end to end on small batches and checks the saved
 * results. It covers automatic integration, manual peak selection, zeroing and clearing, applying
 * a method, peak finding, retention-time matching, height-based quantitation and skipping other
 * sample types. Most tests create a TestBatch and call Prepare to import two samples and apply a
 * method. They then send further commands through Run and read the saved data set back with Saved.
 * Run returns 0 when its commands succeed and 1 when one fails, and Output and Error hold the
 * printed text. Peak and Qualifier look up a single result row so the assertions stay short.
 */
using System.IO;
using System.Linq;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Xunit;

namespace QuantAppCmd.Tests
{
    public class IntegrationTests
    {
        /// <summary>
        /// Samples A.d and B.d with peaks of height 10000 at 1.0 and 2000 at 2.0 minutes, the
        /// method applied.
        /// </summary>
        private static void Prepare(TestBatch batch, string extra, params double[] retentionTimes)
        {
            // The area asserts below show both peaks are Gaussians of width 0.05 minutes, so an
            // area is height × 0.05 × √(2π): 10000 gives 1253.314 and 2000 gives about 250.7.
            batch.AddSample("A.d", "Sample", null, "2026-01-01T10:00:00", 1.0, 10000, 2.0, 2000);
            batch.AddSample("B.d", "Sample", null, "2026-01-01T11:00:00", 1.0, 10000, 2.0, 2000);
            batch.AddMethod(extra, retentionTimes);
            // A.d is acquired an hour before B.d, so it becomes sample 1 and B.d sample 2; Peak
            // and Qualifier look rows up by those IDs.
            Assert.Equal(0, batch.Run("QuantImportSamplesFromWorklist A.d,B.d 0", "QuantOpenAndApplyMethodFromFile m.xml"));
        }

        /// <summary>
        /// Returns null when the sample has no peak for that compound, which lets tests check that
        /// a peak was removed or never found; more than one match throws.
        /// </summary>
        private static QuantitationDataSet.PeakRow Peak(BatchDataSet dataSet, short sampleId, short compoundId = 0)
        {
            return dataSet.Peak.Current.SingleOrDefault(r => (short)r["SampleID"] == sampleId && (short)r["CompoundID"] == compoundId);
        }

        /// <summary>
        /// Matches on the sample alone, so it needs at most one qualifier row per sample, as the
        /// one-qualifier method of Prepare gives.
        /// </summary>
        private static QuantitationDataSet.PeakQualifierRow Qualifier(BatchDataSet dataSet, short sampleId)
        {
            return dataSet.PeakQualifier.Current.SingleOrDefault(r => (short)r["SampleID"] == sampleId);
        }

        [Fact]
        public void IntegratingTheBatchASampleOrACompoundFindsThePeakNearestTheRetentionTime()
        {
            using (TestBatch batch = new TestBatch())
            {
                Prepare(batch, "", 1.0);
                // The arguments are batch, sample and compound, where -1 stands for all, so this
                // integrates every compound of every sample.
                Assert.Equal(0, batch.Run("QuantIntegrate 0 -1 -1"));
                Assert.Contains("Integrate batch", batch.Output);
                BatchDataSet saved = batch.Saved();
                foreach (short sampleId in new short[] { 1, 2 })
                {
                    Assert.Equal(1.0, Peak(saved, sampleId).RetentionTime, 6);
                    Assert.Equal(10000 * 0.05 * System.Math.Sqrt(2 * System.Math.PI), Peak(saved, sampleId).Area, 3);
                    Assert.Equal(10000, Peak(saved, sampleId).Height, 3);
                    // A ratio of 50 means the qualifier responds half as strongly as the compound,
                    // as the printed responses 627 and 1253 in the next test show.
                    Assert.Equal(50, Qualifier(saved, sampleId).QualifierResponseRatio, 6);
                }

                // Results are cleared first so the per-sample run can be seen: only B.d, sample 2,
                // gets its peak back, and A.d only after the per-compound run below.
                Assert.Equal(0, batch.Run("QuantClearResults 0 false", "QuantIntegrate 0 2 -1"));
                Assert.Contains("Integrate B.d", batch.Output);
                Assert.Null(Peak(batch.Saved(), 1));
                Assert.NotNull(Peak(batch.Saved(), 2));
                Assert.Equal(0, batch.Run("QuantIntegrate 0 1 0"));
                Assert.Contains("Integrate Analyte 0 in A.d", batch.Output);
                Assert.NotNull(Peak(batch.Saved(), 1));
            }
        }

        [Fact]
        public void SelectingAPeakKeepsItThroughIntegrationAndTheTextShowsOldAndNewResults()
        {
            using (TestBatch batch = new TestBatch())
            {
                Prepare(batch, "", 1.0);
                // QuantSelectPeak takes batch, sample, compound, qualifier (-1 for the compound's
                // own ion) and a zero-based peak index, so index 1 is the peak at 2.0 minutes; the
                // second QuantIntegrate shows the choice survives automatic integration.
                Assert.Equal(0, batch.Run("QuantIntegrate 0 -1 -1", "QuantSelectPeak 0 1 0 -1 1", "QuantIntegrate 0 -1 -1"));
                // Response 251 is 2000 × 0.05 × √(2π) ≈ 250.7, and 1253 is the area of the 10000
                // peak.
                Assert.Contains("Select peak of Analyte 0 in A.d: RT 2.000, response 251 (was RT 1.000, response 1253)", batch.Output);
                BatchDataSet saved = batch.Saved();
                Assert.Equal(2.0, Peak(saved, 1).RetentionTime, 6);
                Assert.True(Peak(saved, 1).ManuallyIntegrated);
                // The qualifier follows the selected compound peak to 2.0 minutes, while sample 2
                // keeps its automatic peak at 1.0.
                Assert.Equal(2.0, Qualifier(saved, 1).RetentionTime, 6);
                Assert.Equal(1.0, Peak(saved, 2).RetentionTime, 6);

                Assert.Equal(0, batch.Run("QuantSelectPeak 0 1 0 0 0"));
                // Qualifier 0 is the ion 120; choosing its peak 0 moves it back to 1.0 minutes,
                // where its response 627 is half of 1253.
                Assert.Contains("Select qualifier 120 peak of Analyte 0 in A.d: RT 1.000, response 627 (was RT 2.000, response 125)", batch.Output);
                Assert.True(Qualifier(batch.Saved(), 1).ManuallyIntegrated);

                // A peak index past the peaks found fails the command, so Run returns 1 and the
                // message goes to Error.
                Assert.Equal(1, batch.Run("QuantSelectPeak 0 1 0 -1 7"));
                Assert.StartsWith("error: Failed to perform manual peak selection.: No peak 7", batch.Error);
            }
        }

        [Fact]
        public void AZeroedOrSelectedPeakIsIntegratedAutomaticallyAgainWhenItsManualIntegrationIsCleared()
        {
            using (TestBatch batch = new TestBatch())
            {
                Prepare(batch, "", 1.0);
                // The compound of sample 2 is zeroed and its qualifier moved to peak 1, so that
                // clearing can then be checked on both.
                Assert.Equal(0, batch.Run("QuantIntegrate 0 -1 -1", "QuantZeroOutPeak 0 2 0", "QuantSelectPeak 0 2 0 0 1"));
                Assert.Contains("Zero out peak of Analyte 0 in B.d", batch.Output);
                BatchDataSet saved = batch.Saved();
                Assert.Equal(0, Peak(saved, 2).Area);
                Assert.Equal(0, Peak(saved, 2).Height);
                Assert.True(Peak(saved, 2).ManuallyIntegrated);
                // A compound response of 0 leaves the qualifier ratio null.
                Assert.True(Qualifier(saved, 2).IsNull("QualifierResponseRatio"));

                // Qualifier -1 clears the compound's own manual integration and 0 clears that of
                // qualifier 0, returning each to automatic integration.
                Assert.Equal(0, batch.Run("QuantClearManualIntegration 0 2 0 -1", "QuantClearManualIntegration 0 2 0 0"));
                Assert.Contains("Clear manual integration of qualifier 120 of Analyte 0 in B.d", batch.Output);
                saved = batch.Saved();
                // The area is back to the automatic 1253.314, and the qualifier is back at its
                // peak at 1.0 minutes.
                Assert.Equal(1253.314, Peak(saved, 2).Area, 2);
                Assert.False(Peak(saved, 2).ManuallyIntegrated);
                Assert.Equal(1.0, Qualifier(saved, 2).RetentionTime, 6);
                Assert.False(Qualifier(saved, 2).ManuallyIntegrated);
            }
        }

        [Fact]
        public void ClearingResultsRemovesThePeaksOfTheBatch()
        {
            using (TestBatch batch = new TestBatch())
            {
                Prepare(batch, "", 1.0);
                Assert.Equal(0, batch.Run("QuantIntegrate 0 -1 -1", "QuantClearResults 0 false"));
                Assert.Contains("Clear results", batch.Output);
                // Both tables are empty, so clearing removes the qualifier rows as well as the
                // compound peaks.
                Assert.Empty(batch.Saved().Peak.Current);
                Assert.Empty(batch.Saved().PeakQualifier.Current);
            }
        }

        [Fact]
        public void ApplyingTheMethodToAllSamplesIntegratesThemAndAnIncompleteMethodIsRefused()
        {
            using (TestBatch batch = new TestBatch())
            {
                batch.AddSample("A.d", "Sample", null, "2026-01-01T10:00:00", 1.0, 10000);
                batch.AddSample("B.d", "Sample", null, "2026-01-01T11:00:00", 1.0, 10000);
                // The line gives a compound name, a retention time, a quantitation ion and one
                // qualifier ion; only the append command further down reads it.
                File.WriteAllText(batch.PathOf("A.d/acq_method.txt"), "Analyte,1.0,100,120\n");
                // Method editing is started with no compounds added, and applying that empty
                // method fails with exit code 1.
                Assert.Equal(1, batch.Run("QuantImportSamplesFromWorklist A.d,B.d 0", "QuantStartMethodEditing", "QuantApplyMethodToAllSamples 0"));
                Assert.Contains("error: The method has no compounds.", batch.Error);

                Assert.Equal(0, batch.Run("QuantStartMethodEditing", "QuantAppendMethodFromAcquisition A.d", "QuantApplyMethodToAllSamples 0"));
                Assert.Contains("Apply method to all samples", batch.Output);
                BatchDataSet saved = batch.Saved();
                // There is one compound row per sample, because the method's single compound is
                // copied into both.
                Assert.Equal(2, saved.TargetCompound.Current.Count());
                Assert.Equal(50, Qualifier(saved, 2).QualifierResponseRatio, 6);
            }
        }

        [Fact]
        public void APeakRunsBetweenTheNearestMinimaAboveTheLineJoiningThem()
        {
            double[] x = { 0, 1, 2, 3, 4, 5, 6 };
            // Apex 7 lies at x=3 and the nearest minima are (1, 1) and (4, 3), so the baseline at
            // x=3 is 1 + 2 × 2/3 = 7/3. The trapezoids above it (0, 4/3, 14/3, 0) sum to 2/3 + 3 +
            // 7/3 = 6. Single() also shows the edge value 5 and the flat tail give no peak.
            IChromPeak peak = GeneralIntegrator.FindPeaks(x, new double[] { 5, 1, 3, 7, 3, 3, 3 }, null).Single();
            Assert.Equal(3, peak.CenterX);
            Assert.Equal(7 - 7.0 / 3, peak.Height, 9);
            Assert.Equal(6, peak.Area, 9);

            // The manual baseline from (2, 3) to (4, 3) is flat at 3, so the height is 7 − 3 = 4
            // and the area is the triangle 2 × 4 / 2 = 4.
            IChromPeak manual = GeneralIntegrator.ManualIntegrate(x, new double[] { 5, 1, 3, 7, 3, 3, 3 }, 2, 3, 4, 3);
            Assert.Equal(4, manual.Height, 9);
            Assert.Equal(4, manual.Area, 9);
        }

        [Fact]
        public void ThresholdDropsLowApexesAndAreaRejectDropsSmallPeaks()
        {
            double[] x = { 0, 1, 2, 3, 4, 5, 6, 7, 8 };
            // The three isolated apexes are 10, 100 and 4, and by the trapezoid rule their areas
            // are also 10, 100 and 4.
            double[] y = { 0, 10, 0, 0, 100, 0, 0, 4, 0 };
            Assert.Equal(new double[] { 1, 4, 7 }, GeneralIntegrator.FindPeaks(x, y, "General").Select(p => p.CenterX));
            // An apex equal to the threshold of 10 is dropped along with the 4, leaving only the
            // 100.
            Assert.Equal(new double[] { 4 }, GeneralIntegrator.FindPeaks(x, y, "General;Threshold=10").Select(p => p.CenterX));
            // Only the peak of area 4 falls below 5.
            Assert.Equal(new double[] { 1, 4 }, GeneralIntegrator.FindPeaks(x, y, "General;AreaReject=5").Select(p => p.CenterX));
        }

        [Fact]
        public void TheNearestPeakWithinTheWindowIsTakenAndNoneOutsideIt()
        {
            using (TestBatch batch = new TestBatch())
            {
                // Compound 1 at 1.7 takes the peak at 2.0, which is 0.3 away rather than 0.7.
                // Compound 2 at 3.5 is 1.5 from its nearest peak, beyond the window of 1, so it
                // gets no peak row.
                Prepare(batch, "<RetentionTimeWindow>1</RetentionTimeWindow>", 1.0, 1.7, 3.5);
                Assert.Equal(0, batch.Run("QuantIntegrate 0 1 -1"));
                BatchDataSet saved = batch.Saved();
                Assert.Equal(1.0, Peak(saved, 1, 0).RetentionTime, 6);
                Assert.Equal(2.0, Peak(saved, 1, 1).RetentionTime, 6);
                Assert.Null(Peak(saved, 1, 2));
            }
        }

        [Fact]
        public void HeightIsTheResponseWhenTheCompoundQuantitatesByHeight()
        {
            using (TestBatch batch = new TestBatch())
            {
                // The curve is response = 2 × concentration, so height 10000 gives 5000, and in
                // the second batch area 1253.314 gives 626.657.
                Prepare(batch, "<CurveSlope>2</CurveSlope><CurveIntercept>0</CurveIntercept><QuantitateByHeight>true</QuantitateByHeight>", 1.0);
                Assert.Equal(0, batch.Run("QuantIntegrate 0 -1 -1"));
                Assert.Equal(5000, Peak(batch.Saved(), 1).CalculatedConcentration, 3);
            }
            using (TestBatch batch = new TestBatch())
            {
                Prepare(batch, "<CurveSlope>2</CurveSlope><CurveIntercept>0</CurveIntercept>", 1.0);
                Assert.Equal(0, batch.Run("QuantIntegrate 0 -1 -1"));
                Assert.Equal(1253.314 / 2, Peak(batch.Saved(), 1).CalculatedConcentration, 2);
            }
        }

        [Fact]
        public void ASampleOfAnotherTypeIsNotAnalysed()
        {
            using (TestBatch batch = new TestBatch())
            {
                // X.d is imported after A.d and B.d, so it becomes sample 3, and its type is not
                // Sample.
                batch.AddSample("X.d", "Unknown", null, "2026-01-01T12:00:00", 1.0, 10000);
                Prepare(batch, "", 1.0);
                Assert.Equal(0, batch.Run("QuantImportSamplesFromWorklist X.d 0", "QuantOpenAndApplyMethodFromFile m.xml"));
                // Integrating the whole batch passes over sample 3 without error, but naming it
                // directly fails both for integrating and for zeroing, hence two error lines and
                // exit code 1.
                Assert.Equal(1, batch.Run("QuantIntegrate 0 -1 -1", "QuantIntegrate 0 3 -1", "QuantZeroOutPeak 0 3 0"));
                // Carriage returns are removed so the comparison holds whichever line endings are
                // printed.
                Assert.Equal("error: Sample 3 is not of a type that can be analysed.\n"
                    + "error: Failed to zero out peak: Sample 3 is not of a type that can be analysed.\n", batch.Error.Replace("\r", ""));
                Assert.Null(Peak(batch.Saved(), 3));
                Assert.NotNull(Peak(batch.Saved(), 2));
            }
        }
    }
}
