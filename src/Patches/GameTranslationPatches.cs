/*
 * Harmony patches that put Japanese text into the game and make it fit. Initialize reads each
 * default TSV string table once and builds a map from entry key to Japanese text for each table. A
 * TranslationManager lookup of the English text wins; otherwise the embedded JSON table supplies
 * the text by key. After the game loads its localization overrides, Apply writes these maps into
 * the locale's StringTables and records each change, so Restore can undo them before the overrides
 * are reverted. The remaining patches translate strings as they pass through item, stats, arena
 * and menu code, and adjust fonts, sizes and positions around the translated text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using HarmonyLib;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using REPOJapaneseTranslation.Localization;

namespace REPOJapaneseTranslation.Patches;

[HarmonyPatch(typeof(LocalizationManager), "LoadLocalizationOverrides")]
internal static class GameLocalizationPatch
{
    /// <summary>
    /// Maps a table name to a map from entry key to Japanese text. Initialize fills it and each
    /// Apply call reads it, so Apply writes nothing before Initialize has run.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> translations = [];
    /// <summary>
    /// Holds each StringTableEntry that Apply changed, with its previous value and the text
    /// written. Added marks entries that Apply created in the locale table, which Restore removes
    /// instead of reverting.
    /// </summary>
    private static readonly List<(StringTableEntry Entry, string Original, string Translated, bool Added)> changes = [];

    internal static void Initialize()
    {
        using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("REPOJapaneseTranslation.tables.ja.json")
            ?? throw new InvalidDataException("日本語テーブルが見つかりません。");
        using StreamReader reader = new(stream);
        // The embedded JSON maps a table name to a map from key to text. It is consulted only for
        // lines that the lookup translation does not cover.
        Dictionary<string, Dictionary<string, string>> extraTranslations = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(reader.ReadToEnd())
            ?? throw new InvalidDataException("日本語テーブルを読み込めませんでした。");
        string directory = Path.Combine(Application.streamingAssetsPath, "Localizations", "Default");
        // Only these six tables are loaded, and each needs a matching .tsv file in the default
        // localizations folder.
        foreach (string name in new[] { "Game", "HUD", "Input", "Menu", "Subtitles", "TTS" })
        {
            Dictionary<string, string> table = new(StringComparer.Ordinal);
            // extra stays null when the JSON has no section for this table, and the null check
            // further down allows for that.
            extraTranslations.TryGetValue(name, out Dictionary<string, string> extra);
            string path = Path.Combine(directory, name + ".tsv");
            // When the source file is missing, the whole table is skipped and never added to
            // translations, so Apply leaves that table alone.
            if (!File.Exists(path))
            {
                Plugin.Log.LogWarning("翻訳の原文が見つかりません: " + path);
                continue;
            }
            foreach (string line in File.ReadLines(path))
            {
                // Each line has the form key<TAB>text. IndexOf returns -1 when there is no tab and
                // 0 when the key is empty, and both cases are skipped. Any later tabs stay part of
                // the text.
                int separator = line.IndexOf('\t');
                if (separator < 1) continue;
                string key = line[..separator];
                // Literal backslash-n pairs in the TSV become real newline characters before the
                // text is used for lookup.
                string original = line[(separator + 1)..].Replace("\\n", "\n");
                // TTS lines that SelfDestructSpeechPatch accepts are handled there and left out of
                // this table.
                if (name == "TTS" && SelfDestructSpeechPatch.RegisterTableLine(key, original)) continue;
                // A blank lookup result counts as a miss, so the JSON entry for the key can still
                // be used.
                if (TranslationManager.TryTranslateLookup(original, out string lookupTranslation) && !string.IsNullOrWhiteSpace(lookupTranslation))
                {
                    table[key] = lookupTranslation;
                    continue;
                }
                if (extra != null && extra.TryGetValue(key, out string translated))
                    table[key] = translated;
            }
            // Dictionary.Add throws on a name that is already present, so a second call to
            // Initialize fails at this point.
            translations.Add(name, table);
        }
    }

    [HarmonyPostfix]
    private static void Apply(Locale _locale)
    {
        // Runs after the game's LoadLocalizationOverrides. The Unity bool test on the locale also
        // rejects a destroyed Locale.
        if (!Plugin.EnableTranslation.Value || !_locale) return;
        foreach (KeyValuePair<string, Dictionary<string, string>> table in translations)
        {
            StringTable stringTable = LocalizationSettings.StringDatabase.GetTable(table.Key, _locale);
            if (!stringTable) continue;
            foreach (KeyValuePair<string, string> item in table.Value)
            {
                StringTableEntry entry = stringTable.GetEntry(item.Key);
                // When the locale table lacks the entry, it is created only if the shared data
                // defines the key, so keys unknown to the game are never added.
                if (entry == null)
                {
                    if (stringTable.SharedData.GetEntry(item.Key) != null)
                    {
                        entry = stringTable.AddEntry(item.Key, item.Value);
                        changes.Add((entry, null, item.Value, true));
                    }
                    continue;
                }
                // Values that already match are not recorded. Because of this, a second Apply on
                // an already translated table adds no duplicate records.
                if (entry.Value == item.Value) continue;
                // The previous value is captured before it is overwritten, so Restore can put it
                // back.
                changes.Add((entry, entry.Value, item.Value, false));
                entry.Value = item.Value;
            }
        }
    }

    internal static void Restore()
    {
        foreach (var (entry, original, translated, added) in changes)
        {
            // An entry whose value no longer equals the text Apply wrote has been changed by
            // something else since then, and Restore keeps that newer value.
            if (entry.Value != translated) continue;
            if (added) entry.RemoveFromTable();
            else entry.Value = original;
        }
        // Clearing the list lets the next Apply record a fresh set of changes.
        changes.Clear();
    }
}

/// <summary>
/// Puts back the original strings before the game's own revert runs.
/// </summary>
[HarmonyPatch(typeof(LocalizationManager), "RevertLocalizationOverrides")]
internal static class RestoreGameLocalizationPatch
{
    [HarmonyPrefix]
    private static void Prefix() => GameLocalizationPatch.Restore();
}

[HarmonyPatch(typeof(ItemAttributes), "RefreshLocalizations")]
internal static class ItemAttributesLocalizedNamePatch
{
    [HarmonyPostfix]
    private static void Postfix(ItemAttributes __instance, ref string ___cachedItemName)
    {
        if (!Plugin.EnableTranslation.Value) return;
        // Uses item.itemName when the cached name is blank. When both are blank, the cached name
        // is left untouched.
        string original = string.IsNullOrWhiteSpace(___cachedItemName) ? __instance.item?.itemName : ___cachedItemName;
        if (string.IsNullOrWhiteSpace(original)) return;
        string translated = TranslationManager.Translate(original);
        // When the translator returns blank text, the original is kept. Either way, line breaks
        // are flattened so the name fits on one line.
        ___cachedItemName = NormalizeItemName(string.IsNullOrWhiteSpace(translated) ? original : translated);
    }

    internal static string NormalizeItemName(string text)
    {
        // Each line break becomes one space. "\r\n" is replaced first so it does not become two
        // spaces, and the ends are trimmed. For example, " Big\r\nGun\n" becomes "Big Gun".
        return string.IsNullOrEmpty(text)
            ? text
            : text.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ').Trim();
    }
}

[HarmonyPatch(typeof(StatsUI), "GetUpgradeDisplayName")]
internal static class StatsUIUpgradeDisplayNamePatch
{
    [HarmonyPostfix]
    private static void Postfix(ref string __result)
    {
        string original = __result;
        if (string.IsNullOrWhiteSpace(original)) return;
        string translated = TranslationManager.Translate(original);
        if (string.IsNullOrWhiteSpace(translated)) translated = original;
        // Shares the item-name flattening, so upgrade names also stay on one line.
        __result = ItemAttributesLocalizedNamePatch.NormalizeItemName(translated);
    }
}

[HarmonyPatch(typeof(StatsUI), "Fetch")]
internal static class StatsUIColumnLayoutPatch
{
    [HarmonyPostfix]
    private static void Postfix(StatsUI __instance)
    {
        TextMeshProUGUI text = __instance.GetComponent<TextMeshProUGUI>();
        Transform numbersTransform = __instance.transform.Find("StatsNumbers");
        TextMeshProUGUI numbers = numbersTransform != null ? numbersTransform.GetComponent<TextMeshProUGUI>() : null;
        // The label text sits on the StatsUI object itself, and the numbers column sits on its
        // child "StatsNumbers". Both must exist.
        if (text == null || numbers == null) return;
        numbers.font = text.font;
        numbers.fontSize = text.fontSize;
        numbers.fontSizeMin = text.fontSizeMin;
        numbers.fontSizeMax = text.fontSizeMax;
        // With auto-sizing and wrapping turned off, the numbers keep the copied font size and line
        // spacing as the label column.
        numbers.enableAutoSizing = false;
        numbers.enableWordWrapping = false;
        numbers.overflowMode = TextOverflowModes.Overflow;
        numbers.lineSpacing = text.lineSpacing;
    }
}

[HarmonyPatch(typeof(ItemInfoUI), "ItemInfoText")]
internal static class ItemInfoUITranslationPatch
{
    [HarmonyPrefix]
    private static void Prefix(ref string message) => message = TranslationManager.Translate(message);
}

[HarmonyPatch(typeof(ItemInfoUI), "Update")]
internal static class ItemInfoUIPositionPatch
{
    [HarmonyPostfix]
    private static void Postfix(ItemInfoUI __instance)
    {
        if (__instance.textRectTransform == null) return;
        Vector3 position = __instance.textRectTransform.localPosition;
        // Moves the text up by 3 units in local y after the original Update has positioned it.
        position.y += 3f;
        __instance.textRectTransform.localPosition = position;
    }
}

[HarmonyPatch(typeof(ItemInfoExtraUI), "ItemInfoText")]
internal static class ItemInfoExtraUITranslationPatch
{
    [HarmonyPrefix]
    private static void Prefix(ref string message) => message = TranslationManager.Translate(message);
}

[HarmonyPatch(typeof(ArenaMessageUI), "ArenaText")]
internal static class ArenaMessageUITranslationPatch
{
    [HarmonyPrefix]
    private static void Prefix(ref string message) => message = TranslationManager.Translate(message);
}

[HarmonyPatch(typeof(ArenaMessageWinUI), "ArenaText")]
internal static class ArenaMessageWinUITranslationPatch
{
    [HarmonyPrefix]
    private static void Prefix(ref string message) => message = TranslationManager.Translate(message);
}

[HarmonyPatch(typeof(MenuButton), "Awake")]
internal static class MenuButtonTranslationPatch
{
    /// <summary>
    /// Suppression is on for the duration of Awake. Both the Postfix and the Finalizer turn it off,
    /// so an exception in Awake cannot leave it on.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix() => FontManager.SuppressTMPTranslation = true;

    [HarmonyPostfix]
    private static void Postfix(MenuButton __instance)
    {
        FontManager.SuppressTMPTranslation = false;
        if (__instance == null) return;
        TextMeshProUGUI text = __instance.GetComponentInChildren<TextMeshProUGUI>();
        // A button still carrying the "BUTTON" placeholder is blanked instead of translated, and
        // only while its visible text also shows the placeholder.
        if (string.Equals(__instance.buttonTextString, "BUTTON", StringComparison.Ordinal))
        {
            if (text != null && string.Equals(text.text, "BUTTON", StringComparison.Ordinal)) text.text = string.Empty;
            return;
        }
        if (string.IsNullOrEmpty(__instance.buttonTextString) || text == null) return;
        text.text = ModTranslationSettings.TranslateForComponent(text, __instance.buttonTextString, installSpeechInteractions: true);
    }

    [HarmonyFinalizer]
    private static Exception Finalizer(Exception __exception)
    {
        FontManager.SuppressTMPTranslation = false;
        // Returning the exception unchanged lets Harmony rethrow it.
        return __exception;
    }
}

[HarmonyPatch(typeof(MenuButton), nameof(MenuButton.RegisterHover))]
internal static class LobbyButtonRowAlignmentPatch
{
    [HarmonyPrefix]
    private static void Prefix(MenuButton __instance)
    {
        if (__instance == null) return;
        string label = ModTranslationSettings.TranslateForComponent(__instance, __instance.buttonTextString, installSpeechInteractions: true);
        // Only the labels 招待 and はじめる have a partner. Any other label ends the method here.
        string partnerLabel = label switch
        {
            "招待" => "カスタマイズ",
            "はじめる" => "退室",
            _ => null
        };
        if (partnerLabel == null) return;

        MenuPage page = __instance.GetComponentInParent<MenuPage>();
        if (page == null) return;
        // Inactive buttons are included. Matching compares translated labels, so it depends on
        // TranslateForComponent producing these exact strings.
        foreach (MenuButton candidate in page.GetComponentsInChildren<MenuButton>(true))
        {
            if (candidate == null || ModTranslationSettings.TranslateForComponent(candidate, candidate.buttonTextString, installSpeechInteractions: true) != partnerLabel) continue;
            RectTransform rectTransform = __instance.GetComponent<RectTransform>();
            RectTransform partner = candidate.GetComponent<RectTransform>();
            Vector3 position = rectTransform.position;
            position.y = partner.position.y;
            // Only the world y changes to match the partner. x and z stay as they were, and the
            // search stops at the first partner found.
            rectTransform.position = position;
            break;
        }
    }
}

[HarmonyPatch(typeof(MenuManager), nameof(MenuManager.PageOpen), new[] { typeof(MenuPageIndex), typeof(bool) })]
internal static class MenuPageOpenTranslationPatch
{
    // Translates the page that PageOpen returned. The Start patch below covers pages that start
    // without going through this call.
    [HarmonyPostfix]
    private static void Postfix(MenuPage __result) => MenuPageTranslator.TranslatePage(__result);
}

[HarmonyPatch(typeof(MenuPageSaves), nameof(MenuPageSaves.SaveFileSelected))]
internal static class MenuPageSavesSaveFileSelectedPatch
{
    [HarmonyPostfix]
    private static void Postfix(MenuPageSaves __instance)
    {
        if (__instance == null) return;
        string totalHaul = TranslationManager.Translate("Total Haul:");
        string currentMoon = TranslationManager.Translate("Current Moon:");
        foreach (TMP_Text text in __instance.GetComponentsInChildren<TMP_Text>(true))
        {
            if (text == null || string.IsNullOrEmpty(text.text) || !FontManager.ShouldProcess(text)) continue;
            string original = text.text;
            // Replaces the English labels inside longer texts. For example, "Total Haul: $5K"
            // keeps " $5K" after the translated label.
            string current = original.Replace("Total Haul:", totalHaul).Replace("Current Moon:", currentMoon);
            if (current != original) text.text = current;
            // The layout is adjusted for every processed text, including texts that were not
            // changed.
            FontManager.AdjustTranslatedLayout(text, current);
        }
        FontManager.SizeSavePlayerSummary(__instance.saveFileInfoRow3);
        if (__instance.saveFileHeader != null)
        {
            TextMeshProUGUI header = __instance.saveFileHeader;
            header.enableWordWrapping = false;
            header.overflowMode = TextOverflowModes.Overflow;
            header.maxVisibleCharacters = int.MaxValue;
            // The width is measured on the unwrapped header text plus 8 units of padding. The
            // rename button and its selection rect grow to the same width, so they cover the
            // header.
            float requiredWidth = header.GetPreferredValues(header.text).x + 8f;
            ExpandKeepingLeft(header.rectTransform, requiredWidth);
            if (__instance.saveFileRenameButton != null)
            {
                RectTransform rectTransform = __instance.saveFileRenameButton.GetComponent<RectTransform>();
                ExpandKeepingLeft(rectTransform, requiredWidth);
                MenuButton menuButton = __instance.saveFileRenameButton.GetComponent<MenuButton>();
                if (menuButton != null && menuButton.rectTransformSelection != null && menuButton.rectTransformSelection != rectTransform)
                    ExpandKeepingLeft(menuButton.rectTransformSelection, requiredWidth);
            }
            header.ForceMeshUpdate(true, true);
        }
    }

    private static void ExpandKeepingLeft(RectTransform rectTransform, float targetWidth)
    {
        // Never shrinks a rect. The method returns when the target width is not larger than the
        // current width.
        if (rectTransform == null || targetWidth <= rectTransform.rect.width) return;
        float extra = targetWidth - rectTransform.rect.width;
        Vector2 position = rectTransform.anchoredPosition;
        // Resizing grows the rect around its pivot, so the anchor position shifts by extra ×
        // pivot.x to keep the left edge in place. For example, width 100, target 140 and pivot 0.5
        // give extra 40 and a shift of +20, which cancels the 20 units the left edge would move.
        position.x += extra * rectTransform.pivot.x;
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, targetWidth);
        rectTransform.anchoredPosition = position;
    }
}

[HarmonyPatch(typeof(MenuPage), "Start")]
internal static class MenuPageStartTranslationPatch
{
    [HarmonyPostfix]
    private static void Postfix(MenuPage __instance) => MenuPageTranslator.TranslatePage(__instance);
}
