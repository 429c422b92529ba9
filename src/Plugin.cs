/*
 * Supplies shared helpers for the plugin class: it reads embedded images, translates Spanish
 * option names to English, binds and locks settings, rewrites their descriptions, spawns a chosen
 * item and builds the display tables. Resources are fetched by name, with a .jpg fallback and
 * transparent gzip unpacking. Settings are bound with Spanish names that are translated before
 * storage. OcultarAvanzado then tags every bound entry, so it only affects entries bound before it
 * runs. Display tables share one static mesh built on first use and are placed under a
 * caller-given root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace AdornosMod
{
    [BepInPlugin("com.selvavel.adornosmod", "Sailor's Keepsakes", "1.2.0")]
    public partial class Plugin : BaseUnityPlugin
    {
        const int indiceMjolnir = 20460;
        const string escenaTienda = "island 17 M (Mount Malefic)";
        const string raizTienda = "island 17 M (mount malefic) scenery";

        ConfigEntry<bool> generarActivo;
        ConfigEntry<string> generarCual;
        ConfigEntry<KeyCode> generarTecla;
        ConfigEntry<string> aColocar;
        const int NumMesas = 2;
        static Mesh mallaMesa;
        const float MesaLargo = 2f, MesaAncho = 0.85f;
        ConfigEntry<string> nombreGancho;
        ConfigEntry<bool> rumoresActivos;
        ConfigEntry<string> rumores;
        ConfigEntry<float> probRumor;
        ConfigEntry<bool> tesoroActivo, gincanaActiva, verTodas;
        ConfigEntry<string> tesoroRaiz, tesoroEncontrado, colocaConF9;
        ConfigEntry<Vector3> tesoroSitio, tesoroGiro;
        GameObject almacen;

        ConfigEntry<KeyCode> teclaTesoro, teclaColocar;
        bool registrado;
        static bool texturasSimples;

        const int maxEscudos = 20;
        Color colorEscudoMadera;
        Color colorEscudoMetal;
        const int indiceBonsai = 23530;
        const int indiceKatana = 23534;
        const float KR = 0.115f, KHB = 0.135f, KFZ = 1.1f;
        public const float KSubir = 0.21f, EscalaColgante = 1.4f,
                    EspAncho = 0.5f, EspAlto = 0.78f, EspFondo = -0.067f;
        const float YH = 0.30f, YRX = 0.105f, YRZ = 0.125f, YOJOS = 0.165f, YARRIBA = 0.62f;
        const int indiceIncensario = 23533;
        static Plugin yo;
        const float FarolLuzAlto = -0.34f;

        public const int desplazamiento = 3000;
        float relojTienda;
        float relojColgable;

        Type tipoColgable;
        ConfigEntry<KeyCode> teclaIncienso;

        float relojRumores;
        Material matPiedraCanto;
        ConfigEntry<float> tamPiedra, altoAcertijo;
        ConfigEntry<KeyCode> teclaActivar;

        float segundosEnPartida;
        float relojTesoro;

		/// <summary>
		/// Returns null only when neither the named resource nor its .jpg twin exists; for example
		/// a missing "x.png" is retried as "x.jpg".
		/// </summary>
		static byte[] Recurso(string nombre)
        {
            byte[] b = RecursoTal(nombre);
            if (b == null && nombre.EndsWith(".png")) b = RecursoTal(nombre.Substring(0, nombre.Length - ".png".Length) + ".jpg");
            // 0x1F 0x8B is the gzip header, so packed resources are inflated in full here while
            // plain ones pass through unchanged.
            if (b != null && b.Length > 2 && b[0] == 0x1F && b[1] == 0x8B)
            {
                using (var gz = new GZipStream(new MemoryStream(b), CompressionMode.Decompress))
                using (var salida = new MemoryStream()) { gz.CopyTo(salida); b = salida.ToArray(); }
            }
            return b;
        }

        /// <summary>
        /// Reads one embedded resource whole, under the "AdornosMod.Recursos." prefix, and returns
        /// null instead of throwing when it is absent.
        /// </summary>
        static byte[] RecursoTal(string nombre)
        {
            using (var flujo = Assembly.GetExecutingAssembly().GetManifestResourceStream("AdornosMod.Recursos." + nombre))
            {
                if (flujo == null) return null;
                using (var salida = new MemoryStream()) { flujo.CopyTo(salida); return salida.ToArray(); }
            }
        }

        /// <summary>
        /// Unknown or null text comes back unchanged, so comparisons against Ingles(...) still
        /// match when no translation exists.
        /// </summary>
        public static string Ingles(string es)
        {
            string en;
            return es != null && ingles.TryGetValue(es, out en) ? en : es;
        }

        /// <summary>
        /// An exact entry wins; otherwise numbered keys are translated piece by piece, for example
        /// "Fila 2 cuantos" becomes "Row 2 count" and "Piedra 1 sitio" becomes "Stone 1 position".
        /// </summary>
        static string ClaveIngles(string es)
        {
            string en;
            if (inglesClaves.TryGetValue(es, out en)) return en;
            return es.Replace("Fila ", "Row ").Replace("Piedra ", "Stone ")
                     .Replace(" cuantos", " count").Replace(" sitio", " position")
                     .Replace(" giro", " rotation").Replace(" isla", " island")
                     .Replace(" encontrada en partidas", " found in saves")
                     .Replace(" texto", " text");
        }

        /// <summary>
        /// Tests Spanish keys; the English key list in OcultarAvanzado mirrors these same rules and
        /// must change with them.
        /// </summary>
        static bool Bloqueada(string clave)
        {
            if (clave == "Tesoro isla" || clave == "Tesoro sitio" || clave == "Tesoro giro" || clave == "Ver todas (pruebas)") return true;
            if (clave.StartsWith("Fila ") && clave.EndsWith(" cuantos")) return true;
            return clave.StartsWith("Piedra ") &&
                   (clave.EndsWith(" texto") || clave.EndsWith(" isla") ||
                    clave.EndsWith(" sitio") || clave.EndsWith(" giro"));
        }

        ConfigEntry<T> B<T>(string sec, string clave, T valor, string desc)
        {
            return B(sec, clave, valor, new ConfigDescription(desc));
        }

        /// <summary>
        /// Binds under translated section and key names, so the config file shows English while
        /// callers keep using Spanish names.
        /// </summary>
        ConfigEntry<T> B<T>(string sec, string clave, T valor, ConfigDescription desc)
        {
            object fija;
            // A factory value keyed "section|key" overrides the default only when its runtime type
            // is T; a mismatched entry is ignored silently.
            if (fabrica.TryGetValue(sec + "|" + clave, out fija) && fija is T) valor = (T)fija;
            var entrada = Config.Bind(Ingles(sec), ClaveIngles(clave), valor, desc);
            // Without test keys, a locked entry edited in the file is forced back to its default
            // on every bind.
            if (!teclasPruebas && Bloqueada(clave) && !Equals(entrada.Value, valor)) entrada.Value = valor;
            return entrada;
        }

        /// <summary>
        /// Description has no public setter, so its compiler-generated backing field is written
        /// through reflection; if that field is not found, every option keeps its original
        /// description.
        /// </summary>
        void OcultarAvanzado()
        {
            var campo = typeof(ConfigEntryBase).GetField("<Description>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance);
            if (campo == null) { Logger.LogWarning("F1: no puedo ordenar las opciones"); return; }
            // Iterates over a copy of the keys so the loop never runs over the live collection.
            foreach (var def in new List<ConfigDefinition>(Config.Keys))
            {
                if (def.Section == Ingles("Generar objeto") || def.Section == "Textures") continue;
                var entrada = Config[def];
                var d = entrada.Description ?? ConfigDescription.Empty;
                // Existing tags are kept and one more attribute is appended.
                var tags = new List<object>(d.Tags ?? new object[0]);
                // Matches the translated keys because entries are stored under English names.
                bool oculta = def.Key == "Item to place (dev)" || def.Key == "Place key" ||
                              def.Key == "Treasure key" || def.Key == "Treasure key places" ||
                              def.Key == "Show all (testing)" || def.Key == "Treasure island" ||
                              def.Key == "Treasure position" || def.Key == "Treasure rotation" ||
                              (def.Key.StartsWith("Row ") && def.Key.EndsWith(" count")) ||
                              (def.Key.StartsWith("Stone ") && (def.Key.EndsWith(" text") || def.Key.EndsWith(" island") || def.Key.EndsWith(" position") || def.Key.EndsWith(" rotation")));
                // With test keys every entry stays visible as advanced; without them developer
                // entries are hidden from the settings browser.
                if (oculta && !teclasPruebas) tags.Add(new ConfigurationManagerAttributes { Browsable = false });
                else tags.Add(new ConfigurationManagerAttributes { IsAdvanced = true });
                campo.SetValue(entrada, new ConfigDescription(d.Description, d.AcceptableValues, tags.ToArray()));
            }
        }

        /// <summary>
        /// Acts only in a frame where the configured key went down, spawning is enabled, a main
        /// camera exists and registrado is set.
        /// </summary>
        void Generar()
        {
            if (generarActivo == null || !generarActivo.Value || !Input.GetKeyDown(generarTecla.Value) || Camera.main == null || !registrado) return;
            string eleccion = generarCual.Value;
            GameObject prefab = null;
            // The hook is taken from the game's prefab directory by a case-insensitive name
            // search, not from the mod's own list.
            if (eleccion == Ingles("Gancho"))
            {
                foreach (var obj in PrefabsDirectory.instance.directory)
                    if (obj != null && obj.name.ToLower().Contains("lamp hanger")) { prefab = obj; break; }
            }
            else
            {
                foreach (var a in adornos)
                {
                    if (a.delJuego || a.prefab == null) continue;
                    // Shields are named from their shape, for example "Escudo " plus tipo.forma,
                    // except the "Cometa sin umbo" type, whose name is fixed.
                    string nombre = a.tipo != null
                        ? (a.tipo.nombre == "Cometa sin umbo" ? "Escudo cometa sin umbo" : "Escudo " + a.tipo.forma)
                        : a.nombre;
                    if (Ingles(nombre) == eleccion) { prefab = a.prefab; break; }
                }
            }
            if (prefab == null) { Logger.LogWarning("GENERAR: no encuentro '" + eleccion + "'"); return; }
            var frente = Camera.main.transform;
            // Flattening the view direction keeps the item upright; looking straight up or down
            // leaves almost no horizontal part, so world forward is used instead.
            var horizontal = Vector3.ProjectOnPlane(frente.forward, Vector3.up);
            if (horizontal.sqrMagnitude < 0.01f) horizontal = Vector3.forward;
            // The spawn point follows the unflattened view, so it is 1.2 units along the gaze and
            // drops when looking down.
            var g = Instantiate(prefab, frente.position + frente.forward * 1.2f, Quaternion.LookRotation(horizontal.normalized, Vector3.up));
            // Instantiate appends "(Clone)"; the prefab's own name is restored.
            g.name = prefab.name;
            g.SetActive(true);
            var item = g.GetComponent<ShipItem>();
            if (item != null) item.sold = true;
            var guardar = g.GetComponent<SaveablePrefab>();
            if (guardar != null) guardar.RegisterToSave();
            Logger.LogInfo("GENERAR: " + eleccion);
        }

        /// <summary>
        /// Slot 0 keeps the unnumbered name; slot 1 gives "Mesa expositor 2".
        /// </summary>
        static string NombreMesa(int n) { return n == 0 ? "Mesa expositor" : "Mesa expositor " + (n + 1); }

        /// <summary>
        /// Calling again for the same slot replaces the earlier table instead of adding a second
        /// one.
        /// </summary>
        void PonerMesa(int n, Transform raiz)
        {
            if (mesaObj[n] != null) Destroy(mesaObj[n]);
            if (mallaMesa == null)
            {
                var c = new Constructor();
                // Table height equals its width (0.85); the 0.05 top slab has its upper face at
                // that height.
                float L = MesaLargo, A = MesaAncho, alto = A;
                Caja(c, new Vector3(0, alto - 0.025f, 0), new Vector3(L, 0.05f, A), 0);
                // Legs sit 0.07 in from each corner, for example at x ±0.93 for the 2-unit length,
                // and reach the underside of the top.
                foreach (float x in new[] { -L / 2 + 0.07f, L / 2 - 0.07f })
                    foreach (float z in new[] { -A / 2 + 0.07f, A / 2 - 0.07f })
                        Caja(c, new Vector3(x, (alto - 0.05f) / 2, z), new Vector3(0.07f, alto - 0.05f, 0.07f), 0);
                // Aprons run under both long edges; the lower rails at 0.12 tie the legs together.
                Caja(c, new Vector3(0, alto - 0.09f,  A / 2 - 0.07f), new Vector3(L - 0.14f, 0.08f, 0.03f), 0);
                Caja(c, new Vector3(0, alto - 0.09f, -A / 2 + 0.07f), new Vector3(L - 0.14f, 0.08f, 0.03f), 0);
                foreach (float x in new[] { -L / 2 + 0.07f, L / 2 - 0.07f })
                    Caja(c, new Vector3(x, 0.12f, 0), new Vector3(0.04f, 0.03f, A - 0.14f), 0);
                Caja(c, new Vector3(0, 0.12f, 0), new Vector3(L - 0.14f, 0.03f, 0.04f), 0);
                // Parts with last argument 1 form the felt: a 0.5-deep runner overhanging each end
                // by 0.03, sitting 0.003 above the wood, plus two 0.24 drops at the ends; the rest
                // use 0.
                Caja(c, new Vector3(0, alto + 0.003f, 0), new Vector3(L + 0.06f, 0.006f, 0.5f), 1);
                Caja(c, new Vector3(-(L / 2 + 0.03f), alto - 0.12f, 0), new Vector3(0.006f, 0.24f, 0.5f), 1);
                Caja(c, new Vector3(L / 2 + 0.03f, alto - 0.12f, 0), new Vector3(0.006f, 0.24f, 0.5f), 1);
                mallaMesa = Terminar(Facetar(c), "mesa expositor", 2);
            }
            var objeto = new GameObject("adornos mesa expositor " + (n + 1));
            mesaObj[n] = objeto;
            objeto.transform.parent = raiz;
            // Position and rotation come from the slot's settings and are local to raiz.
            objeto.transform.localPosition = mesaSitio[n].Value;
            objeto.transform.localRotation = Quaternion.Euler(mesaGiro[n].Value);
            objeto.AddComponent<MeshFilter>().sharedMesh = mallaMesa;
            // Materials are created afresh on each call, unlike the shared mesh, and their order
            // pairs with the 0 and 1 parts above.
            var madera = HacerMaterial(new Color(0.30f, 0.18f, 0.10f));
            var tapete = HacerMaterial(new Color(0.42f, 0.07f, 0.07f));
            Metalizar(madera, 0f, 0.35f);
            objeto.AddComponent<MeshRenderer>().sharedMaterials = new[] { madera, tapete };
            // The box spans floor to 0.86, just over the 0.85 top plus felt, and includes the 0.03
            // felt overhang at each end.
            var colisionador = objeto.AddComponent<BoxCollider>();
            colisionador.center = new Vector3(0f, 0.43f, 0f);
            colisionador.size = new Vector3(MesaLargo + 0.06f, 0.86f, MesaAncho);
            Logger.LogInfo("MESA " + (n + 1) + ": puesta en " + raiz.name);
        }
    }
}
