/*
 * Stores named values in six separate dictionaries, split by shape (single value, list, or nested
 * dictionary) and by element type (string or double). Each add method assigns by name, so adding a
 * name that is already present replaces its earlier value in that dictionary only. The same name
 * may exist in several dictionaries at once.
 */
using System;
using System.Collections.Generic;

namespace sydaro.parsers.model
{
    [Obsolete("Not in use by parsers, may still be used externally. Scheduled for removal", false)]
    public class SacciScientiae
    {
        public Dictionary<string, string> atomicStrings = new Dictionary<string, string>();
        public Dictionary<string, double> atomicNumbers = new Dictionary<string, double>();
        public Dictionary<string, List<string>> listStrings = new Dictionary<string, List<string>>();
        public Dictionary<string, List<double>> listNumbers = new Dictionary<string, List<double>>();
        public Dictionary<string, Dictionary<string, string>> dictStrings = new Dictionary<string, Dictionary<string, string>>();
        public Dictionary<string, Dictionary<string, double>> dictDoubles = new Dictionary<string, Dictionary<string, double>>();

        //empty constructor
        public SacciScientiae()
        { }

        public void addAtomicString(string name, string value)
        {
            atomicStrings[name] = value;
        }

        public void addAtomicNumber(string name, double value)
        {
            atomicNumbers[name] = value;
        }

        public void addListStrings(string name, List<string> valueList)
        {
            // The list is stored by reference, so later changes the caller makes to it show up
            // here.
            listStrings[name] = valueList;
        }

        public void addListNumbers(string name, List<double> valueList)
        {
            listNumbers[name] = valueList;
        }

        public void addDictStrings(string name, Dictionary<string, string> valueDictionary)
        {
            dictStrings[name] = valueDictionary;
        }

        public void addDictDoubles(string name, Dictionary<string, double> valueDictionary)
        {
            dictDoubles[name] = valueDictionary;
        }

	}
}
