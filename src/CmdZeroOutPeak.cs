/*
 * Zeroes out the quantifier peak of one compound in one sample of the active batch analysis. Do
 * marks the batch dirty, calls CheckSampleTypeForAnalysis for the sample on the active batch, then
 * zeroes the peak. GetActionString names the compound and data file from the batch data set.
 */
using System;
using System.Globalization;

using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.CommandModel.Model;
using Agilent.MassSpectrometry.DataAnalysis;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Analysis;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
	[CommandClass("QuantZeroOutPeak")]
	public class CmdZeroOutPeak : AppCommandBase
	{

		private TargetCompoundRowId compoundRowId;

		[CommandEntry]
		public CmdZeroOutPeak(AppCommandContext context, short batchId, short sampleId, short compoundId)
			: base(context)
		{
			compoundRowId = new TargetCompoundRowId(batchId, sampleId, compoundId);
		}
		
		// override
		public override CommandType Type
		{
			get { return CommandType.Modify; }
		}
        
		public override object Do()
		{
            try {
                // Set first, so the batch stays marked dirty even if a later step throws.
                Context.SetBatchDirty(compoundRowId.BatchId, true);
                BatchAnalysisContext.GetActiveBatch().CheckSampleTypeForAnalysis(compoundRowId.SampleId);
                BatchAnalysisContext.GetCompound(compoundRowId).Quantifier.ZeroOutPeak();
            } catch (Exception e) {
                // Every failure in the three steps is rethrown as a command exception, with the
                // original kept as the inner exception.
                throw new ApplicationCommandException(ExceptionMessages.ZeroOutPeakFailed, e);
            }
            return null;
		}

        public override object[] GetParameters()
        {
            return new object[]
				{ 
					compoundRowId.BatchId, 
					compoundRowId.SampleId, 
					compoundRowId.CompoundId 
				};
        }

		// override
        public override string GetActionString()
        {
            string actionString = null;

            try
            {
                // Uses the batch data set, because the row is looked up with the stored batch and
                // sample IDs.
                QuantitationDataSet.TargetCompoundRow compoundRow = (QuantitationDataSet.TargetCompoundRow)compoundRowId.FindRow(Context.BatchDataSet);
                string compoundName = compoundRow.GetCompoundName();
                // The data file name comes from the parent batch row, and is empty when unset.
                string dataFileName = compoundRow.BatchRowParent.IsDataFileNameNull() ? string.Empty : compoundRow.BatchRowParent.DataFileName;
                actionString = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdZeroOutPeak, compoundName, dataFileName);
            }
            catch (Exception)
            {
                // The fallback shows the compound and sample IDs instead of names.
                actionString = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdZeroOutPeakUnknown, compoundRowId.CompoundId, compoundRowId.SampleId);
            }

            return actionString;
        }
	}
}
