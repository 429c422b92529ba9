/*
 * Holds the static data and small record types of the partial Plugin class: per-item default
 * settings, Spanish-to-English name tables, fixed geometry tables, the five-stone runestone trail,
 * a mesh builder, and three Harmony patches. Two patches call into Plugin.yo, one before
 * PrefabsDirectory.Start and one before SaveLoadManager.LoadGame, and do nothing while it is null.
 * The third rewrites the look prompt after the game has written it.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

namespace AdornosMod
{
    public partial class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Keys are an item name, a '|' and a setting name such as Tienda sitio or Fila 2 giro.
        /// Values are typed object because they mix strings (island names, the word floor) with
        /// Vector3 positions and rotations, so a reader must check or cast the type. Only some item
        /// and setting pairs have an entry: Katana has six, Kabuto one.
        /// </summary>
        static readonly Dictionary<string, object> fabrica = new Dictionary<string, object>
        {
            {"Bonsai arce|Tienda isla","island 13 E (sage hills) scenery"},{"Bonsai arce|Tienda sitio",new Vector3(-16.55f,19.26f,36.43f)},
            {"Bonsai cerezo|Tienda isla","island 13 E (sage hills) scenery"},{"Bonsai cerezo|Tienda sitio",new Vector3(-16.98f,19.26f,36.87f)},
            {"Bonsai pino|Tienda isla","island 13 E (sage hills) scenery"},{"Bonsai pino|Tienda sitio",new Vector3(-16.09f,19.26f,35.94f)},
            {"Casco|Tienda sitio",new Vector3(-412.51f,3.28f,284.53f)},
            {"Cimitarra|Clavar con martillo","floor"},
            {"Cimitarra|Tienda isla","island 20 A (oasis) scenery"},
            {"Cimitarra|Colgar posicion",new Vector3(-0.01f,0.04f,-0.13f)},
            {"Cimitarra|Tienda sitio",new Vector3(55.83f,14.81f,-53.64f)},
            {"Cimitarra|Tienda giro",new Vector3(90f,45f,5f)},
            {"Escudos cometa|Fila 2 sitio",new Vector3(-413.74f,5.52f,281.47f)},
            {"Escudos cometa|Fila 2 giro",new Vector3(1f,10f,0f)},
            {"Escudos cometa|Fila 3 sitio",new Vector3(-413.74f,7.02f,281.47f)},
            {"Escudos cometa|Fila 3 giro",new Vector3(1f,10f,0f)},
            {"Espada|Tienda sitio",new Vector3(-412.08f,4f,281.11f)},
            {"Espada|Tienda giro",Vector3.zero},
            {"Espadero|Tienda isla","island 15 M (Fort) scenery"},{"Espadero|Tienda sitio",new Vector3(-123.94f,3.03f,31.99f)},{"Espadero|Tienda giro",new Vector3(0f,90f,0f)},
            {"Incensario|Tienda isla","island 10 E (sanctuary) scenery"},{"Incensario|Tienda sitio",new Vector3(135.63f,9.19f,5.5f)},
            {"Incensario colgante|Tienda isla","island 7 A (alchemist's hut) scenery"},{"Incensario colgante|Colgar posicion",new Vector3(0f,-0.55f,-0.13f)},{"Incensario colgante|Tienda sitio",new Vector3(-81.93f,12f,-140.44f)},
            {"Incensario de pared|Tienda isla","island 7 A (alchemist's hut) scenery"},{"Incensario de pared|Tienda sitio",new Vector3(-86.3f,12.25f,-141.8f)},{"Incensario de pared|Tienda giro",new Vector3(0f,-45f,0f)},
            {"Kabuto|Clavar con martillo","floor"},
            {"Katana|Clavar con martillo","floor"},
            {"Katana|Tienda isla","island 9 E (dragon cliffs) scenery"},
            {"Katana|Colgar posicion",new Vector3(-0.01f,-0.04f,-0.14f)},{"Katana|Colgar giro",new Vector3(0f,0f,-90f)},
            {"Katana|Tienda sitio",new Vector3(-69.13f,3.39f,-534.68f)},
            {"Katana|Tienda giro",new Vector3(90f,35f,0f)},
            {"Soporte casco|Tienda isla","island 16 M (sunspire) scenery"},{"Soporte casco|Tienda sitio",new Vector3(-438.65f,7.73f,-304.73f)},
            {"Soporte katana|Tienda isla","island 9 E (dragon cliffs) scenery"},{"Soporte katana|Tienda sitio",new Vector3(-69.83f,3.38f,-534.27f)},{"Soporte katana|Tienda giro",new Vector3(0f,20f,0f)},
            {"Soporte lampara|Tienda isla","island 33 M (cave)|scenery"},{"Soporte lampara|Tienda sitio",new Vector3(-107f,3.11f,-1041.21f)},{"Soporte lampara|Tienda giro",new Vector3(0f,-75f,0f)},
            {"Yelmo cruzado|Clavar con martillo","floor"},
            {"Yelmo cruzado|Tienda isla","island 16 M (sunspire) scenery"},
            {"Yelmo cruzado|Tienda sitio",new Vector3(-438.67f,7.71f,-305.12f)},
            {"Yelmo cruzado|Tienda giro",new Vector3(0f,180f,0f)},
            {"Yelmo cruzado negro|Clavar con martillo","floor"},
            {"Yelmo cruzado negro|Tienda isla","island 16 M (sunspire) scenery"},
            {"Yelmo cruzado negro|Tienda sitio",new Vector3(-438.94f,7.69f,-305.39f)},
            {"Yelmo cruzado negro|Tienda giro",new Vector3(0f,180f,0f)},
            {"Zweihander|Clavar con martillo","floor"},
            {"Zweihander|Tienda isla","island 15 M (Fort) scenery"},
            {"Zweihander|Tienda sitio",new Vector3(-124.83f,3.03f,32.29f)},
            {"Zweihander|Tienda giro",new Vector3(90f,-45f,0f)}
        };

        /// <summary>
        /// Public table from Spanish item and section names to English labels; a name not listed
        /// here has no English form in it.
        /// </summary>
        public static readonly Dictionary<string, string> ingles = new Dictionary<string, string>
        {
            {"Bonsai arce","Maple bonsai"}, {"Bonsai cerezo","Cherry bonsai"}, {"Bonsai pino","Pine bonsai"},
            {"Casco","Viking helmet"}, {"Espada","Viking sword"}, {"Cimitarra","Scimitar"}, {"Katana","Katana"}, {"Zweihander","Zweihander"}, {"Kabuto","Kabuto"}, {"Mjolnir","Mjolnir"},
            {"Escudos","Round shields"}, {"Escudos caballero","Knight shields"},
            {"Escudos cometa","Kite shields"}, {"Escudos cometa sin umbo","Kite shields without boss"},
            {"Escudo redondo","Round shield"}, {"Escudo caballero","Knight shield"}, {"Escudo cometa","Kite shield"}, {"Escudo cometa sin umbo","Kite shield without boss"},
            {"Espadero","Sword rack"},
            {"Gancho","Hook"},
            {"General","General"},{"Generar objeto","Spawn item"},{"Gincana","Runestone trail"},{"Rumores","Rumors"},
            {"Incensario","Incense burner"}, {"Incensario colgante","Hanging incense burner"}, {"Incensario de pared","Wall incense burner"},
            {"Soporte casco","Helmet stand"}, {"Soporte katana","Katana stand"}, {"Soporte lampara","Lamp bracket"}, {"Yelmo cruzado","Crusader helm"}, {"Yelmo cruzado negro","Black crusader helm"}
        };
        /// <summary>
        /// Translates setting names, the second half of the fabrica keys, into English. Several
        /// keys share one value: Activa, Activo and Activos all become Enabled.
        /// </summary>
        static readonly Dictionary<string, string> inglesClaves = new Dictionary<string, string>
        {
            {"Activa","Enabled"},{"Activo","Enabled"},{"Activos","Enabled"},{"Alto","Height"},{"Diametro","Diameter"},
            {"Altura de las piedras","Stone height"},{"Altura del acertijo","Riddle height"},
            {"Brillo metal","Metal shine"},{"Clavar con martillo","Hammer fixing"},
            {"Colgar giro","Hook rotation"},{"Colgar posicion","Hook position"},{"Coloca con la tecla del tesoro","Treasure key places"},
            {"Minutos encendido","Burn minutes"},{"Nombre del gancho","Hook name"},
            {"Objeto","Item"},{"Peso","Weight"},{"Precio","Price"},{"Probabilidad (%)","Chance (%)"},
            {"Segundos levantando","Raise seconds"},{"Tamano","Size"},{"Tecla","Key"},{"Tecla activar (reserva)","Activate key (spare)"},
            {"Tecla colocar","Place key"},{"Tecla encender","Light key"},
            {"Tecla tesoro","Treasure key"},{"Tesoro","Treasure"},{"Tesoro encontrado en partidas","Treasure found in saves"},
            {"Tesoro giro","Treasure rotation"},{"Tesoro isla","Treasure island"},{"Tesoro sitio","Treasure position"},{"Textos","Texts"},
            {"Tienda giro","Shop rotation"},{"Tienda isla","Shop island"},{"Tienda separacion","Shop spacing"},
            {"Tienda sitio","Shop position"},{"Tormenta","Storm"},{"Tormenta distancia","Storm distance"},
            {"Tormenta espera (minutos)","Storm cooldown (minutes)"},{"Vender de noche","Sell at night"},
            {"Vender en la tienda","Sell in shop"},{"Vender gancho","Sell hook"},{"Ver todas (pruebas)","Show all (testing)"},
            {"Adorno a colocar con F10","Item to place (dev)"},
            {"Color adornos","Color trim"},{"Color bandas","Color bands"},
            {"Color boca","Color mouth"},{"Color bronce","Color bronze"},
            {"Color calados","Color cutouts"},{"Color clavos","Color nails"},
            {"Color cordon","Color cord"},{"Color cordones","Color cords"},
            {"Color cuero","Color leather"},{"Color dientes","Color teeth"},
            {"Color dorados","Color gold"},{"Color empunadura","Color grip"},
            {"Color flores","Color flowers"},{"Color flores claras","Color light flowers"},
            {"Color guarda y pomo","Color guard and pommel"},{"Color guarda y remates","Color guard and fittings"},
            {"Color hierro","Color iron"},{"Color hoja","Color blade"},
            {"Color hojas","Color leaves"},{"Color hojitas","Color small leaves"},
            {"Color huecos","Color holes"},{"Color interior","Color inside"},
            {"Color laca","Color lacquer"},{"Color laton","Color brass"},
            {"Color maceta","Color pot"},{"Color madera","Color wood"},
            {"Color madera y cuero","Color wood and leather"},{"Color marca delante","Color front mark"},
            {"Color mascara","Color mask"},{"Color metal","Color metal"},
            {"Color musgo","Color moss"},{"Color patina","Color patina"},
            {"Color piedra","Color stone"},{"Color piedras","Color gems"},
            {"Color piel del puno","Color grip skin"},{"Color rendijas","Color slits"},
            {"Color tierra","Color soil"},{"Color tronco","Color trunk"}
        };

        /// <summary>
        /// The fixed seed 7 makes the sequence repeat on every run under the same runtime, so
        /// values drawn from it are reproducible.
        /// </summary>
        static System.Random azar = new System.Random(7);

        public static string carpetaMod = "";

        static readonly Vector3 MD = new Vector3(0f, -0.035f, 0.052f);
        /// <summary>
        /// MXS and MZB have five values each, the same as the column count of every MFY and MFZ
        /// row.
        /// </summary>
        static readonly float[] MXS = { 0f, 0.028f, 0.052f, 0.072f, 0.086f };
        static readonly float[] MZB = { 0.075f, 0.068f, 0.05f, 0.025f, -0.005f };
        /// <summary>
        /// Six rows of five. MFZ and MANCHO also have six rows or entries, so a row index shared by
        /// all three must stay from 0 to 5.
        /// </summary>
        static readonly float[][] MFY = {
            new float[] { -0.004f, -0.03f, -0.042f, -0.03f, -0.004f },
            new float[] { -0.046f, -0.05f, -0.05f, -0.044f, -0.032f },
            new float[] { -0.068f, -0.07f, -0.074f, -0.07f, -0.062f },
            new float[] { -0.108f, -0.108f, -0.106f, -0.096f, -0.088f },
            new float[] { -0.118f, -0.117f, -0.114f, -0.108f, -0.102f },
            new float[] { -0.138f, -0.137f, -0.135f, -0.132f, -0.128f } };
        /// <summary>
        /// new float[5] makes the first row all zeros.
        /// </summary>
        static readonly float[][] MFZ = {
            new float[5],
            new float[] { 0f, 0.006f, 0.010f, 0.004f, 0f },
            new float[] { 0.012f, 0.012f, 0.008f, 0.003f, 0f },
            new float[] { 0.012f, 0.010f, 0.007f, 0.002f, 0f },
            new float[] { 0.008f, 0.006f, 0.004f, 0f, 0f },
            new float[] { 0.006f, 0.004f, 0f, -0.004f, -0.006f } };
        static readonly float[] MANCHO = { 1f, 1f, 1f, 1f, 0.78f, 0.38f };
        public static readonly float[] EspHuecos = { 0.15f, 0.31f, 0.47f, 0.63f };
        /// <summary>
        /// Unlike the readonly tables, this is a writable static and can change at runtime.
        /// </summary>
        public static float escalaIncensario = 1.6f;
        /// <summary>
        /// Readonly false, so any code guarded by it stays off unless this declaration changes.
        /// </summary>
        static readonly bool teclasPruebas = false;

        // -------------- tesoro: rastro de las piedras rúnicas --------------
        static readonly string[] islasSerie = {
            "island 21 M (Siren Song)", "island 41 (mirage mountain)", "island 9 E (dragon cliffs)",
            "island 26 Lagoon Temple", "island 25 (chronos)" };
        /// <summary>
        /// islasSerie, sitiosSerie, girosSerie and acertijosSerie are parallel arrays, so index i
        /// in each belongs to the same stone, and all four must keep five entries in the same
        /// order. For example, index 0 pairs Siren Song with (-62.83, 1.21, -12.8), angle 12.11 and
        /// the riddle that begins "Not all you see".
        /// </summary>
        static readonly Vector3[] sitiosSerie = {
            new Vector3(-62.83f,   1.21f,  -12.8f),
            new Vector3( 49.28564f,39.08909f,-20.81482f),
            new Vector3(-143.4772f,21.36119f,-582.7357f),
            new Vector3(-70.32089f, 7.573862f,-21.66592f),
            new Vector3( 417.0016f,61.56003f, 363.5776f) };
        /// <summary>
        /// Each stone has a single angle, unlike the Vector3 rotations used elsewhere in this file.
        /// </summary>
        static readonly float[] girosSerie = { 12.11f, -9.411242f, 8.237075f, -97.69967f, -129.7919f };
        static readonly string[] acertijosSerie = {
            "Not all you see is truly there. Climb the mountain that lies to the eye.",
            "Where the dragons of stone watch over the sea, the third stone waits between the cliffs.",
            "Surtur's embers fell into the sea and swam away as fish of fire. Seek the town that bears their name.",
            "Time itself keeps the last stone. Find the place named after the lord of time.",
            "Here Thor struck down Surtur, the fire giant. The mountain split and a crater remains. The hammer still waits in its heart. Climb, and do not stop jumping."
        };

        /// <summary>
        /// Record for one decoration: its names, index, prefab and shop spot, plus a ConfigEntry
        /// for each tunable value, so reading a member such as precio.Value gives the current
        /// config setting.
        /// </summary>
        class Adorno
        {
            public string nombre;
            public string nombreObjeto;
            public int indice;
            public GameObject prefab;
            public Transform puesto;
            public bool delJuego = false;
            public bool noVender = false;
            /// <summary>
            /// fila and tipo are plain fields; tipo has no initializer and is null until assigned.
            /// </summary>
            public int fila;
            public ConfigEntry<float> separacion;
            public TipoEscudo tipo;
            public ConfigEntry<string> isla;
            public ConfigEntry<float> escala;
            public ConfigEntry<float> detalle;
            public ConfigEntry<int> precio;
            public ConfigEntry<float> peso;
            public ConfigEntry<bool> invertir;
            public ConfigEntry<string> clavar;
            public ConfigEntry<Vector3> giroModelo;
            public ConfigEntry<Vector3> colgarPos;
            public ConfigEntry<Vector3> colgarGiro;
            public ConfigEntry<Vector3> tiendaPos;
            public ConfigEntry<Vector3> tiendaGiro;
        }

        /// <summary>
        /// Record for one hidden treasure: config entries for whether it is active, the raiz and
        /// encontrado strings, and its position and rotation, plus runtime state such as the placed
        /// AdornoItem.
        /// </summary>
        class Escondido
        {
            public string nombre;
            public Adorno adorno;
            public ConfigEntry<bool> activo;
            public ConfigEntry<string> raiz;
            public ConfigEntry<string> encontrado;
            public ConfigEntry<UnityEngine.Vector3> sitio;
            public ConfigEntry<UnityEngine.Vector3> giro;
            /// <summary>
            /// hundir, giroPuesto, poniendo and revisadoEn are plain fields and exist only in
            /// memory, unlike the ConfigEntry members.
            /// </summary>
            public float hundir;
            public AdornoItem puesto;
            public UnityEngine.Vector3 giroPuesto;
            public bool poniendo;
            public string revisadoEn;
        }

        // Constructor de mallas: vértices y triángulos clasificados por la submalla donde caen.
        class Constructor
        {
            /// <summary>
            /// v and uv grow together through Punto, so index i in each is one vertex; adding to
            /// only one list breaks that pairing.
            /// </summary>
            public List<Vector3> v = new List<Vector3>();
            public List<Vector2> uv = new List<Vector2>();
            /// <summary>
            /// Eight index lists, one per submesh, so the m passed to Tri must be from 0 to 7, or
            /// sub[m] throws.
            /// </summary>
            public List<int>[] sub = { new List<int>(), new List<int>(), new List<int>(), new List<int>(), new List<int>(),
                                       new List<int>(), new List<int>(), new List<int>() };
            /// <summary>
            /// Returns the new vertex's index, which is the kind of value Tri takes for a, b and c.
            /// </summary>
            public int Punto(Vector3 p, Vector2 t) { v.Add(p); uv.Add(t); return v.Count - 1; }
            // Añade un triángulo a la submalla m orientado hacia fuera.
            public void Tri(int m, int a, int b, int c, Vector3 fuera)
            {
                // The cross product of the two edges from a is the face normal for the winding a,
                // b, c. Example: a=(0,0,0), b=(1,0,0), c=(0,1,0) gives n=(0,0,1). With
                // fuera=(0,0,-1) the dot is -1, so b and c swap and the triangle is stored as a,
                // c, b.
                Vector3 n = Vector3.Cross(v[b] - v[a], v[c] - v[a]);
                // Triangles whose points coincide or lie on a line have a near-zero normal and are
                // dropped without adding indices.
                if (n.sqrMagnitude < 1e-16f) return;
                // A dot of exactly zero, with fuera lying in the face's plane, keeps the given
                // order.
                if (Vector3.Dot(n, fuera) < 0f) { int T = b; b = c; c = T; }
                sub[m].Add(a); sub[m].Add(b); sub[m].Add(c);
            }
        }

        /// <summary>
        /// Groups a shield kind, by name and forma, with its shop island and spacing. cuantos,
        /// sitio and giro are lists, so a kind can hold several entries; the list references are
        /// readonly, but their contents can still change.
        /// </summary>
        class TipoEscudo
        {
            public string nombre;
            public string forma;
            public ConfigEntry<string> isla;
            public ConfigEntry<float> separacion;
            public readonly List<ConfigEntry<int>> cuantos = new List<ConfigEntry<int>>();
            public readonly List<ConfigEntry<Vector3>> sitio = new List<ConfigEntry<Vector3>>();
            public readonly List<ConfigEntry<Vector3>> giro = new List<ConfigEntry<Vector3>>();
        }

        /// <summary>
        /// Harmony prefix that runs before the body of PrefabsDirectory.Start and passes the
        /// directory instance and false to InsertarEnDirectorio.
        /// </summary>
        [HarmonyPatch(typeof(PrefabsDirectory), "Start")]
        static class ParcheDirectorio
        {
            static void Prefix(PrefabsDirectory __instance)
            {
                if (Plugin.yo != null) Plugin.yo.InsertarEnDirectorio(__instance, false);
            }
        }

        [HarmonyPatch(typeof(LookUI), "ShowLookText")]
        static class ParcheMirar
        {
            /// <summary>
            /// Reflection handles are cached in statics on the first call. While pointer is not
            /// found, the lookups repeat on every call.
            /// </summary>
            static FieldInfo fPuntero;
            static FieldInfo fTexto;
            static MethodInfo mIzq;
            static MethodInfo mDer;
            static MethodInfo mEnMano;
            /// <summary>
            /// __0 is the first argument of ShowLookText, the button being looked at. This runs
            /// after the game has written its own prompt.
            /// </summary>
            static void Postfix(LookUI __instance, GoPointerButton __0)
            {
                // Exceptions are swallowed, so a reflection or cast failure here never reaches the
                // game's UI code.
                try
                {
                    if (__0 == null) return;
                    if (fPuntero == null)
                    {
                        Type t = typeof(LookUI);
                        BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                        fPuntero = t.GetField("pointer", flags);
                        fTexto = t.GetField("controlsText", flags);
                        mIzq = t.GetMethod("ShowLicon", flags);
                        mDer = t.GetMethod("ShowRicon", flags);
                    }
                    // If any member is missing, the patch ends and leaves the game's prompt
                    // unchanged.
                    if (fPuntero == null || fTexto == null || mIzq == null || mDer == null) return;
                    object puntero = fPuntero.GetValue(__instance);
                    if (puntero == null) return;
                    // GetHeldItem is looked up on the runtime type of the first pointer seen, and
                    // once found it is reused.
                    if (mEnMano == null)
                        mEnMano = puntero.GetType().GetMethod("GetHeldItem", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    // If GetHeldItem is not found, enMano stays null and the code goes on to the
                    // incense prompt.
                    ShipItem enMano = mEnMano != null ? mEnMano.Invoke(puntero, null) as ShipItem : null;
                    TextMesh texto = fTexto.GetValue(__instance) as TextMesh;
                    if (texto == null) return;
                    // With an item in hand, the rack check runs first, and a stand that also
                    // accepts the item overwrites the text with "place". The method returns either
                    // way, so the incense prompt never shows while something is held.
                    if (enMano != null)
                    {
                        EspaderoItem esp = EspaderoItem.Apuntado(__0);
                        if (esp != null && esp.Admite(enMano))
                        {
                            mIzq.Invoke(__instance, null);
                            texto.text = "place sword\n";
                        }
                        // Unlike the rack, the stand is taken straight from __0, and lamp brackets
                        // are excluded.
                        SoporteItem sop = __0 as SoporteItem;
                        if (sop != null && !(sop is SoporteLamparaItem) && sop.Admite(enMano))
                        {
                            mIzq.Invoke(__instance, null);
                            texto.text = "place\n";
                        }
                        return;
                    }
                    // With an empty hand, only a sold IncensoItem gets the two-icon "pick up" and
                    // "use" prompt, and only when the game has already written some text.
                    IncensoItem inc = __0.GetComponent<IncensoItem>();
                    if (inc == null || !inc.sold) return;
                    if (texto.text == "") return;
                    mIzq.Invoke(__instance, null);
                    mDer.Invoke(__instance, null);
                    texto.text = "pick up\nuse";
                }
                catch { }
            }
        }

        /// <summary>
        /// Prefix that runs before the body of SaveLoadManager.LoadGame and calls RegistrarAntiguos
        /// on the plugin instance.
        /// </summary>
        [HarmonyPatch(typeof(SaveLoadManager), "LoadGame")]
        static class ParcheCargar
        {
            static void Prefix()
            {
                if (Plugin.yo != null) Plugin.yo.RegistrarAntiguos();
            }
        }

        /// <summary>
        /// State for one runestone: its number n, three config strings, its position and rotation,
        /// and runtime references to its object, collider and TextMesh label, plus the float
        /// verHasta.
        /// </summary>
        class Piedra
        {
            public int n;
            public ConfigEntry<string> raiz;
            public ConfigEntry<string> encontrado;
            public ConfigEntry<string> texto;
            public ConfigEntry<Vector3> sitio;
            public ConfigEntry<Vector3> giro;
            public GameObject obj;
            public Collider col;
            public TextMesh rotulo;
            public float verHasta;
        }
    }
}
