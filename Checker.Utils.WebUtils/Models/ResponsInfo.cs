/*
 * Holds the outcome of requesting a link: status, body, content type and encoding, robots header,
 * size, the redirect chain and an optional WebExceptionStatus error with a message. Every property
 * has a private setter, so values are fixed by the constructors. The two shorter constructors
 * chain to the full one and build an error result where all response fields are null.
 */
using System.Collections.Generic;
using System.Net;

namespace Checker.Utils.WebUtils.Models
{
    public class ResponsInfo
    {
        public string Link { get; private set; }
        public string Content { get; private set; }
        /// <summary>
        /// Nullable, so a size that was not supplied stays null and is not confused with zero.
        /// </summary>
        public int? ContentSize { get; private set; }
        public HttpStatusCode? StatusCode { get; private set; }
        public string ContentEncoding { get; private set; }
        public WebExceptionStatus? ErrorCode { get; private set; }
        public string ContentType { get; private set; }
        /// <summary>
        /// Robots.Tags : Filter, NoProof, NoIndex, NoFollow, All, None, NoArchive, NoSnippet, NoDirectoryName, NoTranslate, NoODP, NoYPDir, Option
        /// http://www.w3.org/TR/html4/appendix/notes.html#h-B.2.5
        /// http://www.robotstxt.org/
        /// http://www.google.com/support/webmasters/bin/answer.py?hl=en&answer=35303
        /// </summary>
        public string XRobotsTag { get; private set; }
        public List<Redirect> Redirects { get; private set; }
        public string StatusMessage { get; private set; }

        /// <summary>
        /// Response data.
        /// </summary>
        /// <param name="statusCode"></param>
        /// <param name="content"></param>
        /// <param name="link"></param>
        /// <param name="contentType"></param>
        /// <param name="xRobotsTag"></param>
        /// <param name="contentSize"></param>
        /// <param name="redirects"></param>
        public ResponsInfo(
            HttpStatusCode? statusCode,
            string content,
            string link,
            string contentType,
            string xRobotsTag,
            int? contentSize,
            List<Redirect> redirects,
            WebExceptionStatus? errorCode = null,
            string statusMessage = null)
        {
            this.StatusCode = statusCode;
            this.Content = content;
            this.ErrorCode = errorCode;
            this.StatusMessage = statusMessage;
            this.Link = link;
            this.ContentType = contentType;
            this.XRobotsTag = xRobotsTag;
            this.ContentSize = contentSize;
            // A null list becomes an empty one, so Redirects is never null and can be enumerated
            // without a check. A list that is passed in is stored by reference, so later changes
            // to it show through.
            this.Redirects = redirects ?? new List<Redirect>();
        }

        /// <summary>
        /// Error-only result: ErrorCode is set, every other field is null and Redirects is empty.
        /// </summary>
        public ResponsInfo(WebExceptionStatus errorCode) : this(null, null, null, null, null, null, null, errorCode) { }

        /// <summary>
        /// Error result that also keeps the given redirects and status message; the response fields
        /// stay null.
        /// </summary>
        public ResponsInfo(List<Redirect> redirects, WebExceptionStatus errorCode, string statusMessage) : this(null, null, null, null, null, null, redirects, errorCode, statusMessage){}
    }
}
