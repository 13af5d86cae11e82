namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// The method: TargetCompound, TargetQualifier and Calibration rows with BatchID and SampleID
    /// -1.
    /// </summary>
    public class MethodDataSet : QuantitationDataSet
    {
        /// <summary>
        /// Reads the rows of a method file into the method.
        /// </summary>
        public void ImportFromFile(string path)
        {
            ReadXml(path);
        }
    }
}
