using REPOJapaneseTranslation.Patches;
using TMPro;
using UnityEngine;

namespace REPOJapaneseTranslation.Localization;

internal static class ModTranslationSettings
{
    /// <summary>
    /// The text a component is about to show, translated; a speech bubble that shows an English
    /// line keeps it.
    /// </summary>
    internal static string TranslateForComponent(Component component, string text, bool injectMapPositions = false,
        bool installSpeechInteractions = false)
    {
        if (component is TMP_Text bubble && SelfDestructSpeechPatch.IsOriginalBubble(bubble))
            return text;

        return TranslationManager.Translate(text, injectMapPositions);
    }

    /// <summary>
    /// A pop-up is translated when its header or its body has a translation, exact or by numbered
    /// places.
    /// </summary>
    internal static bool ShouldTranslatePopup(string header, string body)
    {
        return Plugin.EnableTranslation.Value
            && (TranslationManager.Translate(header, injectMapPositions: true) != header
                || TranslationManager.Translate(body, injectMapPositions: true) != body);
    }
}
