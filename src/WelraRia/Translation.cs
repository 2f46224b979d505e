/*
 * Holds per-language string tables as a scene singleton and looks up strings for the device
 * language. Awake pairs each serialized table with the language at the same index, so languages
 * needs at least as many entries as rawLanguageTable. Lookups fall back to English when the device
 * language is not listed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WelraRia {

    [System.Serializable]
    public struct LanguageInfo
    {
        public Dictionary<string, string> dic;
    }
    public class Translation : MonoBehaviour, ISerializationCallbackReceiver
    {
        public static Translation Instance { get; private set; }

        public LanguageInfo[] rawLanguageTable;

        public SystemLanguage[] languages;
        public Dictionary<SystemLanguage, Dictionary<string, string>> languageTable;

        private void Awake()
        {
            // Set in Awake and cleared in OnDestroy, so readers see null before this Awake runs or
            // after the object is destroyed.
            Instance = this;

            this.languageTable = new Dictionary<SystemLanguage, Dictionary<string, string>>();
            for (int i = 0; i < this.rawLanguageTable.Length; i++)
                this.languageTable.Add(this.languages[i], this.rawLanguageTable[i].dic);
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        /// <summary>
        /// Throws KeyNotFoundException if id is absent from the chosen table; English must be among
        /// the tables for the fallback to resolve.
        /// </summary>
        public string GetLanguageString(string id)
        {
            var language = Application.systemLanguage;
            if(!this.languages.Contains(language))
            {
                language = SystemLanguage.English;
            }
            return this.languageTable[language][id];
        }

        public void OnBeforeSerialize()
        {

        }

        public void OnAfterDeserialize()
        {

        }
    }
}
