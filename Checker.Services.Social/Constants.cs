/*
 * Declares SOCIAL_DATA_TYPE, which numbers the social networks 0 to 4 and gives ALL the value 5.
 */
using System;

namespace Checker.Services.Social
{
    public static class Constants
    {
        [Flags]
        public enum SOCIAL_DATA_TYPE
        {
            FACEBOOK = 0,
            GOOGLE_PLUS = 1,
            TWITTER = 2,
            VK_LIKE = 3,
            VK_SHARE = 4,
            ALL = 5
        }
    }
}
