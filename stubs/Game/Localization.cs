// Stand-in for the game's localization and speech classes: the patched methods do the game's part
// plainly (tables filled from the Default TSVs, lines spoken into a speech bubble).
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

public static class LocalizationManager
{
    /// <summary>Fills the locale's tables from the Default TSVs; a line with no text overrides nothing.</summary>
    public static void LoadLocalizationOverrides(Locale _locale)
    {
        string directory = Path.Combine(Application.streamingAssetsPath, "Localizations", "Default");
        foreach (string path in Directory.GetFiles(directory, "*.tsv").OrderBy(p => p))
        {
            StringTable table = LocalizationSettings.StringDatabase.GetTable(Path.GetFileNameWithoutExtension(path), _locale);
            foreach (string[] cells in File.ReadLines(path).Select(line => line.Split('\t')).Where(cells => cells.Length > 1 && cells[0].Length > 0))
            {
                table.SharedData.AddKey(cells[0]);
                if (cells[1].Length == 0) continue;
                string value = cells[1].Replace("\\n", "\n");
                StringTableEntry? entry = table.GetEntry(cells[0]);
                if (entry == null) table.AddEntry(cells[0], value);
                else entry.Value = value;
            }
        }
    }

    /// <summary>The game drops its own overrides here; the stand-in keeps none to drop.</summary>
    public static void RevertLocalizationOverrides()
    {
    }
}

public class ScriptedTTS : MonoBehaviour
{
    public enum Group { Generic, Retry, RetryCancel, Ending }

    /// <summary>The line of a group, spoken in the selected locale.</summary>
    public static string GetLine(Group group, string english, out string localeCode)
    {
        localeCode = LocalizationSettings.SelectedLocale?.Identifier.Code ?? "en-US";
        return english;
    }
}

public class WorldSpaceUITTS : MonoBehaviour
{
}

public class TTSVoice : MonoBehaviour
{
    public string voiceText = "";
    public TMP_Text? bubble;

    public void TTSSpeakNow(string text, string localeCode)
    {
        voiceText = text;
        VoiceText();
    }

    /// <summary>Shows the spoken words in the voice's speech bubble.</summary>
    private void VoiceText()
    {
        if (bubble == null)
        {
            GameObject bubbleObject = new GameObject("TTS Bubble");
            bubbleObject.AddComponent<WorldSpaceUITTS>();
            bubble = bubbleObject.AddComponent<TextMeshPro>();
        }
        bubble.text = voiceText;
    }
}
