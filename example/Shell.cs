// The Unity player's input and screen for this game: runs frames, takes one command a line and prints
// what is on the screen after it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Shell
{
    public const float FrameTime = 1f / 60;
    /// <summary>Frames keep pace with the clock; tests turn this off to run them at once.</summary>
    public static bool RealTime = true;

    public static void Frames(float seconds)
    {
        for (float t = 0; t < seconds && !EngineHost.QuitRequested; t += FrameTime)
        {
            EngineHost.Frame(FrameTime);
            if (RealTime) Thread.Sleep((int)(FrameTime * 1000));
        }
    }

    /// <summary>Finds the visible object of that name; "name[i]" picks one of several that share it.</summary>
    public static T Find<T>(string spec) where T : Component
    {
        int index = 0, open = spec.IndexOf('[');
        if (open > 0)
        {
            index = int.Parse(spec.Substring(open + 1).TrimEnd(']'));
            spec = spec.Substring(0, open);
        }
        var found = UnityEngine.Object.FindObjectsOfType<T>().Where(c => c.name == spec).ToList();
        if (index >= found.Count) throw new ArgumentException($"no visible {typeof(T).Name} named {spec}" + (open > 0 ? $"[{index}]" : ""));
        return found[index];
    }

    private static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>Runs one command; returns what it has to say, if anything.</summary>
    public static string Run(string line)
    {
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return null;
        try
        {
            PointerEventData Pointer() => new PointerEventData { position = new Vector2(Num(words[1]), Num(words[2])) };
            switch (words[0])
            {
                case "type":
                    var field = Find<TMP_InputField>(words[1]);
                    field.text = words.Length > 2 ? words[2] : "";
                    field.onEndEdit.Invoke(field.text);
                    break;
                case "click":
                    var button = Find<Button>(words[1]);
                    if (!button.interactable) return $"{words[1]} is not interactable";
                    button.onClick.Invoke();
                    break;
                case "down": UnityEngine.Object.FindObjectOfType<EventTrigger>().OnPointerDown(Pointer()); break;
                case "drag": UnityEngine.Object.FindObjectOfType<EventTrigger>().OnDrag(Pointer()); break;
                case "up": UnityEngine.Object.FindObjectOfType<EventTrigger>().OnPointerUp(Pointer()); break;
                case "keys":
                    Input.SetAxis("Horizontal", Num(words[1]));
                    Input.SetAxis("Vertical", Num(words[2]));
                    break;
                case "wait": Frames(Num(words[1])); break;
                case "join": UnityEngine.Object.FindObjectOfType<NetworkManager>().Join(); break;
                case "stop":
                    var net = UnityEngine.Object.FindObjectOfType<NetworkManager>();
                    if (NetworkClient.active) net.StopHost();
                    else net.StopServer();
                    break;
                case "quit": Application.Quit(); break;
                default: return "commands: type FIELD TEXT, click BUTTON, down X Y, drag X Y, up X Y, keys H V, wait SECONDS, join, stop, quit";
            }
        }
        catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is NullReferenceException)
        {
            return e is NullReferenceException ? $"{words[0]}: not in this scene" : e.Message;
        }
        return null;
    }

    /// <summary>Each object with its name, and an index where several share the name, as Find takes it.</summary>
    private static IEnumerable<(T item, string label)> Labelled<T>(T[] items) where T : Component
    {
        var shared = items.GroupBy(i => i.name).Where(g => g.Count() > 1).Select(g => g.Key).ToHashSet();
        var seen = new Dictionary<string, int>();
        foreach (var item in items)
        {
            if (!shared.Contains(item.name)) { yield return (item, item.name); continue; }
            seen.TryGetValue(item.name, out int i);
            seen[item.name] = i + 1;
            yield return (item, $"{item.name}[{i}]");
        }
    }

    /// <summary>The active scene and every visible text, input field, image and button; bodies' screen points and aim lines.</summary>
    public static string Screen()
    {
        var sb = new StringBuilder($"== scene {SceneManager.GetActiveScene().name}\n");
        string Colour(Graphic g) => g.color.r == 1 && g.color.g == 1 && g.color.b == 1 && g.color.a == 1 ? "" : $" ({g.color})";
        foreach (var (t, label) in Labelled(UnityEngine.Object.FindObjectsOfType<TMP_Text>())) sb.Append($"{label}: {t.text}{Colour(t)}\n");
        foreach (var (f, label) in Labelled(UnityEngine.Object.FindObjectsOfType<TMP_InputField>())) sb.Append($"{label}: [{f.text}]\n");
        foreach (var i in UnityEngine.Object.FindObjectsOfType<Image>())
            sb.Append($"{i.name}: fill {i.fillAmount:0.00}, width {i.transform.localScale.x:0.00}{Colour(i)}\n");
        foreach (var b in UnityEngine.Object.FindObjectsOfType<Button>())
            sb.Append($"{b.name}: <button{(b.interactable ? "" : ", disabled")}>\n");
        var cam = Camera.main;
        foreach (var body in UnityEngine.Object.FindObjectsOfType<Rigidbody2D>())
        {
            var p = cam.WorldToScreenPoint(body.transform.position);
            sb.Append($"{body.name} at screen ({p.x:0}, {p.y:0})");
            var line = body.GetComponent<LineRenderer>();
            if (line != null && line.enabled && line.positionCount == 2 && line.widthMultiplier > 0)
            {
                var end = cam.WorldToScreenPoint(body.transform.TransformPoint(line.GetPosition(1)));
                sb.Append($", aim line to ({end.x:0}, {end.y:0})");
            }
            sb.Append('\n');
        }
        foreach (var player in UnityEngine.Object.FindObjectsOfType<Player>())
            sb.Append($"player at {player.transform.position}, colour {player.GetComponent<MeshRenderer>().material.color}; camera at {cam.transform.position}\n");
        return sb.ToString();
    }
}
