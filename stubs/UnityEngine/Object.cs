// Stand-in for the Unity engine (not Unity's code): objects, GameObjects, components and transforms,
// with activation, the script messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy),
// cloning and coroutines. Nothing is rendered and nothing is simulated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type m_Type0;
        public RequireComponent(Type t) { m_Type0 = t; }
    }

    public class Object
    {
        string nombre = "";
        internal bool destruido;

        public Object() { Engine.objetos.Add(this); }

        public virtual string name { get { return nombre; } set { nombre = value; } }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.destruido, bn = ReferenceEquals(b, null) || b.destruido;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        /// <summary>
        /// Destruction here happens at once: OnDisable and OnDestroy run inside this call, and o
        /// compares equal to null as soon as Destroy returns. Unity defers destruction to the end
        /// of the current frame, so there o stays non-null until then.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o == null) return;
            if (o is GameObject g) Engine.Destruir(g);
            else if (o is Component c) Engine.QuitarComponente(c);
            else o.destruido = true;
        }

        public static void DontDestroyOnLoad(Object o)
        {
            GameObject g = o as GameObject ?? (o as Component)?.gameObject;
            // Moves the whole hierarchy of o's root into the kept scene, even when o is a child.
            // Unity accepts only root GameObjects, or components on them, and warns when given a
            // child.
            if (g != null) Engine.PonerEnEscena(g.transform.root.gameObject, Engine.escenaFija);
        }

        // Only meshes are cloned outside GameObjects.
        internal virtual Object Clonar() { throw new NotSupportedException("the stand-in cannot clone a " + GetType().Name); }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Clonar(original, null, false, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Clonar(original, null, true, t => { t.position = position; t.rotation = rotation; });
        }

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            return Clonar(original, parent, instantiateInWorldSpace, null);
        }

        static T Clonar<T>(T original, Transform padre, bool mundo, Action<Transform> pose) where T : Object
        {
            GameObject g = original as GameObject ?? (original as Component)?.gameObject;
            if (g == null) return (T)original.Clonar();
            var mapa = new Dictionary<Object, Object>();
            GameObject copia = Engine.ClonarArbol(g, padre, mundo, mapa);
            copia.name = g.name + "(Clone)";
            pose?.Invoke(copia.transform);
            Engine.Activado(copia, false);
            return (T)mapa[original];
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.Vivos<T>().Where(o => o is GameObject g ? g.activeInHierarchy
                : o is Component c && c.gameObject.activeInHierarchy).ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> componentes = new List<Component>();
        internal bool activo = true;
        internal Escena escena;

        public int layer;
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            escena = Engine.escenaActiva;
            Engine.objetosJuego.Add(this);
            var t = new Transform();
            t.go = this;
            componentes.Add(t);
        }

        public Transform transform { get { return (Transform)componentes[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activo; } }
        public bool activeInHierarchy
        {
            get { return activo && !destruido && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }
        public Scene scene { get { return new Scene(escena); } }

        public void SetActive(bool value)
        {
            if (activo == value) return;
            bool antes = activeInHierarchy;
            activo = value;
            if (antes != activeInHierarchy) Engine.Activado(this, antes);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type tipo)
        {
            foreach (RequireComponent r in tipo.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = Engine.Crear(tipo, this);
            if (c is MonoBehaviour mb && activeInHierarchy) Engine.Despertar(mb);
            return c;
        }

        public T GetComponent<T>() { return componentes.OfType<T>().FirstOrDefault(); }
        public Component GetComponent(Type tipo) { return componentes.FirstOrDefault(c => tipo.IsInstanceOfType(c)); }
        public Component GetComponent(string tipo) { return componentes.FirstOrDefault(c => c.GetType().Name == tipo); }
        public T[] GetComponents<T>() { return componentes.OfType<T>().ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return default(T);
            T propio = GetComponent<T>();
            if (propio != null) return propio;
            foreach (Transform h in transform.hijos)
            {
                T t = h.gameObject.GetComponentInChildren<T>(includeInactive);
                if (t != null) return t;
            }
            return default(T);
        }

        /// <summary>
        /// Returns components on inactive GameObjects as well. Unity's GetComponentInParent skips
        /// those unless it is asked to include inactive ones.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        /// <summary>
        /// Compares the whole name, so a name containing '/' finds only an object named exactly
        /// that. Unity reads such a name as a path down the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Engine.objetosJuego.FirstOrDefault(g => !g.destruido && g.name == name && g.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go.name; } set { go.name = value; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public Component GetComponent(string type) { return go.GetComponent(type); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool habilitado = true;

        public bool enabled
        {
            get { return habilitado; }
            set
            {
                if (habilitado == value) return;
                habilitado = value;
                if (this is MonoBehaviour mb && go.activeInHierarchy && mb.despierto)
                    Engine.Mensaje(mb, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled { get { return habilitado && go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool despierto, empezado;

        /// <summary>
        /// Starts the routine even on an inactive GameObject. It runs up to its first yield now,
        /// and the next Frame drops it because its owner is inactive. Unity refuses to start a
        /// coroutine on an inactive GameObject and logs an error instead.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            Engine.Avanzar(c);
            if (!c.terminada) Engine.rutinas.Add(c);
            return c;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float segundos;
        public WaitForSeconds(float seconds) { segundos = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour dueno;
        internal readonly Stack<IEnumerator> pila = new Stack<IEnumerator>();
        internal bool terminada;
        internal float hasta = float.NegativeInfinity;
        internal int trasFrame = int.MinValue;
        internal Coroutine esperando;

        internal Coroutine(MonoBehaviour dueno, IEnumerator rutina) { this.dueno = dueno; pila.Push(rutina); }
    }

    public class Transform : Component
    {
        [SerializeField] Vector3 lp;
        [SerializeField] Quaternion lr = Quaternion.identity;
        [SerializeField] Vector3 ls = Vector3.one;
        Transform padre;
        internal readonly List<Transform> hijos = new List<Transform>();

        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Quaternion localRotation { get { return lr; } set { lr = value; } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }

        public Transform parent { get { return padre; } set { SetParent(value, true); } }
        public Transform root { get { return padre == null ? this : padre.root; } }
        public int childCount { get { return hijos.Count; } }
        public Transform GetChild(int index) { return hijos[index]; }

        public Vector3 position
        {
            get { return padre == null ? lp : padre.TransformPoint(lp); }
            set { lp = padre == null ? value : padre.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return padre == null ? lr : padre.rotation * lr; }
            set { lr = padre == null ? value : Quaternion.Inverse(padre.rotation) * value; }
        }

        /// <summary>
        /// Multiplies the scales axis by axis and ignores rotation. Unity's lossyScale also
        /// accounts for rotated parents with uneven scale, so the two agree only for uniform scales
        /// or unrotated chains.
        /// </summary>
        public Vector3 lossyScale { get { return padre == null ? ls : Vector3.Scale(padre.lossyScale, ls); } }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = lp + lr * Vector3.Scale(ls, p);
            return padre == null ? local : padre.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 enPadre = padre == null ? p : padre.InverseTransformPoint(p);
            Vector3 q = Quaternion.Inverse(lr) * (enPadre - lp);
            return new Vector3(q.x / ls.x, q.y / ls.y, q.z / ls.z);
        }

        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == padre) return;
            Vector3 pos = position, escala = lossyScale;
            Quaternion rot = rotation;
            bool antes = go.activeInHierarchy;
            padre?.hijos.Remove(this);
            padre = p;
            if (p != null)
            {
                p.hijos.Add(this);
                Engine.PonerEnEscena(go, p.go.escena);
            }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 pe = p == null ? Vector3.one : p.lossyScale;
                ls = new Vector3(escala.x / pe.x, escala.y / pe.y, escala.z / pe.z);
            }
            if (antes != go.activeInHierarchy) Engine.Activado(go, antes);
        }

        // A name, or a path of names split by '/', below this transform.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string parte in n.Split('/'))
            {
                t = t.hijos.FirstOrDefault(h => h.name == parte);
                if (t == null) return null;
            }
            return t;
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.padre) if (t == p) return true;
            return false;
        }

        internal void Desprender() { padre?.hijos.Remove(this); padre = null; }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
    }

    public static class Input
    {
        internal static HashSet<KeyCode> pulsadas = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) { return pulsadas.Contains(key); }
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard output only, with no stack trace. Unity's Debug.Log writes to its
        /// console and log file.
        /// </summary>
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> incorporados = new Dictionary<string, Object>();

        // The stand-in has one built-in kind of resource: fonts, each with its own material.
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            // Any path yields a Font, made on first request and kept afterward. A request for
            // another type T therefore gets null through the as-cast. Unity returns null for a
            // built-in name it does not have.
            Object o;
            if (!incorporados.TryGetValue(path, out o) || o == null)
                incorporados[path] = o = new Font { name = path };
            return o as T;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Engine.Vivos<T>().ToArray(); }
    }

    /// <summary>
    /// Stand-in only: what the engine's player loop does, for the host (the example and the tests).
    /// Frame runs one frame; PressKey makes a key count as pressed in the next frame; Reset destroys
    /// every object and scene, as a fresh start of the game.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<Object> objetos = new List<Object>();
        internal static readonly List<GameObject> objetosJuego = new List<GameObject>();
        internal static readonly List<MonoBehaviour> guiones = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> rutinas = new List<Coroutine>();
        static readonly HashSet<KeyCode> porPulsar = new HashSet<KeyCode>();
        static readonly Dictionary<(Type, string), MethodInfo> metodos = new Dictionary<(Type, string), MethodInfo>();
        internal static Escena escenaActiva, escenaFija;

        static Engine() { Reset(); }

        public static void PressKey(KeyCode key) { porPulsar.Add(key); }

        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.deltaTime = Time.unscaledDeltaTime = deltaTime;
            Time.time += deltaTime;
            Input.pulsadas = new HashSet<KeyCode>(porPulsar);
            porPulsar.Clear();
            SceneManager.TerminarCargas();
            foreach (MonoBehaviour mb in guiones.ToArray())
                if (!mb.empezado && mb.despierto && mb.isActiveAndEnabled && !mb.destruido)
                {
                    mb.empezado = true;
                    Mensaje(mb, "Start");
                }
            Llamar("Update");
            foreach (Coroutine c in rutinas.ToArray())
            {
                if (c.dueno.destruido || !c.dueno.gameObject.activeInHierarchy) { rutinas.Remove(c); continue; }
                bool toca = c.esperando != null ? c.esperando.terminada
                    : Time.frameCount > c.trasFrame && Time.time >= c.hasta;
                if (!toca) continue;
                Avanzar(c);
                if (c.terminada) rutinas.Remove(c);
            }
            Llamar("LateUpdate");
            Input.pulsadas.Clear();
        }

        public static void Reset()
        {
            foreach (GameObject g in objetosJuego.ToArray())
                if (!g.destruido && g.transform.parent == null) Destruir(g);
            foreach (Object o in objetos) o.destruido = true;
            objetos.Clear();
            objetosJuego.Clear();
            guiones.Clear();
            rutinas.Clear();
            porPulsar.Clear();
            Input.pulsadas.Clear();
            Time.time = 0f;
            Time.frameCount = 0;
            SceneManager.Reiniciar();
            escenaFija = new Escena("DontDestroyOnLoad", true);
            escenaActiva = SceneManager.Crear("Main", true);
        }

        static void Llamar(string mensaje)
        {
            foreach (MonoBehaviour mb in guiones.ToArray())
                if (mb.empezado && !mb.destruido && mb.isActiveAndEnabled) Mensaje(mb, mensaje);
        }

        internal static IEnumerable<T> Vivos<T>() where T : Object
        {
            return objetos.OfType<T>().Where(o => !o.destruido).ToList();
        }

        internal static void Mensaje(MonoBehaviour mb, string nombre)
        {
            Type t = mb.GetType();
            MethodInfo m;
            if (!metodos.TryGetValue((t, nombre), out m))
            {
                for (Type b = t; b != null && m == null && b != typeof(MonoBehaviour); b = b.BaseType)
                    m = b.GetMethod(nombre, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                        | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                metodos[(t, nombre)] = m;
            }
            if (m == null) return;
            // The lookup finds only a method without parameters, and the return value is dropped.
            // An IEnumerator Start, or any other message written as an iterator, therefore never
            // runs its body here. Unity runs such a Start as a coroutine.
            try { m.Invoke(mb, null); }
            catch (TargetInvocationException e) { Console.WriteLine("Exception in " + t.Name + "." + nombre + ": " + e.InnerException); }
        }

        internal static Component Crear(Type tipo, GameObject g)
        {
            var c = (Component)Activator.CreateInstance(tipo, true);
            c.go = g;
            g.componentes.Add(c);
            if (c is MonoBehaviour mb) guiones.Add(mb);
            return c;
        }

        internal static void Despertar(MonoBehaviour mb)
        {
            if (!mb.despierto)
            {
                mb.despierto = true;
                Mensaje(mb, "Awake");
            }
            if (mb.enabled && !mb.destruido) Mensaje(mb, "OnEnable");
        }

        // Runs the activation messages below g after its activeInHierarchy changed from antes.
        internal static void Activado(GameObject g, bool antes)
        {
            if (!g.activo && !antes) return;
            bool ahora = g.activeInHierarchy;
            if (ahora == antes) return;
            foreach (Component c in g.componentes.ToArray())
                if (c is MonoBehaviour mb && !mb.destruido)
                {
                    if (ahora) Despertar(mb);
                    else if (mb.despierto && mb.enabled) Mensaje(mb, "OnDisable");
                }
            foreach (Transform h in g.transform.hijos.ToArray()) if (h.go.activo) Activado(h.go, antes);
        }

        internal static void QuitarComponente(Component c)
        {
            // Destroying a Transform is silently ignored here. Unity also refuses it, but logs an
            // error saying to destroy the GameObject instead.
            if (c is Transform) return;
            if (c is MonoBehaviour mb && mb.despierto)
            {
                if (mb.isActiveAndEnabled) Mensaje(mb, "OnDisable");
                Mensaje(mb, "OnDestroy");
            }
            c.go.componentes.Remove(c);
            c.destruido = true;
        }

        internal static void Destruir(GameObject g)
        {
            if (g.activeInHierarchy)
            {
                g.activo = false;
                Activado(g, true);
            }
            Borrar(g);
            g.transform.Desprender();
        }

        static void Borrar(GameObject g)
        {
            foreach (Transform h in g.transform.hijos.ToArray()) Borrar(h.go);
            foreach (Component c in g.componentes)
            {
                if (c is MonoBehaviour mb && mb.despierto) Mensaje(mb, "OnDestroy");
                c.destruido = true;
            }
            g.destruido = true;
        }

        internal static void PonerEnEscena(GameObject g, Escena e)
        {
            g.escena = e;
            foreach (Transform h in g.transform.hijos) PonerEnEscena(h.go, e);
        }

        internal static void Avanzar(Coroutine c)
        {
            c.esperando = null;
            while (c.pila.Count > 0)
            {
                IEnumerator e = c.pila.Peek();
                bool sigue;
                try { sigue = e.MoveNext(); }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception in coroutine of " + c.dueno.GetType().Name + ": " + ex);
                    c.terminada = true;
                    return;
                }
                if (!sigue) { c.pila.Pop(); continue; }
                object y = e.Current;
                if (y is IEnumerator anidada) { c.pila.Push(anidada); continue; }
                c.trasFrame = Time.frameCount;
                c.hasta = y is WaitForSeconds w ? Time.time + w.segundos : float.NegativeInfinity;
                c.esperando = y as Coroutine;
                return;
            }
            c.terminada = true;
        }

        // Copies g and everything below it; components get their public and [SerializeField] fields,
        // with references inside the copied hierarchy pointing at the copies. No message runs here.
        internal static GameObject ClonarArbol(GameObject g, Transform padre, bool mundo, Dictionary<Object, Object> mapa)
        {
            var copias = new List<(Component, Component)>();
            GameObject raiz = CopiarObjeto(g, mapa, copias);
            foreach (var (de, a) in copias) CopiarCampos(de, a, mapa);
            if (padre != null)
            {
                raiz.transform.SetParent(padre, false);
                if (mundo) { raiz.transform.position = g.transform.position; raiz.transform.rotation = g.transform.rotation; }
            }
            else if (mundo || g.transform.parent != null)
            {
                raiz.transform.localPosition = g.transform.position;
                raiz.transform.localRotation = g.transform.rotation;
            }
            return raiz;
        }

        static GameObject CopiarObjeto(GameObject g, Dictionary<Object, Object> mapa, List<(Component, Component)> copias)
        {
            var n = new GameObject(g.name) { layer = g.layer, tag = g.tag };
            n.activo = g.activo;
            mapa[g] = n;
            foreach (Component c in g.componentes)
            {
                Component nc = c is Transform ? n.transform : Crear(c.GetType(), n);
                mapa[c] = nc;
                copias.Add((c, nc));
            }
            foreach (Transform h in g.transform.hijos)
            {
                GameObject hijo = CopiarObjeto(h.go, mapa, copias);
                hijo.transform.SetParent(n.transform, false);
            }
            return n;
        }

        static void CopiarCampos(Component de, Component a, Dictionary<Object, Object> mapa)
        {
            for (Type t = de.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    object v;
                    if (Copiable(f.FieldType, f.GetValue(de), mapa, out v)) f.SetValue(a, v);
                }
        }

        // What the engine would serialize: plain values, structs, strings, object references and
        // arrays or lists of these. Delegates and other classes are not copied.
        static bool Copiable(Type t, object v, Dictionary<Object, Object> mapa, out object copia)
        {
            copia = v;
            if (t.IsValueType || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t))
            {
                Object o;
                if (v is Object u && mapa.TryGetValue(u, out o)) copia = o;
                return true;
            }
            if (t.IsArray && v is Array arr)
            {
                Array nuevo = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++)
                {
                    object e;
                    if (!Copiable(t.GetElementType(), arr.GetValue(i), mapa, out e)) return false;
                    nuevo.SetValue(e, i);
                }
                copia = nuevo;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && v is IList lista)
            {
                var nueva = (IList)Activator.CreateInstance(t);
                foreach (object e in lista)
                {
                    object ce;
                    if (!Copiable(t.GetGenericArguments()[0], e, mapa, out ce)) return false;
                    nueva.Add(ce);
                }
                copia = nueva;
                return true;
            }
            // A non-null field of any other class makes this return false, so the clone keeps
            // whatever value its own initializer gave. The same holds for a whole array or list
            // holding such an element. Unity copies a field of a [Serializable] class into the
            // clone by value.
            return v == null && !typeof(Delegate).IsAssignableFrom(t);
        }
    }
}
