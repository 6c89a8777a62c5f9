/*
 * Tests the plug-in's finer rules through components built with the GameTest helpers. The rules
 * covered are: which string-table entries it writes and reverts, which texts it leaves
 * untranslated, the markup it strips or adds, the font size and wrapping it picks by page, parent
 * or content, and how it behaves when a component throws or the quit helper does not match. Each
 * test builds objects, then sets text or calls a game method. It then reads back the text, size or
 * captured log.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace REPOJapaneseTranslation.Tests;

/// <summary>The rules, branches and error paths that those features rest on.</summary>
public class RuleTests : GameTest
{
    /// <summary>
    /// GetEntry gives null when the key is absent, which the revert check relies on.
    /// </summary>
    private static StringTableEntry? Entry(string table, string key) =>
        LocalizationSettings.StringDatabase.GetTable(table, Japanese).GetEntry(key);

    [Fact]
    public void TablesPreferTheLookupAndUndoOnlyWhatThePluginWrote()
    {
        // After loading, Menu and Subtitles entries read Japanese, the TTS entry stays English,
        // and MENU_REGION exists only because the load added it.
        LocalizationManager.LoadLocalizationOverrides(Japanese);
        Assert.Equal("設定", Entry("Menu", "MENU_SETTINGS")!.Value);
        Assert.Equal("そうだな。", Entry("Subtitles", "SUBTITLE_RIGHT")!.Value);
        Assert.Equal("Self destruct sequence initiated", Entry("TTS", "SELF_DESTRUCT.1")!.Value);
        Assert.Equal("地域", Entry("Menu", "MENU_REGION")!.Value);
        // Written by the test rather than the plug-in, so the revert must keep it while removing
        // the added MENU_REGION.
        Entry("Subtitles", "SUBTITLE_TRUCK_READY")!.Value = "The truck is ready!";
        LocalizationManager.RevertLocalizationOverrides();
        Assert.Null(Entry("Menu", "MENU_REGION"));
        Assert.Equal("The truck is ready!", Entry("Subtitles", "SUBTITLE_TRUCK_READY")!.Value);
    }

    [Fact]
    public void TextWithoutAnEntryOrOutsideItsPlacesStaysAsItIs()
    {
        // Unknown text passes through, while the player count is matched as a pattern with its
        // numbers kept.
        Assert.Equal("Hello", Label("No Entry", "Hello").text);
        Assert.Equal("プレイヤー：3/4", Label("Player Count", "Players: 3/4").text);
        // The same kinds of text stay English in the taxman nickname and on a pop-up button.
        TruckScreenText screen = Make<TruckScreenText>("Truck Screen Text");
        screen.UpdateTaxmanNickname("Total Haul: $5K");
        Assert.Equal("Total Haul: $5K", screen.taxmanNickname);
        MenuManager menu = Make<MenuManager>("Menu Manager");
        menu.PagePopUp("Connection lost", "The host left", "Yes");
        Assert.Equal("Yes", menu.popUpButtonsShown.Single());
    }

    [Fact]
    public void PlayerNamesAndTruckOrMonitorScreensAreLeftAlone()
    {
        // Player names, labels under Truck/Screen or Monitor, and the save summary row keep
        // "Settings", which elsewhere becomes 設定.
        MenuPlayerListed player = Make<MenuPlayerListed>("Player");
        player.playerName = Make<TextMeshProUGUI>("Name", player);
        player.playerName.text = "Settings";
        Assert.Equal("Settings", player.playerName.text);
        Assert.Equal("Settings", Label("Label", "Settings", Node("Screen", Node("Truck"))).text);
        Assert.Equal("Settings", Label("Label", "Settings", Node("Monitor")).text);
        // Row 3 is written after the save was selected, so this checks a later write.
        TMP_Text summary = SavesPage("Save").saveFileInfoRow3!;
        summary.text = "Settings";
        Assert.Equal("Settings", summary.text);
    }

    [Fact]
    public void MarkupIsNormalizedForTitlesAndTheFocusHud()
    {
        // Titles gain a voffset wrapper; a size tag is stripped only under a UIFocusText parent.
        Assert.Equal("<voffset=-0.15em>サーバー一覧</voffset>", Label("Title", "Server List").text);
        Assert.Equal("回収ポイントへ", Label("Goal", "<size=12>回収ポイントへ</size>", Node("UIFocusText")).text);
        Assert.Equal("<size=12>回収ポイントへ</size>", Label("Goal", "<size=12>回収ポイントへ</size>").text);
    }

    /// <summary>
    /// Active page with the given index and a label under a named child, so rules keyed on page
    /// index and parent name both apply.
    /// </summary>
    private static TextMeshProUGUI TextOn(MenuPageIndex index, string parent, string name, string text)
    {
        MenuPage page = Make<MenuPage>(index + " Page");
        page.menuPageIndex = index;
        return Label(name, text, Node(parent, page));
    }

    /// <summary>
    /// The cosmetic flag puts the category component on the page itself, selecting the size-14
    /// case.
    /// </summary>
    private static TMP_Text ButtonOn(MenuPageIndex index, string label, bool cosmetic = false)
    {
        MenuPage page = Make<MenuPage>(index + " Page");
        page.menuPageIndex = index;
        if (cosmetic) page.gameObject.AddComponent<MenuElementButtonCosmeticCategory>();
        return Button(label, page).GetComponentInChildren<TMP_Text>();
    }

    [Fact]
    public void MenuTextsTakeTheSizeThatTheirPageGives()
    {
        // Settings is 18 on Main, 13 on Customize and 14 on a cosmetic page; titles are 15 on Host
        // and 21 on ServerList; element names are 11 with no wrap.
        Assert.Equal(18f, ButtonOn(MenuPageIndex.Main, "Settings").fontSize);
        Assert.Equal(13f, ButtonOn(MenuPageIndex.Customize, "Settings").fontSize);
        Assert.Equal(14f, ButtonOn(MenuPageIndex.Cosmetics, "Settings", cosmetic: true).fontSize);
        Assert.Equal(15f, TextOn(MenuPageIndex.Host, "Header", "Title", "Host Game").fontSize);
        Assert.Equal(21f, TextOn(MenuPageIndex.ServerList, "Header", "Title", "Server List").fontSize);
        TMP_Text element = TextOn(MenuPageIndex.SettingsGameplay, "Row", "Element Name", "Jump");
        Assert.Equal(11f, element.fontSize);
        Assert.Equal(TextWrappingModes.NoWrap, element.textWrappingMode);
        // MenuPage is added while the lobby is inactive so its index is set before either
        // component wakes.
        MenuPageLobby lobby = Make<MenuPageLobby>("Lobby", active: false);
        lobby.gameObject.AddComponent<MenuPage>().menuPageIndex = MenuPageIndex.Lobby;
        lobby.gameObject.SetActive(true);
        lobby.chatPromptText = Make<TextMeshProUGUI>("Prompt", lobby);
        lobby.chatPromptText.text = "Press T to chat";
        Assert.Equal(11f, lobby.chatPromptText.fontSize);
    }

    [Fact]
    public void ShopReceiptTakesTheScreensSizeEvenInEnglish()
    {
        // English text still takes the plug-in font, 14 × 0.8571 ≈ 12.00 and no wrap, because it
        // sits under Shop Receipt in a MapShopScreen.
        MapShopScreen shop = Make<MapShopScreen>("Map Shop");
        TextMeshPro line = Make<TextMeshPro>("Receipt Line", Node("Shop Receipt", shop));
        line.text = "Grenade $5";
        Assert.Equal(PluginFont, line.font!.name);
        Assert.Equal(14f * 0.8571f, line.fontSize, 3);
        Assert.Equal(TextWrappingModes.NoWrap, line.textWrappingMode);
    }

    [Theory]
    [InlineData("Confirm Popup", 0.45f, true)]
    [InlineData("Settings Panel", 0.24f, false)]
    [InlineData("Save Slot", 0.62f, false)]
    [InlineData("Lobby Panel", 0.50f, false)]
    [InlineData("Panel", 0.58f, false)]
    public void JapaneseTextWithoutARuleTakesTheProfileOfWhereItStands(string parent, float scale, bool wraps)
    {
        // Size is 36 times the parent's scale, e.g. 36 × 0.45 = 16.2 with wrapping under Confirm
        // Popup, 36 × 0.58 = 20.88 without under a plain Panel.
        TextMeshProUGUI text = Label("Text", "テスト", Node(parent));
        Assert.Equal(36f * scale, text.fontSize, 3);
        Assert.Equal(wraps, text.enableWordWrapping);
    }

    [Theory]
    [InlineData("Warning", 21, HorizontalWrapMode.Overflow)]
    [InlineData("オン", 19, HorizontalWrapMode.Overflow)]
    [InlineData("Large Crate", 18, HorizontalWrapMode.Wrap)]
    public void UGUITextsAreSizedByWhatTheySay(string english, int maxSize, HorizontalWrapMode wrap)
    {
        // Content decides the best-fit cap: "Warning" 21 and オン 19 overflow, "Large Crate" is
        // capped at 18 and wraps.
        Text text = Make<Text>("UGUI Text");
        text.text = english;
        Assert.Equal(maxSize, text.resizeTextMaxSize);
        Assert.Equal(wrap, text.horizontalOverflow);
    }

    [Fact]
    public void ASaveNameShorterThanItsRectLeavesTheRect()
    {
        // For the short name Ann the header keeps its 100 width and the rename button stays at x =
        // 0.
        MenuPageSaves saves = SavesPage("Ann");
        Assert.Equal(100f, saves.saveFileHeader!.rectTransform.rect.width);
        Assert.Equal(0f, saves.saveFileRenameButton!.GetComponent<RectTransform>().anchoredPosition.x);
    }

    [Fact]
    public void AMenuButtonWhoseAwakeThrowsLeavesTextTranslationOn()
    {
        // Without a ButtonText child Awake throws; the exception reaches standard error and a
        // later label still translates.
        MenuButton broken = Make<MenuButton>("Broken Button", active: false);
        broken.buttonTextString = "Settings";
        Assert.Contains("NullReferenceException", LoggedWhile(() => broken.gameObject.SetActive(true)));
        Assert.Equal("設定", Label("After", "Settings").text);
    }

    [Fact]
    public void QuitGuardDoesNothingElsewhereAndLoadsNoHelperThatDoesNotMatch()
    {
        RuntimePlatform platform = Application.platform;
        string version = Application.unityVersion;
        // The helper is looked for beside the plug-in assembly; writing other content there lets a
        // matching platform and version reach its mismatch check.
        string helper = Path.Combine(Path.GetDirectoryName(Plugin.Instance.Info.Location)!, "REPOJPQuitGuard.dll");
        try
        {
            // Linux, or Windows with another Unity version, leaves Quit silent; only the real
            // version with a non-matching helper logs the abort message.
            Application.platform = RuntimePlatform.LinuxPlayer;
            WindowsQuitGuard.Register();
            Assert.Empty(LoggedWhile(Application.Quit));
            Application.platform = RuntimePlatform.WindowsPlayer;
            Application.unityVersion = "2022.3.62f1";
            WindowsQuitGuard.Register();
            Assert.Empty(LoggedWhile(Application.Quit));
            Application.unityVersion = version;
            File.WriteAllText(helper, "not the helper");
            WindowsQuitGuard.Register();
            Assert.Contains("一致しないため、読み込みを中止しました", LoggedWhile(Application.Quit));
        }
        finally
        {
            // Restored in finally so later tests see the real platform, version and no helper
            // file.
            Application.platform = platform;
            Application.unityVersion = version;
            File.Delete(helper);
        }
    }
}
