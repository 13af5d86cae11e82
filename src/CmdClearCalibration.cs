/*
 * Removes calibration from a batch, for all compounds or only for listed compound ids, and cannot
 * be undone. Do disables outlier auto updates, marks the batch dirty, prepares it for
 * quantitation, validates the active batch and clears its calibration, then ends batch
 * quantitation. A whole-batch clear also marks the batch cleared. A finally block re-enables
 * outlier updates whether or not a step threw. When ids were given, the action string lists the
 * compound names in braces.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Analysis; // Sample
using Model = Agilent.MassSpectrometry.CommandModel.Model;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
  /// <summary>
  /// Delete the calibration
  /// </summary>
  [CommandClass("QuantClearCalibration")]
  public sealed class CmdClearCalibration : AppCommandBase
  {
    #region Constructors
    private short batchId;
    /// <summary>
    /// Null selects the whole-batch path in Do; the two-argument constructor passes null.
    /// </summary>
    private short[] compoundIds;

    public CmdClearCalibration(AppCommandContext context, short batchId)
      : this(context, batchId, null)
    {
    }

    [CommandEntry]
    public CmdClearCalibration(AppCommandContext context, short batchId, short[] compoundIds)
      : base(context)
    {
      this.batchId = batchId;
      this.compoundIds = compoundIds;
    }
    #endregion

    #region Properties
    public override Agilent.MassSpectrometry.CommandModel.Model.CommandType Type
    {
      get { return Model.CommandType.QuantitationCommand; }
    }

    public override bool Reversible
    {
      // Clearing results, and possibly calibration can not be reversed.
      get { return false; }
    }
    #endregion

    public override object Do()
    {
      OutlierDetector detector = OutlierDetector.GetInstance(Context.BatchDataSet);
      // Outlier updates stay off while calibration is removed and are switched back on at the end,
      // failed or not.
      detector.DisableAutoUpdates();
      try
      {
        // The batch is marked dirty before anything is cleared, so the flag is set even if a later
        // step throws.
        Context.SetBatchDirty(this.batchId, true);
        Context.PrepareForQuantitation(this.batchId);

        BatchAnalysisContext.ValidateActiveBatch(this.batchId);
        if (compoundIds == null)
        {
          BatchAnalysisContext.CurrentBatch.ClearCalibration();
          Context.EndOfBatchQuantitation(this.batchId);
          // Only the whole-batch clear marks the batch cleared; clearing selected compounds leaves
          // that state untouched.
          Context.SetBatchCleared(this.batchId);
        }
        else
        {
          BatchAnalysisContext.CurrentBatch.ClearCalibration(compoundIds);
          Context.EndOfBatchQuantitation(this.batchId);
        }
      }
      finally
      {
        // This runs even if preparation, validation or clearing throws, so a failed command does
        // not leave auto updates off.
        OutlierDetector.GetInstance(Context.BatchDataSet).EnableAutoUpdates();
      }

      return null;
    }

    public override object[] GetParameters()
    {
      return new object[] { batchId, compoundIds };
    }

    public override string GetActionString()
    {
      string actionString = null;
      if (compoundIds == null)
        actionString = ActionStrings.CmdClearCalibration;
      else
      {
        StringBuilder sb;
        string delimiter;
        string compoundName = String.Empty;   // default is an empty compound name
        try
        {
          // Compound names come from the first sample of the active batch. With no samples the
          // formatted name is empty.
          List<Sample> samples = BatchAnalysisContext.GetActiveBatch().GetSamples();
          if (samples.Count > 0)
          {
            sb = new StringBuilder("{");
            for (int i = 0; i < compoundIds.Length; i++)
            {
              QuantitationDataSet.TargetCompoundRow row = samples[0].GetCompound(compoundIds[i]).CompoundRow;
              compoundName = row.IsCompoundNameNull() ? String.Empty : row.CompoundName;
              sb.Append(compoundName);
              // With a single id the loop appends the name and then "}", giving "{name}".
              delimiter = i + 1 < compoundIds.Length ? ActionStrings.ValueListSeparator : "}";    // need a comma between names, but not after the last one
              sb.Append(delimiter);
            }
            compoundName = sb.ToString();
          }
          actionString = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdClearCompoundCalibration, compoundName );
        }
        catch (Exception)
        {
          // Any lookup failure gives the generic text without compound names.
          actionString = ActionStrings.CmdClearCalibrationUnknown;
        }

      }
      return actionString;
    }
  }
}
