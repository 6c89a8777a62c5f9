/*
 * Starts the plug-in when the loader wakes it. It binds four settings and lets
 * GameLocalizationPatch initialise. It then applies every attributed Harmony patch in the assembly
 * and attaches three hooks by hand, on TMP_Text.OnEnable, Text.OnEnable and the Text.text setter.
 * Last, it initialises FontManager and registers WindowsQuitGuard. The static properties are the
 * state other code reads, so each is null until Awake has run. The two RefreshTextComponent
 * overloads translate a component's current text through ModTranslationSettings, then have
 * FontManager fit its font and layout.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using REPOJapaneseTranslation.Localization;
using REPOJapaneseTranslation.Patches;
using TMPro;
using UnityEngine.UI;

namespace REPOJapaneseTranslation;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
public class Plugin : BaseUnityPlugin
{
    internal const string PluginGuid = "REPOJapaneseTranslation";
    internal const string PluginName = "Japanese Translation";
    internal const string PluginVersion = "1.0.0";

    internal static Plugin Instance { get; private set; } = null!;
    internal static ManualLogSource Log { get; private set; } = null!;
    internal static ConfigEntry<bool> EnableTranslation { get; private set; } = null!;
    internal static ConfigEntry<bool> EnableJapaneseFont { get; private set; } = null!;
    internal static ConfigEntry<float> FontSizeScale { get; private set; } = null!;
    internal static ConfigEntry<float> FontLineHeightScale { get; private set; } = null!;

    private void Awake()
    {
        Instance = this;
        Log = Logger;
        // Bound before any patch is attached below, so the entries already exist when a patched
        // method first runs.
        EnableTranslation = Config.Bind("General", "EnableTranslation", true, "ゲーム内のテキストを日本語に翻訳します。");
        EnableJapaneseFont = Config.Bind("Font", "EnableJapaneseFont", true, "日本語のテキストに日本語フォントを適用します。");
        // With the default, a 36-point text that gets the Japanese font ends at 36 × 0.58 = 20.88
        // points, as the tests check.
        FontSizeScale = Config.Bind("Font", "FontSizeScale", 0.58f, "日本語フォントの標準の文字サイズ倍率です。");
        FontLineHeightScale = Config.Bind("Font", "FontLineHeightScale", 1.0f, "日本語フォントの行の高さの倍率です。");

        GameLocalizationPatch.Initialize();
        Harmony harmony = new(PluginGuid);
        // Picks up every class in this assembly that carries Harmony patch attributes; the tests
        // count 27 such targets.
        harmony.PatchAll(typeof(Plugin).Assembly);
        // These hooks carry no patch attribute: they are attached here by hand.
        harmony.Patch(AccessTools.Method(typeof(TMP_Text), "OnEnable"),
            postfix: new HarmonyMethod(typeof(TMPComponentRefreshHook), nameof(TMPComponentRefreshHook.Postfix)));
        harmony.Patch(AccessTools.Method(typeof(Text), "OnEnable"),
            postfix: new HarmonyMethod(typeof(UGUITextRefreshHook), nameof(UGUITextRefreshHook.Postfix)));
        harmony.Patch(AccessTools.PropertySetter(typeof(Text), nameof(Text.text)),
            prefix: new HarmonyMethod(typeof(UGUITextSetterHook), nameof(UGUITextSetterHook.Prefix)));

        FontManager.Initialize();
        WindowsQuitGuard.Register();
        Log.LogInfo($"{PluginName} {PluginVersion} を読み込みました。");
    }

    /// <summary>
    /// A text that comes alive with text already in it gets that text translated and its layout
    /// fitted.
    /// </summary>
    internal void RefreshTextComponent(TMP_Text text)
    {
        // Nothing happens for a missing or destroyed component, an empty text, or one that
        // FontManager.ShouldProcess declines, so such a text keeps its font as well.
        if (text == null || string.IsNullOrEmpty(text.text) || !FontManager.ShouldProcess(text))
            return;

        string translated = ModTranslationSettings.TranslateForComponent(text, text.text);
        if (translated != text.text)
        {
            // The flag is raised only around this assignment. It is then put back to its earlier
            // value, not to false, so a caller that had already raised it keeps it, and a throwing
            // setter cannot leave it raised.
            bool previousSuppressTMPTranslation = FontManager.SuppressTMPTranslation;
            FontManager.SuppressTMPTranslation = true;
            try
            {
                text.text = translated;
            }
            finally
            {
                FontManager.SuppressTMPTranslation = previousSuppressTMPTranslation;
            }
        }

        // Runs even when the text was unchanged, so a text already in Japanese still gets its font
        // and layout.
        FontManager.ApplyToText(text);
    }

    /// <summary>
    /// Unlike the TMP overload, there is no ShouldProcess check and no suppression flag here, so
    /// the assignment below passes through UGUITextSetterHook.Prefix.
    /// </summary>
    internal void RefreshTextComponent(Text text)
    {
        if (text == null || string.IsNullOrEmpty(text.text))
            return;

        // The setter hook fits the layout of a changed text; ApplyToText fits an unchanged one.
        string translated = ModTranslationSettings.TranslateForComponent(text, text.text);
        if (translated != text.text)
            text.text = translated;
        FontManager.ApplyToText(text);
    }
}
