/*
 * Starts a method setup session on the command context. The other method-editing commands then
 * fetch that session through MethodSetupSession.GetInstance. The command takes no arguments, so
 * GetParameters returns an empty array and the action text is a fixed string.
 */
using System;

using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.CommandModel.Model;
using Agilent.MassSpectrometry.DataAnalysis;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
	[CommandClass("QuantStartMethodEditing")]
	public sealed class CmdStartMethodEditing : AppCommandBase
	{
        [CommandEntry]
        public CmdStartMethodEditing(AppCommandContext context) : base(context)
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
			MethodSetupSession.StartMethodSetup(Context);
			return null;
		}
		public override object[] GetParameters()
		{
			return new object[] { };
		}

		public override string GetActionString()
		{
			return ActionStrings.CmdStartMethodEditing;
		}
		#endregion
	}
}
