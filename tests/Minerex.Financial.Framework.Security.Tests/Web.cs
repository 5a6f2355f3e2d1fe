/*
 * Test harness shared by all the test classes. It builds HttpContext objects for GET requests,
 * form posts and local requests, and makes each one HttpContext.Current. It attaches in-process
 * session state, replaces SecurityConfigManager.Configuration with a SecurityConfig holding the
 * given locations and caching off, and runs TFSecurityProvider.AuthenticateRequest, returning
 * Thread.CurrentPrincipal. Because every test overwrites this static state, parallel runs are
 * disabled for the whole assembly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using Minerex.Financial.Framework.Security;
using Minerex.Financial.Framework.Security.Configuration;
using Minerex.Financial.Framework.Security.Mock;
using Xunit;

// The configuration and the XML users are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Minerex.Financial.Framework.Security.Tests
{
    /// <summary>
    /// Gives HttpContext.Current a request of the test's own and sets the configuration under test.
    /// </summary>
    internal static class Web
    {
        /// <summary>
        /// Appended to a full type name to make the assembly-qualified name that provider settings
        /// expect.
        /// </summary>
        internal const string Library = ", Minerex.Financial.Framework.Security";
        internal const string XmlAuthentication = "Minerex.Financial.Framework.Security.Mock.XmlAuthenticationProvider" + Library;
        internal const string XmlAuthorization = "Minerex.Financial.Framework.Security.Mock.XmlAuthorizationProvider" + Library;
        internal const string SessionStateCache = "Minerex.Financial.Framework.Security.Caching.SessionStateCachingProvider" + Library;
        /// <summary>
        /// Every GET request goes to this URL, and its path /Default.ashx is what Location's
        /// only-allow pattern matches.
        /// </summary>
        internal const string Url = "http://localhost/Default.ashx";

        static Web()
        {
            // Outside a hosted site, System.Web takes over the configuration once a request exists:
            // read the users file's setting and the trace's settings before that.
            Assert.NotNull(XmlAuthenticationProvider.MockData);
            Assert.NotEmpty(Trace.Listeners);
        }

        /// <summary>
        /// A location for the XML-file users, restricted to the example URL as a mock provider must be.
        /// </summary>
        internal static TokenLocation Location(LocationType type)
        {
            // TF_TK is the name under which the tests put their tokens, whatever the location
            // type.
            TokenLocation location = new TokenLocation("TF_TK", type);
            location.AuthenticationProvider = XmlAuthentication;
            location.AuthorizationProvider = XmlAuthorization;
            location.OnlyAllowUrlsThatMatch = "/Default\\.ashx";
            return location;
        }

        internal static SecurityConfig Configure(params TokenLocation[] locations)
        {
            SecurityConfig config = new SecurityConfig(null, null, locations);
            // Caching is turned off so that tests without a session get a fresh principal on each
            // call; CachingTests turns it back on.
            config.SessionCacheInfo = new CacheInfo();
            config.SessionCacheInfo.Enabled = false;
            SecurityConfigManager.Configuration = config;
            return config;
        }

        internal static HttpContext Request(string query, params HttpCookie[] cookies)
        {
            // The query is passed both in the URL and as the query string. Cookies are added after
            // construction, in Use.
            return Use(new HttpContext(new HttpRequest("Default.ashx", Url + "?" + query, query), new HttpResponse(new StringWriter())), cookies);
        }

        internal static HttpContext Post(string form)
        {
            return Use(new HttpContext(new PostRequest(form)));
        }

        /// <summary>
        /// A request from 127.0.0.1, forwarded by a proxy on this host when forwardedFor is set.
        /// </summary>
        internal static HttpContext Local(string query, string forwardedFor)
        {
            return Use(new HttpContext(new LocalRequest(query, forwardedFor)));
        }

        internal static HttpContext Use(HttpContext context, params HttpCookie[] cookies)
        {
            foreach (HttpCookie cookie in cookies)
            {
                // Cookies are added before the context becomes current. For the cookie location,
                // the test makes the cookie itself before calling this.
                context.Request.Cookies.Add(cookie);
            }
            HttpContext.Current = context;
            return context;
        }

        internal static HttpSessionStateContainer NewSession()
        {
            // A new session with a 20-minute timeout, cookie mode, in-process storage, and not
            // read-only.
            return new HttpSessionStateContainer("session", new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
        }

        internal static void UseSession(HttpSessionStateContainer session)
        {
            // Attaching the session to the current context lets SessionStateCachingProvider find
            // it. It has to be done after Request, since Request replaces the context.
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, session);
        }

        internal static ITFPrincipal Authenticate()
        {
            new TFSecurityProvider().AuthenticateRequest();
            // The cast assumes AuthenticateRequest leaves an ITFPrincipal on the thread. Any
            // exception the call throws reaches the test unchanged.
            return (ITFPrincipal) Thread.CurrentPrincipal;
        }

        /// <summary>
        /// The remote address of a SimpleWorkerRequest is 127.0.0.1.
        /// </summary>
        private class LocalRequest : SimpleWorkerRequest
        {
            private readonly string _forwardedFor;

            public LocalRequest(string query, string forwardedFor)
                : base("/", Environment.CurrentDirectory, "Default.ashx", query, new StringWriter())
            {
                _forwardedFor = forwardedFor;
            }

            public override string[][] GetUnknownRequestHeaders()
            {
                // Null means the request has no extra headers; otherwise it carries the single
                // X-Forwarded-For header.
                return _forwardedFor == null ? null : new[] { new[] { "X-Forwarded-For", _forwardedFor } };
            }
        }

        /// <summary>
        /// A form post: the request that the constructor above can't build.
        /// </summary>
        private class PostRequest : SimpleWorkerRequest
        {
            private readonly byte[] _body;

            public PostRequest(string form)
                : base("/", Environment.CurrentDirectory, "Default.ashx", string.Empty, new StringWriter())
            {
                // For example, "TF_TK=ALICE-TOKEN" becomes 17 ASCII bytes, and Content-Length then
                // reports 17.
                _body = Encoding.ASCII.GetBytes(form);
            }

            public override string GetHttpVerbName()
            {
                return "POST";
            }

            public override string GetKnownRequestHeader(int index)
            {
                // The form content type lets Request.Form parse the body. Every other header falls
                // back to the base request.
                return index == HeaderContentType ? "application/x-www-form-urlencoded"
                    : index == HeaderContentLength ? _body.Length.ToString() : base.GetKnownRequestHeader(index);
            }

            public override byte[] GetPreloadedEntityBody()
            {
                return _body;
            }

            /// <summary>
            /// Declaring the whole body preloaded means System.Web takes it from
            /// GetPreloadedEntityBody and reads nothing further from the worker.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded()
            {
                return true;
            }
        }
    }
}
