/*
 * Translates the nickname passed to TruckScreenText.UpdateTaxmanNickname before the original runs,
 * without map-position injection, so the original only receives the translated name.
 */
using HarmonyLib;
using REPOJapaneseTranslation.Localization;

namespace REPOJapaneseTranslation.Patches;

[HarmonyPatch(typeof(TruckScreenText), nameof(TruckScreenText.UpdateTaxmanNickname))]
internal static class TruckScreenTextUpdateTaxmanNicknamePatch
{
    [HarmonyPrefix]
    private static void Prefix(ref string newName)
    {
        newName = TranslationManager.Translate(newName, injectMapPositions: false);
    }
}
