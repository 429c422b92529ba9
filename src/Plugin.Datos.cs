/*
 * Holds the Plugin class's shared data and four Harmony patches that hook the game's own classes.
 * Static tables map item names plus setting names to positions, rotations and island names, and
 * translate Spanish item and setting names into English. Nested classes pair ConfigEntry settings
 * with the live objects built from them for items, shield kinds, hidden items and stones. The
 * patches call methods on the static yo and do nothing while it is null. One runs before
 * PrefabsDirectory.Start, one before SaveLoadManager.LoadGame, one turns a held AdornoItem after
 * GoPointer.LateUpdate, and one rewrites the look prompt after LookUI.ShowLookText.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace AdornosMod
{
    public partial class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Each key joins an item name and a setting name with '|', e.g. "Katana|Tienda giro". The
        /// setting part matches keys of inglesClaves such as "Tienda sitio" or "Colgar posicion".
        /// Values are typed as object and hold either a string island name or a Vector3, so a
        /// reader has to cast to the type the setting expects, and a wrong cast throws. An item
        /// with no value for a setting simply has no key; Casco, for example, has only "Tienda
        /// sitio".
        /// </summary>
        private static readonly Dictionary<string, object> fabrica = new Dictionary<string, object>
        {
            { "Bonsai arce|Tienda isla", "island 13 E (sage hills) scenery" },
            { "Bonsai arce|Tienda sitio", new Vector3(-16.55f, 19.26f, 36.43f) },
            { "Bonsai cerezo|Tienda isla", "island 13 E (sage hills) scenery" },
            { "Bonsai cerezo|Tienda sitio", new Vector3(-16.98f, 19.26f, 36.87f) },
            { "Bonsai pino|Tienda isla", "island 13 E (sage hills) scenery" },
            { "Bonsai pino|Tienda sitio", new Vector3(-16.09f, 19.26f, 35.94f) },
            { "Casco|Tienda sitio", new Vector3(-412.51f, 3.28f, 284.53f) },
            { "Cimitarra|Clavar con martillo", "floor" },
            { "Cimitarra|Tienda isla", "island 1 A (gold rock) scenery" },
            { "Cimitarra|Colgar posicion", new Vector3(-0.01f, 0.04f, -0.13f) },
            { "Cimitarra|Tienda sitio", new Vector3(1463.513f, 6.72f, -394.186f) },
            { "Cimitarra|Tienda giro", new Vector3(90f, -25f, 5f) },
            { "Escudos cometa|Fila 2 sitio", new Vector3(-413.74f, 5.52f, 281.47f) },
            { "Escudos cometa|Fila 2 giro", new Vector3(1f, 10f, 0f) },
            { "Escudos cometa|Fila 3 sitio", new Vector3(-413.74f, 7.02f, 281.47f) },
            { "Escudos cometa|Fila 3 giro", new Vector3(1f, 10f, 0f) },
            { "Espada|Tienda sitio", new Vector3(-412.08f, 4f, 281.11f) },
            { "Espada|Tienda giro", Vector3.zero },
            { "Espadero|Tienda isla", "island 15 M (Fort) scenery" },
            { "Espadero|Tienda sitio", new Vector3(-123.94f, 3.03f, 31.99f) },
            { "Espadero|Tienda giro", new Vector3(0f, 90f, 0f) },
            { "Incensario|Tienda isla", "island 10 E (sanctuary) scenery" },
            { "Incensario|Tienda sitio", new Vector3(135.63f, 9.19f, 5.5f) },
            { "Incensario colgante|Tienda isla", "island 7 A (alchemist's hut) scenery" },
            { "Incensario colgante|Colgar posicion", new Vector3(0f, -0.55f, -0.13f) },
            { "Incensario colgante|Tienda sitio", new Vector3(-81.93f, 12f, -140.44f) },
            { "Incensario de pared|Tienda isla", "island 7 A (alchemist's hut) scenery" },
            { "Incensario de pared|Tienda sitio", new Vector3(-86.3f, 12.25f, -141.8f) },
            { "Incensario de pared|Tienda giro", new Vector3(0f, -45f, 0f) },
            { "Farol arabe|Tienda isla", "island 1 A (gold rock) scenery" },
            { "Farol arabe|Tienda sitio", new Vector3(1464.61f, 6.72f, -395.53f) },
            { "Farol arabe|Tienda giro", new Vector3(0f, 0f, 0f) },
            { "Busto Nefertiti|Tienda isla", "island 1 A (gold rock) scenery" },
            { "Busto Nefertiti|Tienda sitio", new Vector3(1462.97f, 6.67f, -393.06f) },
            { "Busto Nefertiti|Tienda giro", new Vector3(0f, 55f, 0f) },
            { "Figura caballero|Tienda isla", "island 15 M (Fort) scenery" },
            { "Figura caballero|Tienda sitio", new Vector3(-163.27f, 3.06f, 40.75f) },
            { "Figura caballero|Tienda giro", new Vector3(0f, 0f, 0f) },
            { "Poste farol|Tienda isla", "island 15 M (Fort) scenery" },
            { "Poste farol|Tienda sitio", new Vector3(-78.15f, 2.1f, 45.5f) },
            { "Poste farol|Tienda giro", new Vector3(0f, 0f, 0f) },
            { "Poste farol barandilla|Tienda isla", "island 15 M (Fort) scenery" },
            { "Poste farol barandilla|Tienda sitio", new Vector3(-78.218f, 2.094f, 43.848f) },
            { "Poste farol barandilla|Tienda giro", new Vector3(0f, 0f, 0f) },
            { "Casco espartano|Tienda isla", "island 16 M (sunspire) scenery" },
            { "Casco espartano|Tienda sitio", new Vector3(-440.75f, 7.68f, -305.5f) },
            { "Casco espartano|Tienda giro", new Vector3(0f, 180f, 0f) },
            { "Kabuto|Clavar con martillo", "floor" },
            { "Kabuto|Tienda giro", new Vector3(0f, 0f, 0f) },
            { "Kabuto|Tienda sitio", new Vector3(-84.952f, 4.414f, -547.927f) },
            { "Kabuto|Tienda isla", "island 9 E (dragon cliffs) scenery" },
            { "Katana|Clavar con martillo", "floor" },
            { "Katana|Tienda isla", "island 9 E (dragon cliffs) scenery" },
            { "Katana|Colgar posicion", new Vector3(-0.03f, -0.06f, -0.14f) },
            { "Katana|Colgar giro", new Vector3(0f, 0f, -90f) },
            { "Katana|Tienda sitio", new Vector3(-71.63f, 4.35f, -535.12f) },
            { "Katana|Tienda giro", new Vector3(180f, 45f, 0f) },
            { "Katana enfundada|Clavar con martillo", "floor" },
            { "Katana enfundada|Tienda isla", "island 9 E (dragon cliffs) scenery" },
            { "Katana enfundada|Colgar posicion", new Vector3(-0.03f, -0.04f, -0.14f) },
            { "Katana enfundada|Colgar giro", new Vector3(0f, 0f, -90f) },
            { "Katana enfundada|Tienda sitio", new Vector3(-71.63f, 4.18f, -535.11f) },
            { "Katana enfundada|Tienda giro", new Vector3(180f, 45f, 0f) },
            { "Katana ornamentada|Clavar con martillo", "floor" },
            { "Katana ornamentada|Tienda isla", "island 9 E (dragon cliffs) scenery" },
            { "Katana ornamentada|Colgar posicion", new Vector3(-0.03f, -0.04f, -0.14f) },
            { "Katana ornamentada|Colgar giro", new Vector3(0f, 0f, -90f) },
            { "Katana ornamentada|Tienda sitio", new Vector3(-71.61f, 4.05f, -535.14f) },
            { "Katana ornamentada|Tienda giro", new Vector3(180f, 45.5f, 0f) },
            { "Soporte casco|Tienda isla", "island 16 M (sunspire) scenery" },
            { "Soporte casco|Tienda sitio", new Vector3(-438.65f, 7.73f, -304.73f) },
            { "Soporte katana|Tienda isla", "island 9 E (dragon cliffs) scenery" },
            { "Soporte katana|Tienda sitio", new Vector3(-69.83f, 3.38f, -534.27f) },
            { "Soporte katana|Tienda giro", new Vector3(0f, 20f, 0f) },
            { "Soporte lampara|Tienda isla", "island 33 M (cave)|scenery" },
            { "Soporte lampara|Tienda sitio", new Vector3(-107f, 3.11f, -1041.21f) },
            { "Soporte lampara|Tienda giro", new Vector3(0f, -75f, 0f) },
            { "Yelmo cruzado|Clavar con martillo", "floor" },
            { "Yelmo cruzado|Tienda isla", "island 16 M (sunspire) scenery" },
            { "Yelmo cruzado|Tienda sitio", new Vector3(-438.67f, 7.71f, -305.12f) },
            { "Yelmo cruzado|Tienda giro", new Vector3(0f, 180f, 0f) },
            { "Yelmo cruzado negro|Clavar con martillo", "floor" },
            { "Yelmo cruzado negro|Tienda isla", "island 16 M (sunspire) scenery" },
            { "Yelmo cruzado negro|Tienda sitio", new Vector3(-438.94f, 7.69f, -305.39f) },
            { "Yelmo cruzado negro|Tienda giro", new Vector3(0f, 180f, 0f) },
            { "Zweihander|Clavar con martillo", "floor" },
            { "Zweihander|Tienda isla", "island 15 M (Fort) scenery" },
            { "Zweihander|Tienda sitio", new Vector3(-162.9f, 3.05f, 40.49f) },
            { "Zweihander|Tienda giro", new Vector3(90f, 90f, 0f) }
        };

        /// <summary>
        /// Maps Spanish item, group and section names to English. It also covers names with no
        /// entry in fabrica, such as Mjolnir, the shield sets and the display tables. A missing key
        /// throws KeyNotFoundException through the indexer but not through TryGetValue.
        /// </summary>
        public static readonly Dictionary<string, string> ingles = new Dictionary<string, string>
        {
            { "Bonsai arce", "Maple bonsai" },
            { "Bonsai cerezo", "Cherry bonsai" },
            { "Bonsai pino", "Pine bonsai" },
            { "Casco", "Viking helmet" },
            { "Espada", "Viking sword" },
            { "Cimitarra", "Scimitar" },
            { "Katana", "Katana" },
            { "Katana enfundada", "Sheathed katana" },
            { "Katana ornamentada", "Ornate katana" },
            { "Zweihander", "Zweihander" },
            { "Kabuto", "Kabuto" },
            { "Casco espartano", "Spartan helmet" },
            { "Figura caballero", "Knight figurine" },
            { "Busto Nefertiti", "Nefertiti bust" },
            { "Mjolnir", "Mjolnir" },
            { "Escudos", "Round shields" },
            { "Escudos caballero", "Knight shields" },
            { "Escudos cometa", "Kite shields" },
            { "Escudos cometa sin umbo", "Kite shields without boss" },
            { "Escudo redondo", "Round shield" },
            { "Escudo caballero", "Knight shield" },
            { "Escudo cometa", "Kite shield" },
            { "Escudo cometa sin umbo", "Kite shield without boss" },
            { "Espadero", "Sword rack" },
            { "Gancho", "Hook" },
            { "General", "General" },
            { "Generar objeto", "Spawn item" },
            { "Gincana", "Runestone trail" },
            { "Rumores", "Rumors" },
            { "Incensario", "Incense burner" },
            { "Incensario colgante", "Hanging incense burner" },
            { "Incensario de pared", "Wall incense burner" },
            { "Soporte casco", "Helmet stand" },
            { "Soporte katana", "Katana stand" },
            { "Soporte lampara", "Lamp bracket" },
            { "Poste farol", "Lantern post" },
            { "Poste farol barandilla", "Rail lantern post" },
            { "Mesa expositor", "Display table" },
            { "Mesa expositor 2", "Display table 2" },
            { "Farol arabe", "Arabic lantern" },
            { "Yelmo cruzado", "Crusader helm" },
            { "Yelmo cruzado negro", "Black crusader helm" }
        };

        /// <summary>
        /// Translates setting names, the part after '|' in fabrica keys, into English. Several
        /// Spanish keys share one English value ("Activa", "Activo" and "Activos" all give
        /// "Enabled"), so the map cannot be reversed without losing which Spanish key was used.
        /// </summary>
        private static readonly Dictionary<string, string> inglesClaves = new Dictionary<string, string>
        {
            { "Activa", "Enabled" },
            { "Activo", "Enabled" },
            { "Activos", "Enabled" },
            { "Alto", "Height" },
            { "Diametro", "Diameter" },
            { "Altura de las piedras", "Stone height" },
            { "Altura del acertijo", "Riddle height" },
            { "Brillo metal", "Metal shine" },
            { "Clavar con martillo", "Hammer fixing" },
            { "Colgar giro", "Hook rotation" },
            { "Colgar posicion", "Hook position" },
            { "Coloca con la tecla del tesoro", "Treasure key places" },
            { "Minutos encendido", "Burn minutes" },
            { "Nombre del gancho", "Hook name" },
            { "Objeto", "Item" },
            { "Peso", "Weight" },
            { "Precio", "Price" },
            { "Probabilidad (%)", "Chance (%)" },
            { "Segundos levantando", "Raise seconds" },
            { "Tamano", "Size" },
            { "Tecla", "Key" },
            { "Tecla activar (reserva)", "Activate key (spare)" },
            { "Tecla colocar", "Place key" },
            { "Tecla encender", "Light key" },
            { "Tecla tesoro", "Treasure key" },
            { "Tesoro", "Treasure" },
            { "Tesoro encontrado en partidas", "Treasure found in saves" },
            { "Tesoro giro", "Treasure rotation" },
            { "Tesoro isla", "Treasure island" },
            { "Tesoro sitio", "Treasure position" },
            { "Textos", "Texts" },
            { "Tienda giro", "Shop rotation" },
            { "Tienda isla", "Shop island" },
            { "Tienda separacion", "Shop spacing" },
            { "Tienda sitio", "Shop position" },
            { "Tormenta", "Storm" },
            { "Tormenta distancia", "Storm distance" },
            { "Tormenta espera (minutos)", "Storm cooldown (minutes)" },
            { "Vender de noche", "Sell at night" },
            { "Vender en la tienda", "Sell in shop" },
            { "Vender gancho", "Sell hook" },
            { "Ver todas (pruebas)", "Show all (testing)" },
            { "Adorno a colocar con F10", "Item to place (dev)" },
            { "Tinte casco", "Helmet tint" },
            { "Tinte farol", "Lantern tint" },
            { "Tinte remaches", "Rivets tint" },
            { "Tinte adornos", "Trim tint" },
            { "Tinte mascara", "Mask tint" },
            { "Tinte figura", "Figure tint" },
            { "Tinte hoja", "Blade tint" },
            { "Tinte espada", "Sword tint" },
            { "Tinte katana", "Katana tint" },
            { "Tinte madera", "Wood tint" },
            { "Tecla subir", "Raise key" },
            { "Tecla bajar", "Lower key" },
            { "Tinte guarda", "Guard tint" },
            { "Tinte empunadura", "Grip tint" },
            { "Tinte pomo", "Pommel tint" },
            { "Tinte bonsai", "Bonsai tint" },
            { "Tinte arbol", "Tree tint" },
            { "Color maceta de barro", "Color clay pot" },
            { "Tinte maceta", "Pot tint" },
            { "Tinte tierra", "Soil tint" },
            { "Tinte tronco", "Trunk tint" },
            { "Tinte ramas", "Branches tint" },
            { "Tinte capullos", "Buds tint" },
            { "Tinte nudo", "Knot tint" },
            { "Tinte flores", "Flowers tint" },
            { "Color placa", "Color plate" },
            { "Color adornos", "Color trim" },
            { "Color bandas", "Color bands" },
            { "Color boca", "Color mouth" },
            { "Color bronce", "Color bronze" },
            { "Color calados", "Color cutouts" },
            { "Color clavos", "Color nails" },
            { "Color cordon", "Color cord" },
            { "Color cordones", "Color cords" },
            { "Color cuero", "Color leather" },
            { "Color dientes", "Color teeth" },
            { "Color dorados", "Color gold" },
            { "Color empunadura", "Color grip" },
            { "Color flores", "Color flowers" },
            { "Color flores claras", "Color light flowers" },
            { "Color guarda y pomo", "Color guard and pommel" },
            { "Color guarda y remates", "Color guard and fittings" },
            { "Color hierro", "Color iron" },
            { "Color hoja", "Color blade" },
            { "Color hojas", "Color leaves" },
            { "Color hojitas", "Color small leaves" },
            { "Color huecos", "Color holes" },
            { "Color interior", "Color inside" },
            { "Color laca", "Color lacquer" },
            { "Color laton", "Color brass" },
            { "Color maceta", "Color pot" },
            { "Color madera", "Color wood" },
            { "Color madera y cuero", "Color wood and leather" },
            { "Color marca delante", "Color front mark" },
            { "Color mascara", "Color mask" },
            { "Color metal", "Color metal" },
            { "Color musgo", "Color moss" },
            { "Color patina", "Color patina" },
            { "Color piedra", "Color stone" },
            { "Color piedras", "Color gems" },
            { "Color piel del puno", "Color grip skin" },
            { "Color rendijas", "Color slits" },
            { "Color tierra", "Color soil" },
            { "Color tronco", "Color trunk" }
        };
        /// <summary>
        /// Fully qualified so it is not confused with UnityEngine.Random, which the using
        /// directives also bring in. The fixed seed 7 makes the sequence of draws identical on
        /// every run, so choices drawn from it repeat in the same order each session. Being static,
        /// every caller shares and advances one sequence.
        /// </summary>
        private static System.Random azar = new System.Random(7);

        public static string carpetaMod = "";

        /// <summary>
        /// Settings for one kind of shield. The three lists are created with the object and cannot
        /// be replaced; only their contents change.
        /// </summary>
        private class TipoEscudo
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
        /// Per-item record combining the item's ConfigEntry settings with the prefab and transform
        /// built for it. The nullable Vector3 fields use null for an item that has no such point.
        /// tipo refers to a TipoEscudo instance, which can be shared by several items.
        /// </summary>
        private class Adorno
        {
            public string nombre;
            public string nombreObjeto;
            public int indice;
            public GameObject prefab;
            public Transform puesto;
            public bool delJuego;
            public bool noVender;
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
            public Vector3? puntaLampara;
            public Vector3? centroMasa;
            public float[] poste;
        }
        /// <summary>
        /// Record for an item hidden in the world. adorno points at the Adorno it is based on and
        /// the ConfigEntry fields keep its settings. puesto, giroPuesto, poniendo and revisadoEn
        /// are plain fields rather than ConfigEntry values.
        /// </summary>
        private class Escondido
        {
            public string nombre;
            public Adorno adorno;
            public ConfigEntry<bool> activo;
            public ConfigEntry<string> raiz;
            public ConfigEntry<string> encontrado;
            public ConfigEntry<Vector3> sitio;
            public ConfigEntry<Vector3> giro;
            public float hundir;
            public AdornoItem puesto;
            public Vector3 giroPuesto;
            public bool poniendo;
            public string revisadoEn;
        }
        /// <summary>
        /// Accumulates vertices, UVs and triangle index lists for up to eight submeshes while a
        /// mesh is built in code. v and uv stay the same length as long as vertices are added only
        /// through Punto, so a vertex index is valid in both lists.
        /// </summary>
        private class Constructor
        {
            public List<Vector3> v = new List<Vector3>();
            public List<Vector2> uv = new List<Vector2>();
            /// <summary>
            /// One index list per submesh slot, 0 to 7. Calling Tri with any other m throws
            /// IndexOutOfRangeException.
            /// </summary>
            public List<int>[] sub = new List<int>[] { new List<int>(), new List<int>(), new List<int>(), new List<int>(), new List<int>(), new List<int>(), new List<int>(), new List<int>() };

            /// <summary>
            /// Returns the new vertex's index, which is the count minus one after the append. On an
            /// empty builder the first call returns 0 and the third returns 2.
            /// </summary>
            public int Punto(Vector3 p, Vector2 t)
            {
                v.Add(p);
                uv.Add(t);
                return v.Count - 1;
            }

            /// <summary>
            /// Adds triangle a, b, c to submesh m, oriented so its face points toward fuera. The
            /// face normal is the cross product of the edges a→b and a→c; for a=(0,0,0), b=(1,0,0),
            /// c=(0,1,0) it is (0,0,1). With fuera=(0,0,-1) the dot product is -1, so b and c are
            /// swapped and a, c, b is stored, flipping the winding. Only the sign of the dot
            /// matters, so fuera need not be normalized.
            /// </summary>
            public void Tri(int m, int a, int b, int c, Vector3 fuera)
            {
                Vector3 cara = Vector3.Cross(v[b] - v[a], v[c] - v[a]);
                // A squared length below 1e-16 means the cross product is shorter than 1e-8, so
                // the three points are collinear or nearly coincide. Such a triangle has no usable
                // orientation, so nothing is added for it.
                if (cara.sqrMagnitude < 1e-16f) return;
                // A dot product of exactly zero, with fuera lying in the triangle's plane, keeps
                // the given order.
                if (Vector3.Dot(cara, fuera) < 0f)
                {
                    int ayuda = b; b = c; c = ayuda;
                }
                sub[m].Add(a); sub[m].Add(b); sub[m].Add(c);
            }
        }

        /// <summary>
        /// Readonly and initialized to false, so its value cannot change while the game runs.
        /// </summary>
        private static readonly bool teclasPruebas = false;

        /// <summary>
        /// As a prefix this runs before PrefabsDirectory.Start, so whatever InsertarEnDirectorio
        /// adds is already in the directory when the game's own Start code executes.
        /// </summary>
        [HarmonyPatch(typeof(PrefabsDirectory), "Start")]
        private static class ParcheDirectorio
        {
            private static void Prefix(PrefabsDirectory __instance)
            {
                // While yo is null the call is skipped and Start runs on an unchanged directory.
                if (yo != null)
                {
                    yo.InsertarEnDirectorio(__instance, false);
                }
            }
        }

        /// <summary>
        /// Harmony fills ___heldItem from GoPointer's heldItem field; three leading underscores
        /// name an instance field of the patched class.
        /// </summary>
        [HarmonyPatch(typeof(GoPointer), "LateUpdate")]
        private static class ParcheGirarEnMano
        {
            private static void Postfix(PickupableItem ___heldItem)
            {
                AdornoItem adorno = ___heldItem as AdornoItem;
                if (adorno != null && adorno.girarEnMano)
                {
                    // Multiplying on the right turns the item 180 degrees about its own up axis,
                    // not the world's. This happens after the game's LateUpdate code has run. Only
                    // AdornoItems with girarEnMano set are affected; any other held item, or none,
                    // leaves the rotation untouched.
                    adorno.transform.rotation *= Quaternion.AngleAxis(180f, Vector3.up);
                }
            }
        }

        /// <summary>
        /// __0 is the first argument of ShowLookText, the button being looked at. The postfix
        /// replaces the prompt text the game just wrote in three cases: a sword that a rack
        /// accepts, an item that a non-lamp support accepts, and a sold incense burner looked at
        /// with empty hands.
        /// </summary>
        [HarmonyPatch(typeof(LookUI), "ShowLookText")]
        private static class ParcheMirar
        {
            /// <summary>
            /// Reflection handles are resolved on the first use and cached for all later calls.
            /// They name non-public members of LookUI and of the pointer's type, so if one is
            /// missing the patch returns and the game's own prompt stays.
            /// </summary>
            private static FieldInfo fPuntero;
            private static FieldInfo fTexto;
            private static MethodInfo mIzq;
            private static MethodInfo mDer;
            private static MethodInfo mEnMano;

            private static void Postfix(LookUI __instance, GoPointerButton __0)
            {
                // Any exception from reflection or the invoked methods is caught and discarded. A
                // failure leaves the prompt as the game set it, or partly rewritten, but never
                // propagates out of ShowLookText.
                try
                {
                    if (__0 == null) return;
                    // The four LookUI lookups run together, and they repeat on later calls only
                    // while "pointer" has not been found.
                    if (fPuntero == null)
                    {
                        Type t = typeof(LookUI);
                        BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                        fPuntero = t.GetField("pointer", f);
                        fTexto = t.GetField("controlsText", f);
                        mIzq = t.GetMethod("ShowLicon", f);
                        mDer = t.GetMethod("ShowRicon", f);
                    }
                    // If "pointer" was found but one of the other three lookups failed, that
                    // lookup is never retried, so this returns on every call.
                    if (fPuntero == null || fTexto == null || mIzq == null || mDer == null) return;
                    object punteroMirada = fPuntero.GetValue(__instance);
                    if (punteroMirada == null) return;
                    if (mEnMano == null)
                    {
                        // Looked up on the runtime type of the first pointer object seen and then
                        // cached, so later calls assume the pointer has that same type.
                        mEnMano = punteroMirada.GetType().GetMethod("GetHeldItem", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    }
                    // A held object that is not a ShipItem, or a pointer without GetHeldItem,
                    // counts as empty hands.
                    ShipItem llevo = mEnMano != null ? mEnMano.Invoke(punteroMirada, null) as ShipItem : null;
                    TextMesh texto = fTexto.GetValue(__instance) as TextMesh;
                    if (texto == null) return;
                    // With something in hand the patch never reaches the incense case and always
                    // returns here. If both a rack and a support accept the item, the support's
                    // "place" text is written last and wins. Lamp supports are excluded so they
                    // keep the game's own prompt.
                    if (llevo != null)
                    {
                        EspaderoItem rack = EspaderoItem.Apuntado(__0);
                        if (rack != null && rack.Admite(llevo))
                        {
                            mIzq.Invoke(__instance, null);
                            texto.text = "place sword\n";
                        }
                        SoporteItem compatible = __0 as SoporteItem;
                        if (compatible != null && !(compatible is SoporteLamparaItem) && compatible.Admite(llevo))
                        {
                            mIzq.Invoke(__instance, null);
                            texto.text = "place\n";
                        }
                        return;
                    }
                    IncensoItem inc = __0.GetComponent<IncensoItem>();
                    // Only sold burners get the new prompt; an unsold one keeps the game's text.
                    if (inc == null || !inc.sold) return;
                    // Empty text means the game showed no prompt for this target, so no icons or
                    // text are added.
                    if (texto.text == "") return;
                    // Both icons are shown to pair with the two lines of text written next, one
                    // per action.
                    mIzq.Invoke(__instance, null);
                    mDer.Invoke(__instance, null);
                    texto.text = "pick up\nuse";
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// As a prefix this runs RegistrarAntiguos before LoadGame's own code reads anything. While
        /// yo is null the call is skipped and loading proceeds unchanged.
        /// </summary>
        [HarmonyPatch(typeof(SaveLoadManager), "LoadGame")]
        private static class ParcheCargar
        {
            private static void Prefix()
            {
                if (yo != null)
                {
                    yo.RegistrarAntiguos();
                }
            }
        }

        /// <summary>
        /// Four values, each 0.16 above the previous: 0.15, 0.31, 0.47, 0.63. The array reference
        /// is readonly, but its elements can still be written.
        /// </summary>
        public static readonly float[] EspHuecos = new float[] { 0.15f, 0.31f, 0.47f, 0.63f };
        /// <summary>
        /// Public, static and not readonly, so any code can change this 1.6 factor for every later
        /// reader.
        /// </summary>
        public static float escalaIncensario = 1.6f;
        private static readonly Vector3 MD = new Vector3(0f, -0.035f, 0.052f);
        /// <summary>
        /// MXS and MZB have five entries, matching the five columns of every MFY and MFZ row. MFY,
        /// MFZ and MANCHO each have six rows or entries, so a row index from 0 to 5 is valid in all
        /// three and a column index runs from 0 to 4.
        /// </summary>
        private static readonly float[] MXS = new float[] { 0f, 0.028f, 0.052f, 0.072f, 0.086f };
        private static readonly float[] MZB = new float[] { 0.075f, 0.068f, 0.050f, 0.025f, -0.005f };
        private static readonly float[][] MFY = new float[][]
        {
            new float[] { -0.004f, -0.030f, -0.042f, -0.030f, -0.004f },
            new float[] { -0.046f, -0.050f, -0.050f, -0.044f, -0.032f },
            new float[] { -0.068f, -0.070f, -0.074f, -0.070f, -0.062f },
            new float[] { -0.108f, -0.108f, -0.106f, -0.096f, -0.088f },
            new float[] { -0.118f, -0.117f, -0.114f, -0.108f, -0.102f },
            new float[] { -0.138f, -0.137f, -0.135f, -0.132f, -0.128f }
        };
        private static readonly float[][] MFZ = new float[][]
        {
            new float[] { 0f, 0f, 0f, 0f, 0f },
            new float[] { 0f, 0.006f, 0.010f, 0.004f, 0f },
            new float[] { 0.012f, 0.012f, 0.008f, 0.003f, 0f },
            new float[] { 0.012f, 0.010f, 0.007f, 0.002f, 0f },
            new float[] { 0.008f, 0.006f, 0.004f, 0f, 0f },
            new float[] { 0.006f, 0.004f, 0f, -0.004f, -0.006f }
        };
        private static readonly float[] MANCHO = new float[] { 1f, 1f, 1f, 1f, 0.78f, 0.38f };

        /// <summary>
        /// Per-stone record: n and the ConfigEntry settings sit next to the GameObject, Collider
        /// and TextMesh built for the stone in the scene, plus the float verHasta.
        /// </summary>
        private class Piedra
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
        /// <summary>
        /// The four arrays ending in Serie are parallel: index i in each describes the same entry,
        /// five entries in all. An entry is added or removed by changing all four together, or an
        /// index valid in one runs past the end of another.
        /// </summary>
        private static readonly string[] islasSerie = new string[] { "island 21 M (Siren Song)", "island 41 (mirage mountain)", "island 9 E (dragon cliffs)", "island 26 Lagoon Temple", "island 25 (chronos)" };
        private static readonly Vector3[] sitiosSerie = new Vector3[] { new Vector3(-62.83f, 1.21f, -12.8f), new Vector3(49.28564f, 39.08909f, -20.81482f), new Vector3(-143.4772f, 21.36119f, -582.7357f), new Vector3(-70.32089f, 7.573862f, -21.66592f), new Vector3(417.0016f, 61.56003f, 363.5776f) };
        /// <summary>
        /// Gives a single float per entry, where the Piedra record keeps a Vector3 for giro.
        /// </summary>
        private static readonly float[] girosSerie = new float[] { 12.11f, -9.411242f, 8.237075f, -97.69967f, -129.7919f };
        /// <summary>
        /// Each text belongs with the island and position at the same index in the arrays above.
        /// </summary>
        private static readonly string[] acertijosSerie = new string[] { "Not all you see is truly there. Climb the mountain that lies to the eye.", "Where the dragons of stone watch over the sea, the third stone waits between the cliffs.", "Surtur's embers fell into the sea and swam away as fish of fire. Seek the town that bears their name.", "Time itself keeps the last stone. Find the place named after the lord of time.", "Here Thor struck down Surtur, the fire giant. The mountain split and a crater remains. The hammer still waits in its heart. Climb, and do not stop jumping." };
    }
}
