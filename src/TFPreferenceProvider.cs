using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading;

namespace Minerex.Financial.Framework.Security
{
    [Serializable]
    public abstract class TFPreferenceProvider : IPreferenceProvider
    {
        private IDictionary<string, object>     _preferences        = null;
        /// <summary>
        /// The list of pending changes is not serialized, so uncommitted changes are lost across
        /// serialization while loaded preferences survive.
        /// </summary>
        [NonSerialized] 
        private IDictionary<string, object>     _preferencesToAdd   = null;
        private bool                            _batchMode          = false;
        private ITFIdentity                     _identity           =null;

        protected abstract IDictionary<string, object> LoadPreferences();
	    protected abstract void SavePreferences(IDictionary<string, object> preferences);

#region Constructors
        /// <summary>
        /// Gets the current preference provider from the thread principal
        /// </summary>
        /// <value>The current.</value>
        public static TFPreferenceProvider Current
        {
            get 
            { 
                // Returns null if the thread principal's identity is not an ITFIdentity, or if its
                // provider is not a TFPreferenceProvider.
                ITFIdentity tfIdentity = Thread.CurrentPrincipal.Identity as ITFIdentity;
                
                if (tfIdentity != null)
                    return tfIdentity.PreferenceProvider as TFPreferenceProvider;
                
                return null;
            }
        } 

        /// <summary>
        /// Initializes a new instance of the <see cref="T:TFPreferenceProvider"/> class.
        /// </summary>
        /// <param name="identity">The identity.</param>
        protected TFPreferenceProvider(ITFIdentity identity)
        {
            this._identity = identity;
        }
#endregion

        //-------------------------------------------------------------------------
        #region Events
        /// <summary>
        /// fires when a preference has changed, or commitChanges is called
        /// </summary>
        public event EventHandler<PreferencesChangedEventArgs> PreferencesChanged;
        #endregion

        /// <summary>
        /// Gets the identity for this TFPreferenceProvider
        /// </summary>
        /// <value>The identity.</value>
        public ITFIdentity Identity
        {
            get { return this._identity; }
        }

        /// <summary>
        /// Gets the preferences to add.
        /// </summary>
        /// <value>The preferences to add.</value>
        private IDictionary<string, object> PreferencesToAdd {
            get { return _preferencesToAdd ?? (_preferencesToAdd = new Dictionary<String, Object>()); }
        }

        /// <summary>
        /// Ensures the preferences are loaded, and initialized
        /// </summary>
        protected void EnsurePreferences() {
            if (this._preferences == null)
            {
                // Load only once. A null result is swapped for an empty dictionary, so Preferences
                // is never null afterwards.
                this._preferences = this.LoadPreferences();
            }
            if (this._preferences == null)
            {
                this._preferences = new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// Returns a string containing the preferences
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (_preferences != null)
            {
                foreach (KeyValuePair<string, object> element in this._preferences)
                {
                    // A null value is written as an empty string.
                    sb.AppendFormat("Preference: {{Name = {0}, Value = {1}}}\n", element.Key, element.Value);
                }
            }

            return sb.ToString();
        }


        internal void PopulatePreferences(Dictionary<string, object> preferences)
        {
            // Allowed only before anything is loaded, or over an empty set, so existing loaded
            // values are never overwritten.
            if (this._preferences != null && this._preferences.Count > 0) {
                throw new InvalidOperationException("PopulatePreferences may not be called once preferences have already been loaded");
            }
            this._preferences = preferences;
        }
        /// <summary>
        /// Gets the preference with specified key.
        /// </summary>
        /// <param name="preferenceKey">The preference key.</param>
        /// <returns>Preference value, or null if preference doesn't exist</returns>
        public virtual string GetPreference(string preferenceKey)
        {
            EnsurePreferences();
            // Pending changes take precedence. Since SetPreference writes both dictionaries, the
            // two normally agree.
            IDictionary<string, object> preferences = (PreferencesToAdd.ContainsKey(preferenceKey)) ? PreferencesToAdd : Preferences;
            return (preferences.ContainsKey(preferenceKey) && preferences[preferenceKey] != null) ? preferences[preferenceKey].ToString() : null;
        }

        /// <summary>
        /// Sets the preference with specified key.
        /// </summary>
        /// <param name="preferenceKey">The preference key.</param>
        /// <param name="preference">The preference.</param>
        public virtual void SetPreference(string preferenceKey, string preference)
        {
            EnsurePreferences();
            // Sets the in-memory value right away so reads see it before a commit.
            _preferences[preferenceKey] = preference;
            PreferencesToAdd[preferenceKey] = preference;

            if (this.PreferencesChanged != null)
            {
                Dictionary<string, object> newDict = new Dictionary<string, object>();
                newDict[preferenceKey] = preference;
                // The event fires before any commit, with a one-entry dictionary for just this
                // key.
                this.PreferencesChanged(this, new PreferencesChangedEventArgs(newDict));
            }

            if (!BatchMode)
            {
                // Outside batch mode every set saves at once. In batch mode changes build up until
                // CommitChanges is called.
                CommitChanges();
            }
        }

        /// <summary>
        /// Puts the object into Batch Mode, which stops the automatic writing of changed values back to the storage medium
        /// </summary>
        /// <value><c>true</c> if [batch mode]; otherwise, <c>false</c>.</value>
        public bool BatchMode
        {
            get { return this._batchMode; }
            set { this._batchMode = value; }
        }

        /// <summary>
        /// Writes changes to the underlying storage medium.
        /// </summary>
        public void CommitChanges()
        {
            if (PreferencesToAdd.Count > 0)
            {
                // Only the changed keys are passed to SavePreferences, never the full set. Pending
                // changes are cleared only if the save returns without throwing.
                SavePreferences(PreferencesToAdd);
                PreferencesToAdd.Clear();
            }
        }

        /// <summary>
        /// Gets the loaded preferences
        /// </summary>
        /// <value>The preferences.</value>
        public IDictionary<string, object> Preferences
        {
            get 
            { 
                EnsurePreferences(); 
                return this._preferences;
            }
        }
    }
}
