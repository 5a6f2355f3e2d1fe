namespace Minerex.Financial.Framework.Security
{
    using System.Net;
    using System.Security.Principal;
    using Framework.Security.CoreInterfaces;

    /// <summary>
    /// Interface definition for authentic TF Identity instance
    /// Implementation will be provided by authentication provider of identity service.
    /// </summary>
    public partial interface ITFIdentity : ITFIdentityCore, IIdentity
    {
        #region Properties

        /// <summary>
        /// Gets or sets the session token that can be used for authentication in future requests
        /// </summary>
        string Token { get; set; }

        /// <summary>
        /// Gets or sets the userSubId.
        /// </summary>
        string SubId { get; set; }

        /// <summary>
        /// Gets or sets the name to use when greeting the user.
        /// </summary>
        string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the id of the firm the user is a member of
        /// </summary>
        string FirmId { get; set; }

        /// <summary>
        /// Gets or sets the subId of the user in the seed DB
        /// </summary>
        string SeedUserSubId { get; set; }

        /// <summary>
        /// Gets credentials for a system inside our firm's SSO
        /// </summary>
        /// <param name="systemName">the system to retreive credentials for</param>
        /// <returns>user's credentials on that system</returns>
        NetworkCredential GetSsoCredentials(string systemName);

        /// <summary>
        /// Store for this user's preferences; the XML provider sets one per identity when the
        /// identity is created.
        /// </summary>
        IPreferenceProvider PreferenceProvider { get; set; }

        /// <summary>
        /// Checks to see if the identity can setup the client, must be done on WCF and BinaryFormatter clients
        /// </summary>
        /// <param name="target">the object to setup</param>
        /// <param name="mustHandle">bool indicating wether or not a failed setup attempt should throw an exception, this includes mustHandle subparameters</param>
        /// <returns>true if the setup has been performed, false if no setup was necessary</returns>
        bool SetupClient(object target, bool mustHandle);

        /// <summary>
        /// Builds the preference store used when none has been set.
        /// </summary>
        IPreferenceProvider CreateDefaultPreferenceProvider();

        /// <summary>
        /// Settable here, unlike the read-only IIdentity member it hides.
        /// </summary>
        string AuthenticationType { get; set; }
        #endregion
    }
}
