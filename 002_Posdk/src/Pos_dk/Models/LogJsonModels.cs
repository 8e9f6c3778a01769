/*
 * Turns JSON text into a tree of named nodes with display strings for showing log content.
 * ParseJson handles the top level and falls back to a single raw node when the text is not valid
 * JSON. CreateNode recurses into objects and arrays, so every nested value becomes a child node.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Pos_dk.Models;

/// <summary>
/// A single node in the log JSON tree.
/// </summary>
public class LogJsonNodeModel
{
    public string Name { get; set; }
    public string DisplayValue { get; set; }
    /// <summary>
    /// Computed from Children on each read; the class raises no change event when children are
    /// added.
    /// </summary>
    public bool HasChildren => Children.Count > 0;
    public ObservableCollection<LogJsonNodeModel> Children { get; } = [];
}

/// <summary>
/// Converts a JSON string into an ObservableCollection of LogJsonNodeModel.
/// </summary>
public static class JsonNodeFactory
{
    public static ObservableCollection<LogJsonNodeModel> ParseJson(string json)
    {
        var roots = new ObservableCollection<LogJsonNodeModel>();

        // Null, empty or whitespace input yields an empty collection rather than an error.
        if (string.IsNullOrWhiteSpace(json))
            return roots;

        JToken token;
        try
        {
            token = JToken.Parse(json);
        }
        catch
        {
            // Any parse failure keeps the input visible as one node named "Raw" instead of
            // throwing.
            roots.Add(new LogJsonNodeModel { Name = "Raw", DisplayValue = json });
            return roots;
        }

        // Top-level objects and arrays are unwrapped so their members become roots. For example,
        // {"a":1,"b":[true]} gives root "a" showing "1" and root "b" showing "Array [1]", which
        // has a child "[0]" showing "True".
        if (token is JObject jObject)
        {
            foreach (JProperty prop in jObject.Properties())
                roots.Add(CreateNode(prop.Name, prop.Value));
        }
        else if (token is JArray jArray)
        {
            for (int i = 0; i < jArray.Count; i++)
                roots.Add(CreateNode($"[{i}]", jArray[i]));
        }
        else
        {
            roots.Add(CreateNode("Value", token));
        }

        return roots;
    }

    private static LogJsonNodeModel CreateNode(string name, JToken token)
    {
        var node = new LogJsonNodeModel { Name = name };

        switch (token.Type)
        {
            case JTokenType.Object:
                var obj = (JObject)token;
                node.DisplayValue = $"Object ({obj.Properties().Count()} properties)";
                foreach (JProperty prop in obj.Properties())
                    node.Children.Add(CreateNode(prop.Name, prop.Value));
                break;

            case JTokenType.Array:
                var arr = (JArray)token;
                node.DisplayValue = $"Array [{arr.Count}]";
                for (int i = 0; i < arr.Count; i++)
                    node.Children.Add(CreateNode($"[{i}]", arr[i]));
                break;

            default:
                // Anything that is not an object or array is cast to JValue. A JSON null has a
                // null Value and is shown as the text "null".
                var val = (JValue)token;
                node.DisplayValue = val.Value?.ToString() ?? "null";
                break;
        }

        return node;
    }
}
