// The example host: plays Unity's part for the game. It builds the scenes (Scenes.cs), loads
// scene_loading, then reads one command a line from standard input:
//   wait SECONDS | down X Y | move X Y | up | send OBJECT METHOD | load SCENE | show
// GAME_SEED sets the random seed, so that a session can be repeated.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    private const float FrameTime = 1f / 60f;

    public static void Main()
    {
        if (int.TryParse(Environment.GetEnvironmentVariable("GAME_SEED"), out int seed))
            UnityEngine.Random.InitState(seed);
        Scenes.Register();
        Host.LoadScene("scene_loading");
        Host.Frame(FrameTime);

        Vector2 pointer = Vector2.zero;
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            try
            {
                switch (words[0])
                {
                    case "wait":
                        for (int i = (int)Math.Round(Number(words[1]) / FrameTime); i > 0; i--) Host.Frame(FrameTime);
                        break;
                    case "down":
                    case "move":
                        pointer = new Vector2(Number(words[1]), Number(words[2]));
                        Host.SetPointer(pointer, true);
                        Host.Frame(FrameTime);
                        break;
                    case "up":
                        Host.SetPointer(pointer, false);
                        Host.Frame(FrameTime);
                        break;
                    case "send":
                        Send(words[1], words[2]);
                        break;
                    case "load":
                        Host.LoadScene(words[1]);
                        Host.Frame(FrameTime);
                        break;
                    case "show":
                        Show();
                        break;
                    default:
                        throw new ArgumentException("unknown command");
                }
            }
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException || e is TargetInvocationException)
            {
                Console.WriteLine("error: " + line + ": " + (e.InnerException ?? e).Message);
            }
        }
        // The input has ended, so the application quits; Unity writes PlayerPrefs to disk at quit.
        PlayerPrefs.Save();
    }

    private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    /// <summary>What a button does: calls the public method on the named active object.</summary>
    private static void Send(string objectName, string method)
    {
        GameObject target = Host.ActiveObjects.FirstOrDefault(o => o.name == objectName)
            ?? throw new ArgumentException("no active object " + objectName);
        MonoBehaviour component = target.GetComponents<MonoBehaviour>().FirstOrDefault(c => c.GetType().GetMethod(method, Type.EmptyTypes) != null)
            ?? throw new ArgumentException(objectName + " has no method " + method);
        component.GetType().GetMethod(method, Type.EmptyTypes).Invoke(component, null);
        Host.Frame(FrameTime);
    }

    private static void Show()
    {
        Console.WriteLine("time scale " + Time.timeScale);
        foreach (GameObject o in Host.ActiveObjects)
        {
            Text text = o.GetComponent<Text>();
            if (text != null && text.enabled && !Hidden(o.transform))
                Console.WriteLine("text " + o.name + ": " + text.text);
            string kind = o.tag switch { "Player" => "player", "Fist" => "fist", "Enemy" => "enemy", "Projectile" => "projectile", "Pickup" => "pickup", "Obstacle" => "obstacle", _ => null };
            if (kind != null)
                Console.WriteLine(kind + " " + o.name + " " + o.transform.position);
        }
    }

    /// <summary>Under a canvas group that has faded out.</summary>
    private static bool Hidden(Transform t) => t != null && ((t.GetComponent<CanvasGroup>()?.alpha ?? 1f) <= 0f || Hidden(t.parent));
}
