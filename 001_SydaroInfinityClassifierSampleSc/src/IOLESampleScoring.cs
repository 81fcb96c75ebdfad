/*
 * Declares OLE scoring from a stream or a file path, with optional extra data, plus setters for
 * white-list and black-list centroids.
 */
using System.Collections.Generic;

namespace Sydaro.Infinity.Classifier.SampleScoring
{
    public interface IOLESampleScoring
    {
        double ComputeOLEScore(System.IO.Stream stream);
        double ComputeOLEScore(string path);
        double ComputeOLEScore(System.IO.Stream stream, out Dictionary<string, object> extraData);
        /// <summary>
        /// Implementations must assign extraData before returning normally.
        /// </summary>
        double ComputeOLEScore(string path, out Dictionary<string, object> extraData);

        void setCentroidsWhiteList(Dictionary<string, List<sydaro.clusters.ClusterVO>> whiteListCentroids);
        void setCentroidsBlackList(Dictionary<string, List<sydaro.clusters.ClusterVO>> blackListCentroids);
    }
}
