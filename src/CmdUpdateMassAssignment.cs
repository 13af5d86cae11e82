/*
 * Updates the mass assignment of one compound during method setup. A compound ID of -1 gets an
 * all-compounds action text. The IDs are held in a TargetCompoundRowId. Do uses only the compound
 * ID, while the batch and sample IDs are kept for replay through GetParameters.
 */
using System;
using System.Globalization;

using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.CommandModel.Model;
using Agilent.MassSpectrometry.DataAnalysis;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
	[CommandClass("QuantUpdateMassAssignment")]
	public class CmdUpdateMassAssignment : AppCommandBase
	{
		private TargetCompoundRowId compoundRowId;

		/// <summary>
		/// The short form fills batch and sample with -1, the keys used for method-level rows.
		/// </summary>
		public CmdUpdateMassAssignment(AppCommandContext context, short compoundId)
			: this(context, -1, -1, compoundId)
		{
		}

		[CommandEntry]
		public CmdUpdateMassAssignment(AppCommandContext context, short batchId, short sampleId, short compoundId)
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
			// Batch and sample IDs are ignored here; only the compound ID reaches the session.
			setupSession.CompoundSetup.UpdateMassAssignment(compoundRowId.CompoundId);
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
            
            if (-1 == compoundRowId.CompoundId)
            {
                str = ActionStrings.CmdUpdateAllMassAssignments;
            }
            else
            {
                try
                {
                    // Looked up in the method data set with batch and sample -1, whatever IDs were
                    // stored.
                    QuantitationDataSet.TargetCompoundRow compoundRow = Context.MethodDataSet.GetCompoundRow(-1, -1, compoundRowId.CompoundId);
                    string compoundName = compoundRow.GetCompoundName();
                    str = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdUpdateMassAssignment, compoundName);
                }
                catch (Exception)
                {
                    // Any lookup failure gives a fixed text without the compound name.
                    str = ActionStrings.CmdUpdateMassAssignmentUnknown;
                }
            }

            return str;
        }
	}
}
