/*
 * Scores from a features JSON string rather than file content, optionally also returning extra
 * data.
 */
using System.Collections.Generic;

namespace Sydaro.Infinity.Classifier.SampleScoring
{
    public interface ISampleScoringFromJson
    {
        double ComputeScoreFromJson(string featuresJson);

        double ComputeScoreFromJson(string featuresJson, out Dictionary<string, object> extraData);
    }
}
