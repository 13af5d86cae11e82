/*
 * Holds what the commands share: the method data set, the batch data set of the last opened file,
 * the open batch files with their dirty and cleared flags, and the number formats. OpenBatchFile
 * builds a new batch data set bound to the method, loads the file into it if present, registers a
 * BatchFile and makes its batch the one open for analysis. PrepareForQuantitation reopens analysis
 * only when a different batch is asked for. The large-change events are raised only when a caller
 * invokes the On methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Analysis;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// What the commands work on: the method, the open batch and its files, and number formats.
    /// </summary>
    public class AppCommandContext
    {
        public AppCommandContext()
        {
            MethodDataSet = new MethodDataSet();
            BatchFiles = new BatchFileCollection();
            NumberFormat = new NumberFormat();
        }

        public MethodDataSet MethodDataSet { get; private set; }

        /// <summary>
        /// Null until a batch is opened.
        /// </summary>
        public BatchDataSet BatchDataSet { get; private set; }

        public BatchFileCollection BatchFiles { get; private set; }

        public NumberFormat NumberFormat { get; private set; }

        public event EventHandler LargeDataSetChangeStart;

        public event EventHandler LargeDataSetChangeEnd;

        /// <summary>
        /// Opens a batch file: reads it when it exists (batch id 0 for a new one) and opens batch
        /// analysis on it.
        /// </summary>
        public BatchFile OpenBatchFile(string path)
        {
            string fullPath = Path.GetFullPath(path);
            // Every call builds a new data set, replacing the one held before.
            BatchDataSet = new BatchDataSet(MethodDataSet);
            if (File.Exists(fullPath))
            {
                BatchDataSet.ReadXml(fullPath);
                // Marks the loaded rows as unchanged rather than added.
                BatchDataSet.AcceptChanges();
            }
            // Takes the first Batch row's id; it is 0 when the file is missing or holds no Batch
            // rows.
            short batchId = BatchDataSet.Batch.Current.Select(r => r.BatchID).FirstOrDefault();
            BatchFile batchFile = new BatchFile(batchId, Path.GetDirectoryName(fullPath), Path.GetFileName(fullPath));
            BatchFiles.Add(batchFile);
            // Must follow Add, since OpenBatch resolves the id through BatchFiles.
            BatchAnalysisContext.OpenBatch(this, batchId);
            return batchFile;
        }

        /// <summary>
        /// Opens batch analysis for the batch unless it is the current one.
        /// </summary>
        public void PrepareForQuantitation(short batchId)
        {
            Batch current = BatchAnalysisContext.CurrentBatch;
            // Compared with the file's id, so -1 stands for the first open file. Reopening gives a
            // fresh Batch with empty caches.
            if (current == null || current.BatchId != BatchFiles[batchId].BatchId)
                BatchAnalysisContext.OpenBatch(this, batchId);
        }

        public void EndOfBatchQuantitation(short batchId)
        {
            // Ending quantitation only marks the file dirty.
            SetBatchDirty(batchId, true);
        }

        public void SetBatchDirty(short batchId, bool dirty)
        {
            BatchFiles[batchId].Dirty = dirty;
        }

        public void SetBatchCleared(short batchId)
        {
            BatchFiles[batchId].Cleared = true;
        }

        public void OnLargeDataSetChangeStart(EventArgs e)
        {
            if (LargeDataSetChangeStart != null)
                LargeDataSetChangeStart(this, e);
        }

        public void OnLargeDataSetChangeEnd(EventArgs e)
        {
            if (LargeDataSetChangeEnd != null)
                LargeDataSetChangeEnd(this, e);
        }
    }

    /// <summary>
    /// An open batch file.
    /// </summary>
    public class BatchFile
    {
        public BatchFile(short batchId, string dataPath, string fileName)
        {
            BatchId = batchId;
            DataPath = dataPath;
            FileName = fileName;
        }

        public short BatchId { get; private set; }
        public string DataPath { get; private set; }
        public string FileName { get; private set; }
        public bool Dirty { get; set; }
        public bool Cleared { get; set; }

        public string BatchFilePath
        {
            get { return GetFullBatchPath(DataPath, FileName); }
        }

        public static string GetFullBatchPath(string dataPath, string fileName)
        {
            return Path.Combine(dataPath, fileName);
        }
    }

    /// <summary>
    /// The open batch files by batch id; -1 ("all") gives the first one.
    /// </summary>
    public class BatchFileCollection
    {
        private readonly List<BatchFile> files = new List<BatchFile>();

        public BatchFile this[short batchId]
        {
            get
            {
                // -1 gives the first added file, and any other id gives the first file with that
                // id. An empty collection or an unknown id throws.
                BatchFile file = batchId == -1 ? files.FirstOrDefault() : files.FirstOrDefault(f => f.BatchId == batchId);
                if (file == null)
                    throw new ApplicationCommandException("No open batch file with batch id " + batchId);
                return file;
            }
        }

        public void Add(BatchFile file)
        {
            files.Add(file);
        }
    }

    public enum NumericColumnCategory
    {
        RetentionTime,
        IntegrationTime,
        Response
    }

    public class NumberFormat
    {
        public string GetFormat(NumericColumnCategory category)
        {
            // Shows responses as whole numbers and the other categories with three decimals:
            // 1234.6 shows as 1235 and 12.3456 as 12.346.
            return category == NumericColumnCategory.Response ? "0" : "0.000";
        }
    }
}
