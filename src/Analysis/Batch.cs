/*
 * Wraps one batch id of a BatchDataSet for analysis. Sample objects are made on first request and
 * cached, and each caches its own Compound and ion objects, so peak lists live as long as this
 * Batch or until ClearResults. Integrate walks the samples in SampleID order and integrates those
 * of an analysable type. Calibrate reads each compound's quantifier responses from the Calibration
 * samples, writes mean responses into the Calibration rows, fits a straight line, stores it on
 * every TargetCompound row of the compound and then recomputes concentrations. ClearCalibration
 * empties the same columns and also recomputes the concentrations.
 */
using System.Collections.Generic;
using System.Linq;
using Agilent.MassSpectrometry.CommandModel;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.Analysis
{
    /// <summary>
    /// A batch open for analysis: its samples, with the peak lists found in them, and its
    /// calibration.
    /// </summary>
    public class Batch
    {
        internal const string CalibrationType = "Calibration";
        internal const string QCType = "QC";
        /// <summary>
        /// IsOfType compares these types as exact strings, so a sample whose SampleType is null or
        /// any other string is neither integrated nor accepted by CheckSampleTypeForAnalysis.
        /// </summary>
        private static readonly string[] AnalysableTypes = { "Sample", CalibrationType, QCType, "Blank" };

        /// <summary>
        /// Cache keyed by SampleID. GetSample adds an entry only after it finds the sample's row,
        /// and ClearResults empties it.
        /// </summary>
        private readonly Dictionary<short, Sample> samples = new Dictionary<short, Sample>();

        internal Batch(BatchDataSet dataSet, short batchId)
        {
            DataSet = dataSet;
            BatchId = batchId;
        }

        public short BatchId { get; private set; }

        internal BatchDataSet DataSet { get; private set; }

        internal static bool IsOfType(QuantitationDataSet.BatchRow row, string sampleType)
        {
            return !row.IsSampleTypeNull() && row.SampleType == sampleType;
        }

        internal QuantitationDataSet.BatchRow FindSampleRow(short sampleId)
        {
            // Looks the row up by the Batch table's key, given as batch id then sample id. Returns
            // null when the sample is absent.
            return (QuantitationDataSet.BatchRow)DataSet.Batch.Rows.Find(new object[] { BatchId, sampleId });
        }

        public List<Sample> GetSamples()
        {
            // Goes through GetSample, so cached Sample objects are reused and new ones join the
            // cache.
            return DataSet.Batch.Current.Where(r => r.BatchID == BatchId).OrderBy(r => r.SampleID)
                .Select(r => GetSample(r.SampleID)).ToList();
        }

        public Sample GetSample(short sampleId)
        {
            Sample sample;
            if (!samples.TryGetValue(sampleId, out sample))
            {
                if (FindSampleRow(sampleId) == null)
                    throw new ApplicationCommandException("Sample " + sampleId + " is not in batch " + BatchId + ".");
                samples[sampleId] = sample = new Sample(this, sampleId);
            }
            return sample;
        }

        /// <summary>
        /// Integrates and quantitates every sample whose type can be analysed.
        /// </summary>
        public void Integrate()
        {
            foreach (Sample sample in GetSamples())
                if (AnalysableTypes.Any(t => IsOfType(sample.SampleRow, t)))
                    sample.Integrate(true);
        }

        /// <summary>
        /// Throws unless the sample exists and its type is Sample, Calibration, QC or Blank.
        /// </summary>
        public void CheckSampleTypeForAnalysis(short sampleId)
        {
            QuantitationDataSet.BatchRow row = FindSampleRow(sampleId);
            if (row == null || !AnalysableTypes.Any(t => IsOfType(row, t)))
                throw new ApplicationCommandException("Sample " + sampleId + " is not of a type that can be analysed.");
        }

        /// <summary>
        /// Drops the peak lists found so far.
        /// </summary>
        public void ClearResults()
        {
            // Only the cached objects are dropped; the Peak and PeakQualifier rows stay. The next
            // GetSample builds a new Sample, which finds its candidate peaks and opens its
            // acquisition data again.
            samples.Clear();
        }

        public void Calibrate(bool average)
        {
            Calibrate(GetCompoundIds(), average);
        }

        /// <summary>
        /// Per compound, each level's response becomes the mean response of the Calibration samples
        /// of that level (with average and an earlier response, the mean of both); a least-squares
        /// line through two or more distinct levels gives the curve; then concentrations.
        /// </summary>
        public void Calibrate(short[] compoundIds, bool average)
        {
            List<Sample> calibrationSamples = GetSamples().Where(s => IsOfType(s.SampleRow, CalibrationType)).ToList();
            foreach (short compoundId in compoundIds)
            {
                List<double[]> points = new List<double[]>();
                // All rows of this compound in the batch that share a LevelID, across samples,
                // form one level and later all receive the same response. The first row's name,
                // concentration and response stand for the level.
                foreach (var level in GetLevelRows(compoundId).GroupBy(r => r.LevelID))
                {
                    QuantitationDataSet.CalibrationRow first = level.First();
                    // Takes the responses of the Calibration samples whose Level equals the
                    // level's LevelName. A level without a name matches none, samples without a
                    // quantifier peak are left out, and GetCompound throws if a Calibration sample
                    // lacks the compound.
                    List<double> responses = calibrationSamples
                        .Where(s => !first.IsLevelNameNull() && !s.SampleRow.IsLevelNull() && s.SampleRow.Level == first.LevelName)
                        .Select(s => s.GetCompound(compoundId).Response).Where(r => r != null).Select(r => r.Value).ToList();
                    // With no responses, the rows keep their stored LevelResponse, which can still
                    // supply a point below.
                    if (responses.Count > 0)
                    {
                        double response = responses.Average();
                        // Example: a new mean of 1000 and a stored 800, with average set, give
                        // 900.
                        if (average && !first.IsLevelResponseNull())
                            response = (response + first.LevelResponse) / 2;
                        foreach (QuantitationDataSet.CalibrationRow row in level)
                            row.LevelResponse = response;
                    }
                    // Reads the response just written, since first is one of the level's rows.
                    if (!first.IsLevelConcentrationNull() && !first.IsLevelResponseNull())
                        points.Add(new[] { first.LevelConcentration, first.LevelResponse });
                }
                // Both stay null when there are fewer than two distinct concentrations, which also
                // removes any earlier curve from the rows.
                object slope = null, intercept = null;
                // Two distinct concentrations keep the denominator above zero. Example: points (1,
                // 110) and (3, 290) give means 2 and 200 and sums 180 and 2, so the slope is 90
                // and the intercept is 200 − 90·2 = 20.
                if (points.Select(p => p[0]).Distinct().Count() >= 2)
                {
                    double meanX = points.Average(p => p[0]), meanY = points.Average(p => p[1]);
                    double fit = points.Sum(p => (p[0] - meanX) * (p[1] - meanY)) / points.Sum(p => (p[0] - meanX) * (p[0] - meanX));
                    slope = fit;
                    intercept = meanY - fit * meanX;
                }
                foreach (QuantitationDataSet.TargetCompoundRow row in GetCompoundRows(compoundId))
                {
                    row.Set("CurveSlope", slope);
                    row.Set("CurveIntercept", intercept);
                }
            }
            // Runs once, after every listed compound has its curve, for all samples that hold
            // those compounds.
            UpdateConcentrations(compoundIds);
        }

        public void ClearCalibration()
        {
            ClearCalibration(GetCompoundIds());
        }

        /// <summary>
        /// Empties the level responses, curves and concentrations of the compounds.
        /// </summary>
        public void ClearCalibration(short[] compoundIds)
        {
            foreach (short compoundId in compoundIds)
            {
                foreach (QuantitationDataSet.CalibrationRow row in GetLevelRows(compoundId))
                    row.Set("LevelResponse", null);
                foreach (QuantitationDataSet.TargetCompoundRow row in GetCompoundRows(compoundId))
                {
                    row.Set("CurveSlope", null);
                    row.Set("CurveIntercept", null);
                }
            }
            // With the curves gone, each sample that has a quantifier peak gets a null
            // concentration.
            UpdateConcentrations(compoundIds);
        }

        private void UpdateConcentrations(short[] compoundIds)
        {
            // GetSample throws for a TargetCompound row whose sample is not in the Batch table.
            foreach (QuantitationDataSet.TargetCompoundRow row in DataSet.TargetCompound.Current.Where(r => r.BatchID == BatchId && compoundIds.Contains(r.CompoundID)).ToList())
                GetSample(row.SampleID).GetCompound(row.CompoundID).UpdateConcentration();
        }

        private short[] GetCompoundIds()
        {
            return DataSet.TargetCompound.Current.Where(r => r.BatchID == BatchId).Select(r => r.CompoundID).Distinct().ToArray();
        }

        private IEnumerable<QuantitationDataSet.TargetCompoundRow> GetCompoundRows(short compoundId)
        {
            return DataSet.TargetCompound.Current.Where(r => r.BatchID == BatchId && r.CompoundID == compoundId);
        }

        private IEnumerable<QuantitationDataSet.CalibrationRow> GetLevelRows(short compoundId)
        {
            // Filters on the first id as the batch id and not on the sample, so the Calibration
            // rows of every sample of the batch are returned.
            return DataSet.Calibration.Current.Where(r => r.Ids[0] == BatchId && r.CompoundID == compoundId);
        }
    }
}
