/*
 * Maintains a method's Calibration table in one of two ways: by rebuilding every target compound's
 * levels from a batch's Calibration samples, or by setting level concentrations from a
 * comma-separated text file. Both routes add rows through AddLevel. AddLevel keys each new row
 * with -1, -1, the compound id and the level id, which are the same -1 values CompoundSetup passes
 * when it looks up method rows. The file reader parses and checks every line in a first pass. It
 * changes rows only in a second pass, after all lines have passed.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Agilent.MassSpectrometry.CommandModel;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Analysis;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// Edits the calibration levels of the method's compounds.
    /// </summary>
    public sealed class CalibrationSetup
    {
        /// <summary>
        /// The method data set whose TargetCompound and Calibration tables both public methods read
        /// and change.
        /// </summary>
        private readonly MethodDataSet method;

        internal CalibrationSetup(MethodDataSet method)
        {
            this.method = method;
        }

        private void AddLevel(short compoundId, short levelId, string levelName, double? concentration)
        {
            QuantitationDataSet.CalibrationRow row = method.Calibration.NewTypedRow();
            // This fills the first four columns in order. A caller must set the level name and
            // concentration afterwards, as the next lines do.
            row.ItemArray = new object[] { (short)-1, (short)-1, compoundId, levelId };
            row.Set("LevelName", levelName);
            row.Set("LevelConcentration", concentration);
            method.Calibration.Rows.Add(row);
        }

        /// <summary>
        /// Gives every method compound one level per Calibration sample of the batch, named by the
        /// sample's level, keeping the concentration of an existing level of that name.
        /// </summary>
        public void CreateCalibrationLevelsFromCalSamples(BatchDataSet batchDataSet, short batchId)
        {
            // The order by SampleID decides the level ids, because a sample's position in this
            // list becomes its level id. For example, samples 3, 7 and 9 give levels 0, 1 and 2.
            List<QuantitationDataSet.BatchRow> calibrationSamples = batchDataSet.Batch.Current
                .Where(r => r.BatchID == batchId && Batch.IsOfType(r, Batch.CalibrationType)).OrderBy(r => r.SampleID).ToList();
            // The compound ids are copied into a list first, so the loop does not run over the
            // table while Calibration rows are deleted and added.
            foreach (short compoundId in method.TargetCompound.Current.Select(r => r.CompoundID).ToList())
            {
                List<QuantitationDataSet.CalibrationRow> existing = method.Calibration.Current.Where(r => r.CompoundID == compoundId).ToList();
                // Keeps the old concentrations by level name. Rows without a name or without a
                // concentration are skipped, and when a name appears more than once, the first
                // row's concentration wins.
                Dictionary<string, double> concentrations = existing.Where(r => !r.IsLevelNameNull() && !r.IsLevelConcentrationNull())
                    .GroupBy(r => r.LevelName).ToDictionary(g => g.Key, g => g.First().LevelConcentration);
                // Every old level of the compound is removed. A level that no sample names is
                // lost, and a batch with no Calibration samples leaves the compound with no
                // levels.
                existing.ForEach(r => r.Delete());
                for (int i = 0; i < calibrationSamples.Count; i++)
                {
                    // A sample with no level gives a level without a name, and that level gets no
                    // concentration.
                    string levelName = calibrationSamples[i].IsLevelNull() ? null : calibrationSamples[i].Level;
                    AddLevel(compoundId, (short)i, levelName,
                        levelName != null && concentrations.ContainsKey(levelName) ? concentrations[levelName] : (double?)null);
                }
            }
        }

        /// <summary>
        /// Reads lines "compoundName,levelName,concentration": sets the concentration of the
        /// compound's levels of that name, or adds one. The file is checked whole before any change.
        /// </summary>
        public void ReadCalibrationLevelsFromFile(string levelFile)
        {
            // One entry per data line: every compound whose name matches (there may be several),
            // the level name, and the concentration.
            var levels = new List<System.Tuple<QuantitationDataSet.TargetCompoundRow[], string, double>>();
            string[] lines = File.ReadAllLines(levelFile);
            // The line number in each message is i + 1, so it counts from one and includes blank
            // lines.
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].Trim().Length == 0)
                    continue;
                // A comma inside a name produces more than three fields, so the line is rejected.
                string[] fields = lines[i].Split(',').Select(f => f.Trim()).ToArray();
                double concentration;
                // The invariant culture means the concentration must use a decimal point, for
                // example "2.5".
                if (fields.Length != 3 || !double.TryParse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out concentration))
                    throw new ApplicationCommandException(string.Format(CultureInfo.CurrentUICulture, "Line {0} of {1} is not 'compound,level,concentration'.", i + 1, levelFile));
                // A compound matches only when its name equals the trimmed field exactly.
                QuantitationDataSet.TargetCompoundRow[] compounds = method.TargetCompound.Current.Where(r => r.GetCompoundName() == fields[0]).ToArray();
                if (compounds.Length == 0)
                    throw new ApplicationCommandException(string.Format(CultureInfo.CurrentUICulture, "Line {0} of {1} names an unknown compound '{2}'.", i + 1, levelFile, fields[0]));
                levels.Add(System.Tuple.Create(compounds, fields[1], concentration));
            }
            // This second pass runs only when no line threw, so a bad file leaves the method
            // unchanged. Lines are applied in file order.
            foreach (var level in levels)
                foreach (QuantitationDataSet.TargetCompoundRow compound in level.Item1)
                {
                    List<QuantitationDataSet.CalibrationRow> rows = method.Calibration.Current
                        .Where(r => r.CompoundID == compound.CompoundID && !r.IsLevelNameNull() && r.LevelName == level.Item2).ToList();
                    // When the compound has no level with this name, a new level gets the
                    // compound's highest level id + 1, or 0 when it has no levels. For example,
                    // levels 0, 1 and 4 give 5.
                    if (rows.Count == 0)
                        AddLevel(compound.CompoundID, (short)(method.Calibration.Current.Where(r => r.CompoundID == compound.CompoundID)
                            .Select(r => (int)r.LevelID).DefaultIfEmpty(-1).Max() + 1), level.Item2, level.Item3);
                    // This sets the concentration on every level of that name. It does nothing
                    // when the level was just added, because `rows` stays empty and AddLevel
                    // already received the concentration.
                    rows.ForEach(r => r.LevelConcentration = level.Item3);
                }
        }
    }
}
