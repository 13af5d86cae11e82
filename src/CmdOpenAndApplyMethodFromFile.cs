/*
 * Loads a method file and applies it to every sample of the batch data set in one command. DoImpl
 * closes the batch, then reuses an active method setup session or starts one. It imports the file
 * into the method data set and applies the method to each batch row. Its finally block accepts
 * changes, ends any active setup session and reopens a batch. DoImpl is static and internal, so
 * other code in the assembly can call it with an explicit batch ID.
 */
using System;
using System.Globalization;
using System.IO;

using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.CommandModel.Model;
using Agilent.MassSpectrometry.DataAnalysis;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Analysis;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
	[CommandClass("QuantOpenAndApplyMethodFromFile")]
	public sealed class CmdOpenAndApplyMethodFromFile : AppCommandBase
	{
		private string pathName;
        /// <summary>
        /// Nothing assigns this field after its initializer, so Do always passes -1 and DoImpl
        /// picks the batch to reopen itself.
        /// </summary>
        private short batchId = -1;

		[CommandEntry]
		public CmdOpenAndApplyMethodFromFile(AppCommandContext context, string methodFilePath) : base(context)
		{
			// Resolved once to an absolute path, so the recorded parameter does not depend on the
			// current directory when the command is replayed.
			pathName = Path.GetFullPath(methodFilePath);
		}

		#region AppCommandBase Members
		/// <summary>
		/// Gets the <see cref="CommandType" /> for this command.
		/// </summary>
		public override CommandType Type
		{
			get { return CommandType.Modify; }
		}

		public override object Do()
		{
			DoImpl(Context, pathName, batchId);
			return null;
		}

		internal static void DoImpl(AppCommandContext context, string methodFilePath, short batchId)
		{
			BatchDataSet batchDataSet = context.BatchDataSet;
			// Without a batch data set nothing changes: no batch is closed or reopened, and no
			// events are turned off.
			if (batchDataSet == null) return;

			// Column events and outlier updates are turned off while every sample is rewritten,
			// and turned back on in the finally.
			batchDataSet.ColumnEventsDisabled = true;
			OutlierDetector outlierDetector = OutlierDetector.GetInstance(batchDataSet);
			outlierDetector.DisableAutoUpdates();

			BatchAnalysisContext.CloseBatch();
			context.OnLargeDataSetChangeStart(EventArgs.Empty);
			try
			{
				// An already active session is reused rather than restarted. Either way, the
				// session is ended in the finally block.
				MethodSetupSession setupSession = MethodSetupSession.IsActive(context) ?
						MethodSetupSession.GetInstance(context) : MethodSetupSession.StartMethodSetup(context, true);

				setupSession.PrepareToImportMethodFromFile();
				context.MethodDataSet.ImportFromFile(methodFilePath);
                foreach (QuantitationDataSet.BatchRow batchRow in batchDataSet.Batch.Select())
                {
                    // The first row's batch ID becomes the batch reopened at the end. With no
                    // rows, it stays at the value passed in.
                    if (batchId == -1)
                    {
                        batchId = batchRow.BatchID;    
                    }
                    batchDataSet.ApplyMethodToSample(batchRow.BatchID, batchRow.SampleID);
                }
			}
			finally
			{
				// Runs even on failure, so the data set accepts partial changes, the setup session is
				// closed and the batch reopened either way.
				batchDataSet.AcceptChanges();
				batchDataSet.ColumnEventsDisabled = false;
				context.OnLargeDataSetChangeEnd(EventArgs.Empty);

                if (MethodSetupSession.IsActive(context))
                {
                    MethodSetupSession.GetInstance(context).EndMethodSetup(true);
                }
				BatchAnalysisContext.OpenBatch(context, batchId);
				outlierDetector.EnableAutoUpdates();
			}
		}

		public override object[] GetParameters()
		{
			return new object[] {
				pathName
			};
		}

		public override string GetActionString()
		{
			return String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdOpenAndApplyMethodFromFile, pathName);
		}
		#endregion

	}
}
