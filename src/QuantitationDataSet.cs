/*
 * Defines the typed data set that holds both a quantitation method and a batch. It has six tables
 * whose leading short columns form each table's primary key, always starting with BatchID and
 * SampleID, plus two relations built without constraints. Each table builds its own sealed row
 * class through NewRowFromBuilder, and the generic table base exposes those rows typed, skipping
 * deleted ones. Typed row properties read through Get, which throws StrongTypingException on
 * DBNull, and write through Set, which stores null as DBNull. DeleteRows, Ids and CopyFrom work on
 * any table by key position or column name rather than by typed members.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// The typed data set shared by the method and the batch: six tables, key columns first, and
    /// the Batch→TargetCompound and TargetCompound→TargetQualifier relations (no constraints).
    /// </summary>
    public class QuantitationDataSet : DataSet
    {
        /// <summary>
        /// Relation names; the row classes also use them to find parent and child rows.
        /// </summary>
        private const string BatchTargetCompoundRelation = "Batch_TargetCompound";
        private const string TargetCompoundTargetQualifierRelation = "TargetCompound_TargetQualifier";

        public QuantitationDataSet()
        {
            // DataSetName is the root element name that WriteXml uses.
            DataSetName = "QuantitationDataSet";
            Batch = new BatchDataTable();
            TargetCompound = new TargetCompoundDataTable();
            TargetQualifier = new TargetQualifierDataTable();
            Peak = new PeakDataTable();
            PeakQualifier = new PeakQualifierDataTable();
            Calibration = new CalibrationDataTable();
            // Relations.Add needs both tables to be in this data set already, so the tables are
            // added before the relations.
            Tables.AddRange(new DataTable[] { Batch, TargetCompound, TargetQualifier, Peak, PeakQualifier, Calibration });
            // The final false creates no constraints, so compound rows need no matching Batch row.
            // Method rows with BatchID and SampleID -1 can therefore stand alone.
            Relations.Add(BatchTargetCompoundRelation,
                new DataColumn[] { Batch.Columns["BatchID"], Batch.Columns["SampleID"] },
                new DataColumn[] { TargetCompound.Columns["BatchID"], TargetCompound.Columns["SampleID"] }, false);
            // Qualifiers link to their compound on all three compound key columns.
            Relations.Add(TargetCompoundTargetQualifierRelation,
                new DataColumn[] { TargetCompound.Columns["BatchID"], TargetCompound.Columns["SampleID"], TargetCompound.Columns["CompoundID"] },
                new DataColumn[] { TargetQualifier.Columns["BatchID"], TargetQualifier.Columns["SampleID"], TargetQualifier.Columns["CompoundID"] }, false);
        }

        public BatchDataTable Batch { get; private set; }
        public TargetCompoundDataTable TargetCompound { get; private set; }
        public TargetQualifierDataTable TargetQualifier { get; private set; }
        public PeakDataTable Peak { get; private set; }
        public PeakQualifierDataTable PeakQualifier { get; private set; }
        public CalibrationDataTable Calibration { get; private set; }

        public TargetCompoundRow GetCompoundRow(short batchId, short sampleId, short compoundId)
        {
            // Ids must be given in key column order; the result is null when no such row exists.
            return TargetCompound.FindByBatchIDSampleIDCompoundID(batchId, sampleId, compoundId);
        }

        public TargetQualifierRow GetTargetQualifierRow(short batchId, short sampleId, short compoundId, short qualifierId)
        {
            return TargetQualifier.FindByBatchIDSampleIDCompoundIDQualifierID(batchId, sampleId, compoundId, qualifierId);
        }

        /// <summary>
        /// Deletes the rows of every table that belong to the given sample (all samples of the
        /// batch when sampleId is null).
        /// </summary>
        internal void DeleteRows(short batchId, short? sampleId, params QuantitationDataTable[] tables)
        {
            // Every table here keys BatchID, then SampleID, first, so Ids[0] and Ids[1] are those
            // two for any table; DeleteRows(3, 2, Peak) deletes the peaks of batch 3, sample 2.
            // The ToList snapshot matters: deleting a row added since the last AcceptChanges
            // removes it from Rows outright, which would break the enumeration. Other rows stay
            // marked Deleted until changes are accepted or rejected.
            foreach (QuantitationDataTable table in tables)
                foreach (QuantitationRow row in table.CurrentRows().ToList())
                    if (row.Ids[0] == batchId && (sampleId == null || row.Ids[1] == sampleId))
                        row.Delete();
        }

        #region Tables

        /// <summary>
        /// A table whose first columns are its short ids and its primary key.
        /// </summary>
        public abstract class QuantitationDataTable : DataTable
        {
            /// <summary>
            /// Number of leading key columns, which Ids reads.
            /// </summary>
            private readonly int keyCount;

            protected QuantitationDataTable(string name, string[] keys, params object[] columns) : base(name)
            {
                keyCount = keys.Length;
                // Key columns come first, typed short and non-null; two key names make columns 0
                // and 1.
                foreach (string key in keys)
                    Columns.Add(key, typeof(short)).AllowDBNull = false;
                // The remaining arguments alternate name and type, e.g. "Area", typeof(double), so
                // i steps by two over the pairs.
                for (int i = 0; i < columns.Length; i += 2)
                    Columns.Add((string)columns[i], (Type)columns[i + 1]);
                // The primary key is the leading key columns. It lets Rows.Find look rows up and
                // rejects a second row with the same ids when that row is added.
                PrimaryKey = Columns.Cast<DataColumn>().Take(keyCount).ToArray();
            }

            internal int KeyCount
            {
                get { return keyCount; }
            }

            /// <summary>
            /// The rows that are neither deleted nor detached.
            /// </summary>
            internal IEnumerable<QuantitationRow> CurrentRows()
            {
                // The values of a Deleted row cannot be read the usual way, so Ids and the typed
                // properties would throw on one; this filter keeps such rows out.
                return Rows.Cast<QuantitationRow>().Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached);
            }
        }

        public abstract class QuantitationDataTable<TRow> : QuantitationDataTable where TRow : QuantitationRow
        {
            protected QuantitationDataTable(string name, string[] keys, params object[] columns) : base(name, keys, columns)
            {
            }

            public IEnumerable<TRow> Current
            {
                // Casts each current row to TRow. The cast holds because every concrete table's
                // NewRowFromBuilder builds its own row class.
                get { return CurrentRows().Cast<TRow>(); }
            }

            public TRow NewTypedRow()
            {
                // NewRow returns a detached row with the table's schema; it joins the table only
                // through Rows.Add, as AddCompound does.
                return (TRow)NewRow();
            }

            protected override Type GetRowType()
            {
                // DataTable uses this type for the row arrays it creates, such as those
                // GetChildRows returns. This is what lets TargetCompoundRow cast its child rows to
                // TargetQualifierRow[].
                return typeof(TRow);
            }
        }

        public sealed class BatchDataTable : QuantitationDataTable<BatchRow>
        {
            /// <summary>
            /// Keyed by BatchID and SampleID, the two columns the Batch→TargetCompound relation
            /// matches on.
            /// </summary>
            public BatchDataTable() : base("Batch", new[] { "BatchID", "SampleID" },
                "SampleName", typeof(string), "SampleType", typeof(string), "Level", typeof(string),
                "DataFileName", typeof(string), "DataPathName", typeof(string),
                "AcqDateTime", typeof(DateTime), "CCTime", typeof(double))
            {
            }

            public BatchRow NewBatchRow()
            {
                // Same as NewTypedRow; the row stays detached until it is added.
                return NewTypedRow();
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new BatchRow(builder);
            }
        }

        public sealed class TargetCompoundDataTable : QuantitationDataTable<TargetCompoundRow>
        {
            /// <summary>
            /// Keyed per sample and compound. The method keeps its compounds under BatchID -1 and
            /// SampleID -1.
            /// </summary>
            public TargetCompoundDataTable() : base("TargetCompound", new[] { "BatchID", "SampleID", "CompoundID" },
                "CompoundName", typeof(string), "MZ", typeof(double), "RetentionTime", typeof(double),
                "RetentionTimeWindow", typeof(double), "QuantitateByHeight", typeof(bool),
                "Integrator", typeof(string), "IntegrationParameters", typeof(string),
                "IntegrationParametersModified", typeof(bool), "CurveSlope", typeof(double), "CurveIntercept", typeof(double))
            {
            }

            public TargetCompoundRow FindByBatchIDSampleIDCompoundID(short batchID, short sampleID, short compoundID)
            {
                // Returns null when no row has these three ids.
                return (TargetCompoundRow)Rows.Find(new object[] { batchID, sampleID, compoundID });
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new TargetCompoundRow(builder);
            }
        }

        public sealed class TargetQualifierDataTable : QuantitationDataTable<TargetQualifierRow>
        {
            /// <summary>
            /// Keyed down to the qualifier within its compound, and linked to that compound by the
            /// first three key columns.
            /// </summary>
            public TargetQualifierDataTable() : base("TargetQualifier", new[] { "BatchID", "SampleID", "CompoundID", "QualifierID" },
                "Transition", typeof(string), "MZ", typeof(double), "RelativeResponse", typeof(double),
                "IntegrationParameters", typeof(string), "IntegrationParametersModified", typeof(bool))
            {
            }

            public TargetQualifierRow FindByBatchIDSampleIDCompoundIDQualifierID(short batchID, short sampleID, short compoundID, short qualifierID)
            {
                // Returns null when no row has these four ids.
                return (TargetQualifierRow)Rows.Find(new object[] { batchID, sampleID, compoundID, qualifierID });
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new TargetQualifierRow(builder);
            }
        }

        public sealed class PeakDataTable : QuantitationDataTable<PeakRow>
        {
            /// <summary>
            /// Keyed by PeakID within a compound of a sample.
            /// </summary>
            public PeakDataTable() : base("Peak", new[] { "BatchID", "SampleID", "CompoundID", "PeakID" },
                "RetentionTime", typeof(double), "Area", typeof(double), "Height", typeof(double),
                "ManuallyIntegrated", typeof(bool), "CalculatedConcentration", typeof(double))
            {
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new PeakRow(builder);
            }
        }

        public sealed class PeakQualifierDataTable : QuantitationDataTable<PeakQualifierRow>
        {
            /// <summary>
            /// The key order puts QualifierID before PeakID, so Ids[3] is the qualifier and Ids[4]
            /// the peak.
            /// </summary>
            public PeakQualifierDataTable() : base("PeakQualifier", new[] { "BatchID", "SampleID", "CompoundID", "QualifierID", "PeakID" },
                "RetentionTime", typeof(double), "Area", typeof(double), "Height", typeof(double),
                "QualifierResponseRatio", typeof(double), "ManuallyIntegrated", typeof(bool))
            {
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new PeakQualifierRow(builder);
            }
        }

        public sealed class CalibrationDataTable : QuantitationDataTable<CalibrationRow>
        {
            /// <summary>
            /// Each calibration level of a compound has a LevelID. CombineCalibrationReplicates
            /// merges levels that share a LevelName into the one with the lowest LevelID.
            /// </summary>
            public CalibrationDataTable() : base("Calibration", new[] { "BatchID", "SampleID", "CompoundID", "LevelID" },
                "LevelName", typeof(string), "LevelConcentration", typeof(double), "LevelResponse", typeof(double))
            {
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new CalibrationRow(builder);
            }
        }

        #endregion

        #region Rows

        /// <summary>
        /// A typed row: a typed property of a null column throws, as in generated data sets.
        /// </summary>
        public abstract class QuantitationRow : DataRow
        {
            protected QuantitationRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// The key ids in column order.
            /// </summary>
            internal short[] Ids
            {
                // Reads the leading key columns by position: a TargetQualifier row with batch 1,
                // sample 2, compound 5 and qualifier 0 gives [1, 2, 5, 0]. The short columns unbox
                // directly.
                get { return Enumerable.Range(0, ((QuantitationDataTable)Table).KeyCount).Select(i => (short)this[i]).ToArray(); }
            }

            protected T Get<T>(string column)
            {
                object value = this[column];
                // DBNull is refused rather than cast, so reading an unset column names the column
                // and the table instead of failing with a bare InvalidCastException.
                if (value == DBNull.Value)
                    throw new StrongTypingException("The value for column '" + column + "' in table '" + Table.TableName + "' is DBNull.");
                return (T)value;
            }

            internal void Set(string column, object value)
            {
                // A null value is stored as DBNull, so a nullable argument such as a double? with
                // no value clears the column.
                this[column] = value ?? DBNull.Value;
            }

            /// <summary>
            /// Copies the values of the columns both rows have.
            /// </summary>
            internal void CopyFrom(DataRow source)
            {
                // Columns are matched by name, and the others are skipped: copying a
                // TargetCompound row into a Peak row sets BatchID, SampleID, CompoundID and
                // RetentionTime. Key columns are copied too, so the target takes the source's ids
                // wherever the names match.
                foreach (DataColumn column in source.Table.Columns)
                    if (Table.Columns.Contains(column.ColumnName))
                        this[column.ColumnName] = source[column];
            }
        }

        /// <summary>
        /// SampleName, DataPathName and CCTime have no Is…Null method, and their getters throw when
        /// the column is DBNull.
        /// </summary>
        public sealed class BatchRow : QuantitationRow
        {
            internal BatchRow(DataRowBuilder builder) : base(builder) { }
            public short BatchID { get { return Get<short>("BatchID"); } set { Set("BatchID", value); } }
            public short SampleID { get { return Get<short>("SampleID"); } set { Set("SampleID", value); } }
            public string SampleName { get { return Get<string>("SampleName"); } set { Set("SampleName", value); } }
            public string SampleType { get { return Get<string>("SampleType"); } set { Set("SampleType", value); } }
            public string Level { get { return Get<string>("Level"); } set { Set("Level", value); } }
            public string DataFileName { get { return Get<string>("DataFileName"); } set { Set("DataFileName", value); } }
            public string DataPathName { get { return Get<string>("DataPathName"); } set { Set("DataPathName", value); } }
            public DateTime AcqDateTime { get { return Get<DateTime>("AcqDateTime"); } set { Set("AcqDateTime", value); } }
            public double CCTime { get { return Get<double>("CCTime"); } set { Set("CCTime", value); } }
            public bool IsSampleTypeNull() { return IsNull("SampleType"); }
            public bool IsLevelNull() { return IsNull("Level"); }
            public bool IsDataFileNameNull() { return IsNull("DataFileName"); }
            public bool IsAcqDateTimeNull() { return IsNull("AcqDateTime"); }
        }

        /// <summary>
        /// Every non-key column of a compound row has an Is…Null check to call before its typed
        /// getter.
        /// </summary>
        public sealed class TargetCompoundRow : QuantitationRow
        {
            internal TargetCompoundRow(DataRowBuilder builder) : base(builder) { }
            public short BatchID { get { return Get<short>("BatchID"); } set { Set("BatchID", value); } }
            public short SampleID { get { return Get<short>("SampleID"); } set { Set("SampleID", value); } }
            public short CompoundID { get { return Get<short>("CompoundID"); } set { Set("CompoundID", value); } }
            public string CompoundName { get { return Get<string>("CompoundName"); } set { Set("CompoundName", value); } }
            public double MZ { get { return Get<double>("MZ"); } set { Set("MZ", value); } }
            public double RetentionTime { get { return Get<double>("RetentionTime"); } set { Set("RetentionTime", value); } }
            public double RetentionTimeWindow { get { return Get<double>("RetentionTimeWindow"); } set { Set("RetentionTimeWindow", value); } }
            public bool QuantitateByHeight { get { return Get<bool>("QuantitateByHeight"); } set { Set("QuantitateByHeight", value); } }
            public string Integrator { get { return Get<string>("Integrator"); } set { Set("Integrator", value); } }
            public string IntegrationParameters { get { return Get<string>("IntegrationParameters"); } set { Set("IntegrationParameters", value); } }
            public bool IntegrationParametersModified { get { return Get<bool>("IntegrationParametersModified"); } set { Set("IntegrationParametersModified", value); } }
            public double CurveSlope { get { return Get<double>("CurveSlope"); } set { Set("CurveSlope", value); } }
            public double CurveIntercept { get { return Get<double>("CurveIntercept"); } set { Set("CurveIntercept", value); } }
            public bool IsCompoundNameNull() { return IsNull("CompoundName"); }
            public bool IsMZNull() { return IsNull("MZ"); }
            public bool IsRetentionTimeNull() { return IsNull("RetentionTime"); }
            public bool IsRetentionTimeWindowNull() { return IsNull("RetentionTimeWindow"); }
            public bool IsQuantitateByHeightNull() { return IsNull("QuantitateByHeight"); }
            public bool IsIntegratorNull() { return IsNull("Integrator"); }
            public bool IsIntegrationParametersNull() { return IsNull("IntegrationParameters"); }
            public bool IsIntegrationParametersModifiedNull() { return IsNull("IntegrationParametersModified"); }
            public bool IsCurveSlopeNull() { return IsNull("CurveSlope"); }
            public bool IsCurveInterceptNull() { return IsNull("CurveIntercept"); }

            public string GetCompoundName()
            {
                // Gives an empty string for a null name, so callers can test Length without a null
                // check.
                return IsCompoundNameNull() ? string.Empty : CompoundName;
            }

            public BatchRow BatchRowParent
            {
                // The Batch row with the same BatchID and SampleID, or null when there is none.
                // For method rows it is null unless a Batch row with ids -1 and -1 exists.
                get { return (BatchRow)GetParentRow(BatchTargetCompoundRelation); }
            }

            public TargetQualifierRow[] GetTargetQualifierRows()
            {
                // Every qualifier whose first three ids equal this compound's, or an empty array
                // when it has none.
                return (TargetQualifierRow[])GetChildRows(TargetCompoundTargetQualifierRelation);
            }
        }

        /// <summary>
        /// MZ and RelativeResponse have no Is…Null method. AddQualifier can leave RelativeResponse
        /// as DBNull, and its getter then throws.
        /// </summary>
        public sealed class TargetQualifierRow : QuantitationRow
        {
            internal TargetQualifierRow(DataRowBuilder builder) : base(builder) { }
            public short BatchID { get { return Get<short>("BatchID"); } set { Set("BatchID", value); } }
            public short SampleID { get { return Get<short>("SampleID"); } set { Set("SampleID", value); } }
            public short CompoundID { get { return Get<short>("CompoundID"); } set { Set("CompoundID", value); } }
            public short QualifierID { get { return Get<short>("QualifierID"); } set { Set("QualifierID", value); } }
            public string Transition { get { return Get<string>("Transition"); } set { Set("Transition", value); } }
            public double MZ { get { return Get<double>("MZ"); } set { Set("MZ", value); } }
            public double RelativeResponse { get { return Get<double>("RelativeResponse"); } set { Set("RelativeResponse", value); } }
            public string IntegrationParameters { get { return Get<string>("IntegrationParameters"); } set { Set("IntegrationParameters", value); } }
            public bool IntegrationParametersModified { get { return Get<bool>("IntegrationParametersModified"); } set { Set("IntegrationParametersModified", value); } }
            public bool IsTransitionNull() { return IsNull("Transition"); }
            public bool IsIntegrationParametersNull() { return IsNull("IntegrationParameters"); }
            public bool IsIntegrationParametersModifiedNull() { return IsNull("IntegrationParametersModified"); }

            public TargetCompoundRow TargetCompoundRowParent
            {
                // Null when no compound row has this qualifier's first three ids.
                get { return (TargetCompoundRow)GetParentRow(TargetCompoundTargetQualifierRelation); }
            }
        }

        /// <summary>
        /// PeakID is the only key column with a typed property here; BatchID, SampleID and
        /// CompoundID are read through Ids or the indexer.
        /// </summary>
        public sealed class PeakRow : QuantitationRow
        {
            internal PeakRow(DataRowBuilder builder) : base(builder) { }
            public short PeakID { get { return Get<short>("PeakID"); } set { Set("PeakID", value); } }
            public double RetentionTime { get { return Get<double>("RetentionTime"); } set { Set("RetentionTime", value); } }
            public double Area { get { return Get<double>("Area"); } set { Set("Area", value); } }
            public double Height { get { return Get<double>("Height"); } set { Set("Height", value); } }
            public bool ManuallyIntegrated { get { return Get<bool>("ManuallyIntegrated"); } set { Set("ManuallyIntegrated", value); } }
            public double CalculatedConcentration { get { return Get<double>("CalculatedConcentration"); } set { Set("CalculatedConcentration", value); } }
            public bool IsCalculatedConcentrationNull() { return IsNull("CalculatedConcentration"); }
        }

        /// <summary>
        /// Ids[3] holds the QualifierID, which has no typed property here, and Ids[4] the PeakID.
        /// </summary>
        public sealed class PeakQualifierRow : QuantitationRow
        {
            internal PeakQualifierRow(DataRowBuilder builder) : base(builder) { }
            public short PeakID { get { return Get<short>("PeakID"); } set { Set("PeakID", value); } }
            public double RetentionTime { get { return Get<double>("RetentionTime"); } set { Set("RetentionTime", value); } }
            public double Area { get { return Get<double>("Area"); } set { Set("Area", value); } }
            public double Height { get { return Get<double>("Height"); } set { Set("Height", value); } }
            public double QualifierResponseRatio { get { return Get<double>("QualifierResponseRatio"); } set { Set("QualifierResponseRatio", value); } }
            public bool ManuallyIntegrated { get { return Get<bool>("ManuallyIntegrated"); } set { Set("ManuallyIntegrated", value); } }
            public bool IsQualifierResponseRatioNull() { return IsNull("QualifierResponseRatio"); }
        }

        /// <summary>
        /// BatchID and SampleID have no typed property here. CombineCalibrationReplicates reads
        /// LevelName only after IsLevelNameNull, and LevelConcentration only after
        /// IsLevelConcentrationNull.
        /// </summary>
        public sealed class CalibrationRow : QuantitationRow
        {
            internal CalibrationRow(DataRowBuilder builder) : base(builder) { }
            public short CompoundID { get { return Get<short>("CompoundID"); } set { Set("CompoundID", value); } }
            public short LevelID { get { return Get<short>("LevelID"); } set { Set("LevelID", value); } }
            public string LevelName { get { return Get<string>("LevelName"); } set { Set("LevelName", value); } }
            public double LevelConcentration { get { return Get<double>("LevelConcentration"); } set { Set("LevelConcentration", value); } }
            public double LevelResponse { get { return Get<double>("LevelResponse"); } set { Set("LevelResponse", value); } }
            public bool IsLevelNameNull() { return IsNull("LevelName"); }
            public bool IsLevelConcentrationNull() { return IsNull("LevelConcentration"); }
            public bool IsLevelResponseNull() { return IsNull("LevelResponse"); }
        }

        #endregion
    }
}
