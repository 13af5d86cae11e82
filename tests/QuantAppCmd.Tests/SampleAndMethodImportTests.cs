/*
 * Checks importing samples from a worklist and bringing methods into a batch. It covers sample
 * numbering and calibration times, applying a method file, later samples taking the batch's
 * method, a missing method file, and importing the method of another batch file. Each test creates
 * sample folders in a TestBatch, runs commands, and inspects the saved batch along with the
 * printed output and errors.
 */
using System;
using System.IO;
using System.Linq;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Xunit;

namespace QuantAppCmd.Tests
{
    public class SampleAndMethodImportTests
    {
        [Fact]
        public void ImportedSamplesAreNumberedInAcquisitionOrderWithTheirCalibrationTime()
        {
            using (TestBatch batch = new TestBatch())
            {
                // Acquisition times set the order: B.d at 9:00, A.d at 10:00, C.d at 13:00, and
                // D.d at 14:30 in a later import.
                batch.AddSample("A.d", "Calibration", "L1", "2026-01-01T10:00:00");
                batch.AddSample("B.d", "Sample", null, "2026-01-01T09:00:00");
                batch.AddSample("C.d", "QC", null, "2026-01-01T13:00:00");
                batch.AddSample("D.d", "Sample", null, "2026-01-01T14:30:00");
                Assert.Equal(0, batch.Run("QuantImportSamplesFromWorklist A.d,B.d,C.d 0", "QuantImportSamplesFromWorklist D.d 0"));
                // The IDs are printed in worklist order, so A.d, B.d and C.d get 2, 1 and 3; D.d,
                // imported later, continues with 4.
                Assert.Contains("\n2,1,3\n", batch.Output.Replace("\r", ""));
                Assert.Contains("\n4\n", batch.Output.Replace("\r", ""));
                var rows = batch.Saved().Batch.Current.OrderBy(r => r.SampleID).ToList();
                Assert.Equal(new[] { "B.d", "A.d", "C.d", "D.d" }, rows.Select(r => r.DataFileName));
                // The path column holds the batch folder, and the file name is kept separately.
                Assert.Equal(batch.Folder, rows[0].DataPathName);
                Assert.True(rows[0].IsNull("CCTime"));
                // CCTime counts hours since the calibration sample A.d: 10:00 gives 0, 13:00 gives
                // 3 and 14:30 gives 4.5. B.d, acquired before it, is left null.
                Assert.Equal(new[] { 0, 3, 4.5 }, rows.Skip(1).Select(r => r.CCTime));
            }
        }

        [Fact]
        public void AMethodFileIsAppliedToEverySampleAndImportedSamplesLaterGetTheBatchMethod()
        {
            using (TestBatch batch = new TestBatch())
            {
                batch.AddSample("A.d", "Sample", null, "2026-01-01T10:00:00");
                batch.AddSample("B.d", "Sample", null, "2026-01-01T11:00:00");
                batch.AddSample("C.d", "Sample", null, "2026-01-01T12:00:00");
                batch.AddMethod("", 1.0);
                Assert.Equal(0, batch.Run("QuantImportSamplesFromWorklist A.d,B.d 0", "QuantOpenAndApplyMethodFromFile m.xml"));
                BatchDataSet saved = batch.Saved();
                // Only the two imported samples get compounds; C.d exists on disk but is not in
                // the batch yet.
                Assert.Equal(new short[] { 1, 2 }, saved.TargetCompound.Current.Select(r => r.SampleID).OrderBy(s => s));
                // Each of the two samples has the method's qualifier at m/z 120.
                Assert.Equal(2, saved.TargetQualifier.Current.Count(r => r.MZ == 120));

                Assert.Equal(0, batch.Run("QuantImportSamplesFromWorklist C.d 0"));
                // C.d is imported in a separate run and becomes sample 3 with the method already
                // in the batch; the arguments are batch, sample and compound.
                QuantitationDataSet.TargetCompoundRow compound = batch.Saved().GetCompoundRow(0, 3, 0);
                Assert.Equal("Analyte 0", compound.CompoundName);
                Assert.Single(compound.GetTargetQualifierRows());
            }
        }

        [Fact]
        public void ASampleImportedAfterApplyingAnotherMethodInTheSameRunGetsThatMethod()
        {
            using (TestBatch batch = new TestBatch())
            {
                batch.AddSample("A.d", "Sample", null, "2026-01-01T10:00:00");
                batch.AddSample("B.d", "Sample", null, "2026-01-01T11:00:00");
                batch.AddMethod("", 1.0);
                Assert.Equal(0, batch.Run("QuantImportSamplesFromWorklist A.d 0", "QuantOpenAndApplyMethodFromFile m.xml"));
                // m.xml is rewritten with a second compound at 2.0 minutes, so B.d's two compounds
                // show it received the newer method.
                batch.AddMethod("", 1.0, 2.0);
                Assert.Equal(0, batch.Run("QuantStartMethodEditing", "QuantOpenAndApplyMethodFromFile m.xml", "QuantImportSamplesFromWorklist B.d 0"));
                Assert.Equal(2, batch.Saved().TargetCompound.Current.Count(r => r.SampleID == 2));
            }
        }

        [Fact]
        public void AMissingMethodFileFailsAndLeavesTheSamplesAsTheyWere()
        {
            using (TestBatch batch = new TestBatch())
            {
                batch.AddSample("A.d", "Sample", null, "2026-01-01T10:00:00");
                Assert.Equal(1, batch.Run("QuantImportSamplesFromWorklist A.d 0", "QuantOpenAndApplyMethodFromFile none.xml"));
                Assert.Contains("none.xml", batch.Error);
                // The failed command leaves the imported sample in place and adds no compounds.
                Assert.Single(batch.Saved().Batch.Current);
                Assert.Empty(batch.Saved().TargetCompound.Current);
            }
        }

        [Fact]
        public void TheMethodIsImportedFromTheMethodSampleOfABatchFile()
        {
            using (TestBatch batch = new TestBatch())
            {
                batch.AddSample("A.d", "Sample", null, "2026-01-01T10:00:00");
                batch.AddMethod("", 1.0);
                Assert.Equal(0, batch.Run("QuantImportSamplesFromWorklist A.d 0", "QuantOpenAndApplyMethodFromFile m.xml"));
                // The saved batch is renamed so that the import has to read it under the name
                // source.batch.xml.
                File.Move(batch.BatchPath, batch.PathOf("source.batch.xml"));

                Assert.Equal(0, batch.Run("QuantImportMethodFromBatch " + batch.Folder + " source.batch.xml"));
                Assert.Contains("Import method from batch " + batch.PathOf("source.batch.xml"), batch.Output);
                MethodDataSet temporary = new MethodDataSet();
                // The imported method is read back from TemporaryMethod.xml in the local
                // application data folder, where batch and sample -1 address its rows.
                temporary.ReadXml(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuantAppCmd", "TemporaryMethod.xml"));
                Assert.Equal("Analyte 0", temporary.GetCompoundRow(-1, -1, 0).CompoundName);
                Assert.NotNull(temporary.GetTargetQualifierRow(-1, -1, 0, 0));
            }
        }

        [Fact]
        public void ImportingTheMethodFromABatchWithoutAMethodSampleFailsWithTheCommandsMessage()
        {
            using (TestBatch batch = new TestBatch())
            {
                batch.AddSample("A.d", "Sample", null, "2026-01-01T10:00:00");
                Assert.Equal(0, batch.Run("QuantImportSamplesFromWorklist A.d 0"));
                // This batch has a sample but no method was ever applied, so importing a method
                // from it fails with the command's own message.
                Assert.Equal(1, batch.Run("QuantImportMethodFromBatch " + batch.Folder + " my.batch.xml"));
                Assert.StartsWith("error: Failed to find compound with method id", batch.Error);
                Assert.Contains("has no method sample", batch.Error);
            }
        }
    }
}
