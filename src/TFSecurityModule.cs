using System;
using System.Web;

namespace Minerex.Financial.Framework.Security
{
    /// <summary>
    /// HTTP module that authenticates each request when ASP.NET raises AuthenticateRequest.
    /// </summary>
    public class TFSecurityModule : IHttpModule
    {
        #region IHttpModule Members

        public void Init(HttpApplication context)
        {
            context.AuthenticateRequest += OnAuthenticateRequest;
        }

        public void Dispose()
        {
        }
        #endregion

        private void OnAuthenticateRequest(object sender, EventArgs e)
        {
            // A new provider for each request, since it keeps the request's token.
            new TFSecurityProvider().AuthenticateRequest();
        }
    }
}
