/*
 * Holds one cluster description read from JSON: distance statistics, a radius, an identifier, a
 * TYPE and Kind, and a sparse centroid given as parallel index and value arrays. fromJson fills
 * every field through the setters and then calls buildIndices. buildIndices splits the pairs into
 * entries equal to 1.0 and all others, and folds them into a lookup dictionary. An instance built
 * by hand needs setIndices and setValues before buildIndices; until buildIndices runs, the
 * centroid dictionary is null and the split lists are empty. toString renders the fields as one
 * semicolon-separated line.
 */
using sydaro.util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;

namespace sydaro.clusters
{
    [Obsolete("Not in use by parsers, may still be used externally. Scheduled for removal", false)]
    public class ClusterVO
    {
        /// <summary>
        /// Cached enum types that the string setters pass to Enum.IsDefined and Enum.Parse.
        /// </summary>
        private static readonly System.Type TYPE_TYPE = typeof(ClusterVO.TYPE);
        private static readonly System.Type KIND_TYPE = typeof(ClusterVO.Kind);

        public ClusterVO() { }

        /// GETTING DEPRECATED...
        /// ONE always and zero always match (regardless of "truth" because in the minimization process they are removed)...
        private List<int> m_onesIndices = new List<int>();
        /// <summary>
        /// Filled by buildIndices with the index and value of each pair whose value is not exactly
        /// 1.0; the two lists stay aligned by position.
        /// </summary>
        private List<int> m_doublesIndices = new List<int>();
        private List<double> m_doublesValues = new List<double>();


        /// <summary>
        /// Kind has no member 0, so m_kind holds an unnamed value until a setter runs; fromJson
        /// sets it on every path.
        /// </summary>
        private ClusterVO.TYPE m_type;
        private ClusterVO.Kind m_kind;

        private string m_identifier;

        private double m_radius;
        private double m_distanceMean;
        private double m_distanceStdDev;
        /// <summary>
        /// Null until buildIndices runs; afterwards maps each centroid index to its value.
        /// </summary>
        private Dictionary<Int32, double> m_easyCentroid;

        /// <summary>
        /// Parallel arrays: m_values[i] belongs to m_indices[i]. buildIndices reads m_values at
        /// every position of m_indices, so m_values must be at least as long.
        /// </summary>
        private int[] m_indices;
        private double[] m_values;

        // Setters
        public void setType(ClusterVO.TYPE type)
        {
            m_type = type;
        }

        public void setKind(ClusterVO.Kind kind)
        {
            m_kind = kind;
        }

        public void setIdentifier(String identifier)
        {
            m_identifier = identifier;
        }

        public void setRadius(Double radius)
        {
            m_radius = radius;
        }

        public void setDistanceMean(Double distanceMean)
        {
            m_distanceMean = distanceMean;
        }

        public void setDistanceStdDev(Double distanceStdDev)
        {
            m_distanceStdDev = distanceStdDev;
        }

        public void setIndices(int[] indices)
        {
            m_indices = indices;
        }

        public void setValues(double[] values)
        {
            m_values = values;
        }

        public void setType(String typeAsString)
        {
            // Enum names are matched case-sensitively, so the input is upper-cased first: "pdf"
            // parses to PDF. A numeric string such as "1" is not a defined name and throws.
            typeAsString = typeAsString.ToUpper();
            if (!System.Enum.IsDefined(TYPE_TYPE, typeAsString))
            {
                throw new Exception("Invalid Type Received:  " + typeAsString);
            }
            setType((ClusterVO.TYPE)System.Enum.Parse(TYPE_TYPE, typeAsString));
        }

        public void setKind(String kindAsString)
        {
            // Kind names are lower-case, so "FullSpace" becomes "fullspace" and is accepted; any
            // other name throws.
            kindAsString = kindAsString.ToLower();
            if (!System.Enum.IsDefined(KIND_TYPE, kindAsString))
            {
                throw new Exception("Invalid Kind Received:  " + kindAsString);
            }
            setKind((ClusterVO.Kind)System.Enum.Parse(KIND_TYPE, kindAsString));
        }

        // Getters

        public String getIdentifier()
        {
            return m_identifier;
        }

        public ClusterVO.TYPE getType()
        {
            return m_type;
        }

        public ClusterVO.Kind getKind()
        {
            return m_kind;
        }

        public Double getRadius()
        {
            return m_radius;
        }

        public Double getDistanceMean()
        {
            return m_distanceMean;
        }

        public Double getDistanceStdDev()
        {
            return m_distanceStdDev;
        }

        public Dictionary<int, double> getEasyCentroid()
        {
            return m_easyCentroid;
        }

        /// DEPRECIATING
        [Obsolete]
        public int[] getIndices()
        {
            return m_indices;
        }

        [Obsolete]
        public double[] getValues()
        {
            return m_values;
        }

        [Obsolete]
        public int[] getOnesIndices()
        {
            // Returns a new array on each call, so changing it does not alter the stored list.
            return m_onesIndices.ToArray();
        }

        [Obsolete]
        public int[] getDoublesIndices()
        {
            return m_doublesIndices.ToArray();
        }

        [Obsolete]
        public double[] getDoublesValues()
        {
            return m_doublesValues.ToArray();
        }

        public void buildIndices()
        {
            //categorize the indices/values as 1s only vs everything else
            for (int i = 0; i < m_indices.Length; i++)
            {
                int index = m_indices[i];
                double value = m_values[i];

                // Exact comparison: 0.9999 goes to the doubles lists, and only a value equal to
                // 1.0 goes to the ones list.
                if (value == 1.0)
                {
                    m_onesIndices.Add(index);
                }
                else
                {
                    m_doublesIndices.Add(index);
                    m_doublesValues.Add(value);
                }
            }

            ///OK, this is silly:  we make a Dictionary, 
            ///because collapsing the two lists down to a Dictionary allows for easy use...
            m_easyCentroid = new Dictionary<int, double>(m_indices.Length);
            for (int i = 0; i < m_indices.Length; i++)
            {
                m_easyCentroid[m_indices[i]] = m_values[i];
            }


        }


        public enum TYPE : int
        {
            MO = 0,
            PDF = 1,
            PE = 2,
            OLE = 3
        }


        public enum Kind : int
        {
            fullspace = 1,
            subspace = 2,
            fullprojected = 3
        }

        public static ClusterVO fromJson(JToken jToken)
        {
            ClusterVO rv = new ClusterVO();
            rv.setDistanceMean(Convert.ToDouble(jToken.SelectToken("DistanceMean").ToString()));
            rv.setDistanceStdDev(Convert.ToDouble(jToken.SelectToken("DistanceStdDev").ToString()));
            rv.setRadius(Convert.ToDouble(jToken.SelectToken("Radius").ToString()));

            String identifier = jToken.SelectToken("Identifier").ToString();
            rv.setIdentifier(identifier);
            JToken type = jToken.SelectToken("Type");
            // Accepts either "Type" or "type"; if both are missing, the null token throws on
            // ToString.
            if (type == null)
            {
                type = jToken.SelectToken("type");
            }
            rv.setType(type.ToString());
            JToken kind = jToken.SelectToken("Kind");
            if (kind != null)
            {
                rv.setKind(kind.ToString());
            }
            else
            {
                // An absent Kind defaults to fullprojected.
                rv.setKind("fullprojected");
            }

            rv.setIndices(JsonUtil.asIntArray(jToken.SelectToken("Indices")));
            rv.setValues(JsonUtil.asDoubleArray(jToken.SelectToken("Values")));

            //build the easy to search arrays
            rv.buildIndices();
            return rv;
        }

        public static String toString(ClusterVO cVO)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Identifier:  ").Append(cVO.getIdentifier()).Append("; ");
            sb.Append("type:  ").Append(cVO.getType().ToString()).Append("; ");
            sb.Append("Kind:  ").Append(cVO.getKind().ToString()).Append("; ");
            sb.Append("DistanceStdDev:  ").Append(cVO.getDistanceStdDev()).Append("; ");
            sb.Append("DistanceMean:  ").Append(cVO.getDistanceMean()).Append("; ");
            sb.Append("Radius:  ").Append(cVO.getRadius()).Append("; ");
            // Uses the obsolete array getters; Array.ConvertAll throws if indices or values were
            // never set.
            sb.Append("Indices:  ").Append(String.Join(",", Array.ConvertAll(cVO.getIndices(), x => x.ToString()))).Append("; ");
            sb.Append("Values:  ").Append(String.Join(",", Array.ConvertAll(cVO.getValues(), x => x.ToString()))).Append("; ");

            return sb.ToString();
        }
    }
}
