using System.Linq;
using System.Runtime.CompilerServices;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.Analysis
{
    /// <summary>
    /// Keeps the calculated columns of a batch data set up to date while auto updates are on.
    /// </summary>
    public sealed class OutlierDetector
    {
        private static readonly ConditionalWeakTable<BatchDataSet, OutlierDetector> instances = new ConditionalWeakTable<BatchDataSet, OutlierDetector>();

        private readonly BatchDataSet dataSet;
        private bool autoUpdates = true;

        private OutlierDetector(BatchDataSet dataSet)
        {
            this.dataSet = dataSet;
        }

        /// <returns>The one detector of the data set.</returns>
        public static OutlierDetector GetInstance(BatchDataSet dataSet)
        {
            return instances.GetValue(dataSet, d => new OutlierDetector(d));
        }

        public void DisableAutoUpdates()
        {
            autoUpdates = false;
        }

        public void EnableAutoUpdates()
        {
            autoUpdates = true;
        }

        /// <summary>
        /// Sets each sample's CCTime to the hours since the latest Calibration sample of its batch
        /// acquired at or before it (null when there is none).
        /// </summary>
        public void AutoUpdateCCTime()
        {
            if (!autoUpdates)
                return;
            foreach (QuantitationDataSet.BatchRow row in dataSet.Batch.Current)
            {
                QuantitationDataSet.BatchRow calibration = row.IsAcqDateTimeNull() ? null : dataSet.Batch.Current
                    .Where(c => c.BatchID == row.BatchID && Batch.IsOfType(c, Batch.CalibrationType) && !c.IsAcqDateTimeNull() && c.AcqDateTime <= row.AcqDateTime)
                    .OrderByDescending(c => c.AcqDateTime).FirstOrDefault();
                row.Set("CCTime", calibration == null ? (object)null : (row.AcqDateTime - calibration.AcqDateTime).TotalHours);
            }
        }
    }
}
