using System;
using System.Globalization;
using Agilent.MassSpectrometry.CommandModel;
using Model = Agilent.MassSpectrometry.CommandModel.Model;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
  /// <summary>
  /// After a calibration replicate of 2 samples is removed, this command clean up the table for the same compound
  /// this remove the orphan calibration level
  /// </summary>
  [CommandClass("QuantCleanUpCalibrationTable")]
  public sealed class CmdCleanUpCalibrationTable : AppCommandBase
  {
    #region Member Variables
    /// <summary>
    /// The compound whose orphan calibration levels are merged away after a replicate is removed.
    /// </summary>
    private short compoundId;
    #endregion Member Variables

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the CmdCleanUpCalibrationTable class
    /// </summary>
    [CommandEntry]
    public CmdCleanUpCalibrationTable(AppCommandContext context, short compoundId) : base(context)
    {
      this.compoundId = compoundId;
    }
    #endregion Constructors

    #region Properties

    /// <summary>
    /// Gets the type - always quantitation in this case.
    /// </summary>
    public override Model.CommandType Type
    {
      get { return Model.CommandType.QuantitationCommand; }
    }

    #endregion

    #region Methods

    public override object Do()
    {
      // The work is done by the method setup session, not by the batch, so no batch id is needed.
      MethodSetupSession session = MethodSetupSession.GetInstance(Context);
      session.CombineCalibrationReplicates(compoundId);
      return null;
    }

    public override object[] GetParameters()
    {
      return new object[]{this.compoundId};
    }

    public override string GetActionString()
    {
      string actionString;
      try
      {
        MethodDataSet methodDataSet = this.Context.MethodDataSet;
        // Method rows carry batch and sample id -1, so the compound id alone finds the row.
        QuantitationDataSet.TargetCompoundRow compound = methodDataSet.GetCompoundRow(-1,-1,compoundId);
        string compoundName = compound.GetCompoundName();
        actionString = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdCleanUpCalibrationTable, compoundName);
      }
      catch (Exception)
      {
        // When the name cannot be resolved, the raw compound id is shown instead.
        actionString = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdCleanUpCalibrationTableUnknown, compoundId);
      }
      return actionString;
    }
    #endregion
  }
}
