/*
 * Harmony postfix for TMP text components that logs the concrete type of the first one it sees and
 * hands every instance to Plugin.Instance.RefreshTextComponent.
 */
using TMPro;

namespace REPOJapaneseTranslation.Patches;

internal static class TMPComponentRefreshHook
{
    private static bool s_loggedFirstComponent;

    internal static void Postfix(TMP_Text __instance)
    {
        // Only the first call logs, which keeps the log quiet.
        if (!s_loggedFirstComponent)
        {
            s_loggedFirstComponent = true;
            Plugin.Log.LogInfo("TMP表示コンポーネントを検出しました: " + __instance.GetType().Name);
        }

        Plugin.Instance.RefreshTextComponent(__instance);
    }
}
