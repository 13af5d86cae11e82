/*
 * Builds a new method from the scan data of one sample folder, optionally with a library search,
 * by passing both strings to the method setup session. The folder path and library name are kept
 * so they can be replayed through GetParameters and shown in the action text.
 */
using System;
using System.Globalization;

using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.CommandModel.Model;
using Agilent.MassSpectrometry.DataAnalysis;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
	[CommandClass("QuantCreateMethodFromScanData")]
	public sealed class CmdCreateMethodFromScanData : AppCommandBase
	{
		private string sampleDirPath;
		private string libraryName;

		[CommandEntry]
		public CmdCreateMethodFromScanData(AppCommandContext context, string sampleDirPath, string libraryName)
			: base(context)
		{
			this.sampleDirPath = sampleDirPath;
			this.libraryName = libraryName;
		}

		/// <summary>
		/// Without a library, the library name is stored as null. Do passes it on as null, and
		/// GetActionString tests for it.
		/// </summary>
		public CmdCreateMethodFromScanData(AppCommandContext context, string sampleDirPath)
			: this(context, sampleDirPath, null)
		{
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
			MethodSetupSession.GetInstance(Context).CreateMethodFromScanData(sampleDirPath, libraryName);
			return null;
		}
		public override object[] GetParameters()
		{
			return new object[] { 
				sampleDirPath, libraryName
            };
		}

		public override string GetActionString()
		{
            // Only null selects the format with no library placeholder. An empty string still
            // counts as a library and takes the longer format.
            if (libraryName == null)
            {
                return String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdCreateMethodFromScanData, sampleDirPath);
            }
            else
            {
                return String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdCreateMethodFromScanDataWithLibrarySearch, sampleDirPath, libraryName);
            }
		}
		#endregion
	}
}
