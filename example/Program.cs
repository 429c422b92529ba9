// The start: what BepInEx and the game do to load the plug-in and run it, and nothing of the plug-in's
// own work. It prints the plug-in's log; the settings file goes to BepInEx/config beside this program.
using AdornosMod;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public const string Escena = "island 17 M (Mount Malefic)";
    public const string Raiz = "island 17 M (mount malefic) scenery";

    public static void Main()
    {
        // The game: its item directory, started in the first frame, and the player's camera.
        new GameObject("prefabs directory").AddComponent<PrefabsDirectory>();
        var camara = new GameObject("Main Camera") { tag = "MainCamera" };
        camara.AddComponent<Camera>();

        // BepInEx: the plug-in's object, kept across scenes, with the plug-in on it (Awake runs).
        var cargador = new GameObject("BepInEx_Manager");
        Object.DontDestroyOnLoad(cargador);
        cargador.AddComponent<Plugin>();

        // The island scene with its root; the camera stands on the island.
        SceneManager.LoadScene(Escena, LoadSceneMode.Additive);
        var isla = new GameObject(Raiz);
        camara.transform.position = isla.transform.TransformPoint(new Vector3(-410f, 5f, 283f));

        // About ten seconds of frames.
        for (int i = 0; i < 600; i++) Engine.Frame(1f / 60f);
    }
}
