/*
 * Represents one target compound of one sample. It owns a QuantifierIon, makes QualifierIon
 * objects on demand and reads its settings from the TargetCompound row on every access. Integrate
 * places the quantifier peak first, then places each qualifier around that peak's time and stores
 * its response ratio. UpdateConcentration turns the quantifier response into a concentration using
 * the curve that Batch.Calibrate stores on the row.
 */
using System.Collections.Generic;
using Agilent.MassSpectrometry.CommandModel;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.Analysis
{
    /// <summary>
    /// A target compound in a sample: its quantifier and qualifier ions.
    /// </summary>
    public class Compound
    {
        private readonly Dictionary<short, QualifierIon> qualifiers = new Dictionary<short, QualifierIon>();

        internal Compound(Sample sample, short compoundId)
        {
            Sample = sample;
            CompoundId = compoundId;
            Quantifier = new QuantifierIon(this);
        }

        public Sample Sample { get; private set; }

        public short CompoundId { get; private set; }

        public QuantitationDataSet.TargetCompoundRow CompoundRow
        {
            get { return Sample.Batch.DataSet.GetCompoundRow(Sample.Batch.BatchId, Sample.SampleId, CompoundId); }
        }

        public QuantifierIon Quantifier { get; private set; }

        internal bool QuantitateByHeight
        {
            // A null flag means area is used.
            get { return !CompoundRow.IsQuantitateByHeightNull() && CompoundRow.QuantitateByHeight; }
        }

        /// <summary>
        /// The quantifier's response, or null without a peak.
        /// </summary>
        internal double? Response
        {
            get { return Quantifier.Response; }
        }

        public QualifierIon GetQualifier(short qualifierId)
        {
            QualifierIon qualifier;
            if (!qualifiers.TryGetValue(qualifierId, out qualifier))
            {
                if (Sample.Batch.DataSet.GetTargetQualifierRow(Sample.Batch.BatchId, Sample.SampleId, CompoundId, qualifierId) == null)
                    throw new ApplicationCommandException("Qualifier " + qualifierId + " is not in compound " + CompoundId + ".");
                qualifiers[qualifierId] = qualifier = new QualifierIon(this, qualifierId);
            }
            return qualifier;
        }

        /// <summary>
        /// Picks the quantifier peak nearest the retention time, each qualifier's peak nearest the
        /// quantifier peak and their ratios; with quantitate, the concentration.
        /// </summary>
        public void Integrate(bool quantitate)
        {
            QuantitationDataSet.TargetCompoundRow row = CompoundRow;
            Quantifier.Integrate(row.RetentionTime);
            // Read after integrating. It is null when no candidate fell within the window and the
            // ion was not manual.
            QuantitationDataSet.PeakRow peakRow = Quantifier.PeakRow;
            double? response = Response;
            foreach (QuantitationDataSet.TargetQualifierRow qualifierRow in row.GetTargetQualifierRows())
            {
                QualifierIon qualifier = GetQualifier(qualifierRow.QualifierID);
                // Without a quantifier peak, every qualifier result is deleted, manual or not.
                if (peakRow == null)
                    qualifier.RemoveResult();
                else
                    qualifier.Integrate(peakRow.RetentionTime);
                QuantitationDataSet.PeakQualifierRow result = qualifier.PeakQualifierRow;
                if (result != null)
                    result.Set("QualifierResponseRatio", response > 0 ? (object)(100 * qualifier.Response.Value / response.Value) : null);
            }
            if (quantitate)
                UpdateConcentration();
        }

        /// <summary>
        /// (response − intercept) / slope where a curve exists, else null.
        /// </summary>
        internal void UpdateConcentration()
        {
            QuantitationDataSet.PeakRow peakRow = Quantifier.PeakRow;
            if (peakRow == null)
                return;
            QuantitationDataSet.TargetCompoundRow row = CompoundRow;
            // A zero slope counts as no curve, so the division below never divides by zero.
            bool curve = !row.IsCurveSlopeNull() && !row.IsCurveInterceptNull() && row.CurveSlope != 0;
            // Example: a response of 1000, intercept 20 and slope 90 give (1000 − 20) / 90 ≈
            // 10.89.
            peakRow.Set("CalculatedConcentration", curve ? (object)((Response.Value - row.CurveIntercept) / row.CurveSlope) : null);
        }
    }
}
