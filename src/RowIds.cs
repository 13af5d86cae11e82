using System.Data;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// Identifies a TargetCompound row by its ids.
    /// </summary>
    public sealed class TargetCompoundRowId
    {
        public TargetCompoundRowId(short batchId, short sampleId, short compoundId)
        {
            BatchId = batchId;
            SampleId = sampleId;
            CompoundId = compoundId;
        }

        public short BatchId { get; private set; }
        public short SampleId { get; private set; }
        public short CompoundId { get; private set; }

        /// <returns>The row, or null when the data set has none with these ids.</returns>
        public DataRow FindRow(QuantitationDataSet dataSet)
        {
            return dataSet.GetCompoundRow(BatchId, SampleId, CompoundId);
        }
    }

    /// <summary>
    /// Identifies a TargetQualifier row by its ids.
    /// </summary>
    public sealed class TargetQualifierRowId
    {
        public TargetQualifierRowId(short batchId, short sampleId, short compoundId, short qualifierId)
        {
            BatchId = batchId;
            SampleId = sampleId;
            CompoundId = compoundId;
            QualifierId = qualifierId;
        }

        public short BatchId { get; private set; }
        public short SampleId { get; private set; }
        public short CompoundId { get; private set; }
        public short QualifierId { get; private set; }

        /// <returns>The row, or null when the data set has none with these ids.</returns>
        public DataRow FindRow(QuantitationDataSet dataSet)
        {
            return dataSet.GetTargetQualifierRow(BatchId, SampleId, CompoundId, QualifierId);
        }
    }
}
