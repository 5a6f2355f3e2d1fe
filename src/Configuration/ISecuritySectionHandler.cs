namespace Minerex.Financial.Framework.Security.Configuration
{
    using System.Configuration;

    /// <summary>
    /// Marks the configuration section handler of the security framework; SecurityConfigManager
    /// finds the security section by its handler implementing this interface.
    /// </summary>
    public interface ISecuritySectionHandler : IConfigurationSectionHandler
    {
    }
}
