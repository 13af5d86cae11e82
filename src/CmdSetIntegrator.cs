/*
 * Sets the integrator of a target compound in one sample and, when the compound's integration
 * parameters are not already marked modified, marks them modified. The constructor builds both
 * child attribute-set commands. Do runs them, and a null integrator makes the command do nothing
 * and report no action text.
 */
using System;
using Agilent.MassSpectrometry.CommandModel;
using Model = Agilent.MassSpectrometry.CommandModel.Model;
using Agilent.MassSpectrometry.WorkflowModel;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    [CommandClass("SetIntegrator")]
    public sealed class CmdSetIntegrator : AppCommandBase
    {
        [CommandEntry]
        public CmdSetIntegrator(AppCommandContext context, short batchId,
            short sampleId, short compoundId, string integrator) :
            base(context)
        {
            compoundRowId = new TargetCompoundRowId(batchId, sampleId, compoundId);
            this.integrator = integrator;
            // With a null integrator neither child command is built, so Do does nothing and
            // GetActionString returns null.
            if (integrator != null)
            {
                this.cmdSetIntegrator = new CmdSetTargetCompoundAttribute(context,
                    batchId, sampleId, compoundId, "Integrator", integrator, false);
                QuantitationDataSet.TargetCompoundRow row = (QuantitationDataSet.TargetCompoundRow)compoundRowId.FindRow(Context.BatchDataSet);
                if (row != null)
                {
                    // The flag command is built only when the flag is null or false; a flag
                    // already true needs no write. A missing row likewise gets no flag command.
                    if (row.IsIntegrationParametersModifiedNull() || (!row.IntegrationParametersModified))
                    {
                        this.cmdSetIntegrationParamsModified = new CmdSetTargetCompoundAttribute(context,
                            batchId, sampleId, compoundId, "IntegrationParametersModified",
                            true, false);
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The flag command can exist only when the integrator command does, so checking the
            // integrator command first covers both.
            if (disposing && (this.cmdSetIntegrator != null))
            {
                this.cmdSetIntegrator.Dispose();
                this.cmdSetIntegrator = null;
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
            if (this.cmdSetIntegrator != null)
            {
                try
                {
                    this.cmdSetIntegrator.Do();
                }
                finally
                {
                    // Do this now even if the set-integrator command fails. Otherwise,
                    // integration parameters could appear unmodified when they are.
                    if (this.cmdSetIntegrationParamsModified != null)
                    {
                        this.cmdSetIntegrationParamsModified.Do();
                    }
                }
            }
            return null;
        }

        public override object[] GetParameters()
        {
            // Order matches the constructor's arguments, integrator last, so the command can be
            // rebuilt.
            return new object[] { compoundRowId.BatchId, compoundRowId.SampleId,
				compoundRowId.CompoundId, integrator };
        }

        public override string GetActionString()
        {
            if (this.cmdSetIntegrator != null)
            {
                // If there is integrator to set, return the action string for the command
                // that sets the integrator.
                return this.cmdSetIntegrator.GetActionString();
            }
            return null;
        }

        private TargetCompoundRowId compoundRowId;
        private string integrator;
        private CmdSetTargetCompoundAttribute cmdSetIntegrator;
        /// <summary>
        /// Null when the integrator is null, the row is missing, or the flag was already set.
        /// </summary>
        private CmdSetTargetCompoundAttribute cmdSetIntegrationParamsModified;
    }
}
