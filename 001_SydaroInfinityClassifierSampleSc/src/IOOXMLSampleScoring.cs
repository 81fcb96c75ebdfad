/*
 * Declares OOXML scoring from a stream or path, with optional extra data, plus white-list and
 * black-list centroid setters.
 */
using System.Collections.Generic;

namespace Sydaro.Infinity.Classifier.SampleScoring
{
    public interface IOOXMLSampleScoring
    {
        double ComputeOOXMLScore(System.IO.Stream stream);
        double ComputeOOXMLScore(string path);
        double ComputeOOXMLScore(System.IO.Stream stream, out Dictionary<string, object> extraData);
        double ComputeOOXMLScore(string path, out Dictionary<string, object> extraData);

        /// <summary>
        /// Lists are keyed by string, the shape that ClusterVOConverter converts.
        /// </summary>
        void setCentroidsWhiteList(Dictionary<string, List<sydaro.clusters.ClusterVO>> whiteListCentroids);
        void setCentroidsBlackList(Dictionary<string, List<sydaro.clusters.ClusterVO>> blackListCentroids);

    }
}
