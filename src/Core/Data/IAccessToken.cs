/*
 * Callbacks that receive the final authorization redirect URL, on success or on error.
 */
namespace GARRITIX.Core.Data
{
    public interface IAccessToken
    {
        void OnAccessToken(string url);

        void OnError(string errorUrl);
    }
}
