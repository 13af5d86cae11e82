/*
 * Caches chromatogram data for each ion of the session's reference sample and uses the selected
 * peaks to update the method's compound and qualifier rows. GetCompoundData and GetQualifierData
 * build an entry on first use. Each entry holds the chromatogram at the row's m/z, the candidate
 * peaks found by GeneralIntegrator, and the peak nearest the compound's retention time. The entry
 * is kept until Clear. Peak selection and manual integration replace an entry's SelectedPeak.
 * UpdateRetentionTime, UpdateMassAssignment and UpdateQualifierRatios read that peak back to write
 * the method rows. A cached entry is not rebuilt when a row's m/z changes; only Clear causes it to
 * be read again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Analysis;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// What method setup shows of an ion in the reference sample: its candidate peaks and the
    /// selected one.
    /// </summary>
    public class CompoundData
    {
        /// <summary>
        /// Scan times of the reference data, paired with Signal by index; manual integration reuses
        /// them.
        /// </summary>
        internal double[] Times;
        /// <summary>
        /// The chromatogram at the ion's m/z.
        /// </summary>
        internal double[] Signal;

        /// <summary>
        /// The candidate peaks; a peak's index in this list is the peak id that Select accepts.
        /// </summary>
        public List<IChromPeak> PeakList { get; internal set; }

        /// <summary>
        /// The Update methods skip a compound whose SelectedPeak is null.
        /// </summary>
        public IChromPeak SelectedPeak { get; internal set; }
    }

    public sealed class QualifierData : CompoundData
    {
    }

    /// <summary>
    /// Edits the method's compounds on the data of the reference sample. Compound or qualifier -1
    /// means all.
    /// </summary>
    public sealed class CompoundSetup
    {
        private readonly MethodSetupSession session;
        /// <summary>
        /// Cached compound entries, keyed by compound id.
        /// </summary>
        private readonly Dictionary<short, CompoundData> compoundData = new Dictionary<short, CompoundData>();
        /// <summary>
        /// Cached qualifier entries, keyed by (compound id, qualifier id).
        /// </summary>
        private readonly Dictionary<Tuple<short, short>, QualifierData> qualifierData = new Dictionary<Tuple<short, short>, QualifierData>();

        internal CompoundSetup(MethodSetupSession session)
        {
            this.session = session;
        }

        /// <summary>
        /// Empties both caches, so the next request reads the reference data again.
        /// </summary>
        internal void Clear()
        {
            compoundData.Clear();
            qualifierData.Clear();
        }

        private QuantitationDataSet.TargetCompoundRow GetCompoundRow(short compoundId)
        {
            // The -1 batch and sample ids select the method's own row rather than a batch sample's
            // row.
            QuantitationDataSet.TargetCompoundRow row = session.Method.GetCompoundRow(-1, -1, compoundId);
            if (row == null)
                throw new ApplicationCommandException("The method has no compound " + compoundId + ".");
            return row;
        }

        private QuantitationDataSet.TargetQualifierRow GetQualifierRow(short compoundId, short qualifierId)
        {
            QuantitationDataSet.TargetQualifierRow row = session.Method.GetTargetQualifierRow(-1, -1, compoundId, qualifierId);
            if (row == null)
                throw new ApplicationCommandException("The method has no qualifier " + qualifierId + " of compound " + compoundId + ".");
            return row;
        }

        /// <summary>
        /// The nearest peak is chosen by the compound's retention time, even when the data belongs
        /// to a qualifier.
        /// </summary>
        private void Fill(CompoundData data, double mz, string parameters, QuantitationDataSet.TargetCompoundRow compoundRow)
        {
            AcquisitionData reference = session.ReferenceData;
            data.Times = reference.ScanTimes;
            data.Signal = reference.GetChromatogram(mz);
            data.PeakList = GeneralIntegrator.FindPeaks(data.Times, data.Signal, parameters);
            data.SelectedPeak = MeasuredIon.FindNearest(data.PeakList, compoundRow.RetentionTime, compoundRow);
        }

        public CompoundData GetCompoundData(short compoundId)
        {
            CompoundData data;
            if (!compoundData.TryGetValue(compoundId, out data))
            {
                QuantitationDataSet.TargetCompoundRow row = GetCompoundRow(compoundId);
                data = new CompoundData();
                // Null parameters give GeneralIntegrator's defaults, which are Threshold 0 and
                // AreaReject 0.
                Fill(data, row.MZ, row.IsIntegrationParametersNull() ? null : row.IntegrationParameters, row);
                compoundData[compoundId] = data;
            }
            return data;
        }

        public QualifierData GetQualifierData(short compoundId, short qualifierId)
        {
            QualifierData data;
            Tuple<short, short> key = Tuple.Create(compoundId, qualifierId);
            if (!qualifierData.TryGetValue(key, out data))
            {
                QuantitationDataSet.TargetQualifierRow row = GetQualifierRow(compoundId, qualifierId);
                QuantitationDataSet.TargetCompoundRow compoundRow = GetCompoundRow(compoundId);
                // The qualifier's own integration parameters are used first, then the compound's,
                // then null.
                string parameters = !row.IsIntegrationParametersNull() ? row.IntegrationParameters
                    : compoundRow.IsIntegrationParametersNull() ? null : compoundRow.IntegrationParameters;
                data = new QualifierData();
                Fill(data, row.MZ, parameters, compoundRow);
                qualifierData[key] = data;
            }
            return data;
        }

        private static void Select(CompoundData data, short peakId)
        {
            // The peak id must be in the range 0 to PeakList.Count - 1.
            if (peakId < 0 || peakId >= data.PeakList.Count)
                throw new ApplicationCommandException("No peak " + peakId + " in the candidate peaks.");
            data.SelectedPeak = data.PeakList[peakId];
        }

        public void SelectPrimaryPeak(short compoundId, short peakId)
        {
            Select(GetCompoundData(compoundId), peakId);
        }

        public void SelectQualifierPeak(short compoundId, short qualifierId, short peakId)
        {
            Select(GetQualifierData(compoundId, qualifierId), peakId);
        }

        public void ManuallyIntegratePeak(short compoundId, double xStart, double yStart, double xEnd, double yEnd)
        {
            CompoundData data = GetCompoundData(compoundId);
            // The manual peak replaces the selection but is not added to PeakList, so a later
            // Select can only return to a candidate peak.
            data.SelectedPeak = GeneralIntegrator.ManualIntegrate(data.Times, data.Signal, xStart, yStart, xEnd, yEnd);
        }

        public void ManuallyIntegrateQualifierPeak(short compoundId, short qualifierId, double xStart, double yStart, double xEnd, double yEnd)
        {
            QualifierData data = GetQualifierData(compoundId, qualifierId);
            data.SelectedPeak = GeneralIntegrator.ManualIntegrate(data.Times, data.Signal, xStart, yStart, xEnd, yEnd);
        }

        private IEnumerable<QuantitationDataSet.TargetCompoundRow> GetCompoundRows(short compoundId)
        {
            // The rows are copied into a list, so callers can change them while looping.
            return compoundId == -1 ? session.Method.TargetCompound.Current.ToList() : new List<QuantitationDataSet.TargetCompoundRow> { GetCompoundRow(compoundId) };
        }

        private IEnumerable<QuantitationDataSet.TargetQualifierRow> GetQualifierRows(short compoundId, short qualifierId)
        {
            // With a given qualifierId and compound -1, every compound must have that qualifier,
            // or GetQualifierRow throws. ToList runs every lookup before any row is changed.
            return GetCompoundRows(compoundId).SelectMany(c => qualifierId == -1 ? c.GetTargetQualifierRows()
                : new[] { GetQualifierRow(c.CompoundID, qualifierId) }).ToList();
        }

        /// <summary>
        /// RT := the selected peak's time.
        /// </summary>
        public void UpdateRetentionTime(short compoundId)
        {
            foreach (QuantitationDataSet.TargetCompoundRow row in GetCompoundRows(compoundId))
            {
                IChromPeak peak = GetCompoundData(row.CompoundID).SelectedPeak;
                // A null peak leaves the retention time unchanged.
                if (peak != null)
                    row.RetentionTime = peak.CenterX;
            }
        }

        /// <summary>
        /// RT := RT × scale + shift.
        /// </summary>
        public void ShiftRetentionTime(short compoundId, double shift, double scale)
        {
            foreach (QuantitationDataSet.TargetCompoundRow row in GetCompoundRows(compoundId))
                row.RetentionTime = row.RetentionTime * scale + shift;
        }

        /// <summary>
        /// MZ := the most abundant m/z within ±0.5 in the spectrum at the selected peak.
        /// </summary>
        public void UpdateMassAssignment(short compoundId)
        {
            foreach (QuantitationDataSet.TargetCompoundRow row in GetCompoundRows(compoundId))
            {
                IChromPeak peak = GetCompoundData(row.CompoundID).SelectedPeak;
                if (peak == null)
                    continue;
                double[] mz, abundances;
                // The spectrum is taken at the apex time of the selected peak.
                session.ReferenceData.GetSpectrum(peak.CenterX, out mz, out abundances);
                double current = row.MZ;
                // The window is inclusive. Around m/z 100.0, peaks at 99.6 (abundance 20) and
                // 100.4 (abundance 50) are in the window, while 100.7 is out, so 100.4 is chosen.
                int[] inWindow = Enumerable.Range(0, mz.Length).Where(i => Math.Abs(mz[i] - current) <= 0.5).ToArray();
                // With no m/z in the window, MZ is kept. On equal abundances, the lower index
                // wins.
                if (inWindow.Length > 0)
                    row.MZ = mz[inWindow.OrderByDescending(i => abundances[i]).First()];
            }
        }

        private static double Response(IChromPeak peak, QuantitationDataSet.TargetCompoundRow compoundRow)
        {
            // Height is used only when QuantitateByHeight is set and true; otherwise area is used.
            // Both the qualifier and the quantifier use the compound's setting.
            return !compoundRow.IsQuantitateByHeightNull() && compoundRow.QuantitateByHeight ? peak.Height : peak.Area;
        }

        /// <summary>
        /// RelativeResponse := 100 × the qualifier's selected response / the quantifier's.
        /// </summary>
        public void UpdateQualifierRatios(short compoundId, short qualifierId)
        {
            foreach (QuantitationDataSet.TargetQualifierRow row in GetQualifierRows(compoundId, qualifierId))
            {
                QuantitationDataSet.TargetCompoundRow compoundRow = row.TargetCompoundRowParent;
                IChromPeak quantifier = GetCompoundData(row.CompoundID).SelectedPeak;
                IChromPeak qualifier = GetQualifierData(row.CompoundID, row.QualifierID).SelectedPeak;
                // A zero quantifier response is skipped to avoid dividing by zero. For example, a
                // qualifier area of 30 against a quantifier area of 120 gives 25.
                if (quantifier != null && qualifier != null && Response(quantifier, compoundRow) != 0)
                    row.RelativeResponse = 100 * Response(qualifier, compoundRow) / Response(quantifier, compoundRow);
            }
        }

        /// <summary>
        /// RelativeResponse := the mean qualifier ratio of the batch's Calibration and/or QC samples.
        /// </summary>
        public void AverageQualifierRatios(BatchDataSet batchDataSet, short batchId, short compoundId, short qualifierId, bool useCals, bool useQCs)
        {
            // The sample ids of the batch's Calibration samples, its QC samples, or both. With
            // both flags false the set is empty, and no ratio changes.
            HashSet<short> sampleIds = new HashSet<short>(batchDataSet.Batch.Current.Where(r => r.BatchID == batchId
                && ((useCals && Batch.IsOfType(r, Batch.CalibrationType)) || (useQCs && Batch.IsOfType(r, Batch.QCType)))).Select(r => r.SampleID));
            foreach (QuantitationDataSet.TargetQualifierRow row in GetQualifierRows(compoundId, qualifierId))
            {
                // Ids[0] to Ids[3] are compared with batch, sample, compound and qualifier. Null
                // ratios are left out of the mean.
                List<double> ratios = batchDataSet.PeakQualifier.Current.Where(p => p.Ids[0] == batchId && sampleIds.Contains(p.Ids[1])
                    && p.Ids[2] == row.CompoundID && p.Ids[3] == row.QualifierID && !p.IsQualifierResponseRatioNull())
                    .Select(p => p.QualifierResponseRatio).ToList();
                // Each sample counts equally. With no ratios, RelativeResponse keeps its value.
                if (ratios.Count > 0)
                    row.RelativeResponse = ratios.Average();
            }
        }
    }
}
