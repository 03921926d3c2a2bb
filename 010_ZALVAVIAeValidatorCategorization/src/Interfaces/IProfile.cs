using System.Runtime.Serialization;

namespace ZALVAVIA.eValidator.Categorization.Interfaces
{
    /// <summary>
    /// Profiles must serialize themselves and expose a name identifying their category.
    /// </summary>
    public interface IProfile : ISerializable
    {
        /// <summary>
        /// name of this profile
        /// </summary>
        string Name { get; }
    }
}
