using System.Collections.Generic;

namespace Sydaro.Infinity.Classifier.SampleScoring
{
    /// <summary>
    /// Library to score PDF files
    /// </summary>
    public interface IPDFSampleScoring
    {
        /// <summary>
        /// Computes a score between 0.0 and 1.0 for a PDF 
        /// </summary>
        /// <param name="stream">A stream of a file to score</param>
        /// <returns>Value between 0.0 and 1.0 where 0.0 is totally unknown and 1.0 is black-listed file</returns>
        double ComputePDFScore(System.IO.Stream stream);

        /// <summary>
        /// Computes a score between 0.0 and 1.0 for a PDF 
        /// </summary>
        /// <param name="path">path to a PDF file to score</param>
        /// <returns>Value between 0.0 and 1.0 where 0.0 is totally unknown and 1.0 is black-listed file</returns>
        double ComputePDFScore(string path);

        /// <summary>
        /// Computes a score between 0.0 and 1.0 for a PDF 
        /// </summary>
        /// <param name="stream">A stream of a file to score</param>
        /// <param name="extraData">Extra data from the scoring process</param>
        /// <returns>Value between 0.0 and 1.0 where 0.0 is totally unknown and 1.0 is black-listed file</returns>
        double ComputePDFScore(System.IO.Stream stream, out Dictionary<string, object> extraData);

        /// <summary>
        /// Computes a score between 0.0 and 1.0 for a PDF 
        /// </summary>
        /// <param name="path">path to a PDF file to score</param>
        /// <param name="extraData">Extra data from the scoring process</param>
        /// <returns>Value between 0.0 and 1.0 where 0.0 is totally unknown and 1.0 is black-listed file</returns>
        double ComputePDFScore(string path, out Dictionary<string, object> extraData);

        /// <summary>
        /// Supplies allow-list centroids as legacy cluster records, grouped under string keys. Each
        /// list can be converted with ClusterVOConverter.ConvertToIClusterVO for code that needs
        /// the current centroid interface.
        /// </summary>
        void setCentroidsWhiteList(Dictionary<string, List<sydaro.clusters.ClusterVO>> whiteListCentroids);
        /// <summary>
        /// Supplies block-list centroids in the same legacy shape. A sample close enough to one of
        /// these is expected to score toward 1.0, the black-listed end of the documented range.
        /// </summary>
        void setCentroidsBlackList(Dictionary<string, List<sydaro.clusters.ClusterVO>> blackListCentroids);
        
    }
}
