using System;

namespace Sydaro.Infinity.Classifier.SampleScoring
{
    /// <summary>
    /// Provides the ability to score samples with our pre-trained 
    /// account-based models and with some optional configuration.
    /// </summary>
    public interface ISampleScoring
    {
        /// <summary>
        /// Returns the loaded model version for this class.
        /// </summary>
        long LoadedModelVersion { get; }

        /// <summary>
        /// Return sample threat evaluation result based on its file content.
        /// The input data is a stream of MS Windows DLL or PE machine instructions that can be of any size, even zero.
        /// </summary>
        /// <param name="stream">The stream of the file to be scored</param>
        /// <returns>The score for the sample</returns>
        [Obsolete]
        double ComputeScore(System.IO.Stream stream);

        /// <summary>
        /// Return sample threat evaluation result based on its file content.
        /// The input data is a byte array of MS Windows DLL or PE machine instructions that can be of any size, even zero.
        /// </summary>
        /// <param name="path">Path to the file to be scored.</param>
        /// <returns>The score for the sample</returns>
        [Obsolete]
        double ComputeScore(string path);
 
        /// <summary>
        /// Return the set of withelisted patterns as defined per loaded models.
        /// </summary>
        /// <returns>An array of whitelist patterns.</returns>
        string[] GetWhitelist();
  
        /// <summary>
        /// Return sample threat evaluation result based on its file content.
        /// The input data is a stream of MS Windows DLL or PE machine instructions that can be of any size, even zero.
        /// </summary>
        /// <param name="stream">The stream of the file to be scored</param>
        /// <param name="extraData">Any extra data produced in the course of scoring the sample</param>
        /// <returns>The score for the sample</returns>
        [Obsolete]
        double ComputeScore(System.IO.Stream stream, out System.Collections.Generic.Dictionary<string, object> extraData);

        /// <summary>
        /// Return sample threat evaluation result based on its file content.
        /// The input data is a byte array of MS Windows DLL or PE machine instructions that can be of any size, even zero.
        /// </summary>
        /// <param name="path">Path to the file to be scored.</param>
        /// <param name="extraData">Any extra data produced in the course of scoring the sample</param>
        /// <returns>The score for the sample</returns>
        [Obsolete]
        double ComputeScore(string path, out System.Collections.Generic.Dictionary<string, object> extraData);

        /// <summary>
        /// Instructs the Scoring Service to free up resources and may affect scoring.
        /// </summary>
        ScoringDisposition Disposition { get; set; }
    }

    /// <summary>
    /// Instructs ISampleScoring to take an action (such as freeing up resources).
    /// </summary>
    public enum ScoringDisposition
    {
        /// <summary>
        /// Default usage. Shouldn't affect scoring results.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Aggressively removes resources no longer used. Userful for transient scoring
        /// (for if a file handle will be released after scoring).
        /// </summary>
        Aggressive,

        /// <summary>
        /// Conservatively removes resources to free up resources. Shouldn't affect
        /// scoring results, but may affect timing.
        /// </summary>
        Conservative, 
        
        // MUST BE THE LAST ELEMENT
        /// <summary>
        /// Maximum number of dispositions. Not intended for use.
        /// </summary>
        NumberOfDispositions
    }

    /// <summary>
    /// Returns true when the scorer should stop; it is polled periodically while scoring, so it
    /// should return quickly and avoid side effects.
    /// </summary>
    public delegate bool ShouldAbortDelegate();

    /// <summary>
    /// Implemented alongside a scorer that supports cancellation. After an abort the instance is
    /// not guaranteed to be in a valid state, so callers should discard it rather than score with
    /// it again.
    /// </summary>
    public interface IAbortable
    {
        /// <summary>
        /// Installs a method that the code will peroidically check to see if the scorer should
        /// abort. Note that while it will abort, it's up to the developer to ensure the system
        /// is left in a valid state (that is, destroy the instance).
        /// </summary>
        /// <param name="checker"></param>
        void SetAbortChecker(ShouldAbortDelegate checker);
    }
}
