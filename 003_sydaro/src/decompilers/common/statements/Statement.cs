/*
 * Every statement renders itself both as source text and as JSON.
 */
namespace sydaro.decompilers.common.statements
{
    public interface Statement
    {
        string AsSource();
        string AsJson();

    }

}
