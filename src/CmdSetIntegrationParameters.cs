/*
 * Sets a compound's integration parameter string in the batch data set through an inner
 * CmdSetTargetCompoundAttribute command. If the row's IntegrationParametersModified flag is null
 * or false, a second attribute command sets that flag to true. Both inner commands are created in
 * the constructor, so whether the flag is set depends on the row's state at construction time. Do
 * runs them in order and Dispose releases them. GetActionString tries to list only the parameters
 * that changed and falls back to the inner command's own text.
 */
using System;
using System.Collections.Generic;
using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.CommandModel.Model;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Analysis;
using Agilent.MassSpectrometry.DataAnalysis;
using System.Globalization;
using Agilent.MassSpectrometry.CommandModel.CommandVariant;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// Command that edits the integration parameters stored for a compound
    /// </summary>
    [CommandClass("SetIntegrationParameters")]
    public sealed class CmdSetIntegrationParameters : AppCommandBase
    {
        #region MapperAccessors
        /// <summary>
        /// Column name given to the inner attribute command that sets the modified flag.
        /// </summary>
        internal const string IntegrationParametersModified = "IntegrationParametersModified";
        #endregion // MapperAccessors

        #region Private Data
        private TargetCompoundRowId compoundRowId;
        private string integrationParams;

        /// <summary>
        /// Writes the "IntegrationParameters" column; its OldValue supplies the previous string for
        /// the action text.
        /// </summary>
        private CmdSetTargetCompoundAttribute cmdSetIntegrationParams;
        /// <summary>
        /// Null when the compound row was not found or its flag was already true, so every use
        /// checks for null.
        /// </summary>
        private CmdSetTargetCompoundAttribute cmdSetIntegrationParamsModified;
        #endregion // Private Data

        #region Constructors
        /// <summary>
        /// XML friendly constructor of the SetIntegrationParameters command
        /// </summary>
		[CommandEntry()]
        public CmdSetIntegrationParameters(
            AppCommandContext context,
            short batchId,
            short sampleId, 
            short compoundId,
            string integrationParams) : 
            base(context)
        {
            this.compoundRowId = new TargetCompoundRowId(batchId, sampleId, compoundId);
            this.integrationParams = integrationParams;
            this.cmdSetIntegrationParams = new CmdSetTargetCompoundAttribute(context, batchId, sampleId, compoundId, 
                "IntegrationParameters", integrationParams, false);
            // Looked up in the batch data set at construction, before Do changes anything.
            QuantitationDataSet.TargetCompoundRow compoundRow = (QuantitationDataSet.TargetCompoundRow)compoundRowId.FindRow(
                this.Context.BatchDataSet);
            if (compoundRow != null)
            {
                if (compoundRow.IsIntegrationParametersModifiedNull() || !compoundRow.IntegrationParametersModified)
                {
                    this.cmdSetIntegrationParamsModified = new CmdSetTargetCompoundAttribute(context, batchId, sampleId, compoundId,
                        IntegrationParametersModified, true, false);
                }
            }
        }

        /// <summary>
        /// IDisposable pattern implementation
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Not null-checked because the constructor always creates it.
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
        #endregion // Constructors

        #region AppCommandBase Overrides
        /// <summary>
        /// Gets the command type
        /// </summary>
        public override CommandType Type
        {
            get { return CommandType.EditType; }
        }

        /// <summary>
        /// Handler for applying the new integration parameters
        /// </summary>
        /// <returns>null</returns>
        public override object Do()
        {
            this.cmdSetIntegrationParams.Do();
            // Not reached when writing the parameter string throws, so the flag follows the
            // parameters.
            if (this.cmdSetIntegrationParamsModified != null)
            {
                this.cmdSetIntegrationParamsModified.Do();
            }
            return null;
        }

        public override object[] GetParameters()
        {
            // Same order as the constructor's arguments after the context.
            return new object[] { 
                this.compoundRowId.BatchId, 
                this.compoundRowId.SampleId, 
                this.compoundRowId.CompoundId,
                this.integrationParams
            };
        }

        /// <summary>
        /// Produces a string for display in the Undo / Redo tooltips.
        /// </summary>
        /// <returns>Readable string.</returns>
        public override string GetActionString()
        {
            string action = null;

            // Try to provide something slightly more readable depending on what's changing
            try
            {
                // The string that was stored before the inner command ran.
                string oldParams = (string)cmdSetIntegrationParams.OldValue;
                string newParams = this.integrationParams;

                // A per-parameter breakdown is tried only when both strings exist and both belong
                // to the same integrator type.
                if (oldParams == null || newParams == null || !GeneralIntegrator.AreParametersOfSameIntegratorType(oldParams, newParams))
                {
                    // Can't break down changes, display the entire table
                    action = cmdSetIntegrationParams.GetActionString();
                }
                else
                {
                    QuantitationDataSet.TargetCompoundRow compoundRow = (QuantitationDataSet.TargetCompoundRow)
                        compoundRowId.FindRow(this.Context.BatchDataSet);
                    // Diffs are computed against the row's current Integrator.
                    Dictionary<string, object[]> diffs = GeneralIntegrator.GetParameterDiffs(compoundRow.Integrator, oldParams, newParams);
                    // If there are no differences, action stays null and null is returned.
                    if (diffs != null && diffs.Count > 0)
                    {
                        // Display the changes to the parameters
                        string compoundName = compoundRow.GetCompoundName();
                        QuantitationDataSet.BatchRow batchRow = compoundRow.BatchRowParent;
                        // The sample name is taken from the parent batch row's DataFileName, or is
                        // empty when that is null.
                        string sampleName = (batchRow.IsDataFileNameNull()) ? string.Empty : batchRow.DataFileName;
                        action = string.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdSetIntegrationParameters,
                            compoundName, sampleName, GeneralIntegrator.GetDiffsActionString(diffs));
                    }
                }
            }
            catch (Exception)
            {
                // Unexpected, use the existing action string
                action = cmdSetIntegrationParams.GetActionString();
            }
            return action;
        }
        #endregion // AppCommandBase Overrides
    }
}
