/*
 * Test preference store that loads from the in-memory MockPreferences dictionary and records saves
 * into SavedPreferences, so tests can seed values and inspect what was written.
 */
namespace Minerex.Financial.Framework.Security.Mock
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class MockPreferenceProvider : TFPreferenceProvider
    {

        #region Fields
        public IDictionary<string, object> MockPreferences = new Dictionary<string, object>();

        public IDictionary<string, object> SavedPreferences = new Dictionary<string, object>();
        #endregion

        #region Constructors
        public MockPreferenceProvider(ITFIdentity identity) : base(identity) { }
        #endregion

        #region Methods
        protected override IDictionary<string, object> LoadPreferences()
        {
            // The live dictionary is returned rather than a copy.
            return MockPreferences;
        }

        protected override void SavePreferences(IDictionary<string, object> preferences)
        {
            // Saves merge rather than replace: keys from earlier saves stay, and repeated keys are
            // overwritten.
            foreach (KeyValuePair<string, object> pair in preferences)
                SavedPreferences[pair.Key] = pair.Value;
        }
        #endregion
    }
}
