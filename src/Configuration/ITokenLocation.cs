namespace Minerex.Financial.Framework.Security.Configuration
{
    /// <summary>
    /// Valid locations for a full session/identity token.
    /// </summary>
    public enum LocationType
    {
        /// <summary>
        /// Look in a header for the session.
        /// </summary>
        Header,
        /// <summary>
        /// Look in a cookie for the session.
        /// </summary>
        Cookie,
        /// <summary>
        /// Look for the session in the query string.
        /// </summary>
        QueryString,
        /// <summary>
        /// Look in some post data to find the session
        /// </summary>
        PostData,
        /// <summary>
        /// Search in the SOAP header specific solution
        /// </summary>
        SoapHeader
    }

    /// <summary>
    /// An element of an IToken description
    /// </summary>
    public interface ITokenLocation
    {
        /// <summary>
        /// ITokenLocation location.
        /// </summary>
        LocationType Location { get; set; }

        /// <summary>
        /// ITokenLocation Name.
        /// </summary>
        string Name { get; set; }
    }
}
