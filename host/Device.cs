/*
 * The device, one line at a time: click PATH [right], type PATH TEXT, drag PATH, key NAME, axis H V,
 * mouse X Y [down|up], screen (what the shown screen holds), quit. PATH as in Player.Find.
 */
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    public static class Device
    {
        /// <summary>The roots whose UI the screen line lists.</summary>
        private static readonly string[] uiRoots = { "GameRoot", "FightMgr", "FightUImgr" };

        public static bool Quit { get; private set; }

        public static string Execute(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return "";
            }
            string rest = line.Trim().Substring(words[0].Length).Trim();
            GameObject go;
            string error;
            switch (words[0])
            {
                case "click":
                    bool right = words.Length > 2 && words[words.Length - 1] == "right";
                    go = Shown(right ? rest.Substring(0, rest.Length - 5).Trim() : rest, out error);
                    if (go != null)
                    {
                        Player.Click(go, right);
                    }
                    return error;
                case "drag":
                    go = Shown(rest, out error);
                    if (go != null)
                    {
                        Player.Drag(go);
                    }
                    return error;
                case "type":
                    go = Shown(words[1], out error);
                    InputField field = go?.GetComponent<InputField>();
                    if (field == null)
                    {
                        return go == null ? error : "no input field at " + words[1];
                    }
                    field.text = rest.Substring(words[1].Length).TrimStart();
                    return "";
                case "key":
                    Input.PressKey(Enum.Parse<KeyCode>(words[1], true));
                    return "";
                case "axis":
                    Input.SetAxis("Horizontal", Number(words[1]));
                    Input.SetAxis("Vertical", Number(words[2]));
                    return "";
                case "mouse":
                    Input.SetMouse(Number(words[1]), Number(words[2]));
                    if (words.Length > 3)
                    {
                        Input.SetMouseButton(0, words[3] == "down");
                    }
                    return "";
                case "screen":
                    StringBuilder listing = new StringBuilder();
                    foreach (string name in uiRoots)
                    {
                        GameObject root = Player.Find(name);
                        if (root != null)
                        {
                            List(root.transform, name, listing);
                        }
                    }
                    return listing.ToString().TrimEnd('\n');
                case "quit":
                    Quit = true;
                    return "";
                default:
                    return "unknown device line: " + line;
            }
        }

        private static GameObject Shown(string path, out string error)
        {
            GameObject go = Player.Find(path);
            error = go == null ? "no object " + path : go.activeInHierarchy ? "" : "not shown: " + path;
            return error == "" ? go : null;
        }

        private static float Number(string word)
        {
            return float.Parse(word, CultureInfo.InvariantCulture);
        }

        /// <summary>One line per text, input field, button or other pointer target shown under t.</summary>
        private static void List(Transform t, string path, StringBuilder listing)
        {
            GameObject go = t.gameObject;
            if (!go.activeInHierarchy)
            {
                return;
            }
            Text text = go.GetComponent<Text>();
            if (text != null)
            {
                listing.Append(path).Append(": ").Append(Quote(text.text)).Append('\n');
            }
            InputField input = go.GetComponent<InputField>();
            if (input != null)
            {
                listing.Append(path).Append(" [input] ").Append(Quote(input.text)).Append('\n');
            }
            Button button = go.GetComponent<Button>();
            if (button != null)
            {
                listing.Append(path).Append(button.interactable ? " [button]\n" : " [button, off]\n");
            }
            else if (go.GetComponent<PEListener>() != null || go.GetComponent<EventTrigger>() != null)
            {
                listing.Append(path).Append(" [click]\n");
            }
            if (go.GetComponent<ItemDragHandler>() != null)
            {
                listing.Append(path).Append(" [drag]\n");
            }
            foreach (Transform child in t)
            {
                List(child, path + "/" + child.gameObject.name, listing);
            }
        }

        private static string Quote(string s)
        {
            return "\"" + (s ?? "").Replace("\n", "\\n") + "\"";
        }
    }
}
