/*
 * Turns each child of a JSON token into an int or a double by parsing the child's string form with
 * Convert, keeping child order.
 */
using System;
using System.Collections.Generic;
using JSON = Newtonsoft.Json.Linq;
namespace sydaro.util {
    [Obsolete("Not in use by parsers, may still be used externally. Scheduled for removal", false)]
    public class JsonUtil {
        /// <summary>
        /// A child whose text is not an integer makes Convert.ToInt32 throw, and a token with no
        /// children gives an empty array.
        /// </summary>
        public static int[] asIntArray(JSON.JToken jToken) {
            var result = new List<int>();
            var children = jToken.Children();
            foreach (var child in children) {
                result.Add(Convert.ToInt32(child.ToString()));
            }
            return result.ToArray();
        }

        public static double[] asDoubleArray(JSON.JToken jToken) {
            var result = new List<double>();
            var children = jToken.Children();
            foreach (var child in children) {
                result.Add(Convert.ToDouble(child.ToString()));
            }
            return result.ToArray();
        }
    }
}
