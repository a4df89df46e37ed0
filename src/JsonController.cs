using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The UI texts, read once from texts.json in StreamingAssets.
/// </summary>
public static class JsonController
{
    static Dictionary<string, string> texts;

    /// <summary>
    /// Returns defaultText where the file or the entry is missing.
    /// </summary>
    public static string GetText(TextID id, string defaultText)
    {
        if (texts == null)
        {
            string path = Path.Combine(Application.streamingAssetsPath, "texts.json");
            texts = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
        }
        return texts.TryGetValue(id.ToString(), out string text) ? text : defaultText;
    }
}
