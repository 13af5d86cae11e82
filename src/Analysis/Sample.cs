/*
 * Represents one sample of a Batch. It caches a Compound per compound id and opens its acquisition
 * data once, on first use, from the path in its Batch row. Integrate runs every compound that has
 * a TargetCompound row for this sample.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.MassSpectrometry.CommandModel;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.Analysis
{
    /// <summary>
    /// A sample of the batch open for analysis, with its acquired data.
    /// </summary>
    public class Sample
    {
        private readonly Dictionary<short, Compound> compounds = new Dictionary<short, Compound>();
        /// <summary>
        /// Held for the lifetime of this Sample. Batch.ClearResults drops the Sample, so a new one
        /// opens the data again.
        /// </summary>
        private AcquisitionData data;

        internal Sample(Batch batch, short sampleId)
        {
            Batch = batch;
            SampleId = sampleId;
        }

        public Batch Batch { get; private set; }

        public short SampleId { get; private set; }

        public QuantitationDataSet.BatchRow SampleRow
        {
            get { return Batch.FindSampleRow(SampleId); }
        }

        internal AcquisitionData Data
        {
            get
            {
                if (data == null)
                    data = AcquisitionData.Open(Path.Combine(SampleRow.DataPathName, SampleRow.DataFileName));
                return data;
            }
        }

        public Compound GetCompound(short compoundId)
        {
            Compound compound;
            if (!compounds.TryGetValue(compoundId, out compound))
            {
                // Throws before caching, so only compounds that have a row are cached.
                if (Batch.DataSet.GetCompoundRow(Batch.BatchId, SampleId, compoundId) == null)
                    throw new ApplicationCommandException("Compound " + compoundId + " is not in sample " + SampleId + ".");
                compounds[compoundId] = compound = new Compound(this, compoundId);
            }
            return compound;
        }

        public void Integrate(bool quantitate)
        {
            foreach (short compoundId in Batch.DataSet.TargetCompound.Current
                .Where(r => r.BatchID == Batch.BatchId && r.SampleID == SampleId).Select(r => r.CompoundID).ToList())
                GetCompound(compoundId).Integrate(quantitate);
        }
    }
}
