/*
 * Unit tests pin down how the checker normalises links, classifies internal URLs, finds root
 * domains, matches robots.txt rules, rotates proxies, detects language, parses URLs with Punycode,
 * and locates servers. No test class shares state with another. RobotsTests parses one robots file
 * that its tests reuse. ServerTests drives the Server module through ModuleRunner, which returns
 * one mixed result list that the test filters by type.
 */
using System.Linq;
using Checker.Models;
using Checker.Site.HtmlAnalysis;
using Checker.Site.Server.Models;
using Checker.Utils.WebUtils;
using NSRobotsTxt;
using Xunit;

namespace Checker.Tests
{
    public class ClearLinkTests
    {
        [Fact]
        public void OneArgumentFormStripsSchemeWwwFragmentCaseAndLastSlash()
        {
            Assert.Equal("example.com/path", ClearLink.Clear("http://www.Example.com/Path/#top"));
        }

        [Fact]
        public void HttpWwwClearsAListedSiteAsTheOneArgumentForm()
        {
            // For a listed site, HTTP_WWW must give exactly what the one-argument Clear gives, so
            // the test compares the two calls rather than a fixed string.
            Assert.Equal(ClearLink.Clear("https://WWW.example.com/"), ClearLink.Clear("https://WWW.example.com/", ClearLinkType.HTTP_WWW));
        }

        [Fact]
        public void ClearProtocolWwwKeepsPathAndSlash()
        {
            // This mode drops only the scheme and the www prefix. Case and the trailing slash
            // survive, giving "Example.com/a/".
            Assert.Equal("Example.com/a/", ClearLink.Clear("http://www.Example.com/a/", ClearLinkType.clear_protocol_www));
        }

        [Fact]
        public void NoFullKeepsFragment()
        {
            // The trailing slash after the fragment is removed, but "#b" itself stays.
            Assert.Equal("example.com/a#b", ClearLink.Clear("http://www.example.com/a#b/", ClearLinkType.NoFull));
        }

        [Fact]
        public void HostGivesTheBareHostName()
        {
            // Host mode keeps the www label but drops the scheme, port, path and query, and lowers
            // the case.
            Assert.Equal("www.example.com", ClearLink.Clear("https://WWW.Example.com:8080/a/b?c=d", ClearLinkType.Host));
        }

        [Fact]
        public void EmptyAddressStaysEmpty()
        {
            Assert.Equal("", ClearLink.Clear(""));
        }
    }

    public class WebTests
    {
        [Fact]
        public void WithSubdomainsOnlyTheDomainAndItsSubdomainsAreInternal()
        {
            Assert.True(Web.UrlIsInternal("www.example.com", "http://blog.example.com/", true));
            Assert.True(Web.UrlIsInternal("www.example.com", "http://example.com/", true));
            // A host that only begins with the domain's text, such as example.com.other.org, does
            // not count as a subdomain.
            Assert.False(Web.UrlIsInternal("www.example.com", "http://example.com.other.org/", true));
        }
    }

    public class RootDomainHelperTests
    {
        [Fact]
        public void KeepsTheLastTwoLabels()
        {
            Assert.Equal("example.com", RootDomainHelper.GetRootDomain("a.www.example.com"));
        }

        [Fact]
        public void KeepsThreeLabelsUnderACountrySecondLevel()
        {
            // A country code with a second-level label such as "co" pulls in one more label, so
            // three labels remain.
            Assert.Equal("example.co.uk", RootDomainHelper.GetRootDomain("a.example.co.uk"));
        }
    }

    public class RobotsTests
    {
        /// <summary>
        /// The empty Disallow line closes the star group. The "# comment" text after
        /// "/private/open" must be stripped, or that Allow rule would never match.
        /// </summary>
        private readonly Robots _robots = new Robots(
            "User-agent: Googlebot\nDisallow: /\n\n" +
            "User-agent: *\nDisallow: /private/\nAllow: /private/open # comment\nDisallow: /tie\nAllow: /tie\nDisallow:\n");

        [Fact]
        public void AgentUsesItsOwnGroupElseTheStarGroup()
        {
            // A versioned agent string such as "Googlebot/2.1" still selects the Googlebot group,
            // which blocks everything. Agents without a group fall back to the star group.
            Assert.False(_robots.IsPathAllowed("Googlebot/2.1", "/page"));
            Assert.True(_robots.IsPathAllowed("OtherBot", "/page"));
        }

        [Fact]
        public void LongestMatchingRuleWins()
        {
            Assert.False(_robots.IsPathAllowed("*", "/private/page"));
            // Allow "/private/open" is longer than Disallow "/private/", so it wins for
            // "/private/open.html". Only the shorter Disallow matches "/private/page".
            Assert.True(_robots.IsPathAllowed("*", "/private/open.html"));
        }

        [Fact]
        public void AllowWinsATie()
        {
            // Both rules are "/tie", the same length, and the tie resolves to allowed.
            Assert.True(_robots.IsPathAllowed("*", "/tie"));
        }

        [Fact]
        public void EmptyPathIsTheRoot()
        {
            Assert.True(new Robots("User-agent: *\nDisallow: /private/\n").IsPathAllowed("*", ""));
            // An empty path is checked as "/". That lies outside "/private/" but inside
            // Googlebot's "Disallow: /".
            Assert.False(_robots.IsPathAllowed("Googlebot", ""));
        }

        [Fact]
        public void EmptyFileAllowsEverything()
        {
            var robots = new Robots(string.Empty);
            Assert.True(robots.IsPathAllowed("*", "/private/page"));
            Assert.Equal(string.Empty, robots.Raw);
        }
    }

    public class ProxyProviderTests
    {
        [Fact]
        public void EachServiceKeyTakesTheProxiesInItsOwnTurn()
        {
            var provider = new ProxyProvider(new[] { "10.0.0.1:3128", "10.0.0.2:3128" });

            // The third call wraps back to the first proxy, which shows the index cycles modulo
            // the list length.
            Assert.Equal(new[] { "10.0.0.1", "10.0.0.2", "10.0.0.1" },
                Enumerable.Range(0, 3).Select(i => provider.GetWebProxy("bing").Address.Host));
            // "alexa" starts at the first proxy even after "bing" advanced three times, so each
            // key keeps its own counter.
            Assert.Equal("10.0.0.1", provider.GetWebProxy("alexa").Address.Host);
        }

        [Fact]
        public void EmptyListGivesNoProxy()
        {
            // With no proxies, callers get null rather than an exception.
            Assert.Null(new ProxyProvider(new string[0]).GetWebProxy("bing"));
        }
    }

    public class LanguageTests
    {
        [Fact]
        public void DetectsEnglish()
        {
            Assert.Equal("English", DetectLangNTextCat.DetectLanguage("this domain is for use in illustrative examples in documents you may use this domain in literature without prior coordination or asking for permission").Language);
        }

        [Fact]
        public void DetectsRussian()
        {
            Assert.Equal("Russian", DetectLangNTextCat.DetectLanguage("этот домен предназначен для использования в качестве примера в документах его можно использовать в литературе без предварительного согласования и разрешения").Language);
        }
    }

    public class UrlInfoTests
    {
        [Fact]
        public void AddressWithoutSchemeGetsHttpAndADomain()
        {
            var info = new UrlInfo("www.Example.com/Path/");

            Assert.True(info.IsCorrectURL);
            Assert.Equal("http://www.Example.com/Path/", info.URL);
            Assert.Equal("http://www.Example.com/Path/", info.URLPuny);
            Assert.Equal("example.com/path", info.Domain);
        }

        [Fact]
        public void CyrillicAddressGetsItsPunycodeForm()
        {
            var info = new UrlInfo("пример.рф");

            // Both labels are converted, and no trailing slash is added.
            Assert.Equal("http://xn--e1afmkfd.xn--p1ai", info.URLPuny);
            Assert.Equal("xn--e1afmkfd.xn--p1ai", info.DomainPuny);
        }

        [Fact]
        public void AddressWithoutADotIsNotCorrect()
        {
            var info = new UrlInfo("localhost");

            // The address is rejected and left exactly as given, with no scheme added.
            Assert.False(info.IsCorrectURL);
            Assert.Equal("localhost", info.URL);
        }
    }

    public class ServerTests
    {
        [Fact]
        public void LocatesEachServerAndGroupsOneSubnet()
        {
            var server = new Checker.Site.Server.Server("server", find_subnet: true);
            server.Initialize(1, 0, 1);

            // The results come back in one list, so the test separates location records from
            // subnet records with OfType.
            var results = ModuleRunner.Run(server, new string[0], "http://8.8.8.8/", "http://8.8.8.4/");

            var located = results.OfType<ServerData>().ToList();
            // ServerData IDs follow the order in which the URLs were passed.
            Assert.Equal(new[] { 0, 1 }, located.Select(r => r.ID));
            Assert.All(located, r =>
            {
                Assert.True(r.ISVALID);
                Assert.Equal("US", r.CountryCode);
                Assert.Equal("California", r.Region);
                Assert.Equal(16, r.Flag.Width);
            });
            var groups = results.OfType<SubnetData>().ToList();
            // The test sorts the subnet IDs before comparing because their order in the results is
            // not fixed. Both addresses share one subnet, so both land in group 1.
            Assert.Equal(new[] { 0, 1 }, groups.Select(r => r.ID).OrderBy(id => id));
            Assert.All(groups, g => Assert.Equal(1, g.ID_Group));
        }
    }
}
