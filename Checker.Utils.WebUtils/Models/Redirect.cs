/*
 * Holds one redirect hop: the source link, the target link and the HTTP status returned for it.
 */
using System.Net;

namespace Checker.Utils.WebUtils.Models
{
    public class Redirect
    {
        public Redirect(string from, string to, HttpStatusCode status)
        {
            this.From = from;
            this.To = to;
            this.Status = status;
        }

        public string From { get; set; }

        public string To { get; set; }

        public HttpStatusCode Status { get; set; }

        public string StatusFormat
        {
            // The status is written twice, as a number and then as the enum name, e.g. "404
            // NotFound".
            get { return string.Format("{0:D} {0}", this.Status); }
        }
    }
}
