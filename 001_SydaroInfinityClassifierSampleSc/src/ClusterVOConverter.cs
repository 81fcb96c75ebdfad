using System;
using System.Collections.Generic;

namespace Sydaro.Infinity.Classifier.SampleScoring
{
    /// <summary>
    /// Wraps a legacy cluster record as the current centroid type, so old allow-list and block-list
    /// data can be passed to code that expects the new interface.
    /// </summary>
    public class ClusterVOConverter : Sydaro.Engine.Utils.Centroids.IClusterVO
    {
        /// <summary>
        /// Every field is copied once in the constructor and never changes afterwards, so a
        /// converted cluster is a snapshot of the legacy record at construction time.
        /// </summary>
        private readonly string identifier;
        private readonly string stringType;
        private readonly string stringKind;
        private readonly double radius;
        /// <summary>
        /// Holds the same array reference returned by the legacy record, not a copy, so changes
        /// made through either object are visible to the other.
        /// </summary>
        private readonly int[] indices;
        private readonly double[] values;

        public string getIdentifier()
        {
            return identifier;
        }

        /// <summary>
        /// Returns the type of this cluster, as a string, such as ".Byte"
        /// </summary>
        /// <returns>The <see cref="Sydaro.Engine.Utils.Values.DataType"/> as a string.</returns>
        public string getTypeString()
        {
            return stringType;
        }

        /// <summary>
        /// Returns the kind of this cluster, as a string, such as ".SparseFCN"
        /// </summary>
        /// <returns>The <see cref="Sydaro.Engine.Utils.Values.StructureKind"/> as a string.</returns>
        public string getKindString()
        {
            return stringKind;
        }

        /// <summary>
        /// Return how far away a observation can be from the centroid value it is being considered
        /// to fall in the same cluster as.
        /// </summary>
        /// <returns>This cluster's radius.</returns>
        public double getRadius()
        {
            return radius;
        }

        /// <summary>
        /// Returns the indices where the values are valid. They are in increasing order, with no duplicates. Used in 
        /// conjunction with getValues().
        /// </summary>
        /// <returns>int[]Array describing the indices where the values are located</returns>
        public int[] getIndices()
        {
            return indices;
        }

        /// <summary>
        /// Returns the actual values in the centroid vector, which correspond to the indices.
        /// </summary>
        /// <returns>double[]Array of values corresponding to the indices</returns>
        public double[] getValues()
        {
            return values;
        }

        /// <summary>
        /// The old type and kind are stored through ToString(), so matching code compares names
        /// rather than enum values. A null record throws before any field is set.
        /// </summary>
        public ClusterVOConverter(sydaro.clusters.ClusterVO oldCluster)
        {
            identifier = oldCluster.getIdentifier();
            // If the old type enum gains or renames members, these strings change with it, and any
            // consumer comparing against fixed names would need updating.
            stringType = oldCluster.getType().ToString();
            stringKind = oldCluster.getKind().ToString();
            radius = oldCluster.getRadius();
            indices = oldCluster.getIndices();
            values = oldCluster.getValues();
        }

        /// <summary>
        /// Keeps every key and the order of each list. The result is a new dictionary, so adding or
        /// removing keys later does not affect the source. A null dictionary, or a null list inside
        /// it, throws.
        /// </summary>
        public static Dictionary<string, List<Sydaro.Engine.Utils.Centroids.IClusterVO>> ConvertToIClusterVO(Dictionary<string, List<sydaro.clusters.ClusterVO>> oldClusters)
        {
            Dictionary<string, List<Sydaro.Engine.Utils.Centroids.IClusterVO>> retval = new Dictionary<string, List<Sydaro.Engine.Utils.Centroids.IClusterVO>>();
            foreach (var item in oldClusters)
            {
                // Dictionary.Add cannot hit a duplicate key here, because the keys come from
                // another dictionary.
                retval.Add(item.Key, ConvertToIClusterVO(item.Value));
            }
            return retval;
        }

        /// <summary>
        /// Produces one wrapper per entry in the same order, and an empty input gives an empty
        /// list. A null entry throws inside the constructor.
        /// </summary>
        public static List<Sydaro.Engine.Utils.Centroids.IClusterVO> ConvertToIClusterVO(List<sydaro.clusters.ClusterVO> oldList)
        {
            List<Sydaro.Engine.Utils.Centroids.IClusterVO> retVal = new List<Sydaro.Engine.Utils.Centroids.IClusterVO>();
            foreach (var item in oldList)
            {
                retVal.Add(new ClusterVOConverter(item));
            }
            return retVal;
        }
    }
}
