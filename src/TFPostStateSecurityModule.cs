using System;
using System.Web;

namespace Minerex.Financial.Framework.Security
{
    /// <summary>
    /// HTTP module that authenticates each request once session state has been acquired, so that
    /// principals can be cached with SessionStateCachingProvider.
    /// </summary>
    public class TFPostStateSecurityModule : IHttpModule
    {
        #region IHttpModule Members

        public void Init(HttpApplication context)
        {
            context.PostAcquireRequestState += OnPostAcquireRequestState;
        }

        public void Dispose()
        {
        }
        #endregion

        private void OnPostAcquireRequestState(object sender, EventArgs e)
        {
            // A new provider for each request, since it keeps the request's token.
            new TFSecurityProvider().AuthenticateRequest();
        }
    }
}
