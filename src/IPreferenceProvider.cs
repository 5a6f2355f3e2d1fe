namespace Minerex.Financial.Framework.Security
{
    using System;
    using System.Collections.Generic;

    public interface IPreferenceProvider
    {

        #region Methods

        /// <summary>
        /// This method will retrieves the preferences stored in the PreferenceProvider.
        /// If the preferences are invalid or have not been loaded they will be loaded.
        /// </summary>
        string GetPreference(string preferenceKey);

        /// <summary>
        /// Sets the preference batch mode. When true setting preferences will not commit the changes to the DB.
        /// </summary>
        bool BatchMode { get; set; }

        /// <summary>
        /// Commits Changes.
        /// </summary>
        void CommitChanges();

        /// <summary>
        /// Sets the preference.
        /// </summary>
        /// <param name="preferenceKey">The preference key.</param>
        /// <param name="preference">The preference.</param>
        void SetPreference(string preferenceKey, string preference);

        /// <summary>
        /// Full set of preferences keyed by name.
        /// </summary>
        IDictionary<string, object> Preferences { get; }

        event EventHandler<PreferencesChangedEventArgs> PreferencesChanged;

        #endregion
    }
}
