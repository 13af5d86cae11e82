/*
 * Manually integrates a qualifier peak between two chart points during method setup, and describes
 * the result in the action text. Do first records the qualifier's current peaks in the x range and
 * whether a peak was already selected. It then asks the compound setup to integrate between
 * (xStart, yStart) and (xEnd, yEnd). GetActionString returns a short pre-run text until Do has
 * run. After that, it combines the recorded state with the selected peak read at that time to
 * choose among messages for no, one or several earlier peaks.
 */
using System;
using System.Globalization;

using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.CommandModel.Model;
using Agilent.MassSpectrometry.DataAnalysis;

using System.Collections.Generic;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    [CommandClass("QuantSetupManuallyIntegrateQualifierPeak")]
    public class CmdSetupManuallyIntegrateQualifierPeak : AppCommandBase
    {
        private short compoundId;
        private short qualifierId;
        private double xStart;
        private double yStart;
        private double xEnd;
        private double yEnd;
        /// <summary>
        /// Filled only by SavePreviousResult during Do, and null before Do has run.
        /// </summary>
        private List<IChromPeak> peaksInRange;
        private bool previousResponseExists;
        /// <summary>
        /// Set in Do's finally block, so it becomes true even when the integration throws.
        /// </summary>
        private bool commandDone;

        [CommandEntry]
        public CmdSetupManuallyIntegrateQualifierPeak(AppCommandContext context, short compoundId, short qualifierId, double xStart, double yStart, double xEnd, double yEnd)
            : base(context)
        {
            this.compoundId = compoundId;
            this.qualifierId = qualifierId;
            this.xStart = xStart;
            this.yStart = yStart;
            this.xEnd = xEnd;
            this.yEnd = yEnd;
        }

        // override
        public override CommandType Type
        {
            get { return CommandType.Modify; }
        }

        public override object Do()
        {
			try
			{
				MethodSetupSession setupSession = MethodSetupSession.GetInstance(Context);
				// This check runs before the snapshot, so a missing session leaves peaksInRange
				// null while the command is still marked done.
				if (setupSession == null) throw new ApplicationCommandException("Method setup not active");
				// Taken before the integration call, so it reflects the state from before this
				// command.
				SavePreviousResult(setupSession);
				setupSession.CompoundSetup.ManuallyIntegrateQualifierPeak(this.compoundId, this.qualifierId, xStart, yStart, xEnd, yEnd);
			}
			finally
			{
				commandDone = true;
			}
            
            return null;
        }

        public override object[] GetParameters()
        {
            return new object[] {
				compoundId, 
				qualifierId,
				xStart, 
				yStart, 
				xEnd, 
				yEnd 
            };
        }

        #region Get Action String
        /// <summary>
        /// the GetActionString function is to return the action performed.
        /// </summary>
        /// <returns>Action string</returns>
        public override string GetActionString()
        {
            string actionString = null;

            // These lookups sit outside the try below, so an exception here propagates to the
            // caller instead of producing the unknown text.
            QuantitationDataSet.TargetQualifierRow targetQualifierRow = Context.MethodDataSet.GetTargetQualifierRow(-1, -1, compoundId, qualifierId);
            QuantitationDataSet.TargetCompoundRow targetCompoundRow = targetQualifierRow.TargetCompoundRowParent;

            string compoundName = targetCompoundRow.GetCompoundName();

            string qualifierName = targetQualifierRow.IsTransitionNull() ? string.Empty : targetQualifierRow.Transition;

            // Before Do has run, only the qualifier and compound names are shown, with no
            // coordinates or peak values.
            if (!commandDone)
            {
                actionString = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdMethodManualIntegrateQualifier_BeforeCommand, qualifierName, compoundName);
                return actionString;
            }

		
            // Times use the integration-time format. The y values and peak responses use the
            // response format.
            string formatString = Context.NumberFormat.GetFormat(NumericColumnCategory.IntegrationTime);
            string formatStringAreaOrHeight = Context.NumberFormat.GetFormat(NumericColumnCategory.Response);

            // Format the x and y values for TimeAxisUnits and ResponseAxisUnits
            string startTimeValue = StringUtil.FormatValue(xStart, formatString);
            string startResponseValue = StringUtil.FormatValue(yStart, formatStringAreaOrHeight);
            string endTimeValue = StringUtil.FormatValue(xEnd, formatString);
            string endResponseValue = StringUtil.FormatValue(yEnd, formatStringAreaOrHeight);
			
            try
            {
                QualifierData qualifierData = MethodSetupSession.GetInstance(Context).CompoundSetup.GetQualifierData(compoundId, qualifierId);
                // SelectedPeak is read now, after Do, and its value is reported as the result of
                // the integration.
                if (qualifierData.SelectedPeak != null)
                {
                    bool quantitateByHeightIsNull = targetCompoundRow.IsQuantitateByHeightNull();
                    // A null QuantitateByHeight counts as false, so the area is reported in that
                    // case.
                    bool quantitateByHeight = !quantitateByHeightIsNull && targetCompoundRow.QuantitateByHeight;

                    string selectedPeakValueString = quantitateByHeight ?
                                    qualifierData.SelectedPeak.Height.ToString(formatStringAreaOrHeight, CultureInfo.CurrentUICulture) :
                                    qualifierData.SelectedPeak.Area.ToString(formatStringAreaOrHeight, CultureInfo.CurrentUICulture);

                    // Without an earlier selected peak, the peaks in range are not mentioned even
                    // if some exist. For example, two peaks in range plus an earlier selection
                    // lead to the many-peaks message with a count of 2.
                    if (peaksInRange == null || peaksInRange.Count == 0 || !previousResponseExists)
                    {
                        actionString = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdMethodManualIntegrateQualifierNoPeaks, new object[] { qualifierName, compoundName, startTimeValue, startResponseValue, endTimeValue, endResponseValue, selectedPeakValueString });
                    }
                    else if (peaksInRange.Count == 1)
                    {
                        // The single earlier peak's height or area is shown as the previous value,
                        // following the compound's quantitation mode.
                        string previousPeakValueString = quantitateByHeight ?
                                peaksInRange[0].Height.ToString(formatStringAreaOrHeight, CultureInfo.CurrentUICulture) :
                                peaksInRange[0].Area.ToString(formatStringAreaOrHeight, CultureInfo.CurrentUICulture);

                        actionString = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdMethodManualIntegrateQualifierOnePeak, new object[] { qualifierName, compoundName, previousPeakValueString, startTimeValue, startResponseValue, endTimeValue, endResponseValue, selectedPeakValueString });
                    }
                    else
                    {
                        actionString = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdMethodManualIntegrateQualifierManyPeaks, new object[] { qualifierName, compoundName, peaksInRange.Count, startTimeValue, startResponseValue, endTimeValue, endResponseValue, selectedPeakValueString });
                    }
                }
                else
                {
                    actionString = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdMethodManualIntegrateQualifier, new object[] { qualifierName, compoundName, startTimeValue, startResponseValue, endTimeValue, endResponseValue });
                }
            }
            catch (Exception)
            {
                // The fallback shows the raw qualifier and compound IDs in place of names.
                actionString = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdMethodManualIntegrateQualifierUnknown, new object[] { qualifierId, compoundId,  startTimeValue, startResponseValue, endTimeValue, endResponseValue });
            }

            return actionString;
        }
        #endregion Get Action String
        #region Private Methods
        ///
        /// Before the manual integration is carried out, the peaks lying in the
        /// integration range and whether a peak was already selected are stored,
        /// so that the action string can describe the previous result.
        /// 
        private void SavePreviousResult(MethodSetupSession setupSession)
        {
            QualifierData qualifierData = setupSession.CompoundSetup.GetQualifierData(compoundId, qualifierId);
            // Only the x bounds decide which peaks count as in range; the y values play no part.
            peaksInRange = PeakUtil.GetPeaksInRange(qualifierData.PeakList, xStart, xEnd);
            previousResponseExists =  qualifierData.SelectedPeak != null;
           
        }
        #endregion Private Methods
    }
}
