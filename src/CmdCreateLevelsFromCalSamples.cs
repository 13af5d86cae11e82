using System;
using Agilent.MassSpectrometry.CommandModel;
using Model = Agilent.MassSpectrometry.CommandModel.Model;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
	/// <summary>
	/// Generate the calibration levels from that for the Cal samples in the batch table
	/// Parameters to identify the batch
	/// </summary>
	[CommandClass("QuantCreateLevelsFromCalSamples")]
  public sealed class CmdCreateLevelsFromCalSamples : AppCommandBase
	{
    #region Constructors

    /// <summary>
    /// Batch whose Cal samples supply the level values.
    /// </summary>
    private short batchId;

    [CommandEntry]
    public CmdCreateLevelsFromCalSamples(AppCommandContext context, short batchId)
      : base(context)
    {
      this.batchId = batchId;
    }
    #endregion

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
      MethodSetupSession session = MethodSetupSession.GetInstance(Context);
      // Levels are built from the batch data set through the method setup session, so that session
      // must be available from this context.
      session.CalibrationSetup.CreateCalibrationLevelsFromCalSamples(Context.BatchDataSet, this.batchId);
      return null;
    }

    public override object[] GetParameters()
    {
      return new object[]{this.batchId};
    }

    public override string GetActionString()
    {
      return ActionStrings.CmdCreateLevelsFromCalSamples;
    }
    #endregion
	}
}
