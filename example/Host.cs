// The example host: starts the engine stand-in with the two scenes and carries out one typed
// command at a time (see README.md). Program runs it in real time; tests step it in virtual time.
using System;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class Host
{
    public Host()
    {
        Engine.start(new[] { "Main", "PVP" }, new Action[] { Scenes.main, Scenes.pvp });
    }

    public void step(float dt) { Engine.step(dt); }

    // carries out one command; returns what it prints, or null
    public string command(string line)
    {
        string[] words = line.Trim().Split(' ', 2);
        string arg = words.Length > 1 ? words[1] : string.Empty;
        switch (words[0])
        {
            case "type":
                GameObject.Find("UI").transform.Find("Main/InputField/Text").GetComponent<Text>().text = arg;
                return null;
            case "tap":
                string[] xy = arg.Split(' ');
                Transform c0 = GameObject.Find("Game").transform.Find("C0"), c1 = GameObject.Find("Game").transform.Find("C1");
                float cellX = (c1.position.x - c0.position.x) / InputManager.sizeX, cellY = (c1.position.y - c0.position.y) / InputManager.sizeY;
                Engine.tap(c0.position + new Vector3(cellX * int.Parse(xy[0]), cellY * int.Parse(xy[1]), 0));
                return null;
            case "back":
                Engine.keyUp(KeyCode.Escape);
                return null;
            case "pause":
            case "resume":
                Engine.send("OnApplicationPause", words[0] == "pause");
                return null;
            case "show":
                return show();
        }
        // a button's OnClick: the public METHOD(string) of the active behaviour that has it
        foreach (MonoBehaviour b in Engine.behaviours(true))
        {
            MethodInfo m = b.GetType().GetMethod(words[0], BindingFlags.Instance | BindingFlags.Public, new[] { typeof(string) });
            if (m != null)
            {
                m.Invoke(b, new object[] { arg });
                return null;
            }
        }
        return "unknown command: " + line + "\n";
    }

    // every active object's path, with its text and colours, then the stones on the board
    public string show()
    {
        StringBuilder sb = new StringBuilder();
        foreach (GameObject go in Engine.all())
        {
            if (!go.activeInHierarchy)
                continue;
            sb.Append(path(go.transform));
            Text text = go.GetComponent<Text>();
            Image image = go.GetComponent<Image>();
            if (text != null)
                sb.Append(": " + text.text + (text.color.Equals(Color.white) ? "" : " (" + text.color + ")"));
            if (image != null)
                sb.Append(" [" + image.color + "]");
            sb.Append('\n');
        }
        GameObject game = GameObject.Find("Game"), chess = GameObject.Find("Chess");
        if (game != null && chess != null)
        {
            Transform c0 = game.transform.Find("C0"), c1 = game.transform.Find("C1");
            float cellX = (c1.position.x - c0.position.x) / InputManager.sizeX, cellY = (c1.position.y - c0.position.y) / InputManager.sizeY;
            foreach (Transform stone in chess.transform.Find("Pieces"))
                sb.Append(stone.gameObject.name.Replace("(Clone)", "") + " " + (int)Math.Round((stone.position.x - c0.position.x) / cellX)
                    + "," + (int)Math.Round((stone.position.y - c0.position.y) / cellY) + "\n");
        }
        return sb.ToString();
    }

    static string path(Transform t)
    {
        return t.parent == null ? t.gameObject.name : path(t.parent) + "/" + t.gameObject.name;
    }
}
