/*
 * Tests how ClusterVO reads a JSON cluster record and how the converter turns it into IClusterVO.
 * The shared record has a type, a kind, a radius, distance statistics, and parallel Indices and
 * Values arrays. The tests check how fromJson sorts those entries and whether the converter
 * carries every field across unchanged.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using sydaro.clusters;
using Sydaro.Engine.Utils.Centroids;
using Sydaro.Infinity.Classifier.SampleScoring;
using Xunit;

namespace Sydaro.Tests
{
    public class ClusterTests
    {
        /// <summary>
        /// Values line up with Indices by position, so 3 gets 1.0, 7 gets 0.5 and 9 gets 1. Mixing
        /// 1.0 and 1 checks that both spellings count alike.
        /// </summary>
        private const string Record = "{\"Identifier\": \"c1\", \"Type\": \"pe\", \"Kind\": \"subspace\", \"Radius\": 0.5, "
            + "\"DistanceMean\": 0.25, \"DistanceStdDev\": 0.125, \"Indices\": [3, 7, 9], \"Values\": [1.0, 0.5, 1]}";

        [Fact]
        public void FromJsonReadsARecordAndSplitsItsIndices()
        {
            ClusterVO cluster = ClusterVO.fromJson(JToken.Parse(Record));

            Assert.Equal(ClusterVO.TYPE.PE, cluster.getType());
            Assert.Equal(ClusterVO.Kind.subspace, cluster.getKind());
            // Indices whose value is one go to the ones list (3 and 9). The rest go with their
            // values to the doubles lists (7 with 0.5), and the centroid lookup at 7 gives 0.5.
            Assert.Equal(new[] { 3, 9 }, cluster.getOnesIndices());
            Assert.Equal(new[] { 7 }, cluster.getDoublesIndices());
            Assert.Equal(new[] { 0.5 }, cluster.getDoublesValues());
            Assert.Equal(0.5, cluster.getEasyCentroid()[7]);
            Assert.Equal("Identifier:  c1; type:  PE; Kind:  subspace; DistanceStdDev:  0.125; DistanceMean:  0.25; Radius:  0.5; "
                + "Indices:  3,7,9; Values:  1,0.5,1; ", ClusterVO.toString(cluster));
        }

        [Fact]
        public void FromJsonTakesLowerCaseTypeAndDefaultsTheKind()
        {
            // Lower-cases the Type key and drops Kind, so one record tests both the alternate key
            // and the fullprojected default. An unknown type such as elf must throw.
            ClusterVO cluster = ClusterVO.fromJson(JToken.Parse(Record.Replace("\"Type\"", "\"type\"").Replace("\"Kind\": \"subspace\", ", "")));

            Assert.Equal(ClusterVO.TYPE.PE, cluster.getType());
            Assert.Equal(ClusterVO.Kind.fullprojected, cluster.getKind());
            Assert.Throws<Exception>(() => ClusterVO.fromJson(JToken.Parse(Record.Replace("\"pe\"", "\"elf\""))));
        }

        [Fact]
        public void ConverterKeepsEveryKeyAndRecord()
        {
            var old = new Dictionary<string, List<ClusterVO>>
            {
                { "white", new List<ClusterVO> { ClusterVO.fromJson(JToken.Parse(Record)), ClusterVO.fromJson(JToken.Parse(Record.Replace("c1", "c2"))) } },
                { "empty", new List<ClusterVO>() }
            };

            Dictionary<string, List<IClusterVO>> converted = ClusterVOConverter.ConvertToIClusterVO(old);

            // Keys keep their insertion order, and an empty list survives as an empty list.
            Assert.Equal(new[] { "white", "empty" }, converted.Keys);
            Assert.Empty(converted["empty"]);
            IClusterVO first = converted["white"][0];
            Assert.Equal("c1", first.getIdentifier());
            Assert.Equal("c2", converted["white"][1].getIdentifier());
            Assert.Equal("PE", first.getTypeString());
            Assert.Equal("subspace", first.getKindString());
            Assert.Equal(0.5, first.getRadius());
            Assert.Equal(new[] { 3, 7, 9 }, first.getIndices());
            Assert.Equal(new[] { 1.0, 0.5, 1.0 }, first.getValues());
        }
    }
}
