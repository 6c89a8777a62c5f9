/*
 * Translates the locked text passed to TuckScreenLocked.LockChatToggle before the original runs,
 * without map-position injection, so the original only receives the translated string.
 */
using HarmonyLib;
using REPOJapaneseTranslation.Localization;

namespace REPOJapaneseTranslation.Patches;

[HarmonyPatch(typeof(TuckScreenLocked), nameof(TuckScreenLocked.LockChatToggle))]
internal static class TuckScreenLockedLockChatTogglePatch
{
    [HarmonyPrefix]
    private static void Prefix(ref string _lockedText)
    {
        _lockedText = TranslationManager.Translate(_lockedText, injectMapPositions: false);
    }
}
