namespace Sydaro.Infinity.Classifier.SampleScoring
{
    /// <summary>
    /// Provides an interface to construct a new <see cref="ISampleScoring"/>
    /// object, providing one of several types of input.
    /// </summary>
    public interface ISampleScoringFactory
    {
        /// <summary>
        /// Construct a new <see cref="ISampleScoring"/> object, providing the input
        /// models via a <see cref="System.IO.Stream"/>.
        /// </summary>
        /// <param name="inputModels">The model data for the subclass to consume</param>
        /// <returns>An instance that implements <see cref="ISampleScoring"/></returns>
        ISampleScoring Create(System.IO.Stream inputModels);

        /// <summary>
        /// Construct a new <see cref="ISampleScoring"/> object, providing the input
        /// models identified by a file path.
        /// </summary>
        /// <param name="inputModelsPath">A path to a file containing the input data</param>
        /// <returns></returns>
        ISampleScoring Create(string inputModelsPath);
    }
}
