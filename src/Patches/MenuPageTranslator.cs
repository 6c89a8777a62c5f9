/*
 * Translates a menu page's header name and every TMP text under it, including inactive children,
 * through ModTranslationSettings.TranslateForComponent without map-position injection. Writes to a
 * text happen with FontManager.SuppressTMPTranslation raised, so the TMP setter prefix, which
 * checks that flag, does not translate the string a second time. Layout is adjusted afterwards
 * whether or not the text changed.
 */
using TMPro;

namespace REPOJapaneseTranslation.Patches;

internal static class MenuPageTranslator
{
    internal static void TranslatePage(MenuPage? menuPage)
    {
        if (menuPage == null)
            return;

        menuPage.menuHeaderName = Localization.ModTranslationSettings.TranslateForComponent(
            menuPage,
            menuPage.menuHeaderName,
            injectMapPositions: false);

        // Passing true includes inactive children, so hidden parts of the page are translated
        // before they are shown.
        foreach (var text in menuPage.GetComponentsInChildren<TMP_Text>(true))
            TranslateTextComponent(text);
    }

    private static void TranslateTextComponent(TMP_Text? text)
    {
        if (text == null || string.IsNullOrEmpty(text.text) || !Localization.FontManager.ShouldProcess(text))
            return;

        var translated = Localization.ModTranslationSettings.TranslateForComponent(
            text,
            text.text,
            injectMapPositions: false);
        // Assigns only on a real change, which avoids a needless setter call and mesh rebuild.
        if (translated != text.text)
        {
            // Saves and restores the previous flag value rather than resetting it to false, so a
            // write nested inside another suppressed section keeps suppression on when it
            // finishes.
            var previousSuppressTMPTranslation = Localization.FontManager.SuppressTMPTranslation;
            Localization.FontManager.SuppressTMPTranslation = true;
            try
            {
                text.text = translated;
            }
            finally
            {
                Localization.FontManager.SuppressTMPTranslation = previousSuppressTMPTranslation;
            }
        }

        // Runs even when the text was unchanged, so layout follows the current string either way.
        Localization.FontManager.AdjustTranslatedLayout(text, translated);
    }
}
