/*
 * Shared base for the tests: a static constructor adds the Plugin component once and selects
 * ja-JP, and each instance constructor turns both config values back on so one test's change
 * cannot reach the next. Helpers build objects that the plug-in's hooks see as they would in the
 * game, and LoggedWhile captures standard error. Test parallelization is disabled because the
 * plug-in, locale and config are process-wide state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace REPOJapaneseTranslation.Tests;

/// <summary>
/// The plug-in is loaded once, as the loader loads it, with ja-JP selected; each test starts with
/// both settings on and drives the game's stand-ins.
/// </summary>
public abstract class GameTest
{
    /// <summary>
    /// Font name that plug-in text is expected to carry once the Japanese font is applied.
    /// </summary>
    protected const string PluginFont = "Checkpoint Revenge Dynamic";
    protected static readonly Locale Japanese = Locale.CreateLocale("ja-JP");

    /// <summary>
    /// Runs once, before the first test; the Plugin is added before the locale is selected.
    /// </summary>
    static GameTest()
    {
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        LocalizationSettings.SelectedLocale = Japanese;
    }

    protected GameTest()
    {
        Plugin.EnableTranslation.Value = true;
        Plugin.EnableJapaneseFont.Value = true;
    }

    /// <summary>A component on a new object under the parent; an inactive one wakes on SetActive.</summary>
    protected static T Make<T>(string name, Component? parent = null, bool active = true) where T : Component, new()
    {
        GameObject gameObject = new(name);
        // Starting inactive delays Awake and OnEnable until parent and component are in place;
        // with active false they wait for a later SetActive(true).
        gameObject.SetActive(false);
        gameObject.transform.parent = parent?.transform;
        T component = gameObject.AddComponent<T>();
        gameObject.SetActive(active);
        return component;
    }

    protected static Transform Node(string name, Component? parent = null)
    {
        Transform node = new GameObject(name).transform;
        node.parent = parent?.transform;
        return node;
    }

    protected static TextMeshProUGUI Label(string name, string text, Component? parent = null)
    {
        TextMeshProUGUI label = Make<TextMeshProUGUI>(name, parent);
        label.text = text;
        return label;
    }

    protected static MenuButton Button(string label, Component? parent = null)
    {
        // Kept inactive so the ButtonText child and buttonTextString exist before the button
        // wakes.
        MenuButton button = Make<MenuButton>(label + " Button", parent, active: false);
        Make<TextMeshProUGUI>("ButtonText", button);
        button.buttonTextString = label;
        button.gameObject.SetActive(true);
        return button;
    }

    protected static MenuPageSaves SavesPage(string saveName)
    {
        // The page wakes only after its index, fields and rows are set; row 3 is then filled and
        // the save selected on an active page.
        MenuPage page = Make<MenuPage>("Saves Page", active: false);
        page.menuPageIndex = MenuPageIndex.ServerList;
        MenuPageSaves saves = page.gameObject.AddComponent<MenuPageSaves>();
        saves.saveFileHeader = Label("Save Header", "", page);
        Label("Info Row 1", "Total Haul: $12K\nCurrent Moon: 3", page);
        saves.saveFileInfoRow3 = Make<TextMeshProUGUI>("Info Row 3", page);
        saves.saveFileRenameButton = Node("Rename", page).gameObject;
        page.gameObject.SetActive(true);
        saves.saveFileInfoRow3.text = "Alice, Bob";
        saves.SaveFileSelected(saveName);
        return saves;
    }

    protected static string LoggedWhile(Action action)
    {
        // Restored in finally so a throwing action cannot leave later tests writing into the
        // captured log.
        TextWriter previous = Console.Error;
        StringWriter log = new();
        Console.SetError(log);
        try { action(); }
        finally { Console.SetError(previous); }
        return log.ToString();
    }
}
