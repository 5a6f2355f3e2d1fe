namespace Minerex.Financial.Framework.Security
{
    /// <summary>
    /// A TF Identity that collects project tracking information.
    /// </summary>
    public interface IProjectTrackingIdentity : ITFIdentity
    {
        /// <summary>
        /// Gets a value indicating whether project tracking code entry is required.
        /// </summary>
        bool RequiresProjectTrackingCodes { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has project tracking codes.  This will
        /// be false if the user is required to enter them but hasn't.  In that case, any
        /// service calls will probably be failing.
        /// </summary>
        bool HasProjectTrackingCodes { get; }
}
}
