/*
 * Manually selects a peak either for a compound's own peak or for one of its qualifiers, in a
 * method setup session or in a batch. Do checks whether a method setup session is active and sends
 * the selection to the session's compound setup or to the batch analysis objects. A negative
 * qualifier id means the compound's own peak. Before selecting, SavePreviousResult stores the
 * current peak's retention time, area and height. After Do has run, GetActionString uses those
 * stored values to describe both the old and the new peak.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.CommandModel.Model;
using Agilent.MassSpectrometry.DataAnalysis;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Analysis;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
	/// <summary>
	/// AppCommand to perform the manual selection of a Peak
	/// </summary>
	[CommandClass("QuantSelectPeak")]
	public class CmdSelectPeak : AppCommandBase
	{
		#region Private Data

		/// <summary>
		/// Batch, sample, compound and qualifier ids of the target; a QualifierId below zero
		/// selects the compound peak instead of a qualifier peak.
		/// </summary>
		private TargetQualifierRowId qualifierRowId;
		private short peakId;

		/// <summary>
		/// Retention time, area and height of the peak selected before Do ran; they mean something
		/// only when previousResponseExists is true.
		/// </summary>
		private double oldRT;
		private double oldArea;
		private double oldHeight;
		/// <summary>
		/// When false, the action strings use the "New" wording and show no old retention time or
		/// response.
		/// </summary>
		private bool previousResponseExists;
		/// <summary>
		/// Set in Do's finally block, so it becomes true even when the selection throws; the
		/// action-string helpers use it to choose between the before-command text and the result
		/// text.
		/// </summary>
		private bool commandDone;

		#endregion // Private Data

		#region Constructors

		/// <summary>
		/// XML friendly constructor
		/// </summary>
		[CommandEntry()]
		public CmdSelectPeak(
			AppCommandContext context,
			short batchId,
			short sampleId,
			short compoundId,
			short qualifierId,
			short peakId
		) : base(context)
		{
			qualifierRowId = new TargetQualifierRowId(batchId, sampleId, compoundId, qualifierId);
			this.peakId = peakId;
		}

		#endregion // Constructors

		#region AppCommandBase Overrides

		/// <summary>
		/// Gets the command type
		/// </summary>
		public override CommandType Type
		{
			get { return CommandType.EditType; }
		}

		/// <summary>
		/// Selects the specified peak.
		/// </summary>
		/// <returns></returns>
		public override object Do()
		{
			try
			{
				// When a method setup session is active, the edit goes to the session's compound
				// setup and the batch is not marked dirty.
				if (MethodSetupSession.IsActive(this.Context))
				{
					MethodSetupSession setupSession = MethodSetupSession.GetInstance(this.Context);
					// Must run before the selection so the stored values describe the peak being
					// replaced rather than the new one.
					SavePreviousResult(setupSession);
					if (qualifierRowId.QualifierId < 0) // compound peak
					{
						setupSession.CompoundSetup.SelectPrimaryPeak(qualifierRowId.CompoundId, peakId);
					}
					else // qualifier peak
					{
						setupSession.CompoundSetup.SelectQualifierPeak(qualifierRowId.CompoundId, qualifierRowId.QualifierId, peakId);
					}
				}
				else
				{
					// The batch is marked dirty before the selection, so it stays marked even if
					// the selection later throws.
					this.Context.SetBatchDirty(qualifierRowId.BatchId, true);
					SavePreviousResult();
					if (qualifierRowId.QualifierId < 0) // compound peak
					{
						TargetCompoundRowId compoundRowId = new TargetCompoundRowId(
							qualifierRowId.BatchId,
							qualifierRowId.SampleId,
							qualifierRowId.CompoundId);
						// The compound row id is built from the qualifier id's batch, sample and
						// compound parts; the qualifier part is dropped.
						Compound compound = BatchAnalysisContext.GetCompound(compoundRowId);
						compound.Quantifier.SelectPeak(peakId);
					}
					else // qualifier peak
					{
						QualifierIon qualifier = BatchAnalysisContext.GetQualifier(qualifierRowId);
						qualifier.SelectPeak(peakId);
					}
				}
				return null;
			}
			catch (Exception ex)
			{
				// Any failure in either path, including one from SavePreviousResult, is rethrown
				// with the ManualPeakSelectionFailed message and the original exception as inner
				// exception.
				throw new ApplicationCommandException(ExceptionMessages.ManualPeakSelectionFailed, ex);
			}
			finally
			{
				this.commandDone = true;
			}
		}

		public override object[] GetParameters()
		{
			// Same order as the constructor's arguments after the context.
			return new object[] {
				this.qualifierRowId.BatchId,
				this.qualifierRowId.SampleId,
				this.qualifierRowId.CompoundId,
				this.qualifierRowId.QualifierId,
				this.peakId
			};
		}

		/// <summary>
		/// Produces a string for display in the Undo / Redo tooltips.
		/// </summary>
		/// <returns>Readable string.</returns>
		public override string GetActionString()
		{
			string label = null;
			try
			{
				if (MethodSetupSession.IsActive(this.Context))
				{
					// AKA "Manually Select Peak" Action
					label = (qualifierRowId.QualifierId < 0) ? GetMethodCompoundActionString() : GetMethodQualifierActionString();
				}
				else
				{
					label = (qualifierRowId.QualifierId < 0) ? GetCompoundActionString() : GetQualifierActionString();
				}
			}
			catch (Exception)
			{
				// Any exception thrown by a helper falls back to a generic text built only from
				// the peak, qualifier and compound ids.
				label = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdSelectPeakUnknown, peakId, qualifierRowId.QualifierId, qualifierRowId.CompoundId);
			}
			return label;
		}
        #endregion // AppCommandBase Overrides

		private string GetMethodCompoundActionString()
		{
			string label = null;
			// Method compound rows are looked up with -1 for batch and sample.
			QuantitationDataSet.TargetCompoundRow compoundRow = this.Context.MethodDataSet.GetCompoundRow(-1, -1, qualifierRowId.CompoundId);
			string compoundName = compoundRow.GetCompoundName();
			if (!commandDone)
			{
				label = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdMethodSelectPeak_BeforeCommand, compoundName);
			}
			else
			{
				string rtFormat = Context.NumberFormat.GetFormat(NumericColumnCategory.RetentionTime);
				string responseFormat = Context.NumberFormat.GetFormat(NumericColumnCategory.Response);
				// Quantitation is by area unless QuantitateByHeight is set and true; a null value
				// counts as area. Example: QuantitateByHeight null gives qByArea true, so Area is
				// shown; QuantitateByHeight true gives qByArea false, so Height is shown.
				bool qByArea = compoundRow.IsQuantitateByHeightNull() || !compoundRow.QuantitateByHeight;
				CompoundData data = MethodSetupSession.GetInstance(this.Context).CompoundSetup.GetCompoundData(qualifierRowId.CompoundId);
				// After the command, a missing selected peak gives the NoResult text with only the
				// compound name.
				if (data.SelectedPeak != null)
				{
					// In the session the peak's CenterX is shown as its retention time.
					string newRT = data.SelectedPeak.CenterX.ToString(rtFormat, CultureInfo.CurrentUICulture);
					string newRsp = qByArea 
						? data.SelectedPeak.Area.ToString(responseFormat, CultureInfo.CurrentUICulture)
						: data.SelectedPeak.Height.ToString(responseFormat, CultureInfo.CurrentUICulture);
					if (previousResponseExists)
					{
						string oldRsp = qByArea
							? this.oldArea.ToString(responseFormat, CultureInfo.CurrentUICulture)
							: this.oldHeight.ToString(responseFormat, CultureInfo.CurrentUICulture);
						string oldRT = this.oldRT.ToString(rtFormat, CultureInfo.CurrentUICulture);
						label = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdMethodSelectPeak, compoundName, newRT, newRsp, oldRT, oldRsp);
					}
					else
					{
						label = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdMethodSelectPeakNew, compoundName, newRT, newRsp);
					}
				}
				else
				{
					label = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdMethodSelectPeakNoResult, compoundName);
				}
			}
			return label;
		}

		private string GetMethodQualifierActionString()
		{
			string label = null;
			// The qualifier row is found in the method data set from the full row id, and the
			// compound name comes from its parent compound row.
			QuantitationDataSet.TargetQualifierRow qualRow = (QuantitationDataSet.TargetQualifierRow)qualifierRowId.FindRow(this.Context.MethodDataSet);
			QuantitationDataSet.TargetCompoundRow compRow = qualRow.TargetCompoundRowParent;
			string compoundName = compRow.GetCompoundName();
			// A null Transition is shown as an empty string.
			string transition = qualRow.IsTransitionNull() ? String.Empty : qualRow.Transition;
			if (!commandDone)
			{
				label = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdMethodSelectQualifierPeak_BeforeCommand, transition, compoundName);
			}
			else
			{
				string rtFormat = Context.NumberFormat.GetFormat(NumericColumnCategory.RetentionTime);
				string responseFormat = Context.NumberFormat.GetFormat(NumericColumnCategory.Response);
				// Area or height is chosen from the parent compound row's QuantitateByHeight, not
				// from the qualifier row.
				bool qByArea = compRow.IsQuantitateByHeightNull() || !compRow.QuantitateByHeight;
				QualifierData data = MethodSetupSession.GetInstance(this.Context).CompoundSetup.GetQualifierData(qualifierRowId.CompoundId, qualifierRowId.QualifierId);
				if (data.SelectedPeak != null)
				{
					string newRT = data.SelectedPeak.CenterX.ToString(rtFormat, CultureInfo.CurrentUICulture);
					string newRsp = qByArea
						? data.SelectedPeak.Area.ToString(responseFormat, CultureInfo.CurrentUICulture)
						: data.SelectedPeak.Height.ToString(responseFormat, CultureInfo.CurrentUICulture);
					if (previousResponseExists)
					{
						string oldRsp = qByArea
							? this.oldArea.ToString(responseFormat, CultureInfo.CurrentUICulture)
							: this.oldHeight.ToString(responseFormat, CultureInfo.CurrentUICulture);
						string oldRT = this.oldRT.ToString(rtFormat, CultureInfo.CurrentUICulture);
						label = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdMethodSelectQualifierPeak, 
							transition, compoundName, newRT, newRsp, oldRT, oldRsp);
					}
					else
					{
						label = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdMethodSelectQualifierPeakNew, 
							transition, compoundName, newRT, newRsp);
					}
				}
				else
				{
					label = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdMethodSelectQualifierPeakNoResult, 
						transition, compoundName);
				}
			}
			return label;
		}

		string GetCompoundActionString()
		{
			string label = null;
			// Reads the same Compound object that Do selected the peak on.
			Compound compound = BatchAnalysisContext.GetCompound(new TargetCompoundRowId(
				this.qualifierRowId.BatchId,
				this.qualifierRowId.SampleId,
				this.qualifierRowId.CompoundId));
			// The sample is named by its data file name.
			string sampleName = compound.Sample.SampleRow.DataFileName;
			string compoundName = compound.CompoundRow.CompoundName;
			if (!commandDone)
			{
				label = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdSelectPeak_BeforeCommand, compoundName, sampleName);
			}
			else
			{
				string rtFormat = Context.NumberFormat.GetFormat(NumericColumnCategory.RetentionTime);
				string responseFormat = Context.NumberFormat.GetFormat(NumericColumnCategory.Response);
				bool qByArea = compound.CompoundRow.IsQuantitateByHeightNull() || !compound.CompoundRow.QuantitateByHeight;
				// After Do, PeakRow holds the newly selected peak; null gives the NoResult text.
				if (compound.Quantifier.PeakRow != null)
				{
					string newRT = compound.Quantifier.PeakRow.RetentionTime.ToString(rtFormat, CultureInfo.CurrentUICulture);
					string newRsp = qByArea
						? compound.Quantifier.PeakRow.Area.ToString(responseFormat, CultureInfo.CurrentUICulture)
						: compound.Quantifier.PeakRow.Height.ToString(responseFormat, CultureInfo.CurrentUICulture);
					if (previousResponseExists)
					{
						string oldRsp = qByArea
							? this.oldArea.ToString(responseFormat, CultureInfo.CurrentUICulture)
							: this.oldHeight.ToString(responseFormat, CultureInfo.CurrentUICulture);
						string oldRT = this.oldRT.ToString(rtFormat, CultureInfo.CurrentUICulture);
						label = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdSelectPeak,
							compoundName, sampleName, newRT, newRsp, oldRT, oldRsp);
					}
					else
					{
						label = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdSelectPeakNew,
							compoundName, sampleName, newRT, newRsp);
					}
				}
				else
				{
					label = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdSelectPeakNoResult, compoundName, sampleName);
				}
			}
			return label;
		}

		string GetQualifierActionString()
		{
			string label = null;
			QualifierIon qualifier = BatchAnalysisContext.GetQualifier(qualifierRowId);
			string compoundName = qualifier.Compound.CompoundRow.CompoundName;
			string sampleName = qualifier.Compound.Sample.SampleRow.DataFileName;
			// A null Transition is shown as an empty string.
			string transition = qualifier.TargetQualifierRow.IsTransitionNull() 
				? String.Empty 
				: qualifier.TargetQualifierRow.Transition;
			if (!commandDone)
			{
				label = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdSelectQualifierPeak_BeforeCommand, 
					transition, compoundName, sampleName);
			}
			else
			{
				string rtFormat = Context.NumberFormat.GetFormat(NumericColumnCategory.RetentionTime);
				string responseFormat = Context.NumberFormat.GetFormat(NumericColumnCategory.Response);
				// Area or height follows the owning compound's QuantitateByHeight setting, with
				// null meaning area.
				bool qByArea = qualifier.Compound.CompoundRow.IsQuantitateByHeightNull() || !qualifier.Compound.CompoundRow.QuantitateByHeight;
				if (qualifier.PeakQualifierRow != null)
				{
					string newRT = qualifier.PeakQualifierRow.RetentionTime.ToString(rtFormat, CultureInfo.CurrentUICulture);
					string newRsp = qByArea
						? qualifier.PeakQualifierRow.Area.ToString(responseFormat, CultureInfo.CurrentUICulture)
						: qualifier.PeakQualifierRow.Height.ToString(responseFormat, CultureInfo.CurrentUICulture);
					if (previousResponseExists)
					{
						string oldRsp = qByArea
							? this.oldArea.ToString(responseFormat, CultureInfo.CurrentUICulture)
							: this.oldHeight.ToString(responseFormat, CultureInfo.CurrentUICulture);
						string oldRT = this.oldRT.ToString(rtFormat, CultureInfo.CurrentUICulture);
						label = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdSelectQualifierPeak,
							transition, compoundName, sampleName, newRT, newRsp, oldRT, oldRsp);
					}
					else
					{
						label = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdSelectQualifierPeakNew,
							transition, compoundName, sampleName, newRT, newRsp);
					}
				}
				else
				{
					label = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdSelectQualifierPeakNoResult,
						transition, compoundName, sampleName);
				}
			}
			return label;
		}

		/// <summary>
		/// Save the previous integration result, so this can be used in the reason text
		/// </summary>
		void SavePreviousResult()
		{
			// Same negative-qualifier rule as Do.
			if (this.qualifierRowId.QualifierId < 0)
			{
				Compound compound = BatchAnalysisContext.GetCompound(new TargetCompoundRowId(
					this.qualifierRowId.BatchId,
					this.qualifierRowId.SampleId,
					this.qualifierRowId.CompoundId));
				// When there is no peak row, the fields are left as they were;
				// previousResponseExists is not cleared here, unlike in the session overload.
				if (compound.Quantifier.PeakRow != null)
				{
					oldRT = compound.Quantifier.PeakRow.RetentionTime;
					oldArea = compound.Quantifier.PeakRow.Area;
					oldHeight = compound.Quantifier.PeakRow.Height;
					previousResponseExists = true;
				}
			}
			else
			{
				QualifierIon qual = BatchAnalysisContext.GetQualifier(qualifierRowId);
				if (qual.PeakQualifierRow != null)
				{
					oldRT = qual.PeakQualifierRow.RetentionTime;
					oldArea = qual.PeakQualifierRow.Area;
					oldHeight = qual.PeakQualifierRow.Height;
					previousResponseExists = true;
				}
			}
		}

		/// <summary>
		/// Session version: reads the peak currently selected in the compound setup and stores its
		/// CenterX as the old retention time.
		/// </summary>
		void SavePreviousResult(MethodSetupSession setupSession)
		{
			if (this.qualifierRowId.QualifierId < 0)
			{
				CompoundData data = setupSession.CompoundSetup.GetCompoundData(qualifierRowId.CompoundId);
				// Assigned on every call, so a missing selection resets the flag to false.
				previousResponseExists = (data.SelectedPeak != null);
				if (previousResponseExists)
				{
					oldRT = data.SelectedPeak.CenterX;
					oldArea = data.SelectedPeak.Area;
					oldHeight = data.SelectedPeak.Height;
				}
			}
			else
			{
				QualifierData data = setupSession.CompoundSetup.GetQualifierData(qualifierRowId.CompoundId, qualifierRowId.QualifierId);
				previousResponseExists = (data.SelectedPeak != null);
				if (previousResponseExists)
				{
					oldRT = data.SelectedPeak.CenterX;
					oldArea = data.SelectedPeak.Area;
					oldHeight = data.SelectedPeak.Height;
				}
			}
		}
	}
}
