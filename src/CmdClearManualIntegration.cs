/*
 * Removes the manual integration from one compound in one sample, either from its quantifier or
 * from one of its qualifiers; this cannot be reversed. Do prepares the batch for quantitation,
 * finds the compound in the analysis context by batch, sample and compound id, clears the manual
 * integration on the chosen ion and ends batch quantitation. The action string is built from data
 * set rows and names the transition when a qualifier is targeted.
 */
using System;
using System.Globalization;
using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Analysis;
using Model = Agilent.MassSpectrometry.CommandModel.Model;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
  /// <summary>
  /// Deletes the manual integration from a sample, and reintegrates
  /// Parameters to identify the sample + compound
  /// </summary>
  [CommandClass("QuantClearManualIntegration")]
  public sealed class CmdClearManualIntegration : AppCommandBase
  {
    #region Constructors
    /// <summary>
    /// Bundles the batch, sample and compound ids. It is used both to reach the analysis compound
    /// and to find the matching data set row.
    /// </summary>
    private TargetCompoundRowId compoundRowId;
    /// <summary>
    /// A negative value means the quantifier; the four-id constructor passes -1.
    /// </summary>
    private short qualifierId;

    public CmdClearManualIntegration(AppCommandContext context, short batchId, short sampleId, short compoundId)
      : this(context, batchId, sampleId, compoundId, -1)
    {
    }

    [CommandEntry]
    public CmdClearManualIntegration(AppCommandContext context, short batchId, short sampleId, short compoundId, short qualifierId)
      : base(context)
    {
      this.compoundRowId = new TargetCompoundRowId(batchId, sampleId, compoundId);
      this.qualifierId = qualifierId;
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
      Context.PrepareForQuantitation(this.compoundRowId.BatchId);

      Compound cpd = BatchAnalysisContext.GetCompound(this.compoundRowId);
      // Example: qualifierId 2 clears qualifier 2, while -1 clears the quantifier. Either ion is
      // cast to MeasuredIon, which provides ClearManualIntegration.
      if (0 <= qualifierId)
        ((MeasuredIon) cpd.GetQualifier(qualifierId)).ClearManualIntegration();
      else
        ((MeasuredIon) cpd.Quantifier).ClearManualIntegration();

      Context.EndOfBatchQuantitation(this.compoundRowId.BatchId);
      return null;
    }
    
    public override object[] GetParameters()
    {
      return new object[] { this.compoundRowId.BatchId, this.compoundRowId.SampleId, this.compoundRowId.CompoundId, this.qualifierId };
    }

    public override string GetActionString()
    {
      string actionString = null;
      try
      {
        // The compound name comes from the batch data set row, and the data file name comes from
        // its parent batch row.
        QuantitationDataSet.TargetCompoundRow row = (QuantitationDataSet.TargetCompoundRow)compoundRowId.FindRow(this.Context.BatchDataSet);
        string compoundName = row.GetCompoundName();
        string dataFileName = row.BatchRowParent.IsDataFileNameNull() ? String.Empty : row.BatchRowParent.DataFileName;
        if (0 <= qualifierId)
        {
          string trans;
          foreach (QuantitationDataSet.TargetQualifierRow qualifier in row.GetTargetQualifierRows())
          {
            // Qualifier rows are matched by QualifierID, and the first match supplies the
            // transition text.
            if (qualifier.QualifierID == qualifierId)
            {
              trans = qualifier.IsTransitionNull() ? String.Empty : qualifier.Transition;
              actionString = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdClearQualifierManualIntegration, trans, compoundName, dataFileName);
              break;
            }
          }
        }
        else
          actionString = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdClearManualIntegration, compoundName, dataFileName);
      }
      catch (Exception)
      {
        // On any failure the fallback text carries the raw qualifier, compound and sample ids
        // instead of names.
        actionString = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdClearManualIntegrationUnknown, qualifierId, compoundRowId.CompoundId, compoundRowId.SampleId);
      }
      return actionString;
    }
  }
}
