/*
 * A command that writes one column of a batch TargetQualifier row and marks that batch dirty. The
 * row is found from batch, sample, compound and qualifier ids. The constructor reads the column's
 * value before any change and keeps it in OldValue. Do finds the row again and writes the new
 * value. GetParameters returns the constructor's arguments after the context, in the same order.
 * GetActionString describes the change using the qualifier's transition, its compound's name and
 * the sample's data file. When a row or value is missing, it falls back to the ids or an empty
 * file name.
 */
using System;
using System.Data;
using System.Globalization;
using Agilent.MassSpectrometry.CommandModel;
using Model = Agilent.MassSpectrometry.CommandModel.Model;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// Sets one column of a batch TargetQualifier row. It is used by other commands and has no
    /// command name of its own.
    /// </summary>
    public sealed class CmdSetTargetQualifierAttribute : AppCommandBase
    {
        /// <summary>
        /// Identifies the row; it is resolved against the batch data set each time it is needed.
        /// </summary>
        private TargetQualifierRowId qualifierRowId;
        private string column;
        /// <summary>
        /// The value to write; null clears the column.
        /// </summary>
        private object value;

        public CmdSetTargetQualifierAttribute(AppCommandContext context, short batchId, short sampleId, short compoundId,
            short qualifierId, string column, object value) : base(context)
        {
            this.qualifierRowId = new TargetQualifierRowId(batchId, sampleId, compoundId, qualifierId);
            this.column = column;
            this.value = value;
            // The old value is read now, so it describes the row before the command runs.
            DataRow row = qualifierRowId.FindRow(context.BatchDataSet);
            // DBNull becomes null here, which is the same convention Do uses when it writes a null
            // value.
            OldValue = (row == null || row.IsNull(column)) ? null : row[column];
        }

        /// <summary>
        /// The column's value when the command was built; null for DBNull or a missing row.
        /// </summary>
        public object OldValue { get; private set; }

        /// <summary>
        /// Reports this command as an edit command.
        /// </summary>
        public override Model.CommandType Type
        {
            get { return Model.CommandType.EditType; }
        }

        public override object Do()
        {
            // The row is looked up again, so Do acts on the data set as it is when the command
            // runs.
            DataRow row = qualifierRowId.FindRow(Context.BatchDataSet);
            // A row removed after construction makes Do fail, and nothing is written.
            if (row == null)
                throw new ApplicationCommandException("Qualifier " + qualifierRowId.QualifierId + " is not in compound " + qualifierRowId.CompoundId + ".");
            // A null value is stored as DBNull.
            row[column] = value ?? DBNull.Value;
            // The batch is marked dirty after the write.
            Context.SetBatchDirty(qualifierRowId.BatchId, true);
            return null;
        }

        public override object[] GetParameters()
        {
            // Same order as the constructor's parameters after the context.
            return new object[] { qualifierRowId.BatchId, qualifierRowId.SampleId, qualifierRowId.CompoundId, qualifierRowId.QualifierId, column, value };
        }

        public override string GetActionString()
        {
            // The row may be missing, so each part of the text below falls back to an id or an
            // empty string.
            QuantitationDataSet.TargetQualifierRow row = (QuantitationDataSet.TargetQualifierRow)qualifierRowId.FindRow(Context.BatchDataSet);
            QuantitationDataSet.TargetCompoundRow compoundRow = row == null ? null : row.TargetCompoundRowParent;
            // A null transition shows the qualifier id instead.
            string transition = row == null || row.IsTransitionNull() ? qualifierRowId.QualifierId.ToString(CultureInfo.CurrentUICulture) : row.Transition;
            string compoundName = compoundRow == null ? qualifierRowId.CompoundId.ToString(CultureInfo.CurrentUICulture) : compoundRow.GetCompoundName();
            // The data file name comes from the compound row's parent batch row.
            string dataFileName = compoundRow == null || compoundRow.BatchRowParent == null || compoundRow.BatchRowParent.IsDataFileNameNull() ? string.Empty : compoundRow.BatchRowParent.DataFileName;
            return string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdSetTargetQualifierAttribute, column, transition, compoundName, dataFileName, value);
        }
    }
}
