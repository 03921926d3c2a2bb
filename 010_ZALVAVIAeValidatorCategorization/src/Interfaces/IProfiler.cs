/*
 * Contract for building a named profile from text that a tokenizer splits.
 */
namespace ZALVAVIA.eValidator.Categorization.Interfaces
{
    public interface IProfiler<out T> where T : IProfile
    {
        T CreateProfile(string name, ITokenizer tokenizer, string text);
    }
}
