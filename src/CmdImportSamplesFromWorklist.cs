/*
 * Imports samples into a batch from one or more sample directories using worklist data, and
 * returns the new sample ids. Do suspends column events, closes any open analysis batch and
 * bulk-loads the rows sorted by acquisition date. When the batch has a method sample, it starts a
 * method setup session, imports the method from the batch file and applies it to each new sample.
 * A finally block accepts changes, restores events and loading, ends any active setup session and
 * reopens the analysis batch. Outlier updates are then enabled and the calculated acquisition time
 * updated.
 */
using System.Collections.Generic;
using System.Data;
using System;
using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Analysis;
using Model = Agilent.MassSpectrometry.CommandModel.Model;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
  /// <summary>
  /// Add samples to the Samples table, which causes the wizard to open
  /// </summary>
  [CommandClass("QuantImportSamplesFromWorklist")]
  public sealed class CmdImportSamplesFromWorklist : AppCommandBase
  {
    #region Constructors
    private string[] sampleDirectories;
    private short batchId;

    public CmdImportSamplesFromWorklist(AppCommandContext context, string sampleDirPath, short batchId)
      : base(context)
    {
      // Wraps the single path in a one-element array, so Do handles both constructors alike.
      this.sampleDirectories = new string[] { sampleDirPath };
      this.batchId = batchId;
    }

    [CommandEntry]
    public CmdImportSamplesFromWorklist(AppCommandContext context, string[] sampleDirPaths, short batchId)
      : base(context)
    {
      this.sampleDirectories = sampleDirPaths;
      this.batchId = batchId;
    }
    #endregion

    #region Properties
    public override Model.CommandType Type
    {
      get { return Model.CommandType.QuantitationCommand; }
    }
    #endregion

    public override object Do()
    {
      BatchFile batchFile = Context.BatchFiles[batchId];
      BatchDataSet batchDataSet = Context.BatchDataSet;
      // Disable column events (notably "External File Data Changed" event) while samples are added to table...
      batchDataSet.ColumnEventsDisabled = true;
      OutlierDetector detector = OutlierDetector.GetInstance(batchDataSet);
      // Auto updates are disabled only when an analysis batch was open; when Do completes
      // normally, they are enabled again after the finally block.
      if (BatchAnalysisContext.CurrentBatch != null)
      {
        detector.DisableAutoUpdates();
        BatchAnalysisContext.CloseBatch();
      }
      // BeginLoadData pairs with EndLoadData in the finally block. In between, the ADO.NET table
      // is in load mode, with notifications, index maintenance and constraints suspended.
      batchDataSet.Batch.BeginLoadData();

      List<short> sampleIds = new List<short>();
      try
      {
        // Signals the start of a large change; the matching end signal is raised in the finally
        // block.
        Context.OnLargeDataSetChangeStart(EventArgs.Empty);
        QuantitationDataSet.BatchRow[] batchRows = batchDataSet.ImportSamplesUsingWorklistData(this.sampleDirectories, this.batchId);

        batchDataSet.AddSamplesSortByAcqDate(batchRows);

        foreach (QuantitationDataSet.BatchRow row in batchRows)
          sampleIds.Add(row.SampleID);

        // A null result means the batch has no method sample, so no method is imported or applied.
        QuantitationDataSet.BatchRow methodSample = batchDataSet.GetMethodSample(batchId);
        if (methodSample != null)
        {
          // The session opened here is closed in the finally block through EndMethodSetup.
          MethodSetupSession.StartMethodSetup(Context, true);
          MethodSetupSession.GetInstance(Context).ImportMethodFromBatchFile(batchFile.DataPath, batchFile.FileName);
          foreach (QuantitationDataSet.BatchRow row in batchRows)
            batchDataSet.ApplyMethodToSample(this.batchId, row.SampleID);
        }
      }
      finally
      {
        batchDataSet.AcceptChanges();
        batchDataSet.ColumnEventsDisabled = false;
        batchDataSet.Batch.EndLoadData();

        Context.OnLargeDataSetChangeEnd(EventArgs.Empty);
        if (MethodSetupSession.IsActive(Context))
          MethodSetupSession.GetInstance(Context).EndMethodSetup(true);

        // The analysis batch is reopened for this batch id even when the import threw.
        BatchAnalysisContext.OpenBatch(Context, this.batchId);
      }

      // The default is for outlier updates to be enabled - enable them now.
      detector.EnableAutoUpdates();
      
      // Update the acq date/time (calculated) column
      detector.AutoUpdateCCTime();
      // The ids follow the order of the imported rows.
      return sampleIds.ToArray();
    }

    public override object[] GetParameters()
    {
      return new object[]{this.sampleDirectories, this.batchId};
    }

    public override string GetActionString()
    {
      string delim = ActionStrings.ValueListSeparator;
      // The joined directory paths are appended directly to the fixed action text.
      string paths = StringUtil.Concat(this.sampleDirectories, delim);
      return ActionStrings.CmdImportSamplesFromWorklist + paths;
    }
  }
}
