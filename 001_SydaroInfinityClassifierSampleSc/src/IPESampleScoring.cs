using System.Collections.Generic;

namespace Sydaro.Infinity.Classifier.SampleScoring
{
    /// <summary>
    /// Library to score PE files.
    /// </summary>
    public interface IPESampleScoring
    {
        /// <summary>
        /// Compute the score for the PE Model.
        /// </summary>
        /// <param name="stream">The stream of the file to be scored</param>
        /// <returns>Computed Score</returns>
        double ComputePEScore(System.IO.Stream stream);

        /// <summary>
        /// Compute the score of the PE Model.
        /// </summary>
        /// <param name="path">Path to the file to score.</param>
        /// <returns>Computed Score</returns>
        double ComputePEScore(string path);

        /// <summary>
        /// Compute the score for the PE Model.
        /// </summary>
        /// <param name="stream">The stream of the file to be scored</param>
        /// <param name="extraData">All data from the scoring process.</param>
        /// <returns>Computed Score</returns>
        double ComputePEScore(System.IO.Stream stream, out Dictionary<string, object> extraData);

        /// <summary>
        /// Compute the score for the PE Model.
        /// </summary>
        /// <param name="path">Path to file to be scored.</param>
        /// <param name="extraData">All data from the scoring process.</param>
        /// <returns>Computed Score</returns>
        double ComputePEScore(string path, out Dictionary<string, object> extraData);

        /// <summary>
        /// Supplies allow-list centroids for PE scoring, keyed the same way as in the other
        /// file-type interfaces, so one dictionary can be shared across scorers.
        /// </summary>
        void setCentroidsWhiteList(Dictionary<string, List<sydaro.clusters.ClusterVO>> whiteListCentroids);
        /// <summary>
        /// Supplies block-list centroids for PE scoring in the legacy cluster format.
        /// ClusterVOConverter converts them to the current centroid form.
        /// </summary>
        void setCentroidsBlackList(Dictionary<string, List<sydaro.clusters.ClusterVO>> blackListCentroids);
    }
}
