using System;
using System.Collections.Generic;

namespace Minerex.Financial.Framework.Security
{
    /// <summary>
    /// Holds Event information about Preferences which have been changed by the caller
    /// </summary>
    public class PreferencesChangedEventArgs : EventArgs
    {
        /// <summary>
        /// This holds the caller's dictionary itself, not a copy, so handlers see the same instance
        /// the sender passed.
        /// </summary>
        private IDictionary<string, object> _itemList = null;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Minerex.Financial.Framework.Security.PreferencesChangedEventArgs"/> class.
        /// </summary>
        /// <param name="itemList">The item list.</param>
        public PreferencesChangedEventArgs(IDictionary<string, object> itemList):base() {
            this._itemList = itemList;
        }
        
        /// <summary>
        /// Gets a dictionary of changed preferences, where the hash key is the preference key, and the value is the preference
        /// value
        /// </summary>
        /// <value>The changed preferences.</value>
        public IDictionary<string, object> ChangedPreferences {
            // From SetPreference this holds exactly one entry: the key that was just set.
            get { return this._itemList; }
        }
    }
}
