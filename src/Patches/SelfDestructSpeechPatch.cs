/*
 * Keeps some scripted speech lines in English and marks the speech bubbles that show them. Table
 * keys under SELF_DESTRUCT., SELF_DESTRUCT_CANCEL and BETRAYAL_FAREWELL. record their source text,
 * and GetLine for the Retry, RetryCancel and Ending groups returns the English line with locale
 * en-US. A TTSVoice that starts speaking such a line in en-US is tagged, and while its VoiceText
 * runs a thread-static flag is set. IsOriginalBubble then tags any WorldSpaceUITTS text checked
 * inside that window.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;
using TMPro;

namespace REPOJapaneseTranslation.Patches;

[HarmonyPatch(typeof(ScriptedTTS), nameof(ScriptedTTS.GetLine))]
internal static class SelfDestructSpeechPatch
{
    /// <summary>
    /// Ordinal set of English lines, filled by table registration and by GetLine, so lookups match
    /// exact text only.
    /// </summary>
    private static readonly HashSet<string> originals =
        new(StringComparer.Ordinal);
    /// <summary>
    /// Weak tables do not keep destroyed voices or bubbles alive; the shared marker only records
    /// presence.
    /// </summary>
    private static readonly ConditionalWeakTable<TTSVoice, object> originalVoices = new();
    private static readonly ConditionalWeakTable<TMP_Text, object> originalBubbles = new();
    private static readonly object marker = new();
    [ThreadStatic]
    private static bool renderingOriginalWord;

    /// <summary>
    /// Returns whether the key belongs to the kept groups; only those keys have their source text
    /// recorded.
    /// </summary>
    internal static bool RegisterTableLine(string key, string source)
    {
        if (!key.StartsWith("SELF_DESTRUCT.", StringComparison.Ordinal)
            && key != "SELF_DESTRUCT_CANCEL" && !key.StartsWith("BETRAYAL_FAREWELL.",
                StringComparison.Ordinal))
            return false;

        originals.Add(source);
        return true;
    }

    /// <summary>
    /// Returning false skips the original GetLine, so the caller receives the English argument with
    /// locale en-US.
    /// </summary>
    private static bool Prefix(ScriptedTTS.Group group, string english, ref string localeCode,
        ref string __result)
    {
        if (!Plugin.EnableTranslation.Value || group is not (ScriptedTTS.Group.Retry
            or ScriptedTTS.Group.RetryCancel or ScriptedTTS.Group.Ending))
            return true;

        originals.Add(english);
        __result = english;
        localeCode = "en-US";
        return false;
    }

    [HarmonyPatch(typeof(TTSVoice), "TTSSpeakNow")]
    private static class VoiceStarted
    {
        private static void Prefix(TTSVoice __instance, string text, string localeCode)
        {
            // Clears any earlier tag first, so a voice reused for a different line is tagged only
            // when the new line qualifies.
            originalVoices.Remove(__instance);
            if (Plugin.EnableTranslation.Value && localeCode == "en-US" && originals.Contains(text))
                originalVoices.Add(__instance, marker);
        }
    }

    [HarmonyPatch(typeof(TTSVoice), "VoiceText")]
    private static class WordDisplayed
    {
        /// <summary>
        /// __state saves the outer flag value and the finalizer restores it even if VoiceText
        /// throws, so nested calls see the right value.
        /// </summary>
        private static void Prefix(TTSVoice __instance, out bool __state)
        {
            __state = renderingOriginalWord;
            renderingOriginalWord = originalVoices.TryGetValue(__instance, out _);
        }

        private static void Finalizer(bool __state) => renderingOriginalWord = __state;
    }

    internal static bool IsOriginalBubble(TMP_Text? text)
    {
        // A bubble tagged once stays tagged, even after the speaking window closes.
        if (originalBubbles.TryGetValue(text, out _))
            return true;
        if (!renderingOriginalWord || !text.TryGetComponent<WorldSpaceUITTS>(out _))
            return false;

        originalBubbles.Add(text, marker);
        return true;
    }
}
