// The start: does the mod loader's part and the game's, and no more. The loader creates the
// plug-in; the game selects ja-JP, loads its localization and shows each line read from standard
// input on a menu text. What is shown is printed: text, font and size.
using REPOJapaneseTranslation;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

new GameObject("BepInEx_Manager").AddComponent<Plugin>();

Locale japanese = Locale.CreateLocale("ja-JP");
LocalizationSettings.SelectedLocale = japanese;
LocalizationManager.LoadLocalizationOverrides(japanese);

GameObject canvas = new("Menu Canvas");
canvas.AddComponent<Canvas>();
TextMeshProUGUI text = new GameObject("Menu Text").AddComponent<TextMeshProUGUI>();
text.transform.parent = canvas.transform;

while (Console.ReadLine() is { } line)
{
    text.text = line;
    Console.WriteLine($"{text.text}\t{(text.font != null ? text.font.name : "(default font)")}\t{text.fontSize}");
}
