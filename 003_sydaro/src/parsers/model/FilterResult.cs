/*
 * Holds a parser kind fixed at construction and two object counts from a filter pass. Both count
 * setters throw on a negative value and otherwise store it as given.
 */
using sydaro.enumerations;
using System;

namespace sydaro.parsers.model
{
    /// <summary>
    /// This will model the results of the structural filters.
    /// </summary>
    public class FilterResult
    {
        public FilterResult(FileType.PARSER kind)
        {
            m_kind = kind;
        }

        private int m_objectsCounted;
        private int m_objectsRedacted;
        /// <summary>
        /// Readonly, so the kind cannot change after the constructor sets it.
        /// </summary>
        private readonly FileType.PARSER m_kind;

        public int ObjectsCounted
        {
            get { return m_objectsCounted; }
            // Zero is accepted; only values below zero throw.
            set
            {
                // Can't be negative
                if (value < 0)
                {
                    throw new Exception("Invalid object count:  " + value);
                }
                m_objectsCounted = value;
            }
        }

        public int ObjectsRedacted
        {
            get { return m_objectsRedacted; }
            set
            {
                // Can't be negative
                if (value < 0)
                {
                    throw new Exception("Invalid object count:  " + value);
                }
                m_objectsRedacted = value;
            }
        }

        public FileType.PARSER GetKind() { return m_kind; }

    }
}
