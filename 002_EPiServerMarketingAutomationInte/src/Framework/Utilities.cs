/*
 * Reads and writes a named cookie on the current HTTP request and response. Outside a request, the
 * reader returns null and the writer does nothing.
 */
using System;
using System.Web;
using System.Diagnostics.CodeAnalysis;

namespace EPiServer.MarketingAutomationIntegration.Pardot.Framework
{
    [ExcludeFromCodeCoverage] // Excluding from test coverage as we work with HttpRequest....
    public class Utilities
    {
        #region Tracking code helpers for cookies

        public static string GetTrackingCookie(string cookieName)
        {
            // Returns null outside a request, when the cookie is missing, or when its value is
            // empty, so callers handle a single null case.
            if (HttpContext.Current == null || HttpContext.Current.Request == null)
            {
                return null;
            }
            var cookie = HttpContext.Current.Request.Cookies[cookieName];
            if (cookie == null || string.IsNullOrEmpty(cookie.Value))
            {
                return null;
            }
            return cookie.Value;
        }

        public static void UpsertTrackingCookie(string cookieName, object value)
        {
            // Nothing is written when there is no request, or when the value is null or converts
            // to an empty string.
            if (HttpContext.Current != null && HttpContext.Current.Request != null && value != null && !string.IsNullOrEmpty(value.ToString()))
            {
                var cookie = HttpContext.Current.Request.Cookies[cookieName];
                if (cookie != null)
                {
                    //Update cookie value; a request cookie carries no expiry, so the year is set again
                    cookie.Value = value.ToString();
                    cookie.Expires = DateTime.Now.AddYears(1);
                    // Set replaces any response cookie of the same name instead of adding a second
                    // one.
                    HttpContext.Current.Response.Cookies.Set(cookie);
                }
                else
                {
                    //Create a new cookie and add to the response  
                    HttpCookie mycookie = new HttpCookie(cookieName)
                    {
                        Value = value.ToString(),
                        Expires = DateTime.Now.AddYears(1)
                    };
                    // A new cookie also lasts one year from now.
                    HttpContext.Current.Response.Cookies.Add(mycookie);
                }
            }
        }
        #endregion
    }
}
