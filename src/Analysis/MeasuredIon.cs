/*
 * Shares peak handling between the quantifier and qualifier ions of a compound. Subclasses supply
 * the m/z, the integration parameters, and how their result row is found and created. The base
 * finds candidate peaks in the sample's chromatogram at that m/z, caches them until the parameters
 * string changes, and writes the chosen peak's id, time, area and height into the result row.
 * Automatic integration picks the nearest candidate inside the compound's window. SelectPeak and
 * ZeroOutPeak write a manual result and then re-integrate the whole compound, whose automatic pass
 * leaves manual rows as they are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.MassSpectrometry.CommandModel;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.Analysis
{
    /// <summary>
    /// An ion measured for a compound: its chromatogram, its candidate peaks (found once for its
    /// parameters, kept until the batch's results are cleared) and its chosen peak in a result row.
    /// A manually integrated or selected ion keeps its peak until ClearManualIntegration.
    /// </summary>
    public abstract class MeasuredIon
    {
        /// <summary>
        /// Holds the candidate list and the parameters string it was found with. A peak id is an
        /// index into this list.
        /// </summary>
        private List<IChromPeak> peaks;
        private string peaksParameters;

        protected MeasuredIon(Compound compound)
        {
            Compound = compound;
        }

        public Compound Compound { get; private set; }

        protected abstract double MZ { get; }

        protected abstract string IntegrationParameters { get; }

        /// <summary>
        /// The row that holds the chosen peak, or null.
        /// </summary>
        internal abstract QuantitationDataSet.QuantitationRow ResultRow { get; }

        protected abstract QuantitationDataSet.QuantitationRow AddResultRow(short peakId);

        internal double? Response
        {
            get
            {
                QuantitationDataSet.QuantitationRow row = ResultRow;
                // The column follows the compound's QuantitateByHeight flag, so the same row gives
                // height or area.
                return row == null ? (double?)null : (double)row[Compound.QuantitateByHeight ? "Height" : "Area"];
            }
        }

        internal List<IChromPeak> GetPeaks()
        {
            string parameters = IntegrationParameters;
            // A changed parameters string, including a change to or from null, finds the peaks
            // again; an unchanged one reuses the list.
            if (peaks == null || parameters != peaksParameters)
            {
                AcquisitionData data = Compound.Sample.Data;
                peaks = GeneralIntegrator.FindPeaks(data.ScanTimes, data.GetChromatogram(MZ), parameters);
                peaksParameters = parameters;
            }
            return peaks;
        }

        /// <summary>
        /// Takes the candidate nearest the time within the compound's window, unless the ion is
        /// manual; without one the result row is removed.
        /// </summary>
        internal void Integrate(double retentionTime)
        {
            QuantitationDataSet.QuantitationRow row = ResultRow;
            // A manual result is kept as it stands, with no search and no removal.
            if (row != null && !row.IsNull("ManuallyIntegrated") && (bool)row["ManuallyIntegrated"])
                return;
            List<IChromPeak> candidates = GetPeaks();
            IChromPeak nearest = FindNearest(candidates, retentionTime, Compound.CompoundRow);
            if (nearest == null)
                RemoveResult();
            else
                WriteResult(nearest, (short)candidates.IndexOf(nearest), false);
        }

        /// <returns>The peak nearest the time within the compound's window (0.5 when null), or null.</returns>
        internal static IChromPeak FindNearest(List<IChromPeak> candidates, double retentionTime, QuantitationDataSet.TargetCompoundRow compoundRow)
        {
            // The window is inclusive. Example: time 5.0, window 0.5 and candidates at 4.4, 5.3
            // and 5.6 give 5.3, since the other two lie 0.6 away. On a tie the earlier candidate
            // wins, because OrderBy keeps list order.
            double window = compoundRow.IsRetentionTimeWindowNull() ? 0.5 : compoundRow.RetentionTimeWindow;
            return candidates.Where(p => Math.Abs(p.CenterX - retentionTime) <= window)
                .OrderBy(p => Math.Abs(p.CenterX - retentionTime)).FirstOrDefault();
        }

        public void SelectPeak(short peakId)
        {
            List<IChromPeak> candidates = GetPeaks();
            // Peak ids are indexes, so valid ones run from 0 to the candidate count minus one.
            if (peakId < 0 || peakId >= candidates.Count)
                throw new ApplicationCommandException("No peak " + peakId + " in the candidate peaks.");
            WriteResult(candidates[peakId], peakId, true);
            // The manual flag makes this ion keep the chosen peak during re-integration, which
            // re-picks the other ions and recomputes the ratios and the concentration.
            Compound.Integrate(true);
        }

        /// <summary>
        /// Makes the ion automatic again and integrates the compound.
        /// </summary>
        public void ClearManualIntegration()
        {
            QuantitationDataSet.QuantitationRow row = ResultRow;
            // Only the flag is reset; the automatic pass then replaces or removes the row.
            if (row != null)
                row["ManuallyIntegrated"] = false;
            Compound.Integrate(true);
        }

        internal void RemoveResult()
        {
            QuantitationDataSet.QuantitationRow row = ResultRow;
            if (row != null)
                row.Delete();
        }

        protected void WriteResult(IChromPeak peak, short peakId, bool manual)
        {
            // An existing row is reused, so the peak id given here only keys a newly added row;
            // the next line then overwrites PeakID either way.
            QuantitationDataSet.QuantitationRow row = ResultRow ?? AddResultRow(peakId);
            row["PeakID"] = peakId;
            row["RetentionTime"] = peak.CenterX;
            row["Area"] = peak.Area;
            row["Height"] = peak.Height;
            row["ManuallyIntegrated"] = manual;
        }
    }

    public class QuantifierIon : MeasuredIon
    {
        internal QuantifierIon(Compound compound) : base(compound)
        {
        }

        protected override double MZ
        {
            // The quantifier uses the compound's m/z.
            get { return Compound.CompoundRow.MZ; }
        }

        protected override string IntegrationParameters
        {
            get { return Compound.CompoundRow.IsIntegrationParametersNull() ? null : Compound.CompoundRow.IntegrationParameters; }
        }

        public QuantitationDataSet.PeakRow PeakRow
        {
            get
            {
                BatchDataSet dataSet = Compound.Sample.Batch.DataSet;
                // Matched on batch, sample and compound ids; the first match is taken.
                return dataSet.Peak.Current.FirstOrDefault(r => r.Ids[0] == Compound.Sample.Batch.BatchId
                    && r.Ids[1] == Compound.Sample.SampleId && r.Ids[2] == Compound.CompoundId);
            }
        }

        internal override QuantitationDataSet.QuantitationRow ResultRow
        {
            get { return PeakRow; }
        }

        protected override QuantitationDataSet.QuantitationRow AddResultRow(short peakId)
        {
            QuantitationDataSet.PeakDataTable table = Compound.Sample.Batch.DataSet.Peak;
            QuantitationDataSet.PeakRow row = table.NewTypedRow();
            // The values go to the first four columns in order: batch, sample, compound and peak
            // id.
            row.ItemArray = new object[] { Compound.Sample.Batch.BatchId, Compound.Sample.SampleId, Compound.CompoundId, peakId };
            table.Rows.Add(row);
            return row;
        }

        /// <summary>
        /// Sets the peak's area and height to 0 and makes it manual.
        /// </summary>
        public void ZeroOutPeak()
        {
            QuantitationDataSet.PeakRow row = PeakRow;
            // Without a peak, the expected retention time and peak id 0 are used.
            double retentionTime = row == null ? Compound.CompoundRow.RetentionTime : row.RetentionTime;
            // Written as manual so re-integration keeps the zero peak. The ratios then become
            // null, and where a curve exists the concentration is (0 − intercept) / slope.
            WriteResult(new ChromPeak(retentionTime, 0, 0), row == null ? (short)0 : row.PeakID, true);
            Compound.Integrate(true);
        }
    }

    public class QualifierIon : MeasuredIon
    {
        private readonly short qualifierId;

        internal QualifierIon(Compound compound, short qualifierId) : base(compound)
        {
            this.qualifierId = qualifierId;
        }

        public QuantitationDataSet.TargetQualifierRow TargetQualifierRow
        {
            // Looked up again on every access, like the compound row.
            get { return Compound.Sample.Batch.DataSet.GetTargetQualifierRow(Compound.Sample.Batch.BatchId, Compound.Sample.SampleId, Compound.CompoundId, qualifierId); }
        }

        protected override double MZ
        {
            get { return TargetQualifierRow.MZ; }
        }

        /// <summary>
        /// The qualifier's own parameters, else the compound's.
        /// </summary>
        protected override string IntegrationParameters
        {
            get
            {
                QuantitationDataSet.TargetQualifierRow row = TargetQualifierRow;
                // Uses the qualifier's own parameters first, then the compound's, then null.
                if (!row.IsIntegrationParametersNull())
                    return row.IntegrationParameters;
                return Compound.CompoundRow.IsIntegrationParametersNull() ? null : Compound.CompoundRow.IntegrationParameters;
            }
        }

        public QuantitationDataSet.PeakQualifierRow PeakQualifierRow
        {
            get
            {
                BatchDataSet dataSet = Compound.Sample.Batch.DataSet;
                // Matched on batch, sample, compound and qualifier ids.
                return dataSet.PeakQualifier.Current.FirstOrDefault(r => r.Ids[0] == Compound.Sample.Batch.BatchId
                    && r.Ids[1] == Compound.Sample.SampleId && r.Ids[2] == Compound.CompoundId && r.Ids[3] == qualifierId);
            }
        }

        internal override QuantitationDataSet.QuantitationRow ResultRow
        {
            get { return PeakQualifierRow; }
        }

        protected override QuantitationDataSet.QuantitationRow AddResultRow(short peakId)
        {
            QuantitationDataSet.PeakQualifierDataTable table = Compound.Sample.Batch.DataSet.PeakQualifier;
            QuantitationDataSet.PeakQualifierRow row = table.NewTypedRow();
            // Gives the five key values in column order, with the qualifier id before the peak id.
            row.ItemArray = new object[] { Compound.Sample.Batch.BatchId, Compound.Sample.SampleId, Compound.CompoundId, qualifierId, peakId };
            table.Rows.Add(row);
            return row;
        }
    }
}
