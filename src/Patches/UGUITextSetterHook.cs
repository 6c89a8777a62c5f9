/*
 * Prefix for UGUI Text that translates the incoming first string argument with map-position
 * injection and then adjusts layout to fit the translated result.
 */
using REPOJapaneseTranslation.Localization;
using UnityEngine.UI;

namespace REPOJapaneseTranslation.Patches;

internal static class UGUITextSetterHook
{
    internal static void Prefix(Text __instance, ref string? __0)
    {
        __0 = ModTranslationSettings.TranslateForComponent(__instance, __0, injectMapPositions: true);
        FontManager.AdjustTranslatedLayout(__instance, __0);
    }
}
