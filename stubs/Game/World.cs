// Stand-in for the game's items, shop, stats, messages, truck screen and world UI. The patched
// methods do the game's part plainly.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;

/// <summary>
/// Keeps what the game would show in public fields instead of drawing it. StatsUI.Fetch writes
/// upgrade names and levels on two texts, one per line, which line up because a Dictionary's Keys
/// and Values enumerate in the same order. ItemAttributes caches its item's name on Start,
/// MapShopScreen appends segments to a builder, and GetScene returns whatever was last assigned to
/// the static scene.
/// </summary>
public class Item : ScriptableObject { public string itemName = ""; }

public class ItemAttributes : MonoBehaviour
{
    public Item? item;
    public string cachedItemName = "";

    private void Start() => RefreshLocalizations();

    private void RefreshLocalizations() => cachedItemName = item?.itemName ?? "";
}

public class StatsUI : MonoBehaviour
{
    public Dictionary<string, int> upgrades = new Dictionary<string, int>();

    private string GetUpgradeDisplayName(string upgrade) => upgrade;

    /// <summary>Writes the upgrade names on its text and their levels on the StatsNumbers child.</summary>
    public void Fetch()
    {
        GetComponent<TextMeshProUGUI>().text = string.Join("\n", upgrades.Keys.Select(GetUpgradeDisplayName));
        transform.Find("StatsNumbers").GetComponent<TextMeshProUGUI>().text = string.Join("\n", upgrades.Values);
    }
}

public class ItemInfoUI : MonoBehaviour
{
    public RectTransform? textRectTransform;
    public string shownMessage = "";

    public void ItemInfoText(string message) => GetComponent<TMP_Text>().text = shownMessage = message;

    public void Update()
    {
    }
}

public class ItemInfoExtraUI : MonoBehaviour
{
    public string shownMessage = "";

    public void ItemInfoText(string message) => shownMessage = message;
}

public class ArenaMessageUI : MonoBehaviour
{
    public string shownMessage = "";

    public void ArenaText(string message) => shownMessage = message;
}

public class ArenaMessageWinUI : MonoBehaviour
{
    public string shownMessage = "";

    public void ArenaText(string message) => shownMessage = message;
}

public class MapShopScreen : MonoBehaviour
{
    public float receiptFontSize = 14f;
    public StringBuilder textBuilder = new StringBuilder();

    public string ItemNameGet(Item item) => item.itemName;

    public void ScrambledAdd(string _segment) => textBuilder.Append(_segment);
}

public class RunManager : MonoBehaviour
{
    private void Awake()
    {
    }
}

public class TruckScreenText : MonoBehaviour
{
    public string taxmanNickname = "";

    public void UpdateTaxmanNickname(string newName) => taxmanNickname = newName;
}

public class TuckScreenLocked : MonoBehaviour
{
    public string lockedText = "";

    public void LockChatToggle(bool _lock, string _lockedText) => lockedText = _lock ? _lockedText : "";
}

public static class UpscalingManager
{
    public enum SceneType { Other, Lobby, LevelGeneration }

    public static SceneType scene;

    public static SceneType GetScene() => scene;
}

public class ExtractionPoint : MonoBehaviour { public TMP_Text? tubeScreenText; }
public class WorldSpaceUIPlayerName : MonoBehaviour { public TMP_Text? text; }
public class LobbyChatUI : MonoBehaviour { public TMP_Text? spectateName; }
public class SpectateNameUI : MonoBehaviour { }
public class PlayerListDisplay : MonoBehaviour { public TMP_Text? playerListText; }
public class MoonAttributeUI : MonoBehaviour { public TMP_Text? text; }
