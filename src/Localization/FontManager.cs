/*
 * Loads a font from an asset bundle embedded in the assembly, turns it into a dynamic TextMeshPro
 * SDF font asset, and puts it on TMP and legacy UI Text components whose text holds Japanese
 * characters, resizing them to fit. Initialize runs once and then sweeps every existing TMP text
 * through ApplyToAllTextComponents. Each AdjustTranslatedLayout overload first snapshots the
 * component's font settings into a dictionary keyed by instance ID, so text without Japanese can
 * be put back exactly. For TMP text, fixed per-menu-page sizes in ApplyMenuLayout take priority,
 * then a few special cases, then a LayoutProfile chosen by ResolveProfile from the tag-stripped
 * text and the lowercased object path. NormalizeTranslatedMarkup separately rewrites the markup of
 * a few known strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace REPOJapaneseTranslation.Localization;

/// <summary>
/// All state is static and shared by both overloads, so the snapshot caches and the loaded fonts
/// outlive scene changes.
/// </summary>
internal static class FontManager
{
    /// <summary>
    /// Must equal the manifest resource name of the embedded bundle; if it does not, Initialize
    /// throws and logs an error, and no font is loaded.
    /// </summary>
    private const string FontResourceName = "REPOJapaneseTranslation.fonts.CP_Revenge.bundle";
    /// <summary>
    /// Stays null until Initialize gets past TMP font creation; while it is null,
    /// ApplyToAllTextComponents and the TMP AdjustTranslatedLayout do nothing.
    /// </summary>
    private static TMP_FontAsset? s_checkpointFont;
    /// <summary>
    /// Legacy UI font taken from the same bundle; the Text overload of AdjustTranslatedLayout needs
    /// it to be set.
    /// </summary>
    private static Font? s_checkpointUnityFont;
    /// <summary>
    /// Snapshots of TMP settings taken before the first change, keyed by GetInstanceID; entries are
    /// replaced when Matches fails but are never removed.
    /// </summary>
    private static readonly Dictionary<int, TMPFontState> s_originalTMPStates = [];
    /// <summary>
    /// Same cache for legacy Text components, kept apart because they store different properties.
    /// </summary>
    private static readonly Dictionary<int, UGUIFontState> s_originalUGUIStates = [];
    internal static bool SuppressTMPTranslation { get; set; }
    /// <summary>
    /// Set before loading starts, so a load that fails is not tried again on a later call.
    /// </summary>
    private static bool s_initialized;
    /// <summary>
    /// Every set below is matched exactly and with ordinal comparison against text whose tags are
    /// stripped and whose ends are trimmed; these titles get scale 0.52 near the end of
    /// ResolveProfile and in ResolveUGUIScale.
    /// </summary>
    private static readonly HashSet<string> s_compactTitles = new(StringComparer.Ordinal)
    {
        "ゲームプレイ", "グラフィックス", "オーディオ", "コントロール", "パスワード", "ロビー", "メインメニュー", "警告", "自爆", "ランダム", "プリセット", "セーブをロード", "ゲームをホストする", "設定を初期化", "デフォルト設定にリセット"
    };
    /// <summary>
    /// Dialog buttons get scale 0.58 in both the TMP profile lookup and ResolveUGUIScale.
    /// </summary>
    private static readonly HashSet<string> s_dialogButtons = new(StringComparer.Ordinal)
    {
        "はい", "はい！", "いいえ", "いいえ…", "戻る", "続ける", "スキップ", "わかりました", "セーブをロード", "セーブを削除"
    };
    /// <summary>
    /// Menu items in this set get a fixed 20pt profile in ResolveProfile; this match comes before
    /// most of the exact-string cases listed after it.
    /// </summary>
    private static readonly HashSet<string> s_uniformMenuItems = new(StringComparer.Ordinal)
    {
        "プライベート", "パブリック", "プライベートゲーム", "パブリックゲーム", "フレンドに参加", "シングルプレイ", "シングルプレイモード", "チュートリアル",
        "続ける", "カスタマイズ", "変更", "設定", "はじめる", "閉じる", "自爆", "メインメニュー", "タイトルに戻る", "ゲームを終わる", "ゲームを終了する"
    };
    /// <summary>
    /// Option labels and values of the settings screens; the TMP path gives them a fixed 10pt
    /// auto-sized profile and the legacy path gives them scale 0.47.
    /// </summary>
    private static readonly HashSet<string> s_settingsRows = new(StringComparer.Ordinal)
    {
        "ヒント", "プレイヤー名", "光感受性", "光過敏症設定", "クモ恐怖症", "照準感度", "エイム感度", "カメラスムージング", "カメラの滑らかさ", "カメラシェイク", "カメラの揺れ", "シャドウ距離", "モーションブラー", "レンズ歪み", "ブルーム",
        "色収差", "グレイン", "グリッチループ", "ピクセル化", "すべての音量", "音楽音量", "BGM", "効果音", "効果音音量", "近接音声", "近接ボイス音量", "読み上げ",
        "マイク音量", "プッシュトゥトーク", "掴む", "回転", "押す", "引く", "ウィンドウモード", "垂直同期", "ガンマ", "最大FPS", "ライト距離", "シャドウ品質", "シャドウ距離", "マスター音量", "テキスト読み上げ音量",
        "オン", "オフ", "デフォルト", "フルスクリーン", "ウィンドウ", "ボーダーレス", "低", "中", "高", "最高"
    };
    /// <summary>
    /// These labels are only used when the object path also looks like an extraction point, so the
    /// same words elsewhere keep their normal sizing.
    /// </summary>
    private static readonly HashSet<string> s_extractionStatusLabels = new(StringComparer.Ordinal)
    {
        "アクティブ", "準備完了", "未準備", "回収中", "完了", "回収ポイントが起動した", "回収ポイント完了"
    };
    /// <summary>
    /// Labels of the settings navigation column; ResolveProfile only takes them when the text sits
    /// on the left part of the screen.
    /// </summary>
    private static readonly HashSet<string> s_settingsNavigationItems = new(StringComparer.Ordinal)
    {
        "ゲームプレイ", "グラフィック", "グラフィックス", "音声", "オーディオ", "コントロール", "操作", "戻る"
    };
    /// <summary>
    /// Same words used as page headings; they only match when the text is not on the left side, so
    /// navigation and heading get separate profiles.
    /// </summary>
    private static readonly HashSet<string> s_settingsPageTitles = new(StringComparer.Ordinal)
    {
        "ゲームプレイ", "グラフィック", "グラフィックス", "音声", "オーディオ", "コントロール", "操作"
    };
    /// <summary>
    /// Control-table section headings; NormalizeTranslatedMarkup also drops all their markup and
    /// returns them as plain text.
    /// </summary>
    private static readonly HashSet<string> s_controlSectionTitles = new(StringComparer.Ordinal)
    {
        "移動", "掴み動作", "その他", "プレイヤー表情"
    };
    /// <summary>
    /// Key-binding row labels, which share the 10pt auto-sized profile with the settings rows.
    /// </summary>
    private static readonly HashSet<string> s_controlRows = new(StringComparer.Ordinal)
    {
        "前", "前進", "左", "後", "後退", "右", "右移動", "ジャンプ", "しゃがむ", "スプリント", "転がる", "掴み",
        "回転", "押す", "引く", "引っぱる", "インベントリ１", "インベントリ２", "インベントリ３", "マップ", "インタラクト",
        "チャット", "次の観戦", "前の観戦", "プッシュトゥトーク", "表情 - 目を閉じる", "表情 - 怪しむ", "表情 - 悲しみ",
        "表情 - 怒り", "表情 - クレイジー", "表情 - 幸せ"
    };

    /// <summary>
    /// Runs once: it loads the bundle, builds the TMP font, changes its line height and material,
    /// and then applies the font to every TMP text in the scene.
    /// </summary>
    internal static void Initialize()
    {
        // Returns without setting the flag when the font option is off, so a later call can still
        // load after the option is turned on.
        if (s_initialized || !Plugin.EnableJapaneseFont.Value) return;
        s_initialized = true;
        // Any failure from here on is caught and logged, so a broken bundle leaves the game on its
        // own fonts and does not throw to the caller.
        try
        {
            using Stream? s = typeof(FontManager).Assembly.GetManifestResourceStream(FontResourceName)
                ?? throw new InvalidDataException("埋め込みフォントが見つかりません。");
            using MemoryStream ms = new(); s.CopyTo(ms);
            // The resource stream is copied to a byte array because LoadFromMemory needs the whole
            // bundle in memory.
            AssetBundle? bundle = AssetBundle.LoadFromMemory(ms.ToArray());
            // Unity objects convert to false when they are null or destroyed, so this catches a
            // failed load as well as a missing one.
            if (!bundle) throw new InvalidDataException("フォントバンドルを読み込めませんでした。");
            try
            {
                Font? font = bundle.LoadAsset<Font>("assets/cp_revenge.ttf");
                if (!font) throw new InvalidDataException("フォントが見つかりません。");
                s_checkpointUnityFont = font;
                // Builds the SDF font at a 90pt sampling size with 9px padding in 1024x1024
                // atlases; dynamic population adds glyphs when they are first drawn, and the last
                // argument allows extra atlases once one fills up.
                s_checkpointFont = TMP_FontAsset.CreateFontAsset(font, 90, 9, UnityEngine.TextCore.LowLevel.GlyphRenderMode.SDFAA,
                    1024, 1024, AtlasPopulationMode.Dynamic, true);
                if (!s_checkpointFont) throw new InvalidDataException("TMPフォントを生成できませんでした。");
                s_checkpointFont.name = "Checkpoint Revenge Dynamic";
                UnityEngine.TextCore.FaceInfo face = s_checkpointFont.faceInfo;
                face.lineHeight *= Plugin.FontLineHeightScale.Value;
                s_checkpointFont.faceInfo = face;
                ConfigureTextMeshProMaterial(s_checkpointFont);
            }
            finally { bundle.Unload(false); }
            // Catches texts that were created before the font was ready; texts created later
            // depend on other callers of ApplyToText or AdjustTranslatedLayout.
            ApplyToAllTextComponents(); Plugin.Log.LogInfo("チェックポイント★リベンジを読み込みました。");
        }
        catch (Exception e) { Plugin.Log.LogError($"フォント初期化に失敗しました: {e}"); }
    }

    /// <summary>
    /// Only text that already holds Japanese is passed on; AdjustTranslatedLayout checks
    /// ShouldProcess again, so a text that is filtered out is never touched.
    /// </summary>
    internal static void ApplyToText(TMP_Text textComponent)
    {
        if (ShouldProcess(textComponent) && ContainsJapanese(textComponent.text)) AdjustTranslatedLayout(textComponent, textComponent.text);
    }

    /// <summary>
    /// Excludes null, player names, and any text whose path, as returned by GetHierarchyPath,
    /// contains "monitor", "truckscreen", or both "truck" and "screen" anywhere in it.
    /// </summary>
    internal static bool ShouldProcess(TMP_Text? textComponent)
    {
        if (textComponent == null) return false;
        if (IsPlayerNameText(textComponent)) return false;
        string hierarchy = GetHierarchyPath(textComponent.transform).ToLowerInvariant();
        // && binds more tightly than ||, so the last test needs both words somewhere in the path
        // and not next to each other.
        return !(hierarchy.Contains("monitor") || hierarchy.Contains("truckscreen") || hierarchy.Contains("truck") && hierarchy.Contains("screen"));
    }

    /// <summary>
    /// Checks whether the component is the exact name field referenced by one of several parent UI
    /// components; any text under SpectateNameUI is excluded whichever field it is.
    /// </summary>
    private static bool IsPlayerNameText(TMP_Text component)
    {
        MenuPlayerListed? playerListed = component.GetComponentInParent<MenuPlayerListed>();
        if (playerListed != null && playerListed.playerName == component) return true;
        WorldSpaceUIPlayerName? worldName = component.GetComponentInParent<WorldSpaceUIPlayerName>();
        if (worldName != null && worldName.text == component) return true;
        LobbyChatUI? lobbyChat = component.GetComponentInParent<LobbyChatUI>();
        if (lobbyChat != null && lobbyChat.spectateName == component) return true;
        if (component.GetComponentInParent<SpectateNameUI>() != null) return true;
        PlayerListDisplay? playerList = component.GetComponentInParent<PlayerListDisplay>();
        if (playerList != null && playerList.playerListText == component) return true;
        MenuPageSaves? saves = component.GetComponentInParent<MenuPageSaves>();
        return saves != null && saves.saveFileInfoRow3 == component;
    }

    /// <summary>
    /// The legacy Text path has no path or player-name filter; only null and non-Japanese text are
    /// skipped.
    /// </summary>
    internal static void ApplyToText(Text textComponent)
    {
        if (textComponent != null && ContainsJapanese(textComponent.text)) AdjustTranslatedLayout(textComponent, textComponent.text);
    }

    /// <summary>
    /// FindObjectsOfType with true also returns inactive objects, so hidden menus are resized
    /// before they are first shown.
    /// </summary>
    internal static void ApplyToAllTextComponents()
    {
        if (s_checkpointFont == null) return;
        TMP_Text[] texts = UnityEngine.Object.FindObjectsOfType<TMP_Text>(true);
        foreach (TMP_Text text in texts)
        {
            if (ShouldProcess(text)) ApplyToText(text);
        }
        Plugin.Log.LogDebug($"{texts.Length}個のTMPテキストを確認しました。");
    }

    /// <summary>
    /// The order of steps matters: snapshot, lobby exclusions, menu-page layout, shop receipt,
    /// restore for non-Japanese text, and finally the general profile.
    /// </summary>
    internal static void AdjustTranslatedLayout(TMP_Text textComponent, string translatedText)
    {
        if (!Plugin.EnableJapaneseFont.Value ||
            s_checkpointFont == null ||
            !ShouldProcess(textComponent))
        {
            return;
        }

        // フォント設定の適用処理
        TMPFontState original = OriginalState(textComponent);
        bool japanese = ContainsJapanese(translatedText);
        // プレイヤー一覧の横座標は ChatManager の個人枠と同期し、フォント適用では変更しない。
        if ((textComponent.name is "RoleR" or "RoleL" or "PlayerCountText")
            && textComponent.GetComponentInParent<LobbyChatUI>() != null)
            return;
        // ロビーチャットの枠と座標はTranslationUIの生成用プロファイルが持つ。フォントだけを上書きすると、再生中の枠表示では古い画像とテキストの幅拡張が同時に表示される。
        if (japanese && textComponent.name == "ChatMessage" && textComponent.GetComponentInParent<LobbyChatUI>() != null)
        {
            textComponent.font = s_checkpointFont;
            return;
        }
        // When a menu-page rule handles the text, its fixed size is final and no profile is
        // applied on top of it.
        if (ApplyMenuLayout(textComponent, translatedText, original, japanese)) return;
        // World-space receipt text on the shop screen; it takes the font when translation is on,
        // the text is Japanese, or the selected locale is ja-JP, even for text without Japanese.
        if (textComponent is TextMeshPro worldText && worldText.transform.parent?.name == "Shop Receipt"
            && (Plugin.EnableTranslation.Value || japanese
                || UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocaleAsync.Result?.Identifier.Code == "ja-JP")
            && textComponent.GetComponentInParent<MapShopScreen>(true) is MapShopScreen mapShopScreen)
        {
            textComponent.font = s_checkpointFont;
            textComponent.enableAutoSizing = false;
            textComponent.textWrappingMode = TextWrappingModes.NoWrap;
            textComponent.overflowMode = TextOverflowModes.Overflow;
            // Follows the screen's own receipt size; for example 14 × 0.8571 gives about 12pt.
            textComponent.fontSize = mapShopScreen.receiptFontSize * 0.8571f;
            textComponent.lineSpacing = 0f;
            return;
        }
        // Text without Japanese gets its snapshot back; in a settings path, text containing any
        // digit is then shrunk to 78% of its original sizes.
        if (!japanese) { original.Restore(textComponent); if (IsSettingsHierarchy(GetHierarchyPath(textComponent.transform)) && ContainsDigit(translatedText)) ApplyOriginalFontScale(textComponent, original, 0.78f); return; }

        // Only Japanese text gets here; every size below comes either from the profile's absolute
        // size or from the snapshot, never from the component's current size.
        LayoutProfile profile = ResolveProfile(textComponent, translatedText);
        textComponent.font = s_checkpointFont;
        textComponent.enableAutoSizing = profile.AutoSizing;
        // With no absolute size, original FontSize 36, FontSizeMax 72, Scale 0.5 and MinimumScale
        // 0.24 give size 18, max 36 and min 17.28; with absolute 10 and MinimumScale 0.72 they
        // give 10, 10 and 7.2.
        float fs = profile.AbsoluteSize > 0f ? profile.AbsoluteSize : original.FontSize * profile.Scale;
        float fsMax = profile.AbsoluteSize > 0f ? profile.AbsoluteSize : original.FontSizeMax * profile.Scale;
        float fsMin = profile.AbsoluteSize > 0f ? profile.AbsoluteSize * profile.MinimumScale : original.FontSizeMax * profile.MinimumScale;
        // Each size is kept at 1 or more, so a profile scale of zero or less cannot give an
        // invalid font size.
        textComponent.fontSize = Math.Max(1f, fs);
        textComponent.fontSizeMax = Math.Max(1f, fsMax);
        textComponent.fontSizeMin = Math.Max(1f, fsMin);
        textComponent.enableWordWrapping = profile.AllowWrapping;
        // Profiles that must stay inside their rectangle cut off overflow with an ellipsis; all
        // others may draw past their bounds.
        textComponent.overflowMode = profile.ConstrainToBounds ? TextOverflowModes.Ellipsis : TextOverflowModes.Overflow;
        // Extra spacing is added to the original spacing and does not pile up, because the
        // snapshot value is used on every call.
        textComponent.lineSpacing = original.LineSpacing + profile.AdditionalLineSpacing;
    }

    /// <summary>
    /// Takes a new snapshot when none exists or when the stored weak reference no longer points to
    /// this same live component, for example after an instance ID is reused.
    /// </summary>
    private static TMPFontState OriginalState(TMP_Text text)
    {
        int key = text.GetInstanceID();
        if (!s_originalTMPStates.TryGetValue(key, out TMPFontState original) || !original.Matches(text))
        {
            original = new(text); s_originalTMPStates[key] = original;
        }
        return original;
    }

    /// <summary>
    /// セーブ行3はゲーム側のPopulateが日本語行を詰めて表示するため、
    /// 翻訳後も元のスロットへ戻して現在位置を基準に座標を調整する。
    /// </summary>
    /// <param name="text">調整対象（保存ページのサマリー行）</param>
    internal static void SizeSavePlayerSummary(TMP_Text? text)
    {
        // !s_checkpointFont uses Unity's bool conversion, so a destroyed font asset also stops the
        // call.
        if (text == null || !Plugin.EnableJapaneseFont.Value || !s_checkpointFont) return;
        TMPFontState original = OriginalState(text);
        // When no menu rule covers the row, it is put back to its snapshot and not passed to the
        // general profile path.
        if (!ApplyMenuLayout(text, text.text, original, ContainsJapanese(text.text))) original.Restore(text);
    }

    /// <summary>
    /// 各ゲーム画面専用の座標に含まれる想定フォント幅を日本語へ応用する。
    /// 専用ルールがない場合はfalseを返し、一般処理へ戻す。
    /// </summary>
    /// <param name="text">日本語へ設定する直前のテキスト</param>
    /// <param name="content">正規化済み日本語文字列</param>
    /// <param name="original">設定前のフォント状態</param>
    /// <param name="japanese">日本語を含む場合はtrue</param>
    private static bool ApplyMenuLayout(TMP_Text text, string content, TMPFontState original, bool japanese)
    {
        // Only screen-space TMP text is handled here; world-space TextMeshPro and empty strings go
        // on to the general path.
        if (text is not TextMeshProUGUI || string.IsNullOrEmpty(content)) return false;
        MenuPage menuPage = text.GetComponentInParent<MenuPage>(true);
        // Needs a MenuPage ancestor, inactive ones included; text without Japanese only goes on
        // when translation is enabled or the locale is ja-JP.
        if (!menuPage || (!japanese && !Plugin.EnableTranslation.Value && UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocaleAsync.Result?.Identifier.Code != "ja-JP")) return false;

        string nodeName = text.name;
        string parentName = text.transform.parent ? text.transform.parent.name : string.Empty;
        // True for a node named "ButtonText" that has a MenuButton ancestor; most of the cases
        // below only resize these.
        bool menuButtonText = nodeName == "ButtonText" && text.GetComponentInParent<MenuButton>(true);
        bool compactStatus = false;
        bool singleLine = false;
        bool noparseStatus = false;
        float size;
        // Each case either sets one point size and flags or returns false so that the general path
        // handles the text.
        switch (menuPage.menuPageIndex)
        {
            case MenuPageIndex.Main:
            case MenuPageIndex.Loading:
                // Button size on these pages depends on the current scene: 16 in the lobby, 22
                // during level generation and 18 otherwise.
                if (!menuButtonText || !japanese) return false; size = UpscalingManager.GetScene() switch
                {
                    UpscalingManager.SceneType.Lobby => 16, // 公開時に参加者数・PINが表示される16pt高さでも収まることを確認済み
                    UpscalingManager.SceneType.LevelGeneration => 22,
                    _ => 18
                }; break;
            case MenuPageIndex.Host:
                // On the host page, buttons and children of "Header" get 15pt even when the text
                // is not Japanese.
                if (!menuButtonText && parentName != "Header") return false; size = 15; break;
            case MenuPageIndex.Settings:
            case MenuPageIndex.SettingsVideo:
            case MenuPageIndex.SettingsAudio:
            case MenuPageIndex.SettingsControls:
            case MenuPageIndex.SettingsGameplay:
            case MenuPageIndex.SettingsLoad:
                // Language selector names get their snapshot back and count as handled, so the
                // general path cannot change their font.
                if (nodeName == "Name" && text.GetComponentInParent<MenuElementLanguage>(true))
                {
                    original.Restore(text); return true; // 言語色が消えないよう保護し、一覧の左右ボタンは舞台のマスク後へ移動する
                }
                // First match wins: a parent named exactly "Header" gives 14, a parent starting
                // with "Header " or a node named "Header" gives 13, and so on down to reset
                // buttons at 15.
                if (parentName == "Header") size = 14;
                else if (parentName.StartsWith("Header ", StringComparison.Ordinal) || nodeName == "Header") size = 13;
                else if (nodeName == "Element Name") { size = 11f; singleLine = true; }
                else if (nodeName.StartsWith("Bar Text", StringComparison.Ordinal)) { size = 9.5f; compactStatus = true; }
                else if (menuButtonText && text.GetComponentInParent<MenuKeybind>(true)) size = 10;
                else if (menuButtonText && text.GetComponentInParent<MenuTwoOptions>(true)) size = 9;
                else if (menuButtonText && parentName.IndexOf("RESET", StringComparison.OrdinalIgnoreCase) >= 0) size = 15;
                else return false;
                break;
            case MenuPageIndex.Lobby:
                // The chat prompt is found by reference on MenuPageLobby, so only that one field
                // gets 11pt.
                if (text == text.GetComponentInParent<MenuPageLobby>(true)?.chatPromptText) size = 11;
                else if (parentName == "Player Joining") size = 10;
                else if (menuButtonText && japanese) size = 15;
                else return false;
                break;
            case MenuPageIndex.Customize:
                // Buttons whose parent name contains "Back" in any case are left to the general
                // path.
                if (!menuButtonText || !japanese || parentName.IndexOf("Back", StringComparison.OrdinalIgnoreCase) >= 0) return false; size = 13; break;
            case MenuPageIndex.ServerList:
                // Server list: headers and grouped buttons get fixed sizes, and the three info
                // rows stay on one line at 11.5pt.
                if (parentName == "Header") size = 21;
                else if (parentName == "Mode Header") size = 15;
                else if (menuButtonText && text.transform.parent.parent?.name == "Menu Element Button Group") size = 15;
                else if (nodeName is "Info Row 1" or "Info Row 2" or "Info Row 3")
                { size = 11.5f; singleLine = true; noparseStatus = nodeName == "Info Row 3" && content.Contains("<noparse>"); }
                else if (nodeName == "Moon Text") size = 9.5f; else return false; break;
            case MenuPageIndex.Cosmetics:
                // Only category buttons under MenuElementButtonCosmeticCategory with Japanese text
                // are resized.
                if (!menuButtonText || !japanese || !text.GetComponentInParent<MenuElementButtonCosmeticCategory>(true)) return false; size = 14; break;
            default: return false;
        }

        // The loaded font is used for Japanese text or text that is all ASCII; other text, for
        // example Latin with accents and no Japanese, keeps its original font.
        text.font = !noparseStatus && (japanese || IsAscii(content)) ? s_checkpointFont : original.Font;
        // Auto-sizing is turned off and min, max and size are set to the same value, so the chosen
        // size is exact.
        text.enableAutoSizing = false;
        text.fontSize = size; text.fontSizeMin = size; text.fontSizeMax = size;
        text.textWrappingMode = singleLine ? TextWrappingModes.NoWrap : TextWrappingModes.Normal;
        // Only the settings bar texts cut off with an ellipsis; every other handled text may
        // overflow.
        text.overflowMode = compactStatus ? TextOverflowModes.Ellipsis : TextOverflowModes.Overflow;
        // Line spacing goes back to the snapshot value, which removes any extra spacing a profile
        // added before.
        text.lineSpacing = original.LineSpacing;
        return true;
    }

    /// <summary>
    /// Returns true for an empty string; any char above 127 makes it false.
    /// </summary>
    private static bool IsAscii(string text)
    {
        foreach (char c in text) if (c > 127) return false;
        return true;
    }

    /// <summary>
    /// Legacy Text version: same snapshot-and-restore pattern as the TMP path, with best fit doing
    /// the sizing in place of profiles.
    /// </summary>
    internal static void AdjustTranslatedLayout(Text textComponent, string translatedText)
    {
        if (!Plugin.EnableJapaneseFont.Value || s_checkpointUnityFont == null || textComponent == null) return;
        int key = textComponent.GetInstanceID();
        if (!s_originalUGUIStates.TryGetValue(key, out UGUIFontState original) || !original.Matches(textComponent))
        {
            original = new(textComponent); s_originalUGUIStates[key] = original;
        }
        if (!ContainsJapanese(translatedText)) { original.Restore(textComponent); return; }

        // For example, original FontSize 30 and MaxSize 40 with scale 0.58 give fontSize
        // round(17.4) = 17, min round(11.2) = 11 and max round(23.2) = 23.
        float scale = ResolveUGUIScale(translatedText);
        textComponent.font = s_checkpointUnityFont;
        textComponent.fontSize = Math.Max(1, (int)Math.Round(original.FontSize * scale));
        textComponent.resizeTextForBestFit = true;
        textComponent.resizeTextMinSize = Math.Max(1, (int)Math.Round(original.MaxSize * 0.28f));
        textComponent.resizeTextMaxSize = Math.Max(1, (int)Math.Round(original.MaxSize * scale));
        // Only text that contains a newline wraps; single-line text may run past its width.
        textComponent.horizontalOverflow = translatedText.Contains('\n') ? HorizontalWrapMode.Wrap : HorizontalWrapMode.Overflow;
    }

    /// <summary>
    /// Checks run in order and the first match wins; they look at the text with tags stripped and
    /// trimmed, the lowercased object path, component references and screen position.
    /// </summary>
    private static LayoutProfile ResolveProfile(TMP_Text component, string text)
    {
        string plain = RemoveSimpleRichText(text).Trim();
        string hierarchy = GetHierarchyPath(component.transform).ToLowerInvariant();
        // The lobby player-count label is matched by its path and its leading text, and gets a
        // fixed 11pt.
        if (hierarchy.Contains("playercountfixedtextlobby") && plain.StartsWith("プレイヤー：", StringComparison.Ordinal))
            return new(1f, 0.72f, false, false, additionalLineSpacing: 0f, constrainToBounds: false, absoluteSize: 11f);
        // Item info, stats, and the two moon attribute texts are found by their reference on a
        // parent component, not by their wording.
        ItemInfoUI? itemInfo = component.GetComponentInParent<ItemInfoUI>();
        if (itemInfo != null && component.transform == itemInfo.transform) return new(1f, 0.72f, false, false, additionalLineSpacing: 0f, constrainToBounds: false, absoluteSize: 15f);
        StatsUI? statsUI = component.GetComponentInParent<StatsUI>();
        if (statsUI != null && component.transform == statsUI.transform) return new(1f, 0.72f, false, false, additionalLineSpacing: 0f, constrainToBounds: false, absoluteSize: 20f);
        MoonAttributeUI? moonAttribute = component.GetComponentInParent<MoonAttributeUI>();
        if (moonAttribute != null && moonAttribute.text == component) return new(1f, 0.45f, false, autoSizing: true, additionalLineSpacing: 0f, constrainToBounds: false, absoluteSize: 10f);
        MenuElementMoonAttribute? moonMenu = component.GetComponentInParent<MenuElementMoonAttribute>();
        if (moonMenu != null && moonMenu.text == component) return new(1f, 0.45f, false, autoSizing: false, additionalLineSpacing: 0f, constrainToBounds: false, absoluteSize: 10f);
        ExtractionPoint? extraction = component.GetComponentInParent<ExtractionPoint>();
        // The extraction tube screen text gets 55% of its original size with auto-sizing off,
        // whatever its content.
        if (extraction != null && extraction.tubeScreenText == component) return new(0.55f, 0.42f, false, false);
        if (plain is "モード: 強" or "モード: 弱") return new(1.0f, 0.78f, false, false, 0f, false, 10f);
        // Status words only shrink this much inside an extraction path; auto-sizing and ellipsis
        // keep them inside the small screen.
        if (IsExtractionHierarchy(hierarchy) && s_extractionStatusLabels.Contains(plain)) return new(0.36f, 0.28f, false, autoSizing: true, constrainToBounds: true);
        // TXTだけで判定すると、ゲームプレイ画面に戻る「戻る」もレジューム領域の200px枠へ縮められる。
        // 左側コンテナの座標と設定文脈を必ず満たし、ホスト・入室画面の中央ボタンは通常サイズのままにする。
        bool settingsHierarchy = IsSettingsHierarchy(hierarchy);
        // Screen position is computed once for the branches below and depends on where the object
        // currently sits in the view.
        bool isLeftSide = IsLeftSideOfScreen(component);
        bool lobbyScene = hierarchy.Contains("lobby");
        bool isLowerHalf = IsLowerHalfOfScreen(component);
        // Navigation labels on the left side get 15pt when the path looks like settings; the label
        // "操作" gets it without that check.
        if (s_settingsNavigationItems.Contains(plain) && isLeftSide && (settingsHierarchy || plain == "操作"))
            return new(1.0f, 0.78f, false, false, 0f, false, 15f);
        // The same words away from the left side and inside settings are page headings and also
        // get 15pt.
        if (s_settingsPageTitles.Contains(plain) && settingsHierarchy && !isLeftSide)
            return new(1.0f, 0.78f, false, false, 0f, false, 15f);
        // The settings label in the lower half outside the lobby gets 18pt; because this check
        // comes first, the 14pt settings-page case only applies in the upper half.
        if (plain == "設定" && !lobbyScene && isLowerHalf)
            return new(1.0f, 0.78f, false, false, 0f, false, 18f);
        if (plain == "設定" && settingsHierarchy && !lobbyScene)
            return new(1.0f, 0.78f, false, false, 0f, false, 14f);
        if (plain == "デフォルト設定にリセット" && settingsHierarchy) return new(1.0f, 0.78f, false, false, 0f, false, 15f);
        if (lobbyScene && plain == "Tを押してチャット") return new(1.0f, 0.72f, false, false, 0f, false, 8f);
        if (plain == "地域") return new(1.0f, 0.72f, false, false, 0f, false, 18f);
        if (plain == "最適な地域を選択する") return new(1.0f, 0.72f, false, false, 0f, false, 11f);
        if (lobbyScene)
        {
            // ロビーのカード表示は枠画像が横解像度に依存するため、翻訳フォント適用時にサイズを
            // テキスト幅へ再調整しない。
            if (plain is "カスタマイズ" or "退室" or "設定" or "招待" or "はじめる")
                return new(1.0f, 0.72f, false, false, 0f, false, 18f);
        }
        // Mission HUD lines are allowed to wrap with 2 extra line spacing;
        // NormalizeTranslatedMarkup strips their size tags so that this 10pt holds.
        if (IsFocusMissionHudText(hierarchy, plain))
            // 回収・支給ミッションの目標は、画面幅に余裕がある行の後にさらに追加される。
            return new(1.0f, 0.78f, allowWrapping: true, autoSizing: false, additionalLineSpacing: 2f, absoluteSize: 10f);

        // Earlier arms win when a string also appears in a later set, so a label that also sits in
        // s_settingsRows, for example, gets its own explicit scale and not the shared 10pt one.
        return plain switch
        {
            "パスワード" => new(1.0f, 0.72f, false, false, 0f, false, absoluteSize: 24f),
            "ロビー" => new(0.46f, 0.23f, false, true, 0f, false, 0f),
            "セーブをロード" => new(0.52f, 0.26f, false, true, 0f, false, 0f),
            "光敏感性発作についての警告" or "光過敏症の警告" =>
                new(0.62f, 0.52f, true, false, 12f, false, 0f),
            "サーバー一覧" => new(1.0f, 0.72f, false, false, 0f, false, 15f),
            _ when plain.StartsWith("このゲームには点滅する光が含まれています。", StringComparison.Ordinal) ||
                plain.StartsWith("＜このゲームには光の点滅表現が含まれています＞", StringComparison.Ordinal) =>
                new(0.65f, 0.54f, true, false, 14f, false, 0f),
            _ when plain.StartsWith("一部の方は、光のパターンや点滅する光", StringComparison.Ordinal) ||
                plain.StartsWith("一部の人は光や点滅や模様に晒されると", StringComparison.Ordinal) =>
                new(0.58f, 0.46f, true, false, 24f, false, 0f),
            "メニュー" => new(0.40f, 0.28f, false, true, 0f, false, 0f),
            _ when s_uniformMenuItems.Contains(plain) => new(1.0f, 0.78f, false, false, 0f, false, 20f), // フレンドに参加・シングルプレイ等の通常メニュー
            _ when plain.StartsWith("総回収額:", StringComparison.Ordinal) || plain.StartsWith("現在の月:", StringComparison.Ordinal)
                => new(0.68f, 0.48f, false, true, 0f, false, 0f),
            "（クリックして名前変更）" => new(0.52f, 0.36f, false, true, 0f, true, 0f),
            "シングルプレイモード" => new(0.44f, 0.30f, false, true, 0f, true, 0f),
            "ウィンドウモード" => new(0.23f, 0.16f, false, true, 0f, true, 0f),
            "モーションブラー" => new(0.24f, 0.16f, false, true, 0f, true, 0f),
            "カメラの滑らかさ" or "カメラスムージング" => new(0.22f, 0.15f, false, true, 0f, true, 0f), // 134ptの設定行へ実寸で収める
            "カメラの動き" or "カメラアニメーション" => new(0.22f, 0.15f, false, true, 0f, true, 0f),
            "アンチエイリアシング" => new(0.22f, 0.15f, false, true, 0f, true, 0f),
            "リッチプレゼンス" => new(0.22f, 0.15f, false, true, 0f, true, 0f),
            "アイテム自動装備" => new(0.22f, 0.15f, false, true, 0f, true, 0f),
            "オン" or "オフ" => new(0.48f, 0.34f, false, true, 0f, true, 0f), // 二択スライダーの34pt行へ入れる
            _ when s_controlSectionTitles.Contains(plain) => new(1.0f, 0.72f, false, false, 0f, false, 14f), // 1920pxコントロール表の32pt見出し帯へ入れる
            _ when s_settingsRows.Contains(plain) || s_controlRows.Contains(plain) => new(1.0f, 0.72f, false, true, 0f, true, 10f), // 1920pxコントロール表の22pt行へ実寸で収める
            _ when IsControlHierarchy(hierarchy) => new(1.0f, 0.58f, false, true, 0f, true, 10f), // 幅454と高さ22のキー行へ収束させる
            "プリセット" => new(0.82f, 0.58f, false, true, 0f, false, 0f),
            "確認" => new(0.95f, 0.66f, false, true, 0f, false, 0f),
            _ when plain.StartsWith("マイク", StringComparison.Ordinal) => new(1.0f, 0.50f, false, true, 0f, true, 9f),
            _ when s_dialogButtons.Contains(plain) => new(0.58f, 0.30f, false, true, 0f, false, 0f),
            _ when s_compactTitles.Contains(plain) => new(0.52f, 0.25f, false, true, 0f, false, 0f),
            _ => ResolveFallbackProfile()
        };

        // Local function using the path, raw text, stripped text and scene flags already worked
        // out above; its checks also run in order.
        LayoutProfile ResolveFallbackProfile()
        {
            bool popup = hierarchy.Contains("popup") || hierarchy.Contains("dialog") || hierarchy.Contains("confirm") || hierarchy.Contains("warning");
            bool password = hierarchy.Contains("password");
            bool save = hierarchy.Contains("save");
            // Password and lobby texts wrap only when the raw text contains a newline.
            if (password) return new LayoutProfile(0.50f, 0.24f, text.Contains('\n'), true, 0f, false, 0f);
            if (lobbyScene) return new LayoutProfile(0.50f, 0.24f, text.Contains('\n'), true, 0f, false, 0f);
            // Save texts wrap when the raw text, markup included, is longer than 18 chars;
            // settings texts use 20.
            if (save) return new LayoutProfile(0.62f, 0.34f, text.Length > 18 || text.Contains('\n'), true, 0f, false, 0f);
            if (settingsHierarchy) return new LayoutProfile(0.24f, 0.14f, text.Length > 20 || text.Contains('\n'), true, 0f, true, 0f);
            if (popup) return new LayoutProfile(0.45f, 0.20f, true, true, 0f, true, 0f);
            // Here the length test uses the stripped text, so tags do not count toward the 18-char
            // limit.
            if (text.Contains('\n') || plain.Length >= 18) return new LayoutProfile(0.46f, 0.20f, true, true, 0f, true, 0f);
            // The last fallback uses the configured font scale with a minimum scale of 0.28.
            return new LayoutProfile(Plugin.FontSizeScale.Value, 0.28f, false, true, 0f, false, 0f);
        }
    }

    /// <summary>
    /// Same order of set lookups as the TMP path, for legacy Text; text shorter than 18 chars on a
    /// single line uses the configured scale, and anything else uses 0.46.
    /// </summary>
    private static float ResolveUGUIScale(string text)
    {
        string plain = RemoveSimpleRichText(text).Trim();
        if (s_dialogButtons.Contains(plain)) return 0.58f;
        if (s_settingsRows.Contains(plain)) return 0.47f;
        if (s_compactTitles.Contains(plain)) return 0.52f;
        if (plain.Length < 18 && !text.Contains('\n')) return Plugin.FontSizeScale.Value;
        return 0.46f;
    }

    /// <summary>
    /// Counts hiragana and katakana (U+3040–30FF), CJK Extension A and unified ideographs
    /// (U+3400–9FFF), compatibility ideographs and half-width katakana; Japanese punctuation and
    /// full-width digits alone return false.
    /// </summary>
    internal static bool ContainsJapanese(string? text)
    {
        if (string.IsNullOrEmpty(text)) return false;
        foreach (char c in text) if (c is >= '\u3040' and <= '\u30ff' or >= '\u3400' and <= '\u9fff' or >= '\uf900' and <= '\ufaff' or >= '\uff66' and <= '\uff9f') return true;
        return false;
    }
    /// <summary>
    /// char.IsDigit accepts any Unicode decimal digit, so full-width digits count as well.
    /// </summary>
    private static bool ContainsDigit(string? text)
    {
        if (string.IsNullOrEmpty(text)) return false;
        foreach (char c in text) if (char.IsDigit(c)) return true;
        return false;
    }
    /// <summary>
    /// Lowercases its input itself, so callers may pass a raw path; any segment containing one of
    /// these words counts.
    /// </summary>
    private static bool IsSettingsHierarchy(string hierarchy)
    {
        string value = hierarchy.ToLowerInvariant();
        return value.Contains("setting") || value.Contains("graphic") || value.Contains("audio") || value.Contains("control") || value.Contains("gameplay");
    }
    /// <summary>
    /// Used only as a late fallback in ResolveProfile, after every exact label match.
    /// </summary>
    private static bool IsControlHierarchy(string hierarchy)
    {
        string value = hierarchy.ToLowerInvariant();
        return value.Contains("control") || value.Contains("keybind") || value.Contains("input");
    }
    private static bool IsExtractionHierarchy(string hierarchy)
    {
        string value = hierarchy.ToLowerInvariant();
        return value.Contains("extraction") || value.Contains("extractpoint") || value.Contains("extractionpoint");
    }
    /// <summary>
    /// テキスト属性だけでは、ロビーのレジューム「戻る」とゲームプレイ設定の
    /// 「戻る」を判別できない。生成済みオブジェクトのスクリーン位置を使い、
    /// 実際に左側UIとして配置されたテキストだけを狭いヘッダーへ入れる。
    /// </summary>
    private static bool IsLeftSideOfScreen(TMP_Text component)
    {
        if (Screen.width <= 0) return false;
        Canvas? canvas = component.GetComponentInParent<Canvas>();
        Camera? eventCamera = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
        Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(eventCamera, component.rectTransform.position);
        return screenPoint.x <= Screen.width * 0.48f;
    }

    /// <summary>
    /// Screen y starts at the bottom, so a pivot at or below half the height counts as the lower
    /// half.
    /// </summary>
    private static bool IsLowerHalfOfScreen(TMP_Text component)
    {
        if (Screen.height <= 0) return false;
        Canvas? canvas = component.GetComponentInParent<Canvas>();
        Camera? eventCamera = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
        Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(eventCamera, component.rectTransform.position);
        return screenPoint.y <= Screen.height * 0.5f;
    }
    /// <summary>
    /// Returns the markup to display; null comes back as null, and each rule is checked in the
    /// order written.
    /// </summary>
    internal static string? NormalizeTranslatedMarkup(TMP_Text component, string? text)
    {
        if (text == null) return null;
        // Save row 1 only: each run of six spaces becomes two, each sprite tag gets a nobr tag in
        // front of it, and one closing nobr is added at the end.
        if (Plugin.EnableJapaneseFont.Value && component.name == "Info Row 1" && ContainsJapanese(text)
            && text.Contains("<sprite name=$$>") && !text.Contains("<nobr>") && component.GetComponentInParent<MenuPageSaves>(true))
        {
            // nobrはハンドル相当の空白が行境界へ落ちる場合だけ効く。複数プレイヤーの領域を本文へ
            // 追加してから行頭を詰めるため、次の人のアイコンへ広い間隔が残らない。
            text = text.Replace("      ", "  ").Replace("<sprite name=$$>", "<nobr><sprite name=$$>") + "</nobr>";
        }
        // 設定メニュー側の項目名だけ前後の改行を落とす。ゲーム側の英語テキストには触れない。
        if (Plugin.EnableJapaneseFont.Value && component.name == "Element Name" && ContainsJapanese(text) && component.GetComponentInParent<MenuSettingElement>(true))
        {
            // Only CR and LF are trimmed, and only at the two ends; spaces and inner newlines are
            // kept.
            text = text.Trim('\r', '\n');
        }
        string hierarchy = GetHierarchyPath(component.transform).ToLowerInvariant();
        string plain = RemoveSimpleRichText(text).Trim();
        // These two labels are given fixed vertical-offset markup whatever markup came in; this
        // does not depend on the font option or on ShouldProcess.
        if (plain == "パスワード")
        {
            return "<voffset=0.65em>パスワード</voffset>";
        }
        if (plain == "サーバー一覧")
        {
            return "<voffset=-0.15em>サーバー一覧</voffset>";
        }
        if (s_controlSectionTitles.Contains(plain))
        {
            return plain;
        }
        // Unless the text is mission HUD text inside a path that ShouldProcess accepts, it comes
        // back with the earlier rewrites only.
        if (!ShouldProcess(component) || !IsFocusMissionHudText(hierarchy, plain))
        {
            return text;
        }
        return RemoveSizeTags(text);
    }

    /// <summary>
    /// A path containing "focustext" is enough; otherwise the text must start with one of the
    /// listed prefixes, using ASCII or full-width "&gt;".
    /// </summary>
    private static bool IsFocusMissionHudText(string hierarchy, string text)
    {
        if (hierarchy.Contains("uifocustext") || hierarchy.Contains("localizedfocustext") || hierarchy.Contains("focustext"))
        {
            return true;
        }
        return text.StartsWith("FOCUS >", StringComparison.OrdinalIgnoreCase) || text.StartsWith("FOCUS＞", StringComparison.OrdinalIgnoreCase)
            || text.StartsWith("目標 >", StringComparison.Ordinal) || text.StartsWith("目標＞", StringComparison.Ordinal)
            || text.StartsWith("ミッション >", StringComparison.Ordinal) || text.StartsWith("ミッション＞", StringComparison.Ordinal)
            || text.StartsWith("注目 >", StringComparison.Ordinal) || text.StartsWith("注目＞", StringComparison.Ordinal);
    }

    /// <summary>
    /// Removes size open and close tags in any letter case by skipping from '&lt;' to the next
    /// '&gt;'; for example "&lt;size=80%&gt;目標&lt;/size&gt;" becomes "目標", and a size tag with no
    /// closing '&gt;' is kept as it is.
    /// </summary>
    private static string RemoveSizeTags(string text)
    {
        StringBuilder builder = new(text.Length);
        for (int index = 0; index < text.Length; index++)
        {
            if (text[index] == '<')
            {
                if (text.AsSpan(index).StartsWith("<size=", StringComparison.OrdinalIgnoreCase) || text.AsSpan(index).StartsWith("</size>", StringComparison.OrdinalIgnoreCase))
                {
                    int close = text.IndexOf('>', index);
                    if (close >= 0)
                    {
                        index = close;
                        continue;
                    }
                }
            }
            builder.Append(text[index]);
        }
        return builder.ToString();
    }

    /// <summary>
    /// Does not set the font, because the caller has already restored it; for example original
    /// 24/36 at 0.78 gives size 18.72, max 28.08 and min 18.25.
    /// </summary>
    private static void ApplyOriginalFontScale(TMP_Text component, TMPFontState original, float scale)
    {
        component.enableAutoSizing = false;
        component.fontSize = Math.Max(1f, original.FontSize * scale);
        component.fontSizeMax = Math.Max(1f, original.FontSizeMax * scale);
        component.fontSizeMin = Math.Max(1f, original.FontSizeMax * scale * 0.65f);
        component.overflowMode = TextOverflowModes.Overflow;
    }

    /// <summary>
    /// Joins at most 12 ancestors above the object, so the path holds up to 13 names separated by
    /// '/', and anything above that is left out.
    /// </summary>
    private static string GetHierarchyPath(Transform? transform)
    {
        if (transform == null) return string.Empty;
        string path = transform.name;
        Transform? parent = transform.parent;
        int depth = 0;
        while (parent != null && depth++ < 12)
        {
            path = parent.name + "/" + path;
            parent = parent.parent;
        }
        return path;
    }

    /// <summary>
    /// When AbsoluteSize is above 0 it replaces scaling, and MinimumScale then multiplies that
    /// absolute size; otherwise Scale multiplies the original size and max, and MinimumScale
    /// multiplies the original max.
    /// </summary>
    private readonly struct LayoutProfile(
        float scale,
        float minimumScale,
        bool allowWrapping,
        bool autoSizing = true,
        float additionalLineSpacing = 0f,
        bool constrainToBounds = false,
        float absoluteSize = 0f)
    {
        internal float Scale { get; } = scale;
        internal float MinimumScale { get; } = minimumScale;
        internal bool AllowWrapping { get; } = allowWrapping;
        internal bool AutoSizing { get; } = autoSizing;
        internal float AdditionalLineSpacing { get; } = additionalLineSpacing;
        internal bool ConstrainToBounds { get; } = constrainToBounds;
        internal float AbsoluteSize { get; } = absoluteSize;
    }

    /// <summary>
    /// Holds every TMP property that the layout code changes, so Restore undoes all of them; the
    /// owner is held weakly so the cache does not keep the wrapper alive.
    /// </summary>
    private readonly struct TMPFontState
    {
        private WeakReference<TMP_Text> Owner { get; }
        internal TMP_FontAsset Font { get; }
        internal float FontSize { get; }
        internal float FontSizeMin { get; }
        internal float FontSizeMax { get; }
        internal bool AutoSizing { get; }
        internal TextWrappingModes WrappingMode { get; }
        internal TextOverflowModes Overflow { get; }
        internal float LineSpacing { get; }
        internal TMPFontState(TMP_Text component)
        {
            Owner = new(component);
            Font = component.font; FontSize = component.fontSize; FontSizeMin = component.fontSizeMin; FontSizeMax = component.fontSizeMax;
            AutoSizing = component.enableAutoSizing; WrappingMode = component.textWrappingMode; Overflow = component.overflowMode; LineSpacing = component.lineSpacing;
        }
        /// <summary>
        /// False when the wrapper has been collected or is a different object, which makes
        /// OriginalState take a new snapshot.
        /// </summary>
        internal bool Matches(TMP_Text component) => Owner.TryGetTarget(out TMP_Text? target) && target == component;
        internal void Restore(TMP_Text component)
        {
            component.font = Font; component.fontSize = FontSize; component.fontSizeMin = FontSizeMin; component.fontSizeMax = FontSizeMax;
            component.enableAutoSizing = AutoSizing; component.textWrappingMode = WrappingMode; component.overflowMode = Overflow; component.lineSpacing = LineSpacing;
        }
    }

    /// <summary>
    /// Legacy Text version of the snapshot, holding font, size, best-fit limits and horizontal
    /// overflow.
    /// </summary>
    private readonly struct UGUIFontState
    {
        private WeakReference<Text> Owner { get; }
        internal Font? Font { get; }
        internal int FontSize { get; }
        internal int MinSize { get; }
        internal int MaxSize { get; }
        internal bool BestFit { get; }
        internal HorizontalWrapMode Overflow { get; }
        internal UGUIFontState(Text component)
        {
            Owner = new(component);
            Font = component.font; FontSize = component.fontSize; MinSize = component.resizeTextMinSize; MaxSize = component.resizeTextMaxSize;
            BestFit = component.resizeTextForBestFit; Overflow = component.horizontalOverflow;
        }
        internal bool Matches(Text component) => Owner.TryGetTarget(out Text? target) && target == component;
        internal void Restore(Text component)
        {
            component.font = Font; component.fontSize = FontSize; component.resizeTextMinSize = MinSize; component.resizeTextMaxSize = MaxSize;
            component.resizeTextForBestFit = BestFit; component.horizontalOverflow = Overflow;
        }
    }

    /// <summary>
    /// Drops everything from '&lt;' to the next '&gt;', so any angle-bracket text is removed, not
    /// only real tags; an unclosed '&lt;' drops the rest of the string, for example "a&lt;b"
    /// becomes "a".
    /// </summary>
    private static string RemoveSimpleRichText(string text)
    {
        StringBuilder builder = new(text.Length);
        bool inTag = false;
        foreach (char c in text)
        {
            if (c == '<') inTag = true;
            else if (c == '>' && inTag) inTag = false;
            else if (!inTag) builder.Append(c);
        }
        return builder.ToString();
    }

    /// <summary>
    /// Puts the distance-field shader on the generated material and turns glow off where the shader
    /// supports it; if the shader cannot be found, the material stays as it was created.
    /// </summary>
    private static void ConfigureTextMeshProMaterial(TMP_FontAsset fontAsset)
    {
        Shader? shader = Shader.Find("TextMeshPro/Distance Field");
        if (shader == null)
        {
            Plugin.Log.LogWarning("TextMeshPro/Distance Fieldシェーダーが見つかりません。");
            return;
        }
        Material material = fontAsset.material;
        material.shader = shader;
        if (material.HasProperty(ShaderUtilities.ID_GlowColor)) material.SetColor(ShaderUtilities.ID_GlowColor, Color.clear);
        if (material.HasProperty(ShaderUtilities.ID_GlowPower)) material.SetFloat(ShaderUtilities.ID_GlowPower, 0f);
    }
}
