using System.Globalization;
using Agilent.MassSpectrometry.CommandModel;
using Model = Agilent.MassSpectrometry.CommandModel.Model;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
	/// <summary>
	/// Generate the calibration levels from that in a text file
	/// Parameters to identify the file
	/// </summary>
  [CommandClass("QuantCreateLevelsFromFile")]
  public sealed class CmdCreateLevelsFromFile : AppCommandBase
  {
    #region Constructors

    /// <summary>
    /// Path of the text file that is read when Do runs, not when the command is built.
    /// </summary>
    private string levelFile;

    [CommandEntry]
    public CmdCreateLevelsFromFile(AppCommandContext context, string levelFile ) : base(context)
    {
      this.levelFile = levelFile;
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
      // Reads and applies the levels from the file in one call. A missing or bad file surfaces as
      // an exception from this call.
      session.CalibrationSetup.ReadCalibrationLevelsFromFile(this.levelFile);
      return null;
    }

    public override object[] GetParameters()
    {
      return new object[]{this.levelFile};
    }

    public override string GetActionString()
    {
      return string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdCreateLevelsFromFile, this.levelFile);
    }
    #endregion
  }
}
