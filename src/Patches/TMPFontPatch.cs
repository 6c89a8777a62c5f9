/*
 * Postfix on RunManager.Awake that makes FontManager apply its fonts to every text component
 * present at that point.
 */
using HarmonyLib;
using REPOJapaneseTranslation.Localization;

namespace REPOJapaneseTranslation.Patches;

[HarmonyPatch]
internal static class TMPFontPatch
{
    [HarmonyPatch(typeof(RunManager), "Awake")]
    [HarmonyPostfix]
    private static void ApplyFontAfterSceneLoad() => FontManager.ApplyToAllTextComponents();
}
