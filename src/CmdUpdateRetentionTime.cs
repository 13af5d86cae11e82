/*
 * Asks the method setup session to update the retention time of one compound, whose IDs are held
 * in a TargetCompoundRowId. Do forwards only the compound ID, and all three IDs are returned for
 * replay. The action text names the compound, or covers all compounds for ID -1.
 */
using System;
using System.Globalization;

using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.CommandModel.Model;
using Agilent.MassSpectrometry.DataAnalysis;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
	[CommandClass("QuantUpdateRetentionTime")]
	public class CmdUpdateRetentionTime : AppCommandBase
	{
        private TargetCompoundRowId compoundRowId;

		/// <summary>
		/// Fills batch and sample with -1.
		/// </summary>
		public CmdUpdateRetentionTime(AppCommandContext context, short compoundId) : this(context, -1, -1, compoundId)
		{
		}

		[CommandEntry]
		public CmdUpdateRetentionTime(AppCommandContext context, short batchId, short sampleId, short compoundId)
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
			MethodSetupSession setupSession = MethodSetupSession.GetInstance(Context);
			// Batch and sample IDs are not used when the command runs.
			setupSession.CompoundSetup.UpdateRetentionTime(compoundRowId.CompoundId);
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
            string str = null;

            // A compound ID of -1 needs no lookup and cannot fail.
            if (-1 == compoundRowId.CompoundId)
            {
                str = ActionStrings.CmdUpdateAllRetentionTimes;
            }
            else
            {
                try
                {
                    // The name comes from the method-level row, keyed with batch and sample -1.
                    QuantitationDataSet.TargetCompoundRow compoundRow = Context.MethodDataSet.GetCompoundRow(-1, -1, compoundRowId.CompoundId);
                    string compoundName = compoundRow.GetCompoundName();
                    str = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdUpdateRetentionTime, compoundName);
                }
                catch (Exception)
                {
                    // Any exception from the lookup gives a fixed text without a name.
                    str = ActionStrings.CmdUpdateRetentionTimeUnknown;
                }
            }

            return str;
		}
	}
}
