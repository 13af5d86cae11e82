/*
 * Restores a target compound's integrator and integration parameters from the first row that the
 * batch data set reports as unmodified for the same batch and compound, and clears the compound's
 * modified flag. The constructor does that lookup and builds the child attribute-set commands up
 * front. Do then runs them and afterwards runs a qualifier restore command for each qualifier id
 * captured at construction. When no such row exists, only the flag command is built and Do throws
 * without changing anything.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Agilent.MassSpectrometry.CommandModel;
using Model = Agilent.MassSpectrometry.CommandModel.Model;
using Agilent.MassSpectrometry.WorkflowModel;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    [CommandClass("RestoreIntegrationParameters")]
    public sealed class CmdRestoreIntegrationParameters : AppCommandBase
    {
        [CommandEntry]
        public CmdRestoreIntegrationParameters(AppCommandContext context,
            short batchId, short sampleId, short compoundId) :
            base(context)
        {
            // The row id addresses the compound in the given sample, but the lookup below is keyed
            // by batch and compound only, without the sample id.
            compoundRowId = new TargetCompoundRowId(batchId, sampleId, compoundId);
            QuantitationDataSet.TargetCompoundRow[] methodCompoundRows = 
                context.BatchDataSet.FindCompoundRowsWithUnmodifiedIntegrationParameters(batchId, compoundId);
            // Null and empty results are treated alike: foundMethodCompound stays false and the
            // integrator and parameter commands are never created, which Dispose and Do both
            // depend on.
            if( (methodCompoundRows != null) && (methodCompoundRows.Length > 0) )
            {
                this.foundMethodCompound = true;
                this.cmdSetIntegrator = new CmdSetTargetCompoundAttribute(context, batchId, sampleId, compoundId, 
                    "Integrator", methodCompoundRows[0].Integrator, false);
                // A null column in the source row is carried over as null instead of being read,
                // because reading a null column through the typed property fails.
                string integrationParams =
                    methodCompoundRows[0].IsIntegrationParametersNull() ? null :
                    methodCompoundRows[0].IntegrationParameters;
                this.cmdSetIntegrationParams = new CmdSetTargetCompoundAttribute(context,
                    batchId, sampleId, compoundId, "IntegrationParameters",
                    integrationParams, false);
                // The qualifiers are collected now, before any command has run.
                this.qualifiersToRestore = GetQualifiersToRestore(methodCompoundRows[0]);
            }
            // The flag command, which writes false to IntegrationParametersModified, is built
            // whether or not a source row was found, so Dispose can release it unconditionally.
            this.cmdSetIntegrationParamsModified = new CmdSetTargetCompoundAttribute(context,
                batchId, sampleId, compoundId, "IntegrationParametersModified", false, false);
        }

        /// <summary>
        /// Get ids of the qualifiers of the current compound, provided a method
        /// compound is given and the current compound has an integrator.
        /// </summary>
        /// <param name="methodCompoundRow">Method compound for current compound.</param>
        /// <returns>List of qualifier ids.</returns>
        private List<short> GetQualifiersToRestore(
            QuantitationDataSet.TargetCompoundRow methodCompoundRow)
        {
            // Never returns null; a missing argument or target row gives an empty list.
            List<short> result = new List<short>();
            if (methodCompoundRow != null)
            {
                // Reads the compound in the target sample through compoundRowId, so that field
                // must be assigned before this is called, as the constructor does.
                QuantitationDataSet.TargetCompoundRow currentCompoundRow =
                    (QuantitationDataSet.TargetCompoundRow)this.compoundRowId.FindRow(Context.BatchDataSet);
                // A compound without an integrator yields no qualifiers; otherwise every child
                // qualifier row's id is collected, so qualifiers 1 and 3 give [1, 3].
                if ((currentCompoundRow != null) && (!currentCompoundRow.IsIntegratorNull()))
                {
                    foreach (QuantitationDataSet.TargetQualifierRow qualifierRow in
                        currentCompoundRow.GetTargetQualifierRows())
                    {
                        result.Add(qualifierRow.QualifierID);
                    }
                }
            }
            return result;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only dispose command to set integrator and params if we found
                // the compound in the method.
                if (foundMethodCompound)
                {
                    this.cmdSetIntegrator.Dispose();
                    this.cmdSetIntegrator = null;
                    this.cmdSetIntegrationParams.Dispose();
                    this.cmdSetIntegrationParams = null;
                }
                // The flag command was always built, so it is disposed unconditionally.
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
            // The flag is cleared before the integrator and parameters are written, and all three
            // run only on this path.
            if (foundMethodCompound)
            {
                // Marked unmodified only when there are unmodified parameters to restore.
                this.cmdSetIntegrationParamsModified.Do();
                // If we found an unmodified integration method compound, 
                // restore the current compound from the method copy.
                this.cmdSetIntegrator.Do();
                this.cmdSetIntegrationParams.Do();
            }
            else
            {
                // Error. If we can't find a method to use just error out.
                QuantitationDataSet.TargetCompoundRow row = (QuantitationDataSet.TargetCompoundRow)
                    this.compoundRowId.FindRow(this.Context.BatchDataSet);
                // The compound name fills the message when the target row exists; otherwise the
                // numeric compound id takes the same placeholder.
                if (row != null)
                {
                    throw new ApplicationCommandException(string.Format(
                        CultureInfo.CurrentUICulture,
                        ExceptionMessages.FailedToFindUnmodifiedIntegrationMethod,
                        row.CompoundName));
                }
                else
                {
                    throw new ApplicationCommandException(string.Format(
                        CultureInfo.CurrentUICulture,
                        ExceptionMessages.FailedToFindUnmodifiedIntegrationMethod,
                        this.compoundRowId.CompoundId));
                }
            }
            // Reached only when a source row was found, so qualifiersToRestore is set here; when
            // none was found, the throw above means this never runs with the null field.
            RestoreQualifiers();
            return null;
        }

        private void RestoreQualifiers()
        {
            // For each qualifier to restore, construct and do a qualifier restore command.
            foreach (short qualifierId in this.qualifiersToRestore)
            {
                // Each child does its own source-row lookup at construction and throws from Do
                // when its qualifier has none, which stops the remaining qualifiers.
                CmdRestoreQualifierIntegrationParameters restoreCommand =
                    new CmdRestoreQualifierIntegrationParameters(this.Context,
                        compoundRowId.BatchId, compoundRowId.SampleId, compoundRowId.CompoundId, qualifierId);
                restoreCommand.Do();
            }
        }

        public override object[] GetParameters()
        {
            // Order matches the constructor's batch, sample and compound arguments so the command
            // can be rebuilt from them.
            return new object[] { compoundRowId.BatchId, compoundRowId.SampleId, compoundRowId.CompoundId };
        }

        public override string GetActionString()
        {
            string result = null;
            try
            {
                // A missing row surfaces as an exception here and drops to the id-based text in
                // the catch.
                QuantitationDataSet.TargetCompoundRow row = (QuantitationDataSet.TargetCompoundRow)compoundRowId.FindRow(this.Context.BatchDataSet);
                string compoundName = row.GetCompoundName();
                string dataFileName = row.BatchRowParent.IsDataFileNameNull() ?
                    string.Empty : row.BatchRowParent.DataFileName;
                result = string.Format(
                    System.Globalization.CultureInfo.CurrentUICulture,
                    ActionStrings.CmdRestoreIntegrationParameters, compoundName, dataFileName);
            }
            catch (Exception)
            {
                // The fallback text receives compound id first, then sample id.
                result = string.Format(
                    System.Globalization.CultureInfo.CurrentUICulture,
                    ActionStrings.CmdRestoreIntegrationParametersUnknown, compoundRowId.CompoundId,
                    compoundRowId.SampleId);
            }
            return result;
        }

        private TargetCompoundRowId compoundRowId;
        private CmdSetTargetCompoundAttribute cmdSetIntegrator;
        private CmdSetTargetCompoundAttribute cmdSetIntegrationParams;
        private CmdSetTargetCompoundAttribute cmdSetIntegrationParamsModified;
        /// <summary>
        /// True only when the constructor found a source row; it tells which child commands exist.
        /// </summary>
        private bool foundMethodCompound;
        /// <summary>
        /// Null when no source row was found.
        /// </summary>
        private List<short> qualifiersToRestore;
    }
}
