/*
 * Declares the async mapping of a local path to a storage location path.
 */
using System.Threading.Tasks;

namespace ZALVAVIA.Automator.DocuBridge222
{
    public interface IStorageServices
    {
        Task<(bool ConversionSuccessful, string Path)> GetStorageLocationPathAsync(string localPath);
    }
}
