using Zalvavia.UserInformation;
using Owin;

namespace ZALVAVIA.Automator.DocuBridge222
{
    /// <summary>
    /// Interface used by ZALVAVIA automator scripts and jobs to get the suite clients that can be used.
    /// </summary>
    public interface IZalvaviaServiceClient
    {
        /// <summary>
        /// Generic GET command to get a suite client 'userId' as system, that one returns by the generic type should be used.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        T Get<T>(int userId);

        /// <summary>
        /// Generic GET command to get a suite client using the provided user token that one returns by the generic type should be used.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="userToken">The token of the user session the client should impersonate.</param>
        /// <returns></returns>
        T Get<T>(string userToken);

        /// <summary>
        /// Returns the user with the provided name.
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        User GetUser(string userName);

        /// <summary>
        /// Returns the user with the provided ID.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        User GetUser(int userId);

        /// <summary>
        /// Returns the user group with the provided name.
        /// </summary>
        /// <param name="groupName"></param>
        /// <returns></returns>
        Group GetGroup(string groupName);

        /// <summary>
        /// Returns an access token for the user box identified by the provided ID.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        string GetToken(int userId);

        /// <summary>
        /// Logs in the given user and returns an access token for it.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="baseAddressOverride"></param>
        /// <returns></returns>
        string GetToken(string userName, string password, string baseAddressOverride);

        /// <summary>
        /// Configures the provided builder for the access token based authentication.
        /// </summary>
        /// <param name="builder"></param>
        /// <returns></returns>
        IAppBuilder ConfigureAuthentication(IAppBuilder builder);

        /// <summary>
        /// Logs out a session for the provided user token.
        /// </summary>
        /// <param name="userToken"></param>
        void Logout(string userToken);
    }
}
