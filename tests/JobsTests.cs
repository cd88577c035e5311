using System;
using System.Linq;
using Checker.SE.Bing;
using Checker.SE.Bing.Models;
using Checker.Service.Serpstat;
using Checker.Service.Serpstat.Models;
using Checker.Services.Ahrefs;
using Checker.Services.Ahrefs.Models;
using Checker.Services.Alexa;
using Checker.Services.Alexa.Models;
using Checker.Services.Dmoz;
using Checker.Services.Dmoz.Models;
using Checker.Services.Majestic;
using Checker.Services.Majestic.Models;
using Checker.Services.Moz;
using Checker.Services.Moz.Models;
using Checker.Services.Social;
using Checker.Services.Social.Models;
using Checker.Site.HtmlAnalysis.Models;
using Checker.Site.WebArchive;
using Checker.Site.Whois;
using Xunit;

namespace Checker.Tests
{
    /// <summary>
    /// One test a job, each module asking the stand-in of the outside web (stubs/web/content).
    /// </summary>
    public class JobsTests
    {
        private const string Site = "http://example.com/";

        [Fact]
        public void BingCountsIndexedPages()
        {
            var bing = new BingService("bing", new[] { "e7d5352a" });
            // For these modules the first argument of Initialize is the number of worker threads
            // and the third the number of attempts, as PathsTests checks.
            bing.Initialize(1, 0, 1);

            // The four addresses become IDs 0 to 3, and Run sorts by ID, so results[i] here is the
            // i-th address.
            var results = ModuleRunner.Run(bing, new[] { "e7d5352a" }, Site, "http://example.org/", "http://example.net/", "http://example.com/?a=1&b=2").Cast<BingData>().ToList();

            Assert.True(results[0].ISVALID);
            Assert.Equal(1230, results[0].Index);
            Assert.True(results[0].InIndex);
            // A challenge page without the results block is no count; the no-results page is 0
            Assert.False(results[1].ISVALID);
            Assert.Null(results[1].Index);
            Assert.True(results[2].ISVALID);
            Assert.Equal(0, results[2].Index);
            Assert.False(results[2].InIndex);
            // The address with a query gets 3, not the 1230 of Site, so the request the module
            // sends for it differs from the one for Site.
            Assert.Equal(3, results[3].Index);
        }

        [Fact]
        public void BingCountsLinksFromDomain()
        {
            var bing = new BingService("bing", new[] { "d8edacb1" });
            bing.Initialize(1, 0, 1);

            var result = ModuleRunner.Single<BingData>(bing, new[] { "d8edacb1" }, Site);

            // Asked only for this parameter, the result fills LinksFromDomain and leaves Index
            // null, so each parameter fills only its own field.
            Assert.Equal(56, result.LinksFromDomain);
            Assert.Null(result.Index);

            // With both parameters in one module, both fields land in the same single result.
            var both = new BingService("bing", new[] { "e7d5352a", "d8edacb1" });
            both.Initialize(1, 0, 1);
            result = ModuleRunner.Single<BingData>(both, new[] { "e7d5352a", "d8edacb1" }, Site);

            Assert.True(result.ISVALID);
            Assert.Equal(1230, result.Index);
            Assert.Equal(56, result.LinksFromDomain);
        }

        [Fact]
        public void SerpstatReadsDomainInfoForTheEngine()
        {
            // The engine comes from the Constants table here and as the literal "g_us" in the next
            // test; both runs read the same KeywordsCount of 1520.
            var serpstat = new SerpstatService("serpstat", new[] { "49b75f0a" }, "demo", Checker.Service.Serpstat.Constants.SemRushCountries["USA Google.com"]);
            serpstat.Initialize(1, 0, 1);

            var results = ModuleRunner.Run(serpstat, new[] { "49b75f0a" }, Site, "http://example.com/?a=1&b=2").Cast<SerpstatData>().ToList();

            Assert.True(results[0].ISVALID);
            Assert.Equal(1520, results[0].KeywordsCount);
            Assert.Equal(48000L, results[0].TraffCount);
            Assert.Equal(35, results[0].AdKeywordsCount);
            // The address with a query gives 15 rather than 1520, so the query is kept in what the
            // module asks for.
            Assert.Equal(15, results[1].KeywordsCount);
        }

        [Fact]
        public void SerpstatReadsKeywordInfoForTheEngine()
        {
            var serpstat = new SerpstatService("serpstat", new[] { "49b75f0a", "a49e7b32" }, "demo", "g_us");
            serpstat.Initialize(1, 0, 1);

            // A second parameter adds SuggestionsCount while KeywordsCount stays as it is with one
            // parameter.
            var result = ModuleRunner.Single<SerpstatData>(serpstat, new[] { "49b75f0a", "a49e7b32" }, Site);

            Assert.True(result.ISVALID);
            Assert.Equal(1520, result.KeywordsCount);
            Assert.Equal(77, result.SuggestionsCount);
        }

        [Theory]
        [InlineData("b196893b", "Rank", 4321)]
        [InlineData("aba8a25e", "Domain_Rating", 67)]
        [InlineData("65dea522", "Links_Internal", 350)]
        [InlineData("d8aef9a0", "Linked_Root_Domains", 30)]
        public void AhrefsReadsEachEndpointOverHttps(string parameter, string field, int expected)
        {
            var ahrefs = new AhrefsService("ahrefs", new[] { parameter }, "demo", MODE.DOMAIN);
            ahrefs.Initialize(1, 0, 1);

            var result = ModuleRunner.Single<AhrefsData>(ahrefs, new[] { parameter }, Site);

            Assert.True(result.ISVALID);
            // Convert.ToInt32 turns whatever numeric type the property has, once boxed, into an
            // int, so one int column serves every row; a null value would become 0 and fail the
            // row.
            Assert.Equal(expected, Convert.ToInt32(typeof(AhrefsData).GetProperty(field).GetValue(result)));
        }

        [Fact]
        public void AhrefsReadsSubscriptionInfo()
        {
            var info = AhrefsServiceAPI.GetSubscriptionInfo("demo");

            Assert.Equal(9000, info.Info.Rows_Left);
            Assert.Equal("Lite", info.Info.Subscription);
        }

        [Fact]
        public void AlexaReadsRanksAndLinkingSites()
        {
            var alexa = new AlexaService("alexa");
            alexa.Initialize(1, 0, 1);

            // No parameters are passed, yet every field asserted here is filled; Flag is only
            // checked for being set.
            var result = ModuleRunner.Single<AlexaData>(alexa, new string[0], Site);

            Assert.True(result.ISVALID);
            Assert.Equal(1234, result.GlobalRank);
            Assert.Equal(567, result.LocalRank);
            Assert.NotNull(result.Flag);
            Assert.Equal(8910, result.SitesLinking);
        }

        [Fact]
        public void DmozCountsAndFindsTheSiteOnTheSecondPage()
        {
            var dmoz = new DmozService("dmoz");
            dmoz.Initialize(1, 0, 1);

            // Three addresses: Site, a page without the sites heading, and Site with a query,
            // which counts 1 site instead of 25.
            var results = ModuleRunner.Run(dmoz, new string[0], Site, "http://example.org/", "http://example.com/?a=1&b=2").Cast<DmozData>().ToList();

            Assert.True(results[0].ISVALID);
            Assert.Equal(2, results[0].CountCategories);
            Assert.Equal(25, results[0].CountSites);
            Assert.True(results[0].InCatalog);
            // A page without the sites heading still gets its counts and catalog status
            Assert.True(results[1].ISVALID);
            Assert.Equal(1, results[1].CountCategories);
            Assert.Equal(0, results[1].CountSites);
            Assert.False(results[1].InCatalog);
            Assert.Equal(1, results[2].CountSites);
        }

        [Fact]
        public void MajesticReadsIndexItemInfoForSeveralAddressesInOneRequest()
        {
            var parameters = new[] { "cf5345e2", "c57ec23f" };
            var majestic = new MajesticService("majestic", parameters, "app", "token", SCOPE.ROOT_DOMAIN);
            majestic.Initialize(1, 0, 1);

            var results = ModuleRunner.Run(majestic, parameters, Site, "http://www.example.org/page").Cast<MajesticData>().ToList();

            Assert.Equal(new[] { "example.com", "example.org" }, results.Select(r => r.URL));
            Assert.Equal(new int?[] { 28, 15 }, results.Select(r => r.TrustFlow));
            Assert.Equal(new long?[] { 15000, 900 }, results.Select(r => r.ExtBacklinks));
            // Neither parameter asks for CitationFlow, so it stays null on every result.
            Assert.All(results, r => Assert.Null(r.CitationFlow));
        }

        [Fact]
        public void MajesticReadsHostedDomains()
        {
            var parameters = new[] { "2bce0052", "788d4d92" };
            var majestic = new MajesticService("majestic", parameters, "app", "token", SCOPE.ROOT_DOMAIN);
            majestic.Initialize(1, 0, 1);

            var result = ModuleRunner.Single<MajesticData>(majestic, parameters, Site);

            Assert.True(result.ISVALID);
            Assert.Equal(12, result.TotalDomains);
            Assert.Equal(34000L, result.TotalExtBackLinks);
            Assert.Null(result.TotalRefDomains);
        }

        [Fact]
        public void MozReadsUrlMetrics()
        {
            var moz = new MozService("moz", "id", "secret");
            moz.Initialize(1, 0, 1);

            var result = ModuleRunner.Single<MozData>(moz, new[] { "892506af", "c07dbd8b" }, Site);

            Assert.True(result.ISVALID);
            Assert.Equal(60.1, result.DomainAuthority);
            Assert.Equal(45.3, result.PageAuthority);
            Assert.Equal(1500, result.Links);
        }

        [Theory]
        [InlineData("f708a80c", "FBShareCount", 120)]
        [InlineData("39baed58", "PlusoneGoogleLike", 1200)]
        [InlineData("609f8ab4", "Tweets", 87)]
        [InlineData("f961e650", "LinkedInLikeCount", 33)]
        [InlineData("60c02914", "PinterestLikeCount", 21)]
        public void SocialReadsEachCounter(string parameter, string field, int expected)
        {
            var social = new SocialServices("social", new[] { parameter });
            social.Initialize(1, 0, 1);

            var result = ModuleRunner.Single<SocialData>(social, new[] { parameter }, Site);

            Assert.True(result.ISVALID);
            // The expected int is boxed, and so is the value GetValue returns, so Assert.Equal
            // passes only if the property is int, or int? with a value, which boxes as int; a long
            // property would fail even with the same number.
            Assert.Equal(expected, typeof(SocialData).GetProperty(field).GetValue(result));
        }

        [Fact]
        public void SocialReadsEveryCounterAskedForAnAddressWithAQuery()
        {
            var parameters = new[] { "f708a80c", "39baed58", "609f8ab4", "f961e650", "60c02914" };
            var social = new SocialServices("social", parameters);
            social.Initialize(1, 0, 1);

            var result = ModuleRunner.Single<SocialData>(social, parameters, "http://example.com/?a=1&b=2");

            Assert.True(result.ISVALID);
            // With a query the counts are 6, 7, 8, 4 and 3, none of them the single-counter values
            // for Site, so each counter is asked for the address with its query.
            Assert.Equal(new int?[] { 6, 7, 8, 4, 3 }, new[] { result.FBShareCount, result.PlusoneGoogleLike, result.Tweets, result.LinkedInLikeCount, result.PinterestLikeCount });
        }

        [Fact]
        public void HtmlAnalysisReadsThePageBehindARedirect()
        {
            var parameters = new[] { "1bfc70f1", "38950259", "f8b00dc2", "4ef76b1c", "57de79e6", "25db2642", "31c045fa",
                "f2edefd0", "ce6810e3", "6691f131", "dae69a2e", "25bf4fc2", "e6499748", "03d0f8a3", "6b088217", "43abd375",
                "08ae0342", "4ab9c8c4" };
            var html = new Checker.Site.HtmlAnalysis.HtmlAnalysis("html", null, false, "*");
            html.Initialize(1, 0, 30000, 1);

            // The second address has no scheme and lies under /private/; it still gets a result,
            // which the last checks read.
            var results = ModuleRunner.Run(html, parameters, "http://www.example.com/", "example.com/private/page.html").Cast<HtmlAnalysisData>().ToList();
            var page = results[0];

            Assert.True(page.ISVALID);
            Assert.StartsWith("301 ", page.StatusCode);
            Assert.EndsWith("200 OK", page.StatusCode);
            Assert.Equal(1, page.RedirectsCount);
            Assert.Equal("http://example.com/", page.Redirects[0].To);
            Assert.Equal(new[] { "Example Domain" }, page.Titles);
            Assert.Equal(new[] { "An example page for checking sites" }, page.Descriptions);
            Assert.Equal(3, page.WordsKeywordsCount);
            Assert.Equal(new[] { "index, follow" }, page.MetaRobots);
            Assert.Equal(new[] { "http://example.com/" }, page.LinksCanonical);
            Assert.Equal(new[] { "Example Domain" }, page.H1Headers);
            Assert.Equal(new[] { "History", "Use" }, page.H2_H6Headers.H3);
            // H2_H6HeadersCount is 3 while H3 holds two, so one more header sits at another level
            // from h2 to h6.
            Assert.Equal(3, page.H2_H6HeadersCount);
            Assert.Equal(3, page.OutgoingUrlsCount);
            Assert.Equal(new[] { "http://www.example.com/about.html", "http://example.com/contact.html" }, page.InternalUrls);
            Assert.Equal(new[] { "https://www.iana.org/domains/example" }, page.ExternalUrls);
            Assert.Equal(2, page.InternalUrlsCount);
            Assert.Equal(1, page.ExternalUrlsCount);
            Assert.Equal(34, page.WordsCount);
            Assert.Equal(220, page.CharactersCount);
            Assert.Equal(186, page.CharactersNoSpacesCount);
            Assert.Equal("English", page.Language.Language);
            Assert.Equal("en", page.Language.LangCode[0]);
            Assert.Equal(16, page.Favicon.Width);
            Assert.True(page.XRobotsTag);
            Assert.True(page.IsRobotsTxtExist);
            Assert.True(page.IsAllowedRobots);
            // The redirect target is allowed by robots.txt while the page under /private/ is not.
            Assert.False(results[1].IsAllowedRobots);
            // Its headers come in lower case
            Assert.True(results[1].XRobotsTag);
        }

        [Fact]
        public void WebArchiveReadsAgeAndLastCopy()
        {
            var archive = new WebArchive("webarchive", new[] { "b19eb40d", "d65c1cf2" });
            archive.Initialize(1, 0, 1);

            var result = ModuleRunner.Single<WebArchiveData>(archive, new[] { "b19eb40d", "d65c1cf2" }, Site);

            Assert.True(result.ISVALID);
            Assert.Equal(new DateTime(1996, 1, 17, 22, 25, 1), result.Created);
            Assert.Equal("http://web.archive.org/web/20261201093000/http://example.com/", result.CopyPage);
        }

        [Fact]
        public void WhoIsReadsDatesFromTheTldServer()
        {
            var whois = new WhoIs("whois");
            whois.Initialize(1, 0, 1);

            var result = ModuleRunner.Single<WhoIsData>(whois, new string[0], "http://www.example.com/");

            Assert.True(result.ISVALID);
            // Dates go to UTC before .Date, so the day compared is the UTC one; ToUniversalTime
            // treats a Local or Unspecified value as local time.
            Assert.Equal(new DateTime(1995, 8, 14), result.Created.Value.ToUniversalTime().Date);
            Assert.Equal(new DateTime(2027, 8, 13), result.Expires.Value.ToUniversalTime().Date);
        }

        [Fact]
        public void WhoIsFallsBackToTheWhoisClient()
        {
            var whois = new WhoIs("whois");
            // Zero attempts leave Serpstat results invalid in PathsTests, yet here Expires is
            // still read, so this module reaches the date by a way that the attempts count does
            // not govern.
            whois.Initialize(1, 0, 0);

            var result = ModuleRunner.Single<WhoIsData>(whois, new string[0], Site);

            Assert.True(result.ISVALID);
            Assert.Equal(new DateTime(2027, 8, 13), result.Expires.Value.ToUniversalTime().Date);
        }
    }
}
