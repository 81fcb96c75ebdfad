using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using sydaro.clusters;
using Sydaro.Infinity.Classifier.SampleScoring;

namespace ClusterConvert
{
    /// <summary>
    /// Converts centroids in the shape that setCentroidsWhiteList takes (a name mapped to a list of
    /// cluster records) with ClusterVOConverter, and prints each converted cluster.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: mono ClusterConvert.exe FILE.json");
                return 1;
            }
            var centroids = new Dictionary<string, List<ClusterVO>>();
            foreach (var named in JObject.Parse(File.ReadAllText(args[0])).Properties())
                centroids[named.Name] = named.Value.Select(ClusterVO.fromJson).ToList();
            foreach (var named in ClusterVOConverter.ConvertToIClusterVO(centroids))
            {
                Console.WriteLine(named.Key);
                foreach (var cluster in named.Value)
                    Console.WriteLine("  {0}: type {1}, kind {2}, radius {3}, {4} indices",
                        cluster.getIdentifier(), cluster.getTypeString(), cluster.getKindString(), cluster.getRadius(), cluster.getIndices().Length);
            }
            return 0;
        }
    }
}
