/*
 * Holds one process-wide current Batch. OpenBatch always replaces it with a new Batch whose caches
 * are empty. The lookups check the batch id before walking from sample to compound to qualifier.
 */
using Agilent.MassSpectrometry.CommandModel;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.Analysis
{
    /// <summary>
    /// Holds the batch that is open for analysis.
    /// </summary>
    public static class BatchAnalysisContext
    {
        public static Batch CurrentBatch { get; private set; }

        public static void OpenBatch(AppCommandContext context, short batchId)
        {
            // The given id is resolved through BatchFiles, so -1 opens the batch of the first open
            // file, and an id with no file throws.
            CurrentBatch = new Batch(context.BatchDataSet, context.BatchFiles[batchId].BatchId);
        }

        public static void CloseBatch()
        {
            CurrentBatch = null;
        }

        /// <summary>
        /// Throws when the batch open for analysis is not the given one.
        /// </summary>
        public static void ValidateActiveBatch(short batchId)
        {
            // Compares the id as given, so -1 never matches an open batch.
            if (CurrentBatch == null || CurrentBatch.BatchId != batchId)
                throw new ApplicationCommandException("Batch " + batchId + " is not open for analysis.");
        }

        public static Batch GetActiveBatch()
        {
            if (CurrentBatch == null)
                throw new ApplicationCommandException("No batch is open for analysis.");
            return CurrentBatch;
        }

        public static Compound GetCompound(TargetCompoundRowId compoundRowId)
        {
            ValidateActiveBatch(compoundRowId.BatchId);
            // Throws when the sample or compound is not in the batch.
            return CurrentBatch.GetSample(compoundRowId.SampleId).GetCompound(compoundRowId.CompoundId);
        }

        public static QualifierIon GetQualifier(TargetQualifierRowId qualifierRowId)
        {
            return GetCompound(new TargetCompoundRowId(qualifierRowId.BatchId, qualifierRowId.SampleId, qualifierRowId.CompoundId))
                .GetQualifier(qualifierRowId.QualifierId);
        }
    }
}
