/*
 * Declares Mach-O scoring from a stream or a file path, each optionally returning extra data, plus
 * setters for white-list and black-list centroid maps.
 */
using System.Collections.Generic;

namespace Sydaro.Infinity.Classifier.SampleScoring
{
    public interface IMachOSampleScoring
    {
        double ComputeMachOScore(System.IO.Stream stream);
        double ComputeMachOScore(string path);
        double ComputeMachOScore(System.IO.Stream stream, out Dictionary<string, object> extraData);
        double ComputeMachOScore(string path, out Dictionary<string, object> extraData);
        /// <summary>
        /// Takes the same map shape that ClusterVOConverter.ConvertToIClusterVO accepts.
        /// </summary>
        void setCentroidsWhiteList(Dictionary<string, List<sydaro.clusters.ClusterVO>> whiteListCentroids);
        void setCentroidsBlackList(Dictionary<string, List<sydaro.clusters.ClusterVO>> blackListCentroids);
    }
}
