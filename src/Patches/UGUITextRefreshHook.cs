/*
 * Harmony postfix for UGUI Text components that logs once, on the first component it sees, and
 * forwards every instance to Plugin.Instance.RefreshTextComponent.
 */
using UnityEngine.UI;

namespace REPOJapaneseTranslation.Patches;

internal static class UGUITextRefreshHook
{
    private static bool s_loggedFirstComponent;

    internal static void Postfix(Text __instance)
    {
        if (!s_loggedFirstComponent)
        {
            s_loggedFirstComponent = true;
            Plugin.Log.LogInfo("UGUI Textコンポーネントを検出しました。");
        }

        Plugin.Instance.RefreshTextComponent(__instance);
    }
}
