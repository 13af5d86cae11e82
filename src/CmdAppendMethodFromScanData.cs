/*
 * Adds method entries built from the scan data of one sample folder, with a named library, by
 * handing both strings to the method setup session fetched from the command context. The folder
 * path and library name are the only state. They are returned by GetParameters so the command can
 * be replayed, and they fill in the action text.
 */
using System;
using System.Globalization;
using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.CommandModel.Model;
using Agilent.MassSpectrometry.DataAnalysis;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
	[CommandClass("QuantAppendMethodFromScanData")]
	public sealed class CmdAppendMethodFromScanData : AppCommandBase
	{
		private string sampleDirPath;
		private string libraryName;

		[CommandEntry]
		public CmdAppendMethodFromScanData(AppCommandContext context, string sampleDirPath, string libraryName)
			: base(context)
		{
			this.sampleDirPath = sampleDirPath;
			this.libraryName = libraryName;
		}

		#region AppCommandBase Members
		
		public override CommandType Type
		{
			get { return CommandType.Modify; }
		}
			
		public override object Do()
		{
			MethodSetupSession.GetInstance(Context).AppendMethodFromScanData(sampleDirPath, libraryName);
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
            // A null library name is formatted by String.Format as an empty string, so this single
            // format is used whether or not a library was given.
            return String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdAppendMethodFromScanDataWithLibrarySearch, sampleDirPath, libraryName);
		}
		#endregion
	}
}
