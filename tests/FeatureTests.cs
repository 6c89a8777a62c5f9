/*
 * Runs the loaded plug-in inside the stub engine. Each test builds objects with GameTest's helpers
 * and drives a stubbed game method or a text setter. It then checks the strings, fonts, sizes and
 * positions that the patches leave behind. The settings are static and shared by every test, so a
 * test that turns one off turns it back on itself.
 */
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace REPOJapaneseTranslation.Tests;

/// <summary>One short test for each thing the plug-in does.</summary>
public class FeatureTests : GameTest
{
    [Fact]
    public void LoaderStartsThePluginWithItsSettingsPatchesAndFont()
    {
        Assert.NotNull(Plugin.Instance);
        // The default is still in force here, since every test that changes a setting restores it.
        Assert.Equal(0.58f, Plugin.FontSizeScale.Value);
        // 27 attributed targets and the three hooks patched by hand.
        Assert.Equal(30, Harmony.GetAllPatchedMethods().Count());
        Assert.Equal(PluginFont, Label("Start Label", "Settings").font!.name);
    }

    [Fact]
    public void GameTablesGetJapaneseUntilTheGameRevertsThem()
    {
        // The entry is fetched after loading and read again after reverting. So the revert writes
        // the English value back into the same entry object rather than replacing it.
        LocalizationManager.LoadLocalizationOverrides(Japanese);
        StringTableEntry entry = LocalizationSettings.StringDatabase.GetTable("HUD", Japanese).GetEntry("HUD_PICK_UP")!;
        Assert.Equal("[E]で拾う", entry.Value);
        LocalizationManager.RevertLocalizationOverrides();
        Assert.Equal("Press [E] to pick up", entry.Value);
    }

    [Fact]
    public void ItemNamesAreTranslatedOnOneLine()
    {
        Item crate = new() { itemName = "Large Crate" };
        // Made inactive so the item can be set before the stub's activation runs Awake, OnEnable
        // and Start; Start calls the patched RefreshLocalizations.
        ItemAttributes attributes = Make<ItemAttributes>("Crate", active: false);
        attributes.item = crate;
        attributes.gameObject.SetActive(true);
        Assert.Equal("大きな 木箱", attributes.cachedItemName);
        Assert.Equal("大きな 木箱", Make<MapShopScreen>("Map Shop").ItemNameGet(crate));
        StatsUI stats = Stats();
        stats.Fetch();
        // Both upgrade names come out translated through the patched GetUpgradeDisplayName: Health
        // becomes 体力 and Stamina becomes スタミナ.
        Assert.Equal("体力\nスタミナ", stats.GetComponent<TextMeshProUGUI>().text);
    }

    [Fact]
    public void StatsNumbersColumnLinesUpWithTheLabels()
    {
        StatsUI stats = Stats();
        stats.Fetch();
        TextMeshProUGUI labels = stats.GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI numbers = stats.transform.Find("StatsNumbers")!.GetComponent<TextMeshProUGUI>();
        Assert.Equal(PluginFont, numbers.font!.name);
        // The numbers column takes the same size as the labels and neither autosizes nor wraps, so
        // each number stays on its label's row.
        Assert.Equal(20f, labels.fontSize);
        Assert.Equal(labels.fontSize, numbers.fontSize);
        Assert.False(numbers.enableAutoSizing || numbers.enableWordWrapping);
    }

    private static StatsUI Stats()
    {
        // Kept inactive until the text, the StatsNumbers child and both upgrades are in place;
        // SetActive(true) then wakes them all at once.
        StatsUI stats = Make<StatsUI>("Stats", active: false);
        stats.gameObject.AddComponent<TextMeshProUGUI>();
        Make<TextMeshProUGUI>("StatsNumbers", stats);
        stats.upgrades["Health"] = 3;
        stats.upgrades["Stamina"] = 2;
        stats.gameObject.SetActive(true);
        return stats;
    }

    [Fact]
    public void ItemInfoExtraInfoAndArenaMessagesAreTranslated()
    {
        ItemInfoUI info = Make<ItemInfoUI>("Item Info");
        TextMeshProUGUI text = info.gameObject.AddComponent<TextMeshProUGUI>();
        info.textRectTransform = text.rectTransform;
        info.ItemInfoText("Press [E] to pick up");
        Assert.Equal("[E]で拾う", info.shownMessage);
        Assert.Equal(15f, text.fontSize);
        info.Update();
        // Update runs twice before the check, so the 6-unit offset is asserted after two frames
        // rather than one.
        info.Update();
        Assert.Equal(6f, info.textRectTransform.localPosition.y);

        ItemInfoExtraUI extra = Make<ItemInfoExtraUI>("Item Info Extra");
        ArenaMessageUI arena = Make<ArenaMessageUI>("Arena Message");
        ArenaMessageWinUI win = Make<ArenaMessageWinUI>("Arena Win");
        extra.ItemInfoText("Health Pack");
        arena.ArenaText("Fight!");
        win.ArenaText("You won!");
        Assert.Equal(new[] { "回復パック", "ファイト！", "勝利！" }, new[] { extra.shownMessage, arena.shownMessage, win.shownMessage });
    }

    [Fact]
    public void MenuButtonLabelIsTranslatedAndThePlaceholderCleared()
    {
        Assert.Equal("設定", Button("Settings").GetComponentInChildren<TMP_Text>().text);
        // The placeholder label BUTTON is cleared to an empty string rather than translated.
        Assert.Equal("", Button("BUTTON").GetComponentInChildren<TMP_Text>().text);
    }

    [Fact]
    public void LobbyButtonsShareARowOnHover()
    {
        MenuPage lobby = Make<MenuPage>("Lobby Page");
        MenuButton invite = Button("Invite", lobby);
        MenuButton customize = Button("Customize", lobby);
        // Invite sits at (300, 100) and Customize at (600, 40). After hovering, Invite keeps x =
        // 300 and takes Customize's y = 40, so the two share a row.
        invite.transform.position = new Vector3(300f, 100f);
        customize.transform.position = new Vector3(600f, 40f);
        invite.RegisterHover();
        Assert.Equal(300f, invite.transform.position.x);
        Assert.Equal(40f, invite.transform.position.y);
    }

    [Fact]
    public void MenuPagesAreTranslatedWhenOpenedAndStarted()
    {
        MenuManager menu = Make<MenuManager>("Menu Manager");
        MenuPage settings = Make<MenuPage>("Settings Page");
        settings.menuPageIndex = MenuPageIndex.SettingsAudio;
        settings.menuHeaderName = "Audio";
        Assert.Same(settings, menu.PageOpen(MenuPageIndex.SettingsAudio));
        Assert.Equal("オーディオ", settings.menuHeaderName);

        // This page is opened by activation rather than by PageOpen, so the translation comes from
        // the page's Start path.
        MenuPage gameplay = Make<MenuPage>("Gameplay Page", active: false);
        gameplay.menuHeaderName = "Gameplay";
        gameplay.gameObject.SetActive(true);
        Assert.Equal("ゲームプレイ", gameplay.menuHeaderName);
    }

    [Fact]
    public void SavePageLabelsSummaryAndHeaderAreFitted()
    {
        MenuPageSaves saves = SavesPage("A very long save file name");
        TMP_Text summary = saves.GetComponentsInChildren<TMP_Text>().Single(t => t.name == "Info Row 1");
        Assert.Equal("総回収額: $12K\n現在の月: 3", summary.text);
        Assert.Equal(11.5f, saves.saveFileInfoRow3!.fontSize);
        Assert.Equal(TextWrappingModes.NoWrap, saves.saveFileInfoRow3.textWrappingMode);
        TextMeshProUGUI header = saves.saveFileHeader!;
        // The header's preferred width plus 8 becomes its new width, and the rename button takes
        // the same width.
        float width = header.GetPreferredValues(header.text).x + 8f;
        Assert.Equal(width, header.rectTransform.rect.width);
        RectTransform rename = saves.saveFileRenameButton!.GetComponent<RectTransform>();
        Assert.Equal(width, rename.rect.width);
        // The left edge stays where it was: the middle moves by half of what was added.
        Assert.Equal((width - 100f) / 2f, rename.anchoredPosition.x);
    }

    [Fact]
    public void PopUpsAreTranslatedTogether()
    {
        MenuManager menu = Make<MenuManager>("Menu Manager");
        menu.PagePopUp("Quit", "Are you sure you want to quit?", "Yes");
        // The header, body and button strings are all translated in a single call.
        Assert.Equal(new[] { "終了", "本当に終了しますか？", "はい" }, new[] { menu.popUpHeaderShown, menu.popUpBodyShown }.Concat(menu.popUpButtonsShown));
        menu.PagePopUpTwoOptions("Leave lobby", "Are you sure you want to quit?", "Yes", "No");
        // Leave lobby stays English, so a pop-up string with no translation passes through
        // unchanged while the others beside it are translated.
        Assert.Equal(new[] { "Leave lobby", "本当に終了しますか？", "はい", "いいえ" }, new[] { menu.popUpHeaderShown, menu.popUpBodyShown }.Concat(menu.popUpButtonsShown));
    }

    [Fact]
    public void SelfDestructSpeechStaysEnglishWithItsBubbles()
    {
        // A Retry line keeps the en-US locale and its English text, and its speech bubble shows it
        // in English.
        string line = ScriptedTTS.GetLine(ScriptedTTS.Group.Retry, "Self destruct sequence initiated", out string localeCode);
        Assert.Equal("en-US", localeCode);
        TTSVoice voice = Make<TTSVoice>("Voice");
        voice.TTSSpeakNow(line, localeCode);
        Assert.Equal("Self destruct sequence initiated", voice.bubble!.text);

        // A Generic line comes back with ja-JP, and its bubble shows the Japanese line.
        string greeting = ScriptedTTS.GetLine(ScriptedTTS.Group.Generic, "Hello there", out localeCode);
        Assert.Equal("ja-JP", localeCode);
        TTSVoice other = Make<TTSVoice>("Other Voice");
        other.TTSSpeakNow(greeting, localeCode);
        Assert.Equal("こんにちは", other.bubble!.text);
    }

    [Fact]
    public void ShopMapJapaneseSegmentsStepOutOfTheMonospaceTag()
    {
        MapShopScreen shop = Make<MapShopScreen>("Map Shop");
        shop.ScrambledAdd("AB");
        shop.ScrambledAdd("手榴弾");
        // The Latin segment is appended as it is. The Japanese segment first closes the monospace
        // tag and then reopens it with a 0.55em width.
        Assert.Equal("AB</mspace>手榴弾<mspace=0.55em>", shop.textBuilder.ToString());
    }

    [Fact]
    public void TextsSetByTheGameAreTranslatedNormalizedAndFitted()
    {
        TextMeshProUGUI text = Label("Menu Text", "Settings");
        Assert.Equal("設定", text.text);
        Assert.Equal(PluginFont, text.font!.name);
        // SetText is translated as well as the text property, and the amount inside the string is
        // kept.
        text.SetText("Total Haul: $5K");
        Assert.Equal("総回収額: $5K", text.text);
        text.text = "Password";
        // Some translations come back wrapped in a voffset tag. An untranslatable string is left
        // as it is, and null becomes empty.
        Assert.Equal("<voffset=0.65em>パスワード</voffset>", text.text);
        text.text = "Right.";
        Assert.Equal("Right.", text.text);
        text.text = null!;
        Assert.Equal("", text.text);
    }

    [Fact]
    public void UGUITextsAreTranslatedAndTextsThatComeAliveRefreshed()
    {
        Text ugui = Make<Text>("UGUI Text");
        ugui.text = "Settings";
        Assert.Equal("設定", ugui.text);
        // A UGUI text gets its own font and size (8), not the plug-in's TMP font.
        Assert.Equal("cp_revenge", ugui.font!.name);
        Assert.Equal(8, ugui.fontSize);

        // Texts set while translation is off stay English. Turning translation back on and then
        // activating them runs the patched OnEnable hooks, which refresh them.
        Plugin.EnableTranslation.Value = false;
        Text sleepingUGUI = Make<Text>("Sleeping UGUI", active: false);
        sleepingUGUI.text = "Back";
        TextMeshProUGUI sleepingTMP = Make<TextMeshProUGUI>("Sleeping TMP", active: false);
        sleepingTMP.text = "Jump";
        Plugin.EnableTranslation.Value = true;
        sleepingUGUI.gameObject.SetActive(true);
        sleepingTMP.gameObject.SetActive(true);
        Assert.Equal("戻る", sleepingUGUI.text);
        Assert.Equal("ジャンプ", sleepingTMP.text);
        Assert.Equal(PluginFont, sleepingTMP.font!.name);
    }

    [Fact]
    public void TruckScreenNicknameAndLockedMessageAreTranslated()
    {
        TruckScreenText screen = Make<TruckScreenText>("Truck Screen Text");
        screen.UpdateTaxmanNickname("Taxman");
        Assert.Equal("税金係", screen.taxmanNickname);
        TuckScreenLocked locked = Make<TuckScreenLocked>("Truck Screen Locked");
        locked.LockChatToggle(true, "Chat is locked");
        Assert.Equal("チャットはロックされています", locked.lockedText);
    }

    [Fact]
    public void JapaneseFontComesAndGoesWithJapaneseAndReturnsWhenRunManagerWakes()
    {
        TextMeshProUGUI text = Label("Font Text", "Grenade");
        Assert.Equal(PluginFont, text.font!.name);
        // 36 points at the 0.58 scale gives 20.88. Switching to English drops the font and
        // restores the 36-point size.
        Assert.Equal(36f * 0.58f, text.fontSize, 3);
        text.text = "Hello";
        Assert.Null(text.font);
        Assert.Equal(36f, text.fontSize);

        // A text set while the font was off keeps no font after the setting returns. Only the
        // RunManager waking reapplies it.
        Plugin.EnableJapaneseFont.Value = false;
        text.text = "Grenade";
        Plugin.EnableJapaneseFont.Value = true;
        Assert.Null(text.font);
        Make<RunManager>("Run Manager");
        Assert.Equal(PluginFont, text.font!.name);
    }

    [Fact]
    public void QuitGuardChecksTheHelperBeforeLoadingIt()
    {
        RuntimePlatform platform = Application.platform;
        // Application.platform is static, so it is put back in the finally block whatever the
        // outcome.
        Application.platform = RuntimePlatform.WindowsPlayer;
        try
        {
            WindowsQuitGuard.Register();
            // Quitting on Windows must log the message saying that the guard could not verify its
            // helper DLL.
            Assert.Contains("終了時の保護DLLを確認できませんでした", LoggedWhile(Application.Quit));
        }
        finally { Application.platform = platform; }
    }

    [Fact]
    public void SettingsOffLeaveTextsAndFontsAsTheyAre()
    {
        Plugin.EnableTranslation.Value = false;
        // With translation off, the text keeps its English string.
        Assert.Equal("Settings", Label("Untranslated", "Settings").text);
        Plugin.EnableTranslation.Value = true;
        Plugin.EnableJapaneseFont.Value = false;
        TextMeshProUGUI text = Label("Plain Font", "Settings");
        Assert.Equal("設定", text.text);
        // With only the font off, the text is still translated but gets no font.
        Assert.Null(text.font);
    }
}
