// Stand-in for Unity Localization: locales, the selected locale, and a string database holding a
// string table per table name and locale; the tables of one name share their key data.
using System.Collections.Generic;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public LocaleIdentifier(string code) => Code = code;
        public string Code { get; }
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; private set; }

        public static Locale CreateLocale(string code) => new Locale { name = code, Identifier = new LocaleIdentifier(code) };
    }
}

namespace UnityEngine.Localization.Settings
{
    public struct AsyncOperationHandle<T>
    {
        public AsyncOperationHandle(T result) => Result = result;
        public T Result { get; }
    }

    public static class LocalizationSettings
    {
        public static Locale? SelectedLocale { get; set; }
        /// <summary>
        /// The handle holds the selected locale at once; in Unity Localization the operation may
        /// still be loading when it is returned.
        /// </summary>
        public static AsyncOperationHandle<Locale?> SelectedLocaleAsync => new AsyncOperationHandle<Locale?>(SelectedLocale);
        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();
    }

    public class LocalizedStringDatabase
    {
        private readonly Dictionary<(string, string), StringTable> m_tables = new Dictionary<(string, string), StringTable>();
        private readonly Dictionary<string, SharedTableData> m_sharedData = new Dictionary<string, SharedTableData>();

        public StringTable GetTable(string tableReference, Locale locale)
        {
            // A missing table is made empty on request, and all locales of one table name share
            // one SharedTableData. Unity Localization loads existing tables and does not create
            // them.
            if (!m_tables.TryGetValue((tableReference, locale.Identifier.Code), out StringTable table))
            {
                if (!m_sharedData.TryGetValue(tableReference, out SharedTableData shared))
                    m_sharedData[tableReference] = shared = new SharedTableData { name = tableReference + " Shared Data" };
                m_tables[(tableReference, locale.Identifier.Code)] = table = new StringTable(shared) { name = tableReference + "_" + locale.Identifier.Code };
            }
            return table;
        }
    }
}

namespace UnityEngine.Localization.Tables
{
    public class SharedTableEntry
    {
        public SharedTableEntry(string key) => Key = key;
        public string Key { get; }
    }

    public class SharedTableData : ScriptableObject
    {
        private readonly Dictionary<string, SharedTableEntry> m_entries = new Dictionary<string, SharedTableEntry>();

        public SharedTableEntry? GetEntry(string key) => m_entries.TryGetValue(key, out SharedTableEntry entry) ? entry : null;

        public SharedTableEntry AddKey(string key) => GetEntry(key) ?? (m_entries[key] = new SharedTableEntry(key));
    }

    public class StringTableEntry
    {
        private readonly StringTable m_table;

        internal StringTableEntry(StringTable table, string key, string value) { m_table = table; Key = key; Value = value; }

        public string Key { get; }
        public string Value { get; set; }

        public void RemoveFromTable() => m_table.RemoveEntry(Key);
    }

    public class StringTable : ScriptableObject
    {
        private readonly Dictionary<string, StringTableEntry> m_entries = new Dictionary<string, StringTableEntry>();

        internal StringTable(SharedTableData sharedData) => SharedData = sharedData;

        public SharedTableData SharedData { get; }

        public StringTableEntry? GetEntry(string key) => m_entries.TryGetValue(key, out StringTableEntry entry) ? entry : null;

        public StringTableEntry AddEntry(string key, string localized)
        {
            SharedData.AddKey(key);
            return m_entries[key] = new StringTableEntry(this, key, localized);
        }

        public bool RemoveEntry(string key) => m_entries.Remove(key);
    }
}
