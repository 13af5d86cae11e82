/*
 * Updates qualifier ratios during method setup for one qualifier or for all qualifiers of one
 * compound. A compound ID of -1 gets an all-compounds action text. The four IDs live in a
 * TargetQualifierRowId. Do forwards only the compound and qualifier IDs, and GetParameters returns
 * all four for replay. GetActionString names the compound or qualifier by looking it up in the
 * method data set.
 */
using System;
using System.Globalization;

using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.CommandModel.Model;
using Agilent.MassSpectrometry.DataAnalysis;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    [CommandClass("QuantUpdateQualifierRatio")]
    public class CmdUpdateQualifierRatios : AppCommandBase
    {
        private TargetQualifierRowId qualifierRowId;

        /// <summary>
        /// The shorter forms fill missing IDs with -1. For example, (context, 5) records batch -1,
        /// sample -1, compound 5 and qualifier -1.
        /// </summary>
        public CmdUpdateQualifierRatios(AppCommandContext context, short compoundId)
            : this(context, -1, -1, compoundId, -1)
        {
        }

        public CmdUpdateQualifierRatios(AppCommandContext context, short compoundId, short qualifierId)
            : this(context, -1, -1, compoundId, qualifierId)
        {
        }

        public CmdUpdateQualifierRatios(AppCommandContext context, short batchId, short sampleId, short compoundId)
            : this(context, batchId, sampleId, compoundId, -1)
        {
        }

        [CommandEntry]
        public CmdUpdateQualifierRatios(AppCommandContext context, short batchId, short sampleId, short compoundId, short qualifierId)
            : base(context)
        {
            qualifierRowId = new TargetQualifierRowId(batchId, sampleId, compoundId, qualifierId);
        }

        // override
        public override CommandType Type
        {
            get { return CommandType.Modify; }
        }

        public override object Do()
        {
            MethodSetupSession setupSession = MethodSetupSession.GetInstance(Context);
            // Batch and sample IDs are not passed on, and a qualifier ID of -1 goes through
            // unchanged.
            setupSession.CompoundSetup.UpdateQualifierRatios(qualifierRowId.CompoundId, qualifierRowId.QualifierId);
            return null;
        }

        public override object[] GetParameters()
        {
            return new object[]
            {
                qualifierRowId.BatchId, 
                qualifierRowId.SampleId, 
                qualifierRowId.CompoundId, 
                qualifierRowId.QualifierId
            };
        }

        // override
        public override string GetActionString()
        {
            string str = null;
            
            if (-1 == qualifierRowId.CompoundId)
            {
                str = ActionStrings.CmdUpdateAllQualifierRatios;
            }
            else
            {
                try
                {
                    // Qualifier -1 names only the compound. Any other value names the qualifier's
                    // transition and its compound.
                    if (-1 == qualifierRowId.QualifierId)
                    {
                        // Always the method-level row, keyed with batch and sample -1.
                        QuantitationDataSet.TargetCompoundRow compoundRow = Context.MethodDataSet.GetCompoundRow(-1, -1, qualifierRowId.CompoundId);
                        string compoundName = compoundRow.GetCompoundName();
                        str = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdUpdateQualifierRatiosForCompound, compoundName);
                    }
                    else
                    {
                        // Unlike the compound branch, this lookup uses all four stored IDs. A
                        // batch or sample ID other than -1 therefore searches for a row with those
                        // keys.
                        QuantitationDataSet.TargetQualifierRow qualifierRow = (QuantitationDataSet.TargetQualifierRow)qualifierRowId.FindRow(Context.MethodDataSet);
                        // A missing transition gives an empty name.
                        string transition = qualifierRow.IsTransitionNull() ? string.Empty : qualifierRow.Transition;
                        string compoundName = qualifierRow.TargetCompoundRowParent.GetCompoundName();
                        str = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdUpdateQualifierRatio, transition, compoundName);
                    }
                }
                catch (Exception)
                {
                    // Any lookup failure or cast failure gives a fixed text with no names.
                    str = ActionStrings.CmdUpdateQualifierRatiosUnknown;
                }
            }
            
            return str;
        }
    }
}
