/*
 * Parses configuration lines into a caller-supplied dictionary that maps each name to its values
 * in file order. The path overload opens the file, passes the reader to the stream overload, and
 * closes it when done. Entries already in the dictionary are kept, and new values are appended
 * after them.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace sydaro.config
{
    /// <summary>
    /// Reads simple "name = value" configuration text, where '#' starts a comment.
    /// A name may appear several times; all of its values are collected in order.
    /// </summary>
    public class ConfigParser
    {
        public static readonly char[] DELIM = { '#' };
        public static readonly char[] ASSIGN = { '=' };

        public static void readConfig(StreamReader textStream, Dictionary<string, List<string>> nameValueArrays)
        {
            string line;
            while ((line = textStream.ReadLine()) != null)
            {
                //drop anything after the comment marker
                string[] parts = line.Split(DELIM, 2);
                if (parts.Length == 0)
                {
                    continue;
                }

                string content = parts[0].Trim();
                if (content.Length == 0 || !content.Contains(ASSIGN[0].ToString()))
                {
                    continue;
                }

                // Splits at the first '=' only, so "name = a = b # note" yields name "name" and
                // value "a = b".
                string[] pair = content.Split(ASSIGN, 2);
                if (pair.Length != 2)
                {
                    continue;
                }

                string name = pair[0].Trim();
                string value = pair[1].Trim();
                // Lines with an empty name or value are dropped, so "key =" adds nothing.
                if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(value))
                {
                    continue;
                }

                if (!nameValueArrays.ContainsKey(name))
                {
                    nameValueArrays[name] = new List<string>();
                }
                nameValueArrays[name].Add(value);
            }
        }

        public static void readConfig(string pathToConfig, Dictionary<string, List<string>> nameValueArrays)
        {
            using (StreamReader reader = new StreamReader(pathToConfig))
            {
                readConfig(reader, nameValueArrays);
            }
        }
    }
}
