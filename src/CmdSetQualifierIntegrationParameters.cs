/*
 * Sets a target qualifier's integration parameters and, when the qualifier's modified flag is not
 * already true, sets it to true. The constructor builds both child attribute-set commands. Do runs
 * the parameter write and then the flag write, even when the parameter write fails.
 * GetActionString tries to describe the change as a list of parameter differences. It falls back
 * to the child command's own text when the old and new values cannot be compared.
 */
using System;
using System.Collections.Generic;
using Agilent.MassSpectrometry.CommandModel;
using Model = Agilent.MassSpectrometry.CommandModel.Model;
using Agilent.MassSpectrometry.DataAnalysis;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Agilent.MassSpectrometry.WorkflowModel;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    [CommandClass("SetQualifierIntegrationParameters")]
    public sealed class CmdSetQualifierIntegrationParameters : AppCommandBase
    {
        [CommandEntry]
        public CmdSetQualifierIntegrationParameters(AppCommandContext context,
            short batchId, short sampleId, short compoundId, short qualifierId,
            string integrationParams) :
            base(context)
        {
            qualifierRowId = new TargetQualifierRowId(batchId, sampleId, compoundId, qualifierId);
            this.integrationParams = integrationParams;
            // Always built, even for null parameters, so Dispose and Do use it without a null
            // check.
            this.cmdSetIntegrationParams = new CmdSetTargetQualifierAttribute(context,
                batchId, sampleId, compoundId, qualifierId, "IntegrationParameters",
                integrationParams);
            QuantitationDataSet.TargetQualifierRow row = (QuantitationDataSet.TargetQualifierRow)qualifierRowId.FindRow(Context.BatchDataSet);
            if (row != null)
            {
                // A flag already true needs no command. A missing row also leaves this command
                // null.
                if ( row.IsIntegrationParametersModifiedNull() || (!row.IntegrationParametersModified) )
                {
                    this.cmdSetIntegrationParamsModified = new CmdSetTargetQualifierAttribute(context,
                        batchId, sampleId, compoundId, qualifierId,
                        CmdSetQualifierIntegrationParameters.IntegrationParametersModified, true);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.cmdSetIntegrationParams.Dispose();
                this.cmdSetIntegrationParams = null;
                if (this.cmdSetIntegrationParamsModified != null)
                {
                    this.cmdSetIntegrationParamsModified.Dispose();
                    this.cmdSetIntegrationParamsModified = null;
                }
            }
            base.Dispose(disposing);
        }

        public override Model.CommandType Type
        {
            get { return Model.CommandType.AppModify; }
        }

        public override object Do()
        {
            try
            {
                this.cmdSetIntegrationParams.Do();
            }
            finally
            {
                // Run in finally so the qualifier is marked modified even if the parameter write
                // throws.
                if (this.cmdSetIntegrationParamsModified != null)
                {
                    this.cmdSetIntegrationParamsModified.Do();
                }
            }
            return null;
        }

        public override object[] GetParameters()
        {
            return new object[] { qualifierRowId.BatchId, qualifierRowId.SampleId,
				qualifierRowId.CompoundId, qualifierRowId.QualifierId, integrationParams };
        }

        public override string GetActionString()
        {
            string result = null;
            try
            {
                // Old value as held by the child command; a null old or new value, or parameters
                // of different integrator types, cannot be diffed.
                string oldIntegratorParams = 
                    (string)this.cmdSetIntegrationParams.OldValue;
                string newIntegratorParams = integrationParams;
                if (   (oldIntegratorParams == null)
                    || (newIntegratorParams == null)
                    || (!GeneralIntegrator.AreParametersOfSameIntegratorType(
                            oldIntegratorParams, newIntegratorParams)) )
                {
                    // Hopeless to try to report something - do the base thing
                    result = this.cmdSetIntegrationParams.GetActionString();
                }
                else
                {
                    // Formulate a string to report the action with some extra info
                    QuantitationDataSet.TargetQualifierRow qualifierRow =
                        (QuantitationDataSet.TargetQualifierRow)qualifierRowId.FindRow(
                            Context.BatchDataSet);
                    QuantitationDataSet.TargetCompoundRow analyteRow =
                        qualifierRow.TargetCompoundRowParent;
                    // Differences are computed using the parent compound's integrator, not
                    // anything stored on the qualifier.
                    Dictionary<string, object[]> diffs =
                        GeneralIntegrator.GetParameterDiffs(
                            analyteRow.Integrator, oldIntegratorParams,
                            newIntegratorParams);
                    // When the comparison yields no differences, result stays null and is returned
                    // as such.
                    if ((diffs != null) && (diffs.Count > 0))
                    {
                        // Action is as given and changes were detected
                        string qualifierName = qualifierRow.IsTransitionNull() ?
                            string.Empty : qualifierRow.Transition;
                        string analyteName = analyteRow.GetCompoundName();
                        QuantitationDataSet.BatchRow batchRow =
                            analyteRow.BatchRowParent;
                        string sampleName = batchRow.IsDataFileNameNull() ?
                            string.Empty : batchRow.DataFileName;
                        // The format receives qualifier name, compound name, sample file name,
                        // then the differences text.
                        result = string.Format(
                            System.Globalization.CultureInfo.CurrentUICulture,
                            ActionStrings.CmdSetQualifierIntegrationParameters,
                            qualifierName, analyteName,
                            sampleName,
                            GeneralIntegrator.GetDiffsActionString(diffs));
                    }
                }
            }
            catch (Exception)
            {
                // Ultimately fall back to base action string computation
                result = this.cmdSetIntegrationParams.GetActionString();
            }
            return result;
        }

        /// <summary>
        /// Column name written by the flag command, and shared within the assembly.
        /// </summary>
        internal const string IntegrationParametersModified =
            "IntegrationParametersModified";

		private TargetQualifierRowId qualifierRowId;
        private string integrationParams;
        private CmdSetTargetQualifierAttribute cmdSetIntegrationParams;
        private CmdSetTargetQualifierAttribute cmdSetIntegrationParamsModified;
    }
}
