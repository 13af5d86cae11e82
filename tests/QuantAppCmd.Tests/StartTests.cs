/*
 * Checks, through TestBatch.Run, how the program handles command lines: each command is echoed
 * with an indented description, comment and blank lines are skipped, and a failing line prints an
 * error while later lines still run. The tests also check that the batch file stays untouched when
 * all tables are closed and is saved when one is left open. Each test works in its own temporary
 * folder, which is deleted on dispose.
 */
using System.IO;
using Xunit;

namespace QuantAppCmd.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Two hand-written batch rows; tests compare the file's text with this string to tell
        /// whether the program rewrote the file.
        /// </summary>
        private const string HandMadeBatch = "<QuantitationDataSet>\n"
            + "<Batch><BatchID>0</BatchID><SampleID>1</SampleID><SampleName>a</SampleName><DataFileName>a.d</DataFileName></Batch>\n"
            + "<Batch><BatchID>0</BatchID><SampleID>2</SampleID><SampleName>b</SampleName><DataFileName>b.d</DataFileName></Batch>\n"
            + "</QuantitationDataSet>\n";

        [Fact]
        public void StartMethodEditingAndCloseBatchTablePrintTheRecordedCommandsAndLeaveTheFile()
        {
            using (TestBatch batch = new TestBatch())
            {
                batch.WriteFile("my.batch.xml", HandMadeBatch);
                // The comment line and the empty line print nothing, so only the two commands
                // appear in the expected output.
                Assert.Equal(0, batch.Run("QuantCloseBatchTable 0", "# a comment", "", "QuantStartMethodEditing"));
                // Carriage returns are stripped so the comparison holds whatever line ending the
                // writer uses.
                Assert.Equal("QuantCloseBatchTable 0\n    Close batch " + batch.BatchPath + "\nQuantStartMethodEditing\n    Start method editing\n",
                    batch.Output.Replace("\r", ""));
                Assert.Equal(HandMadeBatch, File.ReadAllText(batch.BatchPath));
            }
        }

        [Fact]
        public void ClosingAllTablesLeavesTheFileAndAnOpenBatchIsWrittenBack()
        {
            using (TestBatch batch = new TestBatch())
            {
                batch.WriteFile("my.batch.xml", HandMadeBatch);
                // Closing with -1 leaves no open table, so the file text must stay identical.
                Assert.Equal(0, batch.Run("QuantCloseBatchTable -1"));
                Assert.Equal(HandMadeBatch, File.ReadAllText(batch.BatchPath));

                Assert.Equal(0, batch.Run("QuantStartMethodEditing"));
                // With the table left open the file is rewritten, so its text changes, yet it
                // still reads back with both rows.
                Assert.NotEqual(HandMadeBatch, File.ReadAllText(batch.BatchPath));
                Assert.Equal(2, batch.Saved().Batch.Rows.Count);
            }
        }

        [Fact]
        public void EachFailingLinePrintsAnErrorTheNextLineRunsAndTheExitCodeIsOne()
        {
            using (TestBatch batch = new TestBatch())
            {
                batch.WriteFile("my.batch.xml", HandMadeBatch);
                // The first three lines fail in different ways: unknown name, too many arguments
                // and an unparsable Int16. The last line still runs, and the exit code is 1.
                Assert.Equal(1, batch.Run("NoSuchCommand", "QuantCloseBatchTable 0 1", "QuantIntegrate 0 x 1", "QuantStartMethodEditing"));
                Assert.Equal("error: unknown command 'NoSuchCommand'\nerror: QuantCloseBatchTable: 2 arguments given, 1 expected\n"
                    + "error: 'x' is not a Int16\n", batch.Error.Replace("\r", ""));
                Assert.StartsWith("QuantStartMethodEditing", batch.Output);
            }
        }

        [Fact]
        public void QuotedStringsArraysAndNullAreParsedAndRecordedInTheSameSyntax()
        {
            using (TestBatch batch = new TestBatch())
            {
                batch.AddSample("with space.d", "Sample", null, "2026-01-01T10:00:00");
                batch.AddSample("b.d", "Sample", null, "2026-01-01T11:00:00");
                // The quoted argument holds a space and a comma but must reach the command as a
                // single string.
                Assert.Equal(0, batch.Run("QuantImportSamplesFromWorklist \"with space.d,b.d\" 0", "QuantStartMethodEditing",
                    "QuantCreateMethodFromScanData b.d null", "QuantCalibrate 0 null false"));
                // Indices 5 and 7 count the description lines printed after the earlier commands.
                string[] lines = batch.Output.Replace("\r", "").Split('\n');
                Assert.Equal("QuantImportSamplesFromWorklist \"with space.d,b.d\" 0", lines[0]);
                Assert.Equal("QuantCreateMethodFromScanData b.d null", lines[5]);
                Assert.Equal("QuantCalibrate 0 null false", lines[7]);
            }
        }
    }
}
