/*
 * Adjusts text on the shop map screen. Item names are replaced by a lookup translation when one
 * exists and are then normalized. Segments that contain Japanese and are added through
 * ScrambledAdd are wrapped so they sit outside the 0.55em monospace tag.
 */
using System.Text;
using HarmonyLib;
using REPOJapaneseTranslation.Localization;

namespace REPOJapaneseTranslation.Patches;

[HarmonyPatch(typeof(MapShopScreen), "ItemNameGet")]
internal static class ShopMapItemNamePatch
{
    [HarmonyPostfix]
    private static void Postfix(ref string __result)
    {
        // Blank names are left alone; normalization is skipped for them too.
        if (!Plugin.EnableTranslation.Value || string.IsNullOrWhiteSpace(__result))
            return;

        if (TranslationManager.TryTranslateLookup(__result, out var translated)
            && !string.IsNullOrWhiteSpace(translated))
        {
            __result = translated;
        }

        // Normalization runs whether or not the lookup found a translation.
        __result = ItemAttributesLocalizedNamePatch.NormalizeItemName(__result);
    }
}

// REPOの日本語化で一文字ごとにスペーシングを設けている部分への対策。
[HarmonyPatch(typeof(MapShopScreen), "ScrambledAdd")]
internal static class ShopMapScrambleSpacingPatch
{
    [HarmonyPrefix]
    private static void Prefix(string _segment, StringBuilder ___textBuilder, out bool __state)
    {
        // __state carries the decision to the postfix, so the closing tag and the reopening tag
        // are always added as a pair.
        __state = Plugin.EnableJapaneseFont.Value
            && FontManager.ContainsJapanese(_segment);
        // Closes monospace before the original appends the segment, so Japanese characters keep
        // their own widths; the postfix reopens it afterwards.
        if (__state)
            ___textBuilder.Append("</mspace>");
    }

    [HarmonyPostfix]
    private static void Postfix(StringBuilder ___textBuilder, bool __state)
    {
        if (__state)
            ___textBuilder.Append("<mspace=0.55em>");
    }
}
