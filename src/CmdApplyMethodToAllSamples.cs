using Model = Agilent.MassSpectrometry.CommandModel.Model;
using System;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
  using Agilent.MassSpectrometry.CommandModel;
  using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Analysis;

  /// <summary>
  /// Applies the method and performs the default integration.
  /// </summary>
  [CommandClass("QuantApplyMethodToAllSamples")]
  public sealed class CmdApplyMethodToAllSamples : AppCommandBase
  {
    #region Construction
    private short batchId;

    [CommandEntry]
    public CmdApplyMethodToAllSamples(AppCommandContext context, short batch) : base(context)
    {
      this.batchId = batch;
    }
    #endregion

    #region Properties

    public override Model.CommandType Type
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
      Do(Context, this.batchId);
      return null;
    }
    
    /// <summary>
    /// Internal static, so it can be called with a context other than this command's instance.
    /// </summary>
    internal static void Do(AppCommandContext context, short batchId)
    {
      BatchDataSet batchDataSet = context.BatchDataSet;
      OutlierDetector detector = OutlierDetector.GetInstance(batchDataSet);
      detector.DisableAutoUpdates();

      // The method is checked first, so errors throw before any sample is changed. Outlier updates
      // are left disabled.
      MethodSetupSession.GetInstance(context).CheckMethodAndThrowOnErrors();
      batchDataSet.ApplyMethodToAllSamples(context, batchId);

      // close the batch, and re-open it, so that the Correlation results will be included with reopened batch:
      BatchAnalysisContext.CloseBatch();
      BatchAnalysisContext.OpenBatch(context, batchId);

      // Update the acq date/time (calculated) column
      detector.AutoUpdateCCTime();
    }

    public override object[] GetParameters()
    {
      return new object[] { batchId };
    }

    public override string GetActionString()
    {
      return ActionStrings.CmdApplyMethodToAllSamples;
    }
  }
}
