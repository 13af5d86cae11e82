/*
 * Restores one qualifier's integration parameters from the first row the batch data set reports as
 * unmodified for the same batch, compound and qualifier, and clears the qualifier's modified flag.
 * The constructor does the lookup and builds the child attribute-set commands. Do runs them or
 * throws when no source row exists. The compound-level restore command creates and runs one of
 * these per qualifier.
 */
using System;
using System.Globalization;
using Agilent.MassSpectrometry.CommandModel;
using Model = Agilent.MassSpectrometry.CommandModel.Model;
using Agilent.MassSpectrometry.WorkflowModel;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    [CommandClass("RestoreQualifierIntegrationParameters")]
    public sealed class CmdRestoreQualifierIntegrationParameters : AppCommandBase
    {
        [CommandEntry]
        public CmdRestoreQualifierIntegrationParameters(AppCommandContext context,
            short batchId, short sampleId, short compoundId, short qualifierId) :
            base(context)
        {
            // The row id includes the sample, while the lookup below uses batch, compound and
            // qualifier ids only.
            qualifierRowId = new TargetQualifierRowId(batchId, sampleId, compoundId, qualifierId);
            QuantitationDataSet.TargetQualifierRow[] methodQualifierRows =
                context.BatchDataSet.FindQualifierRowsWithUnmodifiedIntegrationParameters(
                batchId, compoundId, qualifierId);
            // A null or empty result leaves foundMethodQualifier false, and the parameter command
            // is then never created.
            if ((methodQualifierRows != null) && (methodQualifierRows.Length > 0))
            {
                this.foundMethodQualifier = true;
                // A null source column becomes a null value to write, since reading it through the
                // typed property would fail.
                string integrationParams =
                    methodQualifierRows[0].IsIntegrationParametersNull() ? null :
                    methodQualifierRows[0].IntegrationParameters;
                this.cmdSetIntegrationParams = new CmdSetTargetQualifierAttribute(context,
                    batchId, sampleId, compoundId, qualifierId, "IntegrationParameters",
                    integrationParams);
            }
            // Built in every case and sets IntegrationParametersModified to false, so Dispose
            // always has it to release.
            this.cmdSetIntegrationParamsModified = new CmdSetTargetQualifierAttribute(context,
                batchId, sampleId, compoundId, qualifierId,
                "IntegrationParametersModified", false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose integration command only if we found a method qualifier
                if (foundMethodQualifier)
                {
                    this.cmdSetIntegrationParams.Dispose();
                    this.cmdSetIntegrationParams = null;
                }
                // Always dispose the 'modified' command.
                this.cmdSetIntegrationParamsModified.Dispose();
                this.cmdSetIntegrationParamsModified = null;
            }
            base.Dispose(disposing);
        }

        public override Model.CommandType Type
        {
            get { return Model.CommandType.AppModify; }
        }

        public override object Do()
        {
            // Clearing the flag and writing the parameters happen only together, and only when a
            // source row exists.
            if (foundMethodQualifier)
            {
                // Marked unmodified only when there are unmodified parameters to restore.
                this.cmdSetIntegrationParamsModified.Do();
                // If we found an unmodified integration method qualifier, 
                // restore the current qualifier from the method.
                this.cmdSetIntegrationParams.Do();
            }
            else
            {
                // Error. If we can't find a method to use just error out.
                QuantitationDataSet.TargetQualifierRow row = (QuantitationDataSet.TargetQualifierRow)
                    this.qualifierRowId.FindRow(this.Context.BatchDataSet);
                // With the target row present, the message names its transition and its parent
                // compound; otherwise qualifier id and compound id fill the same two placeholders.
                if (row != null)
                {
                    throw new ApplicationCommandException(string.Format(
                        CultureInfo.CurrentUICulture,
                        ExceptionMessages.FailedToFindUnmodifiedQualifierIntegrationMethod,
                        row.Transition,
                        row.TargetCompoundRowParent.CompoundName));
                }
                else
                {
                    throw new ApplicationCommandException(string.Format(
                        CultureInfo.CurrentUICulture,
                        ExceptionMessages.FailedToFindUnmodifiedQualifierIntegrationMethod,
                        this.qualifierRowId.QualifierId, this.qualifierRowId.CompoundId));
                }
            }
            return null;
        }

        public override object[] GetParameters()
        {
            // Order matches the constructor's batch, sample, compound and qualifier arguments so
            // the command can be rebuilt.
            return new object[] { qualifierRowId.BatchId, qualifierRowId.SampleId, qualifierRowId.CompoundId,
                qualifierRowId.QualifierId };
        }

        public override string GetActionString()
        {
            string result = null;
            try
            {
                // A missing row or parent throws here and drops to the id-based text in the catch.
                QuantitationDataSet.TargetQualifierRow qualifierRow = 
                    (QuantitationDataSet.TargetQualifierRow)qualifierRowId.FindRow(this.Context.BatchDataSet);
                QuantitationDataSet.TargetCompoundRow analyteRow =
                    qualifierRow.TargetCompoundRowParent;
                string compoundName = analyteRow.GetCompoundName();
                // A null data file name is shown as an empty string.
                string dataFileName = analyteRow.BatchRowParent.IsDataFileNameNull() ?
                    string.Empty : analyteRow.BatchRowParent.DataFileName;
                result = string.Format(
                    System.Globalization.CultureInfo.CurrentUICulture,
                    ActionStrings.CmdRestoreQualifierIntegrationParameters,
                    qualifierRow.Transition, compoundName, dataFileName);
            }
            catch (Exception)
            {
                // The fallback text receives qualifier id, compound id, then sample id.
                result = string.Format(
                    System.Globalization.CultureInfo.CurrentUICulture,
                    ActionStrings.CmdRestoreQualifierIntegrationParametersUnknown,
                    qualifierRowId.QualifierId, qualifierRowId.CompoundId,
                    qualifierRowId.SampleId);
            }
            return result;
        }

        private TargetQualifierRowId qualifierRowId;
        private CmdSetTargetQualifierAttribute cmdSetIntegrationParams;
        private CmdSetTargetQualifierAttribute cmdSetIntegrationParamsModified;
        /// <summary>
        /// True only when the constructor found a source row; it guards use and disposal of
        /// cmdSetIntegrationParams.
        /// </summary>
        private bool foundMethodQualifier;
    }
}
