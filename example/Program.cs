// Plays the engine's part for the face editor scripts: builds their scene in code, imports the art,
// calls each script's Start once and its Update every frame from the mouse lines on standard input,
// and writes the textures it would show to screen.png and face.png.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class Example
{
    public readonly GameObject computer = new GameObject("computer");
    public readonly GameObject player = new GameObject("player");
    public readonly faceComputer screen;
    public readonly faceScript face;

    public Example()
    {
        Physics.colliders.Clear();

        player.AddComponent<Renderer>();
        player.AddComponent<Animation>();
        player.AddComponent<Collider>().screenRect = new Rect(128, 0, 128, 128);
        face = player.AddComponent<faceScript>();
        string[] names = { "head", "eyes", "nose", "mouth", "hair" };
        face.segmentData = names.Select((name, i) => new segmentDataObject
        {
            segmentName = name,
            offsetRange = i == 0 ? 0 : 2,
            segmentTextures = Enumerable.Range(0, 3).Select(n => Art(name + n, 32, 32)).ToArray()
        }).ToArray();
        face.segments = new int[names.Length];
        face.segmentOffsets = new int[names.Length];

        computer.AddComponent<Renderer>();
        computer.AddComponent<Collider>().screenRect = new Rect(0, 0, 128, 128);
        screen = computer.AddComponent<faceComputer>();
        screen.faceObject = player;
        screen.playerCamera = new GameObject("camera").AddComponent<Camera>();
        screen.font = Art("font", 156, 8);
        screen.progressBarTexture = Art("progressBar", 64, 8);
        screen.buttonTextures = Art("buttons", 64, 16);
        screen.screenOverlayTexture = Art("screenOverlay", 128, 128);

        Call(face, "Start");
        Call(screen, "Start");
    }

    public Texture2D screenTexture => (Texture2D)computer.renderer.material.mainTexture;

    // Imports Assets/<name>.png as the engine would, else a blank placeholder of the art's size.
    static Texture2D Art(string name, int width, int height)
    {
        string path = Path.Combine(Application.dataPath, name + ".png");
        return File.Exists(path) ? new WWW("file://" + path).texture : new Texture2D(width, height, TextureFormat.ARGB32, false);
    }

    // One frame: "X Y", then optionally "down", "up" and "scroll N".
    public void Frame(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        int scroll = Array.IndexOf(words, "scroll");
        Input.SetFrame(new Vector3(float.Parse(words[0]), float.Parse(words[1]), 0), words.Contains("down"),
            words.Contains("up"), scroll < 0 ? 0 : float.Parse(words[scroll + 1]));
        Call(face, "Update");
        Call(screen, "Update");
    }

    // The engine calls Start and Update by name; the scripts keep them private.
    static void Call(object script, string method) =>
        script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(script, null);

    static void Main()
    {
        Example example = new Example();
        for (string line; (line = Console.ReadLine()) != null;) example.Frame(line);
        File.WriteAllBytes("screen.png", example.screenTexture.EncodeToPNG());
        File.WriteAllBytes("face.png", example.face.mainTexture.EncodeToPNG());
        Console.WriteLine("player rotation: " + example.player.transform.eulerAngles.y);
    }
}
