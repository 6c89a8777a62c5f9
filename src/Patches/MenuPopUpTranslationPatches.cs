/*
 * Harmony prefixes rewrite the string arguments of MenuManager.PagePopUp and PagePopUpTwoOptions
 * before the game builds the popup, translating header, body and button labels with map-position
 * injection. ModTranslationSettings.ShouldTranslatePopup decides from the header and body alone.
 * When it declines, every argument, button labels included, reaches the original unchanged.
 */
using HarmonyLib;

namespace REPOJapaneseTranslation.Patches;

[HarmonyPatch(typeof(MenuManager), nameof(MenuManager.PagePopUp))]
internal static class MenuPopUpTranslationPatch
{
    /// <summary>
    /// The ref parameters are named like the original's parameters, which is how Harmony binds them
    /// and lets the prefix replace their values.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(ref string headerText, ref string bodyText, ref string buttonText)
    {
        if (!Localization.ModTranslationSettings.ShouldTranslatePopup(headerText, bodyText))
            return;

        // Each string is translated separately, so a label with no entry can stay as it is while
        // the others change.
        headerText = Localization.TranslationManager.Translate(headerText, injectMapPositions: true);
        bodyText = Localization.TranslationManager.Translate(bodyText, injectMapPositions: true);
        buttonText = Localization.TranslationManager.Translate(buttonText, injectMapPositions: true);
    }
}

[HarmonyPatch(typeof(MenuManager), nameof(MenuManager.PagePopUpTwoOptions))]
internal static class MenuTwoOptionPopUpTranslationPatch
{
    [HarmonyPrefix]
    private static void Prefix(
        ref string popUpHeader,
        ref string popUpText,
        ref string option1Text,
        ref string option2Text)
    {
        // Uses the same gate as the one-button popup, so both option labels follow the decision
        // made for the header and body.
        if (!Localization.ModTranslationSettings.ShouldTranslatePopup(popUpHeader, popUpText))
            return;

        popUpHeader = Localization.TranslationManager.Translate(popUpHeader, injectMapPositions: true);
        popUpText = Localization.TranslationManager.Translate(popUpText, injectMapPositions: true);
        option1Text = Localization.TranslationManager.Translate(option1Text, injectMapPositions: true);
        option2Text = Localization.TranslationManager.Translate(option2Text, injectMapPositions: true);
    }
}
