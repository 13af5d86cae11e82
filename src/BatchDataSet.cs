using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Analysis;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// The rows of the open batch, with the batch operations the commands call.
    /// </summary>
    public class BatchDataSet : QuantitationDataSet
    {
        private readonly MethodDataSet methodDataSet;

        public BatchDataSet(MethodDataSet methodDataSet)
        {
            this.methodDataSet = methodDataSet;
        }

        public bool ColumnEventsDisabled { get; set; }

        /// <summary>
        /// Makes one Batch row per sample folder from its sample_info; the rows are not added yet.
        /// </summary>
        public BatchRow[] ImportSamplesUsingWorklistData(string[] sampleDirectories, short batchId)
        {
            List<BatchRow> rows = new List<BatchRow>();
            foreach (string directory in sampleDirectories)
            {
                string fullPath = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar);
                Dictionary<string, string> info = AcquisitionData.Open(fullPath).ReadSampleInfo();
                BatchRow row = Batch.NewBatchRow();
                row.BatchID = batchId;
                row.DataPathName = Path.GetDirectoryName(fullPath);
                row.DataFileName = Path.GetFileName(fullPath);
                row.SampleName = info.ContainsKey("SampleName") ? info["SampleName"] : Path.GetFileNameWithoutExtension(fullPath);
                row.Set("SampleType", info.ContainsKey("SampleType") ? info["SampleType"] : null);
                row.Set("Level", info.ContainsKey("Level") ? info["Level"] : null);
                if (info.ContainsKey("AcqDateTime"))
                    row.AcqDateTime = DateTime.Parse(info["AcqDateTime"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                rows.Add(row);
            }
            return rows.ToArray();
        }

        /// <summary>
        /// Gives the rows SampleIDs after the batch's highest, in acquisition order, and adds them.
        /// </summary>
        public void AddSamplesSortByAcqDate(BatchRow[] rows)
        {
            foreach (BatchRow row in rows.OrderBy(r => r.IsAcqDateTimeNull() ? DateTime.MaxValue : r.AcqDateTime))
            {
                short batchId = row.BatchID;
                row.SampleID = (short)(Batch.Current.Where(r => r.BatchID == batchId).Select(r => (int)r.SampleID).DefaultIfEmpty(0).Max() + 1);
                Batch.Rows.Add(row);
            }
        }

        /// <returns>The first sample of the batch that has TargetCompound rows, else null.</returns>
        public BatchRow GetMethodSample(short batchId)
        {
            return Batch.Current.Where(r => r.BatchID == batchId).OrderBy(r => r.SampleID)
                .FirstOrDefault(r => TargetCompound.Current.Any(c => c.BatchID == batchId && c.SampleID == r.SampleID));
        }

        /// <summary>
        /// Replaces the sample's method and result rows with copies of the method rows.
        /// </summary>
        public void ApplyMethodToSample(short batchId, short sampleId)
        {
            DeleteRows(batchId, sampleId, TargetCompound, TargetQualifier, Calibration, Peak, PeakQualifier);
            CopyRows(methodDataSet, -1, -1, this, batchId, sampleId);
        }

        /// <summary>
        /// Applies the method to every sample of the batch, then integrates the batch.
        /// </summary>
        public void ApplyMethodToAllSamples(AppCommandContext context, short batchId)
        {
            foreach (BatchRow row in Batch.Current.Where(r => r.BatchID == batchId).ToList())
                ApplyMethodToSample(batchId, row.SampleID);
            BatchAnalysisContext.CloseBatch();
            BatchAnalysisContext.OpenBatch(context, batchId);
            BatchAnalysisContext.CurrentBatch.Integrate();
        }

        /// <summary>
        /// Copies a sample's TargetCompound, TargetQualifier and Calibration rows under other ids,
        /// with the modified flags false.
        /// </summary>
        internal static void CopyRows(QuantitationDataSet source, short sourceBatchId, short sourceSampleId,
            QuantitationDataSet target, short batchId, short sampleId)
        {
            foreach (QuantitationDataTable table in new QuantitationDataTable[] { source.TargetCompound, source.TargetQualifier, source.Calibration })
            {
                QuantitationDataTable targetTable = (QuantitationDataTable)target.Tables[table.TableName];
                foreach (QuantitationRow row in table.CurrentRows().Where(r => r.Ids[0] == sourceBatchId && r.Ids[1] == sourceSampleId).ToList())
                {
                    QuantitationRow copy = (QuantitationRow)targetTable.NewRow();
                    copy.CopyFrom(row);
                    copy["BatchID"] = batchId;
                    copy["SampleID"] = sampleId;
                    if (targetTable.Columns.Contains("IntegrationParametersModified"))
                        copy["IntegrationParametersModified"] = false;
                    targetTable.Rows.Add(copy);
                }
            }
        }

        /// <summary>
        /// Removes the batch's Peak and PeakQualifier rows.
        /// </summary>
        public void ClearResults(short batchId)
        {
            DeleteRows(batchId, null, Peak, PeakQualifier);
        }

        /// <summary>
        /// Removes every row of the batch.
        /// </summary>
        public void CloseBatchTable(short batchId)
        {
            DeleteRows(batchId, null, Batch, TargetCompound, TargetQualifier, Peak, PeakQualifier, Calibration);
            AcceptChanges();
        }

        public void CloseAllTables()
        {
            Clear();
        }

        public TargetCompoundRow[] FindCompoundRowsWithUnmodifiedIntegrationParameters(short batchId, short compoundId)
        {
            return TargetCompound.Current.Where(r => r.BatchID == batchId && r.CompoundID == compoundId
                && (r.IsIntegrationParametersModifiedNull() || !r.IntegrationParametersModified)).ToArray();
        }

        public TargetQualifierRow[] FindQualifierRowsWithUnmodifiedIntegrationParameters(short batchId, short compoundId, short qualifierId)
        {
            return TargetQualifier.Current.Where(r => r.BatchID == batchId && r.CompoundID == compoundId && r.QualifierID == qualifierId
                && (r.IsIntegrationParametersModifiedNull() || !r.IntegrationParametersModified)).ToArray();
        }
    }
}
