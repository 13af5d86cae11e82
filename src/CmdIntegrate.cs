/*
 * Integrates a whole batch, one sample, or one compound in one sample, depending on which ids are
 * non-negative. Each path enables outlier auto updates, prepares the batch for quantitation,
 * validates the active batch and ends with end-of-batch quantitation. The sample and compound
 * paths also check the sample type for analysis before integrating. The action string names the
 * compound and data file, only the data file, or the batch, following the same choice.
 */
using System;
using System.Globalization;
using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Analysis;
using Model = Agilent.MassSpectrometry.CommandModel.Model;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
  /// <summary>
  /// Integrate a sample or compound
  /// Parameters to identify the sample or compound to be integrated
  /// </summary>
  [CommandClass("QuantIntegrate")]
  public class CmdIntegrate : AppCommandBase
  {
    #region Constructors
    /// <summary>
    /// Ids that are not used are -1, as set by the shorter constructors.
    /// </summary>
    private TargetCompoundRowId compoundRowId;

    public CmdIntegrate(AppCommandContext context, short batchId)
      : this(context, batchId, -1)
    {
    }

    public CmdIntegrate(AppCommandContext context, short batchId, short sampleId)
      : this(context, batchId, sampleId, -1)
    {
    }

    [CommandEntry]
    public CmdIntegrate(AppCommandContext context, short batchId, short sampleId, short compoundId)
      : base(context)
    {
      this.compoundRowId = new TargetCompoundRowId(batchId, sampleId, compoundId);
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
      // The compound id is tested first, then the sample id. Example: (3, 5, 8) integrates
      // compound 8 in sample 5, (3, 5, -1) integrates sample 5 of batch 3, and (3, -1, -1)
      // integrates batch 3.
      if (0 <= this.compoundRowId.CompoundId)
        return IntegrateCompound(this.compoundRowId);
      else if (0 <= this.compoundRowId.SampleId)
        return IntegrateSample(this.compoundRowId.BatchId, this.compoundRowId.SampleId);
      else
        return IntegrateBatch(this.compoundRowId.BatchId);
    }

    public override object[] GetParameters()
    {
      return new object[] { this.compoundRowId.BatchId, this.compoundRowId.SampleId, this.compoundRowId.CompoundId };
    }

    public override string GetActionString()
    {
      string actionString = null;
      try
      {
        // Uses the same order of tests as Do, so the text matches the action performed.
        if (0 <= this.compoundRowId.CompoundId)
        {
          Compound cpd = BatchAnalysisContext.GetCompound(this.compoundRowId);
          string compoundName = cpd.CompoundRow.GetCompoundName();
          string dataFileName = cpd.Sample.SampleRow.IsDataFileNameNull() ? String.Empty : cpd.Sample.SampleRow.DataFileName;
          actionString = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdIntegrateCompound, compoundName, dataFileName);
        }
        else if (0 <= this.compoundRowId.SampleId)
        {
          Sample sample = BatchAnalysisContext.CurrentBatch.GetSample(this.compoundRowId.SampleId);
          string dataFileName = sample.SampleRow.IsDataFileNameNull() ? String.Empty : sample.SampleRow.DataFileName;
          actionString = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdIntegrateSample, dataFileName);
        }
        else
          actionString = ActionStrings.CmdIntegrateBatch;

      }
      catch (Exception)
      {
        // Any failure in the compound or sample lookups falls back to the unknown-integration
        // text.
        actionString = ActionStrings.CmdIntegrateUnknown;
      }
      return actionString;
    }

    #region Helper Methods

    private object IntegrateBatch(short batchId)
    {
      // Unlike the clearing commands, integration leaves outlier updates enabled after it
      // finishes.
      OutlierDetector detector = OutlierDetector.GetInstance(this.Context.BatchDataSet);
      detector.EnableAutoUpdates();
      Context.PrepareForQuantitation(batchId);

      BatchAnalysisContext.ValidateActiveBatch(batchId);
      Batch batch = BatchAnalysisContext.GetActiveBatch();
      batch.Integrate();

      Context.EndOfBatchQuantitation(batchId);
      return null;
    }
    private object IntegrateSample(short batchId, short sampleId)
    {
      OutlierDetector detector = OutlierDetector.GetInstance(this.Context.BatchDataSet);
      detector.EnableAutoUpdates();

      Context.PrepareForQuantitation(batchId);
      BatchAnalysisContext.ValidateActiveBatch(batchId);
      Batch batch = BatchAnalysisContext.GetActiveBatch();
      batch.CheckSampleTypeForAnalysis(sampleId);
      Sample sample = BatchAnalysisContext.CurrentBatch.GetSample(sampleId);
      // True: the sample is quantitated after it is integrated.
      sample.Integrate(true);

      Context.EndOfBatchQuantitation(batchId);
      return null;
    }

    private object IntegrateCompound(TargetCompoundRowId compoundRowId)
    {
      OutlierDetector detector = OutlierDetector.GetInstance(this.Context.BatchDataSet);
      detector.EnableAutoUpdates();

      // Only the batch id is needed to prepare and end quantitation; the full row id is needed to
      // locate the compound.
      short batchId = compoundRowId.BatchId;
      Context.PrepareForQuantitation(batchId);
      
      BatchAnalysisContext.ValidateActiveBatch(batchId);
      BatchAnalysisContext.GetActiveBatch().CheckSampleTypeForAnalysis(compoundRowId.SampleId);
      Compound cpd = BatchAnalysisContext.GetCompound(compoundRowId);
      cpd.Integrate(true);

      Context.EndOfBatchQuantitation(batchId);
      return null;
    }
    #endregion
  }
}
