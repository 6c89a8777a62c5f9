using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace REPOJapaneseTranslation.Localization;

internal static class TranslationManager
{
    private const string LookupResourceName = "REPOJapaneseTranslation.tables.lookup.json";
    private static readonly Regex s_place = new(@"\{(\d+)\}");
    /// <summary>English text to Japanese text, matched exactly; blank entries are left out.</summary>
    private static readonly Dictionary<string, string> s_lookup = LoadLookup();
    /// <summary>
    /// The entries whose English holds numbered places, each as a pattern that captures the parts
    /// of a text standing at those places.
    /// </summary>
    private static readonly List<(Regex Pattern, string Translated)> s_placeEntries = s_lookup
        .Where(entry => s_place.IsMatch(entry.Key))
        .Select(entry => (new Regex(@"\A" + Regex.Replace(Regex.Escape(entry.Key), @"\\\{(\d+)}", "(?<p$1>.+?)") + @"\z"), entry.Value))
        .ToList();

    private static Dictionary<string, string> LoadLookup()
    {
        using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(LookupResourceName)
            ?? throw new InvalidDataException("翻訳辞書が見つかりません。");
        using StreamReader reader = new(stream);
        // A blank entry counts as none, so the text it would replace is kept.
        return (JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd())
                ?? throw new InvalidDataException("翻訳辞書を読み込めませんでした。"))
            .Where(entry => !string.IsNullOrWhiteSpace(entry.Value))
            .ToDictionary(entry => entry.Key, entry => entry.Value, StringComparer.Ordinal);
    }

    internal static bool TryTranslateLookup(string text, out string translated)
    {
        return s_lookup.TryGetValue(text, out translated);
    }

    /// <summary>
    /// The Japanese of a text, or the text itself when it is blank, when translation is off or
    /// when nothing matches. With injectMapPositions, a text with no exact entry is also matched
    /// against the entries with numbered places, and what stands at each place is carried over.
    /// </summary>
    internal static string Translate(string text, bool injectMapPositions = false)
    {
        if (string.IsNullOrWhiteSpace(text) || !Plugin.EnableTranslation.Value)
            return text;
        if (TryTranslateLookup(text, out string translated))
            return translated;
        if (!injectMapPositions)
            return text;

        foreach ((Regex pattern, string placeTranslated) in s_placeEntries)
        {
            Match match = pattern.Match(text);
            if (match.Success)
                return s_place.Replace(placeTranslated, place => match.Groups["p" + place.Groups[1].Value].Value);
        }
        return text;
    }
}
