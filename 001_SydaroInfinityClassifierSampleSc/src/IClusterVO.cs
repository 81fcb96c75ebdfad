namespace Sydaro.Engine.Utils.Centroids
{
    /// <summary>
    /// A centroid of a cluster: a sparse vector of values at increasing indices, with the radius
    /// within which an observation falls in the cluster.
    /// </summary>
    public interface IClusterVO
    {
        string getIdentifier();

        /// <summary>
        /// The type of this cluster's values, as a string.
        /// </summary>
        string getTypeString();

        /// <summary>
        /// The structure kind of this cluster, as a string.
        /// </summary>
        string getKindString();

        double getRadius();

        int[] getIndices();

        double[] getValues();
    }
}
