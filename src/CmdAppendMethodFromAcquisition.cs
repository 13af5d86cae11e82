/*
 * Records a command that asks the method setup session tied to the command context to append a
 * method read from acquisition data at a sample directory path. The path is kept so the command
 * can report its parameters for replay and describe itself.
 */
using Agilent.MassSpectrometry.CommandModel;
using Model = Agilent.MassSpectrometry.CommandModel.Model;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    [CommandClass("QuantAppendMethodFromAcquisition")]
    public sealed class CmdAppendMethodFromAcquisition : AppCommandBase
    {
        [CommandEntry]
        public CmdAppendMethodFromAcquisition(AppCommandContext context, string sampleDirPath) : base(context)
        {
            this.sampleDirPath = sampleDirPath;
        }

        public override Model.CommandType Type
        {
            get { return Model.CommandType.AppModify; }
        }

        public override object Do()
        {
            MethodSetupSession.GetInstance(Context).AppendMethodFromAcquisition(sampleDirPath);
            return null;
        }

        public override object[] GetParameters()
        {
            return new object[] { sampleDirPath };
        }

        public override string GetActionString()
        {
            // The action text is formatted with the UI culture, and the path is its only argument.
            return string.Format(
                System.Globalization.CultureInfo.CurrentUICulture,
                ActionStrings.CmdAppendMethodFromAcquisition,
                sampleDirPath);
        }

        private string sampleDirPath;
    }
}
