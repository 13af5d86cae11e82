/*
 * Checks how the integration-parameter commands change target compound and qualifier rows and what
 * action text each reports. Prepare returns an open, integrated batch of A.d (id 1) and B.d (id
 * 2), whose compound 0 sits at 2.0 minutes with a 2000-high peak under Threshold=0; each test
 * disposes it. ActionTexts takes the four-space indented action lines, one per command in these
 * tests, so tests index them in command order.
 */
using System.Linq;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Xunit;

namespace QuantAppCmd.Tests
{
    public class IntegrationParameterTests
    {
        /// <summary>
        /// Samples A.d and B.d with peaks of height 10000 at 1.0 and 2000 at 2.0 minutes, the
        /// method (compound at 2.0, parameters General;Threshold=0) applied and integrated.
        /// </summary>
        private static TestBatch Prepare()
        {
            TestBatch batch = new TestBatch();
            batch.AddSample("A.d", "Sample", null, "2026-01-01T10:00:00", 1.0, 10000, 2.0, 2000);
            batch.AddSample("B.d", "Sample", null, "2026-01-01T11:00:00", 1.0, 10000, 2.0, 2000);
            batch.AddMethod("<IntegrationParameters>General;Threshold=0</IntegrationParameters>", 2.0);
            Assert.Equal(0, batch.Run("QuantImportSamplesFromWorklist A.d,B.d 0", "QuantOpenAndApplyMethodFromFile m.xml", "QuantIntegrate 0 -1 -1"));
            return batch;
        }

        private static string[] ActionTexts(TestBatch batch)
        {
            // Carriage returns are removed first so both line endings split alike; an action with
            // empty text still leaves four spaces, which become an empty string.
            return batch.Output.Replace("\r", "").Split('\n').Where(l => l.StartsWith("    ")).Select(l => l.Substring(4)).ToArray();
        }

        [Fact]
        public void NewParametersAreMarkedModifiedListedByValueAndUsedByTheNextIntegration()
        {
            using (TestBatch batch = Prepare())
            {
                // Quoted and unquoted parameter strings are taken alike. The integration in
                // between uses Threshold=5000, above A.d's 2000-high peak, so A.d loses its peak.
                Assert.Equal(0, batch.Run("SetIntegrationParameters 0 1 0 \"General;Threshold=5000\"", "QuantIntegrate 0 1 0",
                    "SetIntegrationParameters 0 1 0 General;Threshold=5000;AreaReject=1"));
                Assert.Equal("Set integration parameters of Analyte 0 in A.d: Threshold: 0 -> 5000", ActionTexts(batch)[0]);
                // Only changed keys are listed: AreaReject, absent from the earlier string, shows
                // as 0 -> 1, and the unchanged Threshold is left out. Index 1 is the integration's
                // line.
                Assert.Equal("Set integration parameters of Analyte 0 in A.d: AreaReject: 0 -> 1", ActionTexts(batch)[2]);
                BatchDataSet saved = batch.Saved();
                QuantitationDataSet.TargetCompoundRow compound = saved.GetCompoundRow(0, 1, 0);
                Assert.Equal("General;Threshold=5000;AreaReject=1", compound.IntegrationParameters);
                Assert.True(compound.IntegrationParametersModified);
                // Setting A.d's parameters leaves B.d's row unmodified.
                Assert.False(saved.GetCompoundRow(0, 2, 0).IntegrationParametersModified);
                Assert.Equal(new short[] { 2 }, saved.Peak.Current.Select(r => (short)r["SampleID"]));
            }
        }

        [Fact]
        public void ParametersOfAnotherIntegratorOrWithoutDifferencesAreNotListedByValue()
        {
            using (TestBatch batch = Prepare())
            {
                Assert.Equal(0, batch.Run("SetIntegrationParameters 0 1 0 Other;Threshold=1", "SetIntegrationParameters 0 2 0 General;Threshold=0"));
                // A different integrator gives the whole new string instead of a diff, and setting
                // B.d to the parameters it already has gives an empty action text.
                Assert.Equal(new[] { "Set IntegrationParameters of Analyte 0 in A.d to Other;Threshold=1", "" }, ActionTexts(batch));
            }
        }

        [Fact]
        public void SettingTheIntegratorMarksTheParametersModified()
        {
            using (TestBatch batch = Prepare())
            {
                // Changing only the integrator still sets the modified flag on B.d's compound row.
                Assert.Equal(0, batch.Run("SetIntegrator 0 2 0 General"));
                Assert.Equal("Set Integrator of Analyte 0 in B.d to General", ActionTexts(batch)[0]);
                Assert.True(batch.Saved().GetCompoundRow(0, 2, 0).IntegrationParametersModified);
            }
        }

        [Fact]
        public void QualifierParametersAreSetAndMarkedModified()
        {
            using (TestBatch batch = Prepare())
            {
                Assert.Equal(0, batch.Run("SetQualifierIntegrationParameters 0 1 0 0 General;AreaReject=50",
                    "SetQualifierIntegrationParameters 0 1 0 0 General;AreaReject=20"));
                // The first set starts from a qualifier with no parameters, so the full string is
                // given; the second, with the same integrator, lists AreaReject 50 -> 20.
                Assert.Equal(new[] { "Set IntegrationParameters of qualifier 120 of Analyte 0 in A.d to General;AreaReject=50",
                    "Set integration parameters of qualifier 120 of Analyte 0 in A.d: AreaReject: 50 -> 20" }, ActionTexts(batch));
                QuantitationDataSet.TargetQualifierRow qualifier = batch.Saved().GetTargetQualifierRow(0, 1, 0, 0);
                Assert.Equal("General;AreaReject=20", qualifier.IntegrationParameters);
                Assert.True(qualifier.IntegrationParametersModified);
            }
        }

        [Fact]
        public void RestoringTakesTheParametersOfAnUnmodifiedSampleQualifiersIncluded()
        {
            using (TestBatch batch = Prepare())
            {
                Assert.Equal(0, batch.Run("SetIntegrationParameters 0 1 0 General;Threshold=5000", "SetIntegrator 0 1 0 Other",
                    "SetQualifierIntegrationParameters 0 1 0 0 General;AreaReject=50", "RestoreIntegrationParameters 0 1 0"));
                Assert.Equal("Restore integration parameters of Analyte 0 in A.d", ActionTexts(batch)[3]);
                BatchDataSet saved = batch.Saved();
                QuantitationDataSet.TargetCompoundRow compound = saved.GetCompoundRow(0, 1, 0);
                // Parameters and integrator come back from B.d, the unmodified sample, and the
                // modified flag clears.
                Assert.Equal("General;Threshold=0", compound.IntegrationParameters);
                Assert.Equal("General", compound.Integrator);
                Assert.False(compound.IntegrationParametersModified);
                // The qualifier is restored too, from B.d's qualifier, which has no parameters, so
                // it becomes null.
                Assert.True(saved.GetTargetQualifierRow(0, 1, 0, 0).IsIntegrationParametersNull());
                Assert.False(saved.GetTargetQualifierRow(0, 1, 0, 0).IntegrationParametersModified);
            }
        }

        [Fact]
        public void RestoringAQualifierTakesTheParametersOfAnUnmodifiedOne()
        {
            using (TestBatch batch = Prepare())
            {
                // The source is A.d's unmodified qualifier, which has no parameters.
                Assert.Equal(0, batch.Run("SetQualifierIntegrationParameters 0 2 0 0 General;AreaReject=50",
                    "RestoreQualifierIntegrationParameters 0 2 0 0"));
                Assert.Equal("Restore integration parameters of qualifier 120 of Analyte 0 in B.d", ActionTexts(batch)[1]);
                Assert.True(batch.Saved().GetTargetQualifierRow(0, 2, 0, 0).IsIntegrationParametersNull());
                Assert.False(batch.Saved().GetTargetQualifierRow(0, 2, 0, 0).IntegrationParametersModified);
            }
        }

        [Fact]
        public void RestoringFailsWithItsOwnMessageAndLeavesTheFlagsWhenEverySampleIsModified()
        {
            using (TestBatch batch = Prepare())
            {
                // Both samples are modified for compound and qualifier, so neither restore finds a
                // source; Run returns 1 yet, as the two error lines show, still runs the second
                // restore after the first fails.
                Assert.Equal(1, batch.Run("SetIntegrationParameters 0 1 0 General;Threshold=1", "SetIntegrationParameters 0 2 0 General;Threshold=1",
                    "SetQualifierIntegrationParameters 0 1 0 0 General", "SetQualifierIntegrationParameters 0 2 0 0 General",
                    "RestoreIntegrationParameters 0 1 0", "RestoreQualifierIntegrationParameters 0 1 0 0"));
                Assert.Equal("error: Failed to find unmodified integration method for compound 'Analyte 0'. Aborting command.\n"
                    + "error: Failed to find unmodified integration method for qualifier '120' for compound 'Analyte 0'. Aborting command.\n",
                    batch.Error.Replace("\r", ""));
                // A failed restore leaves the custom parameters marked modified.
                BatchDataSet saved = batch.Saved();
                Assert.True(saved.GetCompoundRow(0, 1, 0).IntegrationParametersModified);
                Assert.True(saved.GetTargetQualifierRow(0, 1, 0, 0).IntegrationParametersModified);
            }
        }
    }
}
