// Stand-in for the game's menus: pages, buttons, pop-ups and the saves page. The patched methods do
// the game's part plainly.
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// Records what the menus would show without drawing anything: PageOpen activates the last match
/// FindObjectsOfType returns, inactive pages included, and gives null when no page has that index;
/// each pop-up call overwrites the stored header, body and button texts; MenuButton copies its
/// label into a child text on Awake.
/// </summary>
public enum MenuPageIndex { Main, Loading, Host, Settings, SettingsVideo, SettingsAudio, SettingsControls, SettingsGameplay, SettingsLoad, Lobby, Customize, ServerList, Cosmetics }

public class MenuPage : MonoBehaviour
{
    public string menuHeaderName = "";
    public MenuPageIndex menuPageIndex;

    private void Start()
    {
    }
}

public class MenuManager : MonoBehaviour
{
    public string popUpHeaderShown = "", popUpBodyShown = "";
    public string[] popUpButtonsShown = new string[0];

    /// <summary>Shows the page of that index, the one made last when there are several.</summary>
    public MenuPage? PageOpen(MenuPageIndex menuPageIndex, bool addedPageOnTop = false)
    {
        MenuPage? page = FindObjectsOfType<MenuPage>(true).LastOrDefault(p => p.menuPageIndex == menuPageIndex);
        page?.gameObject.SetActive(true);
        return page;
    }

    public void PagePopUp(string headerText, string bodyText, string buttonText)
    {
        popUpHeaderShown = headerText;
        popUpBodyShown = bodyText;
        popUpButtonsShown = new[] { buttonText };
    }

    public void PagePopUpTwoOptions(string popUpHeader, string popUpText, string option1Text, string option2Text)
    {
        popUpHeaderShown = popUpHeader;
        popUpBodyShown = popUpText;
        popUpButtonsShown = new[] { option1Text, option2Text };
    }
}

public class MenuButton : MonoBehaviour
{
    public string buttonTextString = "BUTTON";
    public RectTransform? rectTransformSelection;

    private void Awake()
    {
        GetComponentInChildren<TextMeshProUGUI>(true).text = buttonTextString;
    }

    public void RegisterHover()
    {
    }
}

public class MenuPageSaves : MonoBehaviour
{
    public TextMeshProUGUI? saveFileHeader;
    public TextMeshProUGUI? saveFileInfoRow3;
    public GameObject? saveFileRenameButton;

    public void SaveFileSelected(string saveFileName)
    {
        if (saveFileHeader != null) saveFileHeader.text = saveFileName;
    }
}

public class MenuPageLobby : MonoBehaviour { public TMP_Text? chatPromptText; }
public class MenuPlayerListed : MonoBehaviour { public TMP_Text? playerName; }
public class MenuSettingElement : MonoBehaviour { }
public class MenuElementLanguage : MonoBehaviour { }
public class MenuKeybind : MonoBehaviour { }
public class MenuTwoOptions : MonoBehaviour { }
public class MenuElementButtonCosmeticCategory : MonoBehaviour { }
public class MenuElementMoonAttribute : MonoBehaviour { public TMP_Text? text; }
