using System.Globalization;
using Agilent.MassSpectrometry.CommandModel;
using Model = Agilent.MassSpectrometry.CommandModel.Model;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
  /// <summary>
  /// Open a setup session, import the method, save the entire method as a temporary method in local app data.
  /// </summary>
  [CommandClass("QuantImportMethodFromBatch")]
  public sealed class CmdImportMethodFromBatch : AppCommandBase
  {
    #region Constructors

    private string dataPath;
    private string batchFileName;

    /// <summary>
    /// Initializes a new instance of the CmdImportMethodFromBatch class
    /// </summary>
    [CommandEntry]
    public CmdImportMethodFromBatch(AppCommandContext context, string dataPath, string batchFileName)
      : base(context)
    {
      this.dataPath = dataPath;
      this.batchFileName = batchFileName;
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
      try
      {
        // Starts a setup session only if none is active, so an open session and its edits are
        // reused.
        if (!MethodSetupSession.IsActive(Context))
        {
          MethodSetupSession.StartMethodSetup(Context);
        }
        MethodSetupSession.GetInstance(Context).ImportMethodFromBatchFile(this.dataPath, this.batchFileName);
      }
      catch (System.Exception e)
      {
        // Any failure is wrapped so callers see a single command exception, with the cause kept as
        // the inner exception.
        throw new ApplicationCommandException(ExceptionMessages.FailedToImportMethodFromBatch, e);
      }
      return null;
    }

    public override object[] GetParameters()
    {
      return new object[] { this.dataPath, this.batchFileName };
    }

    public override string GetActionString()
    {
      // The displayed path is the dataPath and file name combined, not either argument alone.
      string fullBatchPath = BatchFile.GetFullBatchPath(this.dataPath, this.batchFileName);
      return string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdImportMethodFromBatch, fullBatchPath);
    }
    #endregion
  }
}
