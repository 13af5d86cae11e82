/*
 * Shifts and scales the retention time of one compound during method setup by passing the compound
 * ID, shift and scale to the compound setup. These three values are the whole state of the
 * command. GetParameters returns them in constructor order so the command can be replayed.
 */
using System;
using System.Globalization;

using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.CommandModel.Model;
using Agilent.MassSpectrometry.DataAnalysis;


namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    [CommandClass("QuantShiftRetentionTime")]
    public class CmdShiftRetentionTime : AppCommandBase
    {
        // member variables
        private short compoundId;
        private double shift;
        private double scale;

        public CmdShiftRetentionTime(AppCommandContext context, short compoundId, double shift, double scale)
            : base(context)
        {
            this.compoundId = compoundId;
            this.shift = shift;
            this.scale = scale;
        }

        // override
        public override CommandType Type
        {
            get { return CommandType.Modify; }
        }

        public override object Do()
        {
            MethodSetupSession setupSession = MethodSetupSession.GetInstance(Context);
            // Shift and scale go to the session unchanged; this command does not check their
            // range.
            setupSession.CompoundSetup.ShiftRetentionTime(compoundId, shift, scale);
            return null;
        }

        // override
        public override string GetActionString()
        {
            string str = null;

            // A compound ID of -1 gets the unknown text directly, with no lookup.
            if (-1 == compoundId)
            {
                // The action formats take scale before shift, the reverse of the constructor
                // order.
                str = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdShiftRetentionTimeUnknown, scale, shift);
            }
            else
            {
                try
                {
                    QuantitationDataSet.TargetCompoundRow compoundRow = Context.MethodDataSet.GetCompoundRow(-1, -1, compoundId);
                    // CompoundName is read directly from the method-level row. Any exception in
                    // the lookup falls through to the unknown text below.
                    str = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdShiftRetentionTime, compoundRow.CompoundName, scale, shift);
                }
                catch (Exception)
                {
                    str = String.Format(CultureInfo.CurrentUICulture, ActionStrings.CmdShiftRetentionTimeUnknown, scale, shift);
                }
            }

            return str;
        }

        public override object[] GetParameters()
        {
            // The order matches the constructor, so replaying these values recreates the same
            // command.
            return new object[]
				{ 
					compoundId, 
					shift, 
					scale
				};
        }
    }
}
