/*
 * Calibrates a batch, either for all of its compounds or only for a list of compound ids, and can
 * average the calibration. Do turns outlier auto updates on, prepares the batch for quantitation,
 * validates the active batch, calibrates it and then ends batch quantitation. When a list is
 * given, the action string names the chosen compounds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Analysis; // Batch
using Model = Agilent.MassSpectrometry.CommandModel.Model;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
  /// <summary>
  /// Make the calibration valid
  /// </summary>
  [CommandClass("QuantCalibrate")]
  public class CmdCalibrate : AppCommandBase
  {
    #region Constructors
    private short batchId;
    /// <summary>
    /// Null means every compound in the batch; the three-argument constructor passes null.
    /// </summary>
    private short[] compoundIds;
    private bool averageCalibration;

    public CmdCalibrate(AppCommandContext context, short batchId, bool averageCalibration)
      : this(context, batchId, null, averageCalibration)
    {
    }

    [CommandEntry]
    public CmdCalibrate(AppCommandContext context, short batchId, short[] compoundIds, bool averageCalibration)
      : base(context)
    {
      this.batchId = batchId;
      this.compoundIds = compoundIds;
      this.averageCalibration = averageCalibration;
    }
    #endregion

    #region Properties
    public override Agilent.MassSpectrometry.CommandModel.Model.CommandType Type
    {
      get { return Model.CommandType.QuantitationCommand; }
    }
    #endregion

    public override object Do()
    {
      // Outlier updates are switched on here and left on. The clearing commands instead switch
      // them off while they run.
      OutlierDetector.GetInstance(Context.BatchDataSet).EnableAutoUpdates();

      Context.PrepareForQuantitation(this.batchId);

      // Validation runs before the active batch is fetched, and calibration then acts on that
      // active batch.
      BatchAnalysisContext.ValidateActiveBatch(this.batchId);
      Batch batch = BatchAnalysisContext.GetActiveBatch();
      if (compoundIds == null)
        batch.Calibrate(averageCalibration);
      else
        batch.Calibrate(compoundIds, averageCalibration);

      Context.EndOfBatchQuantitation(this.batchId);
      return null;
    }

    public override object[] GetParameters()
    {
      return new object[] { batchId, compoundIds, averageCalibration };
    }

    public override string GetActionString()
    {
      string actionString = null;
      if (compoundIds == null)
        actionString = ActionStrings.CmdCalibrateBatch;
      else
      {
        StringBuilder sb;
        string delimiter;
        string compoundName = String.Empty;   // default is an empty compound name
        try
        {
          // Compound names are read from the first sample only. With no samples the name stays
          // empty, and the format receives an empty string.
          List<Sample> samples = BatchAnalysisContext.GetActiveBatch().GetSamples();
          if (samples.Count > 0)
          {
            sb = new StringBuilder("{");
            for (int i = 0; i < compoundIds.Length; i++)
            {
              QuantitationDataSet.TargetCompoundRow row = samples[0].GetCompound(compoundIds[i]).CompoundRow;
              compoundName = row.IsCompoundNameNull() ? String.Empty : row.CompoundName;
              sb.Append(compoundName);
              // Example: ids {4, 7} give "{", then the name for 4, the separator, the name for 7
              // and "}".
              delimiter = i + 1 < compoundIds.Length ? ActionStrings.ValueListSeparator : "}";    // need a comma between names, but not after the last one
              sb.Append(delimiter);
            }
            compoundName = sb.ToString();
          }
          actionString = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdCalibrate, compoundName );
        }
        catch (Exception)
        {
          // Any failure while building the names, such as a missing active batch or an unknown
          // compound id, falls back to the generic unknown-calibration text.
          actionString = ActionStrings.CmdCalibrateUnknown;
        }

      }
      return actionString;
    }
  }
}
