using System;
using System.Data;
using System.Globalization;
using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Analysis;
using Model = Agilent.MassSpectrometry.CommandModel.Model;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// Sets one column of a batch TargetCompound row, and integrates the compound again on request.
    /// It is used by other commands and has no command name of its own.
    /// </summary>
    public sealed class CmdSetTargetCompoundAttribute : AppCommandBase
    {
        private TargetCompoundRowId compoundRowId;
        private string column;
        private object value;
        private bool integrate;

        public CmdSetTargetCompoundAttribute(AppCommandContext context, short batchId, short sampleId, short compoundId,
            string column, object value, bool integrate) : base(context)
        {
            this.compoundRowId = new TargetCompoundRowId(batchId, sampleId, compoundId);
            this.column = column;
            this.value = value;
            this.integrate = integrate;
            // The old value is read now, so it describes the row before the command runs.
            DataRow row = compoundRowId.FindRow(context.BatchDataSet);
            OldValue = (row == null || row.IsNull(column)) ? null : row[column];
        }

        /// <summary>
        /// The column's value when the command was built; null for DBNull or a missing row.
        /// </summary>
        public object OldValue { get; private set; }

        public override Model.CommandType Type
        {
            get { return Model.CommandType.EditType; }
        }

        public override object Do()
        {
            DataRow row = compoundRowId.FindRow(Context.BatchDataSet);
            if (row == null)
                throw new ApplicationCommandException("Compound " + compoundRowId.CompoundId + " is not in sample " + compoundRowId.SampleId + ".");
            row[column] = value ?? DBNull.Value;
            Context.SetBatchDirty(compoundRowId.BatchId, true);
            if (integrate)
            {
                Context.PrepareForQuantitation(compoundRowId.BatchId);
                BatchAnalysisContext.GetCompound(compoundRowId).Integrate(true);
            }
            return null;
        }

        public override object[] GetParameters()
        {
            return new object[] { compoundRowId.BatchId, compoundRowId.SampleId, compoundRowId.CompoundId, column, value, integrate };
        }

        public override string GetActionString()
        {
            QuantitationDataSet.TargetCompoundRow row = (QuantitationDataSet.TargetCompoundRow)compoundRowId.FindRow(Context.BatchDataSet);
            string compoundName = row == null ? compoundRowId.CompoundId.ToString(CultureInfo.CurrentUICulture) : row.GetCompoundName();
            string dataFileName = row == null || row.BatchRowParent == null || row.BatchRowParent.IsDataFileNameNull() ? string.Empty : row.BatchRowParent.DataFileName;
            return string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdSetTargetCompoundAttribute, column, compoundName, dataFileName, value);
        }
    }
}
