/*
 * Translates strings on their way into TMP_Text. It patches the text setter and each SetText
 * overload whose first parameter is a string, then rewrites that argument by translation, markup
 * normalization and layout adjustment. Nothing happens while FontManager.SuppressTMPTranslation is
 * raised or when FontManager.ShouldProcess rejects the component.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using REPOJapaneseTranslation.Localization;
using TMPro;

namespace REPOJapaneseTranslation.Patches;

[HarmonyPatch]
internal static class TMPTextTranslationPatch
{
    [HarmonyTargetMethods]
    private static IEnumerable<MethodBase> TargetMethods()
    {
        // REPOでは装飾済みゲーム文の保持に TMP_Text.text を多用するため、
        // 文字列を受け取る setter 系メソッドを事前に翻訳する。
        var textSetter = AccessTools.PropertySetter(typeof(TMP_Text), nameof(TMP_Text.text));
        // PropertySetter can return null, and in that case only the SetText overloads are patched.
        if (textSetter is not null)
            yield return textSetter;

        foreach (var method in AccessTools.GetDeclaredMethods(typeof(TMP_Text)))
        {
            if (method.Name != "SetText")
                continue;

            var parameters = method.GetParameters();
            // Overloads with no parameters, or with a non-string first parameter, are skipped
            // because the prefix rewrites __0 as a string.
            if (parameters.Length == 0 || parameters[0].ParameterType != typeof(string))
                continue;

            yield return method;
        }
    }

    [HarmonyPrefix]
    private static void TranslateText(TMP_Text __instance, ref string? __0)
    {
        if (FontManager.SuppressTMPTranslation || !FontManager.ShouldProcess(__instance))
            return;

        // __0 binds the first argument by position, which covers both the setter's value and
        // SetText's string.
        __0 = ModTranslationSettings.TranslateForComponent(__instance, __0, injectMapPositions: true);
        __0 = FontManager.NormalizeTranslatedMarkup(__instance, __0);
        FontManager.AdjustTranslatedLayout(__instance, __0);
    }
}
