/*
 * Carries one rendered string and four flags describing how it was produced. Every flag starts
 * false and can be set through its setter or directly, since the fields are public.
 */
namespace sydaro.parsers.model
{
    public class ResultBundle
    {
        public bool containedNulls = false;
        public bool truncatedRead = false;
        public bool badCodePageMeansDefault = false;
        public bool failedModulus = false;
        private string m_rendered;


        public ResultBundle()
        {
        }

        /// <summary>
        /// Setter for the rendered value
        /// </summary>
        public void setRendered(string rendered)
        {
            m_rendered = rendered;
        }

        public void setContainsNulls(bool hasNulls)
        {
            containedNulls = hasNulls;
        }

        public void setTruncatedRead(bool wasTrunc)
        {
            truncatedRead = wasTrunc;
        }

        public void setDefaultRendered(bool usedDefault)
        {
            badCodePageMeansDefault = usedDefault;
        }

        public void setFailedModulus(bool failedTest)
        {
            failedModulus = failedTest;
        }

        /// <summary>
        /// getter for escaped string
        /// </summary>
        public string getRenderedEscaped()
        {
            // Returns exactly what setRendered stored, or null if it was never called; no escaping
            // happens here.
            return m_rendered;
        }
    }

}
