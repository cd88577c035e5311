/*
 * Declares the per-URL fetch contract and the target scopes, which the client turns into API mode
 * words.
 */
using Checker.Common.Models;
using Checker.Services.Ahrefs.Models;
using System.Net;

namespace Checker.Services.Ahrefs
{
    public interface IAhrefsService
    {
        AhrefsData GetDataFromAhrefs(UrlAnalysis url, WebProxy proxy);
    }

    public enum MODE
    {
        URL = 0,
        PREFIX,
        DOMAIN,
        SUBDOMAIN
    }
}
