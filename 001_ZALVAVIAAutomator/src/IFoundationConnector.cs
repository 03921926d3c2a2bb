/*
 * Gives the automator what it needs from its host platform: the web base URL, database connection
 * settings, authentication challenges and headers, OWIN authentication setup, conversion of a
 * principal to IAutomatorApiUser, per-user UI settings, and a generic Get<T> accessor.
 */
using Owin;
using System;
using System.Configuration;
using System.Net.Http.Headers;
using System.Security;
using System.Security.Principal;

namespace ZALVAVIA.Automator
{
    public interface IFoundationConnector
    {
        Uri GetWebBaseUrl();
        ConnectionStringSettings GetDbConnectionStringSettings();
        AuthenticationHeaderValue[] GetAuthenticationChallenges();
        string GetAuthHeader();
        (string authHeaderScheme, string authHeaderString) CreateAuthHeader(int userId);
        IAppBuilder ConfigureAuthentication(IAppBuilder builder);
        IAutomatorApiUser ConvertToAutomatorUser(IPrincipal principal);
        string GetUserUiSettings(string userId, string userName);
        T Get<T>();
    }
}
