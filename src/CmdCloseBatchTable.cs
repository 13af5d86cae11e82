/*
 * Closes the batch analysis, then closes either one batch table or, for batch id -1, all tables.
 * The batch file path is read once when the command is built and is used only for the action
 * string.
 */
using System.Globalization;
using System;
using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Analysis;
using Model = Agilent.MassSpectrometry.CommandModel.Model;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
  /// <summary>
  /// Closes a batch table, or all batch tables
  /// </summary>
  [CommandClass("QuantCloseBatchTable")]
  public sealed class CmdCloseBatchTable : AppCommandBase
  {
    #region Constructors

    private short m_batchId;
    private string m_batchPath;

    /// <summary>
    /// Passes -1 as the batch id, which Do treats as a request to close all tables.
    /// </summary>
    public CmdCloseBatchTable(AppCommandContext context) : this(context, -1)
    {
    }

    [CommandEntry]
    public CmdCloseBatchTable(AppCommandContext context, short batchId) : base(context)
    {
      m_batchId = batchId;
      // Stored here, so GetActionString formats from this value instead of looking up the batch
      // again.
      m_batchPath = Context.BatchFiles[batchId].BatchFilePath;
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

    /// <summary>
    /// The analysis batch is closed before any table, in both branches.
    /// </summary>
    public override object Do()
    {
      // Batch Analysis must close
      BatchAnalysisContext.CloseBatch();

      // close table
      if(-1 == m_batchId)
        Context.BatchDataSet.CloseAllTables();
      else
        Context.BatchDataSet.CloseBatchTable(m_batchId);
      return null;
    }

    public override object[] GetParameters()
    {
      return new object[]{m_batchId};
    }

    public override string GetActionString()
    {
      return string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdCloseBatch, m_batchPath);
    }
    #endregion
  }
}
