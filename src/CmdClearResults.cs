/*
 * Clears the stored results of a batch and, optionally, its calibration, with no undo. Do disables
 * outlier auto updates and marks the batch dirty. It then clears results in the batch data set and
 * in the active analysis batch, optionally clears calibration, and marks the batch cleared. A
 * finally block re-enables outlier updates.
 */
using System;
using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Analysis; // Batch
using Model = Agilent.MassSpectrometry.CommandModel.Model;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
  /// <summary>
  /// Deletes the results
  /// </summary>
  [CommandClass("QuantClearResults")]
  public sealed class CmdClearResults : AppCommandBase
  {
    #region Constructors
    private short batchId;
    /// <summary>
    /// False unless it is set through the three-argument constructor.
    /// </summary>
    private bool clearCalibration;

    public CmdClearResults(AppCommandContext context, short batch)
      : base(context)
    {
      this.batchId = batch;
      this.clearCalibration = false;
    }

    [CommandEntry]
    public CmdClearResults(AppCommandContext context, short batch, bool clearCalibration)
      : base(context)
    {
      this.batchId = batch;
      this.clearCalibration = clearCalibration;
    }
    #endregion

    #region Properties

    public override Agilent.MassSpectrometry.CommandModel.Model.CommandType Type
    {
      get { return Model.CommandType.QuantitationCommand; }
    }
    public override bool Reversible
    {
      // Clearing results can not be reversed.
      get { return false; }
    }
    #endregion

    public override object Do()
    {
      OutlierDetector detector = OutlierDetector.GetInstance(Context.BatchDataSet);
      detector.DisableAutoUpdates();
      try
      {
        Context.SetBatchDirty(this.batchId, true);

        // Results are removed from the data set first; only then is the active batch validated and
        // its in-memory results cleared.
        Context.BatchDataSet.ClearResults(this.batchId);

        BatchAnalysisContext.ValidateActiveBatch(this.batchId);
        Batch batch = BatchAnalysisContext.CurrentBatch;
        batch.ClearResults();
        if (this.clearCalibration)
        {
          batch.ClearCalibration();
        }
        // Reached only if every clearing step succeeded.
        Context.SetBatchCleared(this.batchId);
      }
      finally
      {
        // The default is for outlier updates to be enabled, failed or not.
        detector.EnableAutoUpdates();
      }
      
      return null;
    }

    public override object[] GetParameters()
    {
      return new object[] { this.batchId, this.clearCalibration };
    }

    public override string GetActionString()
    {
      // The flag picks which fixed action text is shown.
      if (!this.clearCalibration)
        return ActionStrings.CmdClearResults;
      else
        return ActionStrings.CmdClearResultsAndCalibration;
    }
  }
}
