/*
 * Runs a method-editing session over the context's MethodDataSet. A start call clears the method
 * or keeps it, accepts its changes as the baseline and registers the session for its context; the
 * end call either accepts the edits or rejects them back to that baseline. In between, compounds
 * and qualifiers come from a scan data folder, from a folder's acquisition method or from a batch
 * file's method sample. Every new row is keyed BatchID -1, SampleID -1 and the next free
 * CompoundID. Reference sample data is opened lazily from the last folder used, else from the
 * batch's first sample, and is dropped whenever a folder import changes that folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Agilent.MassSpectrometry.CommandModel;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// A method setup session, one per context: the method's changes since the start, and the
    /// reference sample whose data the setup shows.
    /// </summary>
    public sealed class MethodSetupSession
    {
        /// <summary>
        /// Keys are held weakly, so a context that nothing else references takes its session with
        /// it. There is one session per context, because StartMethodSetup replaces any earlier one
        /// through AddOrUpdate.
        /// </summary>
        private static readonly ConditionalWeakTable<AppCommandContext, MethodSetupSession> sessions = new ConditionalWeakTable<AppCommandContext, MethodSetupSession>();

        private readonly AppCommandContext context;
        /// <summary>
        /// Set by the folder imports. While it is null, ReferenceData falls back to the batch's
        /// first sample.
        /// </summary>
        private string referenceSamplePath;
        /// <summary>
        /// Cache for ReferenceData: opened on the first read and reset to null by
        /// SetReferenceSample.
        /// </summary>
        private AcquisitionData referenceData;

        private MethodSetupSession(AppCommandContext context)
        {
            this.context = context;
            CompoundSetup = new CompoundSetup(this);
            CalibrationSetup = new CalibrationSetup(context.MethodDataSet);
        }

        public CompoundSetup CompoundSetup { get; private set; }

        public CalibrationSetup CalibrationSetup { get; private set; }

        internal MethodDataSet Method
        {
            get { return context.MethodDataSet; }
        }

        public static MethodSetupSession StartMethodSetup(AppCommandContext context)
        {
            return StartMethodSetup(context, false);
        }

        /// <summary>
        /// Starts a session on the method as it is (accepting its changes), or on an empty method.
        /// </summary>
        public static MethodSetupSession StartMethodSetup(AppCommandContext context, bool newMethod)
        {
            // A new method is cleared before AcceptChanges, so the deletions become part of the
            // baseline and EndMethodSetup(false) cannot bring the old compounds back.
            if (newMethod)
                ClearMethod(context.MethodDataSet);
            context.MethodDataSet.AcceptChanges();
            MethodSetupSession session = new MethodSetupSession(context);
            sessions.AddOrUpdate(context, session);
            return session;
        }

        /// <summary>
        /// Keeps the method's changes, or rejects them back to the start, and ends the session.
        /// </summary>
        public void EndMethodSetup(bool keepChanges)
        {
            // RejectChanges returns every row to its state at the last AcceptChanges, which
            // StartMethodSetup performs: added rows are dropped and deleted rows come back. The
            // session is unregistered in both cases.
            if (keepChanges)
                Method.AcceptChanges();
            else
                Method.RejectChanges();
            sessions.Remove(context);
        }

        public static bool IsActive(AppCommandContext context)
        {
            return GetInstance(context) != null;
        }

        /// <returns>The context's session, or null when none is active.</returns>
        public static MethodSetupSession GetInstance(AppCommandContext context)
        {
            MethodSetupSession session;
            return sessions.TryGetValue(context, out session) ? session : null;
        }

        private static void ClearMethod(MethodDataSet method)
        {
            // BatchID -1 with a null sampleId deletes every method row of these three tables,
            // whatever its SampleID. Batch, Peak and PeakQualifier rows are left alone.
            method.DeleteRows(-1, null, method.TargetCompound, method.TargetQualifier, method.Calibration);
        }

        /// <summary>
        /// The data of the folder a method was made or appended from, else of the open batch's
        /// first sample.
        /// </summary>
        internal AcquisitionData ReferenceData
        {
            get
            {
                // The data is opened once and cached. Later reads return the same object until
                // SetReferenceSample clears it.
                if (referenceData == null)
                {
                    string path = referenceSamplePath;
                    if (path == null)
                    {
                        // Sorting by BatchID, then SampleID, picks the lowest pair, e.g. (1,0)
                        // before (1,3) and (2,0). With no batch data set or no current rows there
                        // is no sample to show, so the property throws.
                        QuantitationDataSet.BatchRow first = context.BatchDataSet == null ? null :
                            context.BatchDataSet.Batch.Current.OrderBy(r => r.BatchID).ThenBy(r => r.SampleID).FirstOrDefault();
                        if (first == null)
                            throw new ApplicationCommandException("Method setup has no reference sample.");
                        path = Path.Combine(first.DataPathName, first.DataFileName);
                    }
                    referenceData = AcquisitionData.Open(path);
                }
                return referenceData;
            }
        }

        private void SetReferenceSample(string sampleDirPath)
        {
            referenceSamplePath = sampleDirPath;
            // Resetting the cache makes the next ReferenceData read open the new folder instead of
            // the old one.
            referenceData = null;
            CompoundSetup.Clear();
        }

        private short NextCompoundId()
        {
            // One above the highest current CompoundID, or 0 for an empty table through
            // DefaultIfEmpty(-1); ids 0, 1 and 4 give 5. Deleted rows are not counted.
            return (short)(Method.TargetCompound.Current.Select(r => (int)r.CompoundID).DefaultIfEmpty(-1).Max() + 1);
        }

        private short AddCompound(string name, double retentionTime, double mz)
        {
            // New rows get BatchID -1 and SampleID -1, the keys that ClearMethod deletes by. The
            // id is taken before Rows.Add, so NextCompoundId still sees the table without this
            // row.
            QuantitationDataSet.TargetCompoundRow row = Method.TargetCompound.NewTypedRow();
            row.BatchID = -1;
            row.SampleID = -1;
            row.CompoundID = NextCompoundId();
            row.CompoundName = name;
            row.RetentionTime = retentionTime;
            row.MZ = mz;
            row.Integrator = GeneralIntegrator.Name;
            Method.TargetCompound.Rows.Add(row);
            return row.CompoundID;
        }

        private void AddQualifier(short compoundId, short qualifierId, double mz, double? relativeResponse)
        {
            QuantitationDataSet.TargetQualifierRow row = Method.TargetQualifier.NewTypedRow();
            row.BatchID = -1;
            row.SampleID = -1;
            row.CompoundID = compoundId;
            row.QualifierID = qualifierId;
            // Transition holds the same m/z as invariant text: 91.05 becomes "91.05" whatever the
            // current culture.
            row.Transition = mz.ToString(CultureInfo.InvariantCulture);
            row.MZ = mz;
            // Set stores DBNull for a null relativeResponse, which the typed double property could
            // not take.
            row.Set("RelativeResponse", relativeResponse);
            Method.TargetQualifier.Rows.Add(row);
        }

        public void CreateMethodFromScanData(string sampleDirPath, string libraryName)
        {
            // Clears first, so the method ends up with only the compounds found in this folder.
            ClearMethod(Method);
            AppendMethodFromScanData(sampleDirPath, libraryName);
        }

        /// <summary>
        /// Adds one compound per peak of the total ion chromatogram: the quantifier is the base peak
        /// of its apex spectrum, the next two ions are qualifiers; named by the library search or
        /// "Cpd N: RT".
        /// </summary>
        public void AppendMethodFromScanData(string sampleDirPath, string libraryName)
        {
            AcquisitionData data = AcquisitionData.Open(sampleDirPath);
            LibrarySearch search = libraryName == null ? null : new LibrarySearch(libraryName);
            // Each peak the integrator finds on the folder's chromatogram 0 becomes one compound,
            // placed at the peak's apex time.
            foreach (IChromPeak peak in GeneralIntegrator.FindPeaks(data.ScanTimes, data.GetChromatogram(0), GeneralIntegrator.Name + ";AreaReject=5"))
            {
                double[] mz, abundances;
                data.GetSpectrum(peak.CenterX, out mz, out abundances);
                // Spectrum indices sorted by falling abundance, so order[0] is the base peak. An
                // empty spectrum adds no compound.
                int[] order = Enumerable.Range(0, mz.Length).OrderByDescending(i => abundances[i]).ToArray();
                if (order.Length == 0)
                    continue;
                string name = search == null ? null : search.Search(mz, abundances);
                // The fallback name calls NextCompoundId before the row exists, which is the id
                // AddCompound then gives it: with ids 0 and 1 present, a peak at 5.2168 min is
                // named "Cpd 2: 5.217". A null search result also takes the fallback.
                short compoundId = AddCompound(name ?? string.Format(CultureInfo.InvariantCulture, "Cpd {0}: {1:0.000}", NextCompoundId(), peak.CenterX),
                    peak.CenterX, mz[order[0]]);
                // The second and third ions become qualifiers 0 and 1, with abundance in percent
                // of the base peak: base 2000, then 800 and 500, give 40 and 25. A spectrum of one
                // ion adds no qualifier; two ions add one.
                for (int k = 1; k < Math.Min(3, order.Length); k++)
                    AddQualifier(compoundId, (short)(k - 1), mz[order[k]], 100 * abundances[order[k]] / abundances[order[0]]);
            }
            // The scanned folder becomes the reference sample only after all of its compounds are
            // added.
            SetReferenceSample(sampleDirPath);
        }

        /// <summary>
        /// Adds one compound per line of the folder's acquisition method.
        /// </summary>
        public void AppendMethodFromAcquisition(string sampleDirPath)
        {
            // Each tuple gives the name, retention time, quantifier m/z and qualifier m/z values.
            // Qualifiers are numbered from 0 in array order, with no relative response.
            foreach (var compound in AcquisitionData.Open(sampleDirPath).ReadAcquisitionMethod())
            {
                short compoundId = AddCompound(compound.Item1, compound.Item2, compound.Item3);
                for (int k = 0; k < compound.Item4.Length; k++)
                    AddQualifier(compoundId, (short)k, compound.Item4[k], null);
            }
            SetReferenceSample(sampleDirPath);
        }

        /// <summary>
        /// Replaces the method with the rows of the batch file's method sample and writes it to a
        /// temporary method file under the local application data folder.
        /// </summary>
        public void ImportMethodFromBatchFile(string dataPath, string batchFileName)
        {
            string path = BatchFile.GetFullBatchPath(dataPath, batchFileName);
            BatchDataSet batch = new BatchDataSet(Method);
            batch.ReadXml(path);
            // The batch's first row in table order chooses the batch whose method sample is used.
            QuantitationDataSet.BatchRow first = batch.Batch.Current.FirstOrDefault();
            QuantitationDataSet.BatchRow methodSample = first == null ? null : batch.GetMethodSample(first.BatchID);
            if (methodSample == null)
                throw new ApplicationCommandException("The batch file " + path + " has no method sample.");
            // The method is cleared only after a method sample is found, so a batch file without
            // one leaves the method untouched.
            ClearMethod(Method);
            // The method sample's rows are copied under BatchID -1 and SampleID -1, which makes
            // them method rows.
            BatchDataSet.CopyRows(batch, methodSample.BatchID, methodSample.SampleID, Method, -1, -1);
            // SpecialFolderOption.Create makes the local application data folder if it does not
            // exist. The file name is fixed, so each import overwrites the previous temporary
            // method.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "QuantAppCmd");
            Directory.CreateDirectory(folder);
            Method.WriteXml(Path.Combine(folder, "TemporaryMethod.xml"));
        }

        public void PrepareToImportMethodFromFile()
        {
            // Rows read into the method after this call start from an empty method instead of
            // merging with its old compounds.
            ClearMethod(Method);
        }

        /// <summary>
        /// Throws listing each compound without a name, MZ or RT, or when the method has none.
        /// </summary>
        public void CheckMethodAndThrowOnErrors()
        {
            List<QuantitationDataSet.TargetCompoundRow> rows = Method.TargetCompound.Current.ToList();
            if (rows.Count == 0)
                throw new ApplicationCommandException("The method has no compounds.");
            // GetCompoundName turns a null name into an empty string, so null and empty names are
            // both flagged, e.g. "compound 3 '' needs a name, MZ and RT".
            List<string> errors = rows.Where(r => r.GetCompoundName().Length == 0 || r.IsMZNull() || r.IsRetentionTimeNull())
                .Select(r => string.Format(CultureInfo.CurrentUICulture, "compound {0} '{1}' needs a name, MZ and RT", r.CompoundID, r.GetCompoundName())).ToList();
            if (errors.Count > 0)
                throw new ApplicationCommandException("The method has errors: " + string.Join("; ", errors));
        }

        /// <summary>
        /// Merges the compound's levels of one name into the first of them.
        /// </summary>
        public void CombineCalibrationReplicates(short compoundId)
        {
            // ToList snapshots the groups before any Delete, since deleting changes what Current
            // yields. Rows without a LevelName are never merged. GroupBy keeps the LevelID order
            // inside each group, so the kept row has the lowest LevelID.
            foreach (var levels in Method.Calibration.Current.Where(r => r.CompoundID == compoundId && !r.IsLevelNameNull())
                .OrderBy(r => r.LevelID).GroupBy(r => r.LevelName).ToList())
            {
                QuantitationDataSet.CalibrationRow first = levels.First();
                foreach (QuantitationDataSet.CalibrationRow replicate in levels.Skip(1))
                {
                    // Only the first replicate that has a concentration fills an empty one. Levels
                    // A(id 0, none), A(id 2, 5) and A(id 3, 7) leave A(id 0, 5), and ids 2 and 3
                    // are deleted.
                    if (first.IsLevelConcentrationNull() && !replicate.IsLevelConcentrationNull())
                        first.LevelConcentration = replicate.LevelConcentration;
                    replicate.Delete();
                }
            }
        }
    }
}
