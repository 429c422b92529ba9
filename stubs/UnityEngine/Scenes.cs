// Stand-in for the Unity engine (not Unity's code): named scenes with their root objects. A scene
// asked for with LoadScene becomes the active scene at once, so the objects the host creates next are
// its roots; it counts as loaded, and sceneLoaded fires, in the next frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
    using UnityEngine.Events;

    internal sealed class Escena
    {
        internal readonly string nombre;
        internal bool cargada, valida = true;
        internal Escena(string nombre, bool cargada) { this.nombre = nombre; this.cargada = cargada; }
    }

    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly Escena e;
        internal Scene(Escena e) { this.e = e; }
        public string name { get { return e?.nombre; } }
        public bool isLoaded { get { return e != null && e.valida && e.cargada; } }
        public bool IsValid() { return e != null && e.valida; }

        public GameObject[] GetRootGameObjects()
        {
            Escena esta = e;
            return Engine.objetosJuego.Where(g => !g.destruido && g.escena == esta && g.transform.parent == null).ToArray();
        }
    }

    public static class SceneManager
    {
        static readonly List<Escena> escenas = new List<Escena>();
        static readonly List<(Escena, LoadSceneMode)> cargando = new List<(Escena, LoadSceneMode)>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetSceneByName(string name)
        {
            return new Scene(escenas.FirstOrDefault(s => s.valida && string.Equals(s.nombre, name, System.StringComparison.OrdinalIgnoreCase)));
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (Escena vieja in escenas.Where(s => s.valida).ToList())
                {
                    foreach (GameObject g in new Scene(vieja).GetRootGameObjects()) Object.Destroy(g);
                    vieja.valida = false;
                }
            // In both modes the new scene becomes the active scene at once here, whereas in Unity
            // an Additive load leaves the active scene unchanged.
            Engine.escenaActiva = Crear(sceneName, false);
            cargando.Add((Engine.escenaActiva, mode));
        }

        internal static Escena Crear(string nombre, bool cargada)
        {
            var e = new Escena(nombre, cargada);
            escenas.Add(e);
            return e;
        }

        internal static void TerminarCargas()
        {
            var listas = cargando.ToArray();
            cargando.Clear();
            foreach (var (e, modo) in listas)
            {
                e.cargada = true;
                sceneLoaded?.Invoke(new Scene(e), modo);
            }
        }

        internal static void Reiniciar()
        {
            foreach (Escena e in escenas) e.valida = false;
            escenas.Clear();
            sceneLoaded = null;
            cargando.Clear();
        }
    }
}
