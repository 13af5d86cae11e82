/*
 * Manually integrates a compound's peak in the method setup session between the points (xStart,
 * yStart) and (xEnd, yEnd). The work is done by CompoundSetup.ManuallyIntegratePeak. Before
 * integrating, the command records the peaks lying between xStart and xEnd and whether a peak was
 * already selected. GetActionString can then say how many peaks the manual peak replaces. The
 * commandDone flag, set in a finally block, switches the description from its before-command form
 * to its result form.
 */
using System;
using System.Collections.Generic;
using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.CommandModel.Model;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Analysis;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using System.Globalization;
using Agilent.MassSpectrometry.DataAnalysis;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
	/// <summary>
	/// Appcommand to perform manual integration of a Peak
	/// </summary>
	[CommandClass("QuantSetupManuallyIntegratePeak")]
	public class CmdSetupManuallyIntegratePeak : AppCommandBase
    {
		#region Private Data

        /// <summary>
        /// Compound id in the method; the x values are formatted as retention times and the y
        /// values as responses.
        /// </summary>
        short compoundId;
        double xStart;
        double yStart;
        double xEnd;
        double yEnd;

        // For logging what actually happened before/after
        List<IChromPeak> peaksInRange;
        bool previousResponseExists;
        bool commandDone;

	#endregion // Private Data

		#region Constructors

		[CommandEntry()]
        public CmdSetupManuallyIntegratePeak(
			AppCommandContext context,
            short compoundId,
            double xStart,
            double yStart,
            double xEnd,
            double yEnd) : base(context)
        {
            this.compoundId = compoundId;
            this.xStart = xStart;
            this.yStart = yStart;
            this.xEnd = xEnd;
            this.yEnd = yEnd;
        }

		#endregion // Constructors

		#region AppCommandBase Overrides

		public override CommandType Type
        {
            get { return CommandType.EditType; }
        }

        public override object Do()
        {
            try
            {
                MethodSetupSession setupSession = MethodSetupSession.GetInstance(this.Context);
				// Without a session the command throws before recording anything; the finally
				// block still sets commandDone.
				if (setupSession == null)
				{
					throw new ApplicationCommandException("Method setup not active");
				}
                // Must run before ManuallyIntegratePeak so the saved list reflects the peaks
                // before integration.
                SavePreviousResult(setupSession);
                setupSession.CompoundSetup.ManuallyIntegratePeak(this.compoundId, this.xStart, this.yStart, this.xEnd, this.yEnd);
            }
            finally
            {
                this.commandDone = true;
            }
            return null; // Nobody cares
        }

        /// <summary>
		/// Gets the command parameters
		/// </summary>
		/// <returns>object parameters</returns>
		public override  Object[] GetParameters()
		{
			return new Object[]{this.compoundId, this.xStart, this.yStart, this.xEnd, this.yEnd};
		}

        /// <summary>
		/// Gets the description of the command
		/// </summary>
		/// <returns>Readable string.</returns>
		public override string GetActionString()
		{
			string label = null;
            // Method compound rows are looked up with -1 for batch and sample.
            QuantitationDataSet.TargetCompoundRow compoundRow = this.Context.MethodDataSet.GetCompoundRow(-1, -1, this.compoundId);
            string compoundName = compoundRow.GetCompoundName();

            if (!this.commandDone)
            {
                label = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdMethodManualIntegrate_BeforeCommand, compoundName);
            }
            else
            {
                string rtFormat = Context.NumberFormat.GetFormat(NumericColumnCategory.RetentionTime);
			    string responseFormat = Context.NumberFormat.GetFormat(NumericColumnCategory.Response);
                // Formatted before the try block so the Unknown fallback can still show the range.
                string start = StringUtil.FormatValue(this.xStart, rtFormat);
                string resStart = StringUtil.FormatValue(this.yStart, responseFormat);
                string end = StringUtil.FormatValue(this.xEnd, rtFormat);
                string resEnd = StringUtil.FormatValue(this.yEnd, responseFormat);
			    try
			    {
                    CompoundData data = MethodSetupSession.GetInstance(this.Context).CompoundSetup.GetCompoundData(this.compoundId);
				    if (data.SelectedPeak != null)
				    {
					    bool qByArea = compoundRow.IsQuantitateByHeightNull() || !compoundRow.QuantitateByHeight;
					    string response = qByArea 
						    ? data.SelectedPeak.Area.ToString(responseFormat, CultureInfo.CurrentUICulture)
						    : data.SelectedPeak.Height.ToString(responseFormat, CultureInfo.CurrentUICulture);
					    // No saved peaks or no earlier selection gives the NoPeaks text. One peak
					    // shows that peak's old response. More peaks show only their count; for
					    // example, three peaks in range give the ManyPeaks text with 3.
					    if (peaksInRange == null || peaksInRange.Count == 0 || !previousResponseExists)
					    {
						    label = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdMethodManualIntegrateNoPeaks, compoundName, start, resStart, end, resEnd, response);
					    }
					    else if (peaksInRange.Count == 1)
					    {
						    string oldResponse = qByArea
							    ? peaksInRange[0].Area.ToString(responseFormat, CultureInfo.CurrentUICulture)
							    : peaksInRange[0].Height.ToString(responseFormat, CultureInfo.CurrentUICulture);
						    label = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdMethodManualIntegrateOnePeak, compoundName, oldResponse, start, resStart, end, resEnd, response);
					    }
					    else // > 1
					    {
						    label = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdMethodManualIntegrateManyPeaks, compoundName, peaksInRange.Count, start, resStart, end, resEnd, response);
					    }
				    }
				    else
				    {
					    // No selected peak after integration gives a text with only the compound
					    // name and the range, with no response.
					    label = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdMethodManualIntegrate, compoundName, start, resStart, end, resEnd);
				    }
			    }
                catch (Exception)
                {
                    // The fallback shows the numeric compound id rather than its name.
                    label = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdMethodManualIntegrateUnknown, this.compoundId, start, resStart, end, resEnd);
                }
            }
			
			return label;
		}

		#endregion // AppCommandBase Overrides

		#region Private Methods

		private void SavePreviousResult(MethodSetupSession setupSession)
        {
            CompoundData data = setupSession.CompoundSetup.GetCompoundData(this.compoundId);
            // Uses the compound's current PeakList, limited to the xStart to xEnd range.
            this.peaksInRange = PeakUtil.GetPeaksInRange(data.PeakList, xStart, xEnd);
            previousResponseExists = data.SelectedPeak != null;
        }

		#endregion // Private Methods
	}
}
