// Test helper: does the host's part for one test, as BepInEx and the game would in a fresh start of the
// game: an empty engine and no patches, the settings folder, the camera, the player's pointer and look
// prompt, the game's item directory and the plug-in's object. It keeps the plug-in's log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AdornosMod;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Juego : IDisposable
{
    public readonly string carpeta;
    readonly StringWriter salida = new StringWriter();
    readonly TextWriter consola = Console.Out;
    public readonly GameObject activos;
    public readonly Camera camara;
    public readonly GoPointer puntero;
    public readonly LookUI mirada;
    public PrefabsDirectory directorio;
    public Plugin plugin;

    // carpeta: the settings folder of an earlier start, to start the game again with its settings;
    // jugador: false leaves the camera, pointer and prompt to the caller.
    public Juego(string carpeta = null, bool jugador = true)
    {
        this.carpeta = carpeta ?? Path.Combine(Path.GetTempPath(), "adornos-" + Guid.NewGuid().ToString("N"));
        Engine.Reset();
        new Harmony("pruebas").UnpatchAll();
        SaveSlots.currentSlot = 0;
        GameState.playing = false;
        GameState.currentlyLoading = false;
        Wind.currentWind = Vector3.zero;
        SaveLoadManager.saved.Clear();
        Paths.ConfigPath = this.carpeta;
        Console.SetOut(salida);
        activos = new GameObject("game assets");
        activos.SetActive(false);
        if (!jugador) return;
        camara = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        puntero = new GameObject("pointer").AddComponent<GoPointer>();
        mirada = new GameObject("look UI").AddComponent<LookUI>();
    }

    public string Log { get { return salida.ToString(); } }

    public string Archivo { get { return ArchivoEn(carpeta); } }

    static string ArchivoEn(string carpeta) { return Path.Combine(carpeta, "com.selvavel.adornosmod.cfg"); }

    // Settings written by hand before the start, as "Section", "Key", "value".
    public void Ajustes(params string[] tripletas)
    {
        Directory.CreateDirectory(carpeta);
        var texto = new List<string>();
        for (int i = 0; i < tripletas.Length; i += 3) texto.Add("[" + tripletas[i] + "]\n" + tripletas[i + 1] + " = " + tripletas[i + 2] + "\n");
        File.AppendAllText(Archivo, string.Join("\n", texto));
    }

    // A game item as the game keeps it: an asset that does not run, with its mesh and box.
    public GameObject Prefab(string nombre, params Type[] componentes)
    {
        var g = new GameObject(nombre);
        g.transform.SetParent(activos.transform, false);
        g.AddComponent<MeshFilter>().sharedMesh = new Mesh();
        g.AddComponent<MeshRenderer>();
        g.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.2f);
        foreach (Type t in componentes) g.AddComponent(t);
        return g;
    }

    // The game's item directory; its Start runs in the next frame.
    public PrefabsDirectory Directorio(int huecos = 0, params (int, GameObject)[] objetos)
    {
        directorio = new GameObject("prefabs directory").AddComponent<PrefabsDirectory>();
        directorio.directory = new GameObject[huecos];
        foreach (var (i, g) in objetos) directorio.directory[i] = g;
        return directorio;
    }

    // What BepInEx does: the plug-in's object, kept across scenes, with the plug-in on it.
    public Plugin Cargar()
    {
        var g = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(g);
        plugin = g.AddComponent<Plugin>();
        return plugin;
    }

    // The usual start: directory, plug-in, and the seconds the plug-in waits before it registers.
    public Plugin Arrancar()
    {
        if (directorio == null) Directorio();
        Cargar();
        Segundos(3.5f);
        return plugin;
    }

    public void Segundos(float s, float paso = 0.1f)
    {
        for (int i = 0; i < Math.Round(s / paso); i++) Engine.Frame(paso);
    }

    public void Pulsar(KeyCode tecla)
    {
        Engine.PressKey(tecla);
        Engine.Frame(0.02f);
    }

    // An island scene with its root object; it counts as loaded in the next frame.
    public GameObject Isla(string escena, string raiz, Vector3 sitio, float giro = 0f)
    {
        SceneManager.LoadScene(escena, LoadSceneMode.Additive);
        var g = new GameObject(raiz);
        g.transform.position = sitio;
        g.transform.rotation = Quaternion.Euler(0f, giro, 0f);
        Engine.Frame(0.02f);
        return g;
    }

    public ConfigEntry<T> Ajuste<T>(string seccion, string clave)
    {
        return (ConfigEntry<T>)plugin.Config[new ConfigDefinition(seccion, clave)];
    }

    public GameObject EnDirectorio(int indice) { return PrefabsDirectory.instance.directory[indice]; }

    // A copy of one of the directory's items in the world, as the game makes it; Start runs in a frame.
    public T Nuevo<T>(int indice, Vector3 sitio, bool vendido = true) where T : ShipItem
    {
        return EnMundo<T>(EnDirectorio(indice), sitio, vendido);
    }

    public T EnMundo<T>(GameObject prefab, Vector3 sitio, bool vendido = true) where T : ShipItem
    {
        GameObject g = UnityEngine.Object.Instantiate(prefab, sitio, Quaternion.identity);
        g.name = prefab.name;
        T item = g.GetComponent<T>();
        item.sold = vendido;
        Engine.Frame(0.02f);
        return item;
    }

    // Changes one value in the settings file, as a player editing it between starts.
    public static void Editar(string carpeta, string seccion, string clave, string valor)
    {
        string texto = File.ReadAllText(ArchivoEn(carpeta));
        int desde = texto.IndexOf("[" + seccion + "]");
        int linea = texto.IndexOf("\n" + clave + " = ", desde);
        int fin = texto.IndexOf('\n', linea + 1);
        File.WriteAllText(ArchivoEn(carpeta), texto.Substring(0, linea + 1) + clave + " = " + valor + texto.Substring(fin));
    }

    public static void Cerca(Vector3 esperado, Vector3 real, float margen = 0.002f)
    {
        Assert.True(Vector3.Distance(esperado, real) < margen, "expected " + esperado.ToString("F4") + ", got " + real.ToString("F4"));
    }

    public static void Cerca(Quaternion esperado, Quaternion real)
    {
        Assert.True(Quaternion.Angle(esperado, real) < 0.2f, "rotations differ by " + Quaternion.Angle(esperado, real) + " degrees");
    }

    public static T[] Vivos<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectsOfType<T>(); }

    public void Dispose() { Console.SetOut(consola); }
}
