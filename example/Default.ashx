<%@ WebHandler Language="C#" Class="DefaultHandler" %>

using System.Globalization;
using System.Web;
using System.Web.SessionState;
using Minerex.Financial.Framework.Security;

/// <summary>
/// Shows the principal that the security module set for the request, and whether it is in each
/// role named in the query string.
/// </summary>
public class DefaultHandler : IHttpHandler, IRequiresSessionState
{
    public bool IsReusable
    {
        get { return true; }
    }

    public void ProcessRequest(HttpContext context)
    {
        context.Response.ContentType = "text/plain";
        // Preferences load on first use: load the user's, so that the principal's text shows them.
        TFPreferenceProvider preferences = TFPreferenceProvider.Current;
        if (preferences != null)
        {
            preferences.GetPreference(string.Empty);
        }
        context.Response.Write(context.User.ToString());
        foreach (string role in context.Request.QueryString.GetValues("role") ?? new string[0])
        {
            context.Response.Write(string.Format(CultureInfo.InvariantCulture, "IsInRole({0}) = {1}\n", role, context.User.IsInRole(role)));
        }
    }
}
