/*
 * Averages qualifier ratios for one batch, optionally narrowed to one compound or one qualifier,
 * taking peaks from calibration samples, QC samples or both. Do passes the batch data set and the
 * stored IDs and flags straight to the compound setup of the method setup session. GetActionString
 * builds the action text in two steps: it picks a sample-selection phrase from the two flags, then
 * names the compound or qualifier found in the method data set.
 */
using System;
using System.Globalization;

using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.CommandModel.Model;
using Agilent.MassSpectrometry.DataAnalysis;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    [CommandClass("QuantAverageQualifierRatio")]
    public class CmdAverageQualifierRatios : AppCommandBase
    {
        private short batchId;
        private short compoundId;
        private short qualifierId;
        private bool useQCs;
        private bool useCals;

        /// <summary>
        /// The shorter constructors fill missing compound and qualifier IDs with -1 and default to
        /// calibration samples only, with useCals true and useQCs false.
        /// </summary>
        public CmdAverageQualifierRatios(AppCommandContext context, short batchId)
            : this(context, batchId, -1, -1, true, false)
        {
        }

        public CmdAverageQualifierRatios(AppCommandContext context, short batchId, short compoundId)
            : this(context, batchId, compoundId, -1, true, false)
        {
        }

        public CmdAverageQualifierRatios(AppCommandContext context, short batchId, short compoundId, short qualifierId)
            : this(context, batchId, compoundId, qualifierId, true, false)
        {
        }

        /// <summary>
        /// The flags come in the order useCals then useQCs, and GetParameters lists them in the
        /// same order, so a replayed command maps back to the same arguments.
        /// </summary>
        [CommandEntry]
        public CmdAverageQualifierRatios(AppCommandContext context, short batchId, short compoundId, short qualifierId, bool useCals, bool useQCs)
            : base(context)
        {
            this.batchId = batchId;
            this.compoundId = compoundId;
            this.qualifierId = qualifierId;
            this.useCals = useCals;
            this.useQCs = useQCs;
        }

        // override
        public override CommandType Type
        {
            get { return CommandType.Modify; }
        }

        public override object Do()
        {
            MethodSetupSession setupSession = MethodSetupSession.GetInstance(Context);
            // IDs of -1 are forwarded to the session unchanged; this command does no widening of
            // its own.
            setupSession.CompoundSetup.AverageQualifierRatios(Context.BatchDataSet, batchId, compoundId, qualifierId, useCals, useQCs);
            return null;
        }

        public override object[] GetParameters()
        {
            return new object[]
            {
                batchId, 
                compoundId, 
                qualifierId,
                useCals,
                useQCs
            };
        }

        // override
        public override string GetActionString()
        {
            string str = null;
            string samplesToGetPeaksFrom = null;

			// Four flag combinations map to four phrases. For example, useCals true and useQCs
			// false gives the calibration-only phrase, and both false gives the "none" phrase.
			if (useCals)
			{
				if (useQCs)
				{
					samplesToGetPeaksFrom = ActionStrings.AverageSampleSelection_QCandCal;
				}
				else
				{
					samplesToGetPeaksFrom = ActionStrings.AverageSampleSelection_Cal;
				}
			}
			else if (useQCs)
			{
				samplesToGetPeaksFrom = ActionStrings.AverageSampleSelection_QC;
			}
			else
			{
				samplesToGetPeaksFrom = ActionStrings.AverageSampleSelection_None;
			}

			
            // A compound ID of -1 selects the all-qualifiers text with no lookup, so this branch
            // cannot reach the catch below.
            if (-1 == compoundId)
            {
                str = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdAverageAllQualifierRatios, samplesToGetPeaksFrom);
            }
            else
            {
                try
                {
                    if (-1 == qualifierId)
                    {
                        // Method-level rows are keyed with batch and sample ID -1, whatever batch
                        // this command targets.
                        QuantitationDataSet.TargetCompoundRow compoundRow = Context.MethodDataSet.TargetCompound.FindByBatchIDSampleIDCompoundID(-1, -1, compoundId);
                        string compoundName = compoundRow.GetCompoundName();
                        str = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdAverageQualifierRatiosForCompound, compoundName, samplesToGetPeaksFrom);
                    }
                    else
                    {
                        QuantitationDataSet.TargetQualifierRow qualifierRow = Context.MethodDataSet.TargetQualifier.FindByBatchIDSampleIDCompoundIDQualifierID(-1, -1, compoundId, qualifierId);
                        // A qualifier without a transition is named by an empty string.
                        string transition = qualifierRow.IsTransitionNull() ? string.Empty : qualifierRow.Transition;
                        string compoundName = qualifierRow.TargetCompoundRowParent.GetCompoundName();
                        str = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdAverageQualifierRatios, transition, compoundName, samplesToGetPeaksFrom);
                    }
                }
                catch (Exception)
                {
                    // Any exception from the row lookups or name reads falls back to text that
                    // names only the sample selection.
                    str = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdAverageQualifierRatiosUnknown, samplesToGetPeaksFrom);
                }
            }

            return str;
        }
    }
}
