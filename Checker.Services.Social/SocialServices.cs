/*
 * Runs the social-count analysis: for each page it queries the chosen networks and raises
 * NewResult with one SocialData. The constructor stores the service key and parameter codes.
 * Initialize must run next: it sets the base-class thread, delay, attempt and proxy settings and
 * creates a module for each network whose codes are listed. GetAnalysisData retries GetSocialData
 * until an attempt is valid. GetSocialData calls the modules in a fixed order: Facebook, Google
 * +1, Twitter, LinkedIn, Pinterest.
 */
using Checker.Common;
using Checker.Common.Interfaces;
using Checker.Common.Models;
using Checker.Models;
using Checker.Services.Social.Models;
using System;
using System.Linq;
using System.Net;
using System.Threading;

namespace Checker.Services.Social
{
    public class SocialServices : BasicAnalysis, IAnalysis
    {
        /// <summary>
        /// Parameter codes enabled for this service. A network is queried for a page only when its
        /// code is both here and in the page's parameters.
        /// </summary>
        string[] _parameters;

        #region Social Inits

        Modules.FacebookApi _facebook;
        Modules.PlusoneGoogle _plusone_google;
        Modules.TwitterApi _twitter;
        Modules.LinkedIn _linkedIn;
        Modules.PinterestApi _pinterest;

        #endregion

        public override event Action<IResult> NewResult;

        public SocialServices(string key, string[] parameters)
        {
            _service_key = key;
            _parameters = parameters;
        }

        public void Initialize(int threads_count, int delay_between_requests, int attempts_count, ProxyProvider proxy_provider = null)
        {
            _threads_count = threads_count;
            _threads = new Thread[_threads_count];
            _delay_between_requests = delay_between_requests;
            _proxy_provider = proxy_provider;
            _attempts_count = attempts_count;

            #region Social initialization 

            // Any of these five codes enables Facebook, and one request serves all five. Each
            // module copies _timeout now, so a later change to _timeout does not reach it.
            if (_parameters.Contains("f708a80c") ||
                _parameters.Contains("1d6e68a4") ||
                _parameters.Contains("e9fd772c") ||
                _parameters.Contains("049468ab") ||
                _parameters.Contains("c20944f7"))
                _facebook = new Modules.FacebookApi(_timeout);

            if (_parameters.Contains("39baed58"))
                _plusone_google = new Modules.PlusoneGoogle(_timeout);

            if (_parameters.Contains("609f8ab4"))
                _twitter = new Modules.TwitterApi(_timeout);

            if (_parameters.Contains("f961e650"))
                _linkedIn = new Modules.LinkedIn(_timeout);

            if (_parameters.Contains("60c02914"))
                _pinterest = new Modules.PinterestApi(_timeout);

            #endregion

        }

        #region BasicAnalysis Members

        protected override void GetAnalysisData(UrlAnalysis url)
        {
            SocialData result = new SocialData();

            // With _attempts_count of zero or less the loop never runs and the empty result is
            // reported.
            for (int i = _attempts_count; i > 0; i--)
            {
                // GetWebProxy is called again on every attempt with the service key.
                result = GetSocialData(url, GetWebProxy(_service_key));

                // Stops at the first valid attempt or when stopping is requested; otherwise the
                // last attempt's result is kept, valid or not. With _attempts_count 3 and only the
                // third attempt answering, GetSocialData runs three times.
                if (result.ISVALID || _flag_stop)
                {
                    break;
                }
            }

            // The identity fields are set after the loop because each attempt replaces result with
            // a new object.
            result.ID = url.ID;
            result.KEY = _service_key;
            // Lists only the service codes the page also carries, in the service's order.
            result.PARAMETERS = _parameters.Where(x => url.Parameters.Contains(x)).ToArray(); 

            NewResult(result);
        }

        /// <summary>
        /// Queries each network the page asks for; one that does not answer makes the attempt
        /// invalid.
        /// </summary>
        private SocialData GetSocialData(UrlAnalysis url, WebProxy proxy)
        {
            // When the page asks for none of the enabled networks, ISVALID is never set, so
            // GetAnalysisData runs every attempt and reports an empty result.
            SocialData result = new SocialData();

            try
            {

                // Facebook is queried once if the page and the service share any of its five
                // codes. The five count fields are copied; the URL and comment-box fields are not.
                if (url.Parameters.Contains("f708a80c") && _parameters.Contains("f708a80c") ||
                    url.Parameters.Contains("1d6e68a4") && _parameters.Contains("1d6e68a4") ||
                    url.Parameters.Contains("e9fd772c") && _parameters.Contains("e9fd772c") ||
                    url.Parameters.Contains("049468ab") && _parameters.Contains("049468ab") ||
                    url.Parameters.Contains("c20944f7") && _parameters.Contains("c20944f7"))
                {
                    FacebookData service_result = _facebook.GetServiceData(url.Url, proxy);

                    // A null from any module discards the counts gathered so far and returns an
                    // empty, invalid SocialData. The retry in GetAnalysisData then queries every
                    // network again.
                    if (service_result != null)
                    {
                        result.FBClickCount = service_result.ClickCount;
                        result.FBCommentCount = service_result.CommentCount;
                        result.FBLikeCount = service_result.LikeCount;
                        result.FBShareCount = service_result.ShareCount;
                        result.FBTotalCount = service_result.TotalCount;

                        result.ISVALID = true;
                    }
                    else
                        return new SocialData();

                }
                if (url.Parameters.Contains("39baed58") && _parameters.Contains("39baed58"))
                {
                    PlusoneGoogleData service_result = _plusone_google.GetServiceData(url.Url, proxy);

                    if (service_result != null)
                    {
                        result.PlusoneGoogleLike = service_result.Like;

                        result.ISVALID = true;
                    }
                    else
                        return new SocialData();
                }
                if (url.Parameters.Contains("609f8ab4") && _parameters.Contains("609f8ab4"))
                {
                    TwitterData service_result = _twitter.GetServiceData(url.Url, proxy);

                    if (service_result != null)
                    {
                        result.Tweets = service_result.Count;

                        result.ISVALID = true;
                    }
                    else
                        return new SocialData();
                }
                if (url.Parameters.Contains("f961e650") && _parameters.Contains("f961e650"))
                {
                    LinkedInData service_result = _linkedIn.GetServiceData(url.Url, proxy);

                    if (service_result != null)
                    {
                        result.LinkedInLikeCount = service_result.Count;

                        result.ISVALID = true;
                    }
                    else
                        return new SocialData();
                }
                if (url.Parameters.Contains("60c02914") && _parameters.Contains("60c02914"))
                {
                    PinterestData service_result = _pinterest.GetServiceData(url.Url, proxy);

                    if (service_result != null)
                    {
                        result.PinterestLikeCount = service_result.Count;

                        result.ISVALID = true;
                    }
                    else
                        return new SocialData();
                }
            }
            catch { }

            // An exception inside the try is swallowed, and the counts and ISVALID gathered before
            // it are returned as they stand.
            return result;
        }

        #endregion
    }
}
