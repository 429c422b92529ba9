/*
 * Part of a BepInEx plugin class: it holds the config entries and layout constants, and it binds
 * each option under English names while Spanish names stay the internal keys. Binding takes a
 * factory default when one is stored for the Spanish "section|key" pair. Outside testing mode it
 * also forces locked entries back to that default. A later pass over the bound entries tags them
 * for the configuration manager, hiding the operational ones or marking the rest Advanced. A
 * hotkey spawns the selected item in front of the main camera and registers it for saving.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace AdornosMod
{
    [BepInPlugin("com.selvavel.adornosmod", "Sailor's Keepsakes", "1.0.2")]
    public partial class Plugin : BaseUnityPlugin
    {
        private const int indiceMjolnir = 20460;

        private ConfigEntry<bool> generarActivo; private ConfigEntry<string> generarCual; private ConfigEntry<KeyCode> generarTecla;
        private ConfigEntry<string> aColocar; private ConfigEntry<string> nombreGancho;
        private ConfigEntry<bool> rumoresActivos; private ConfigEntry<string> rumores; private ConfigEntry<float> probRumor;
        private ConfigEntry<bool> tesoroActivo; private ConfigEntry<bool> gincanaActiva; private ConfigEntry<bool> verTodas;
        private ConfigEntry<string> tesoroRaiz; private ConfigEntry<string> tesoroEncontrado; private ConfigEntry<string> colocaConF9;
        private ConfigEntry<Vector3> tesoroSitio; private ConfigEntry<Vector3> tesoroGiro; private ConfigEntry<KeyCode> teclaTesoro; private ConfigEntry<KeyCode> teclaColocar;
        private const string escenaTienda = "island 17 M (Mount Malefic)";
        private const string raizTienda = "island 17 M (mount malefic) scenery";

        private GameObject almacen;
        private bool registrado;

        private ConfigEntry<bool> venderDeNoche;

        private const int maxEscudos = 20;
        private Color colorEscudoMadera; private Color colorEscudoMetal;

        private const int indiceBonsai = 23530;
        private const int indiceKatana = 23534;

        private const float KR = 0.115f, KHB = 0.135f, KFZ = 1.1f;
        public const float KSubir = 0.21f;
        public const float EscalaColgante = 1.4f;
        public const float EspAncho = 0.5f, EspAlto = 0.78f, EspFondo = -0.067f;

        private const float YH = 0.3f, YRX = 0.105f, YRZ = 0.125f, YOJOS = 0.165f, YARRIBA = 0.62f;

        private const int indiceIncensario = 23533;

        private static Plugin yo;

        public const int desplazamiento = 3000;

        private float relojTienda; private Type tipoColgable;
        private float relojColgable;

        private ConfigEntry<KeyCode> teclaIncienso;

        private float relojRumores;

        private Material matPiedraCanto;
        private ConfigEntry<float> tamPiedra, altoAcertijo;
        private ConfigEntry<KeyCode> teclaActivar;
        private float segundosEnPartida;

        private float relojTesoro;

        /// <summary>
        /// Reads an embedded resource named "AdornosMod.Recursos." plus the given name into a byte
        /// array, or returns null if the assembly has no such resource.
        /// </summary>
        private static byte[] Recurso(string nombre)
        {
            using (Stream s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("AdornosMod.Recursos." + nombre))
            {
                if (s == null) return null;
                using (MemoryStream ms = new MemoryStream()) { s.CopyTo(ms); return ms.ToArray(); }
            }
        }

        // Las claves y los carteles internos se quedan en español; esto es solo lo que se dibuja
        public static string Ingles(string es)
        {
            string e;
            // Null, or a string with no entry in the table, comes back unchanged, so untranslated
            // text still shows.
            return es != null && ingles.TryGetValue(es, out e) ? e : es;
        }
        private static string ClaveIngles(string es)
        {
            string exacta;
            // An exact match in the key table wins; otherwise fragments are swapped one by one,
            // e.g. "Piedra 3 texto" becomes "Stone 3 texto" and then "Stone 3 text".
            if (inglesClaves.TryGetValue(es, out exacta)) return exacta;
            return es
                .Replace("Fila ", "Row ").Replace("Piedra ", "Stone ").Replace(" cuantos", " count")
                .Replace(" sitio", " position").Replace(" giro", " rotation").Replace(" isla", " island")
                .Replace(" encontrada en partidas", " found in saves").Replace(" texto", " text");
        }
        // Lo que no se toca jamás: al estado real (coordenadas de la isla, logística de pruebas).
        private static bool Bloqueada(string clave)
        {
            // This matches the Spanish keys, while OcultarAvanzado matches their English forms, so
            // both lists must change together if a key or its translation changes.
            if (clave == "Tesoro isla" || clave == "Tesoro sitio" || clave == "Tesoro giro" || clave == "Ver todas (pruebas)") return true;
            if (clave.StartsWith("Fila ") && clave.EndsWith(" cuantos")) return true;
            if (clave.StartsWith("Piedra ") && (clave.EndsWith(" texto") || clave.EndsWith(" isla") || clave.EndsWith(" sitio") || clave.EndsWith(" giro"))) return true;
            return false;
        }

        private ConfigEntry<T> B<T>(string sec, string clave, T valor, string desc)
        {
            return B(sec, clave, valor, new ConfigDescription(desc));
        }
        private ConfigEntry<T> B<T>(string sec, string clave, T valor, ConfigDescription desc)
        {
            object pref;
            // The stored default is used only if its runtime type is T; otherwise the value passed
            // in stays the default.
            if (fabrica.TryGetValue(sec + "|" + clave, out pref) && pref is T) valor = (T)pref;
            // Section and key are translated here, so the config file and every later lookup
            // through Config.Keys see only the English names.
            ConfigEntry<T> e = Config.Bind(Ingles(sec), ClaveIngles(clave), valor, desc);
            // Solo el flujo normal: sin teclas de pruebas, el estado real manda siempre
            if (!teclasPruebas && Bloqueada(clave) && !Equals(e.Value, valor)) e.Value = valor;
            return e;
        }
        // Fuera del generador: las operativas se ocultan (salvo con teclas de pruebas), el resto se marca Advanced
        private void OcultarAvanzado()
        {
            // Description has no public setter, so the auto-property's backing field is looked up
            // by reflection; if it is absent, a warning is logged and the entries keep their
            // descriptions.
            System.Reflection.FieldInfo fDesc = typeof(ConfigEntryBase).GetField("<Description>k__BackingField",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (fDesc == null) { Logger.LogWarning("F1: no puedo ordenar las opciones"); return; }
            var claves = new List<ConfigDefinition>(Config.Keys);
            foreach (ConfigDefinition k in claves)
            {
                // Sections were bound under translated names, so the comparison uses the
                // translated form too.
                if (k.Section == Ingles("Generar objeto")) continue;
                ConfigEntryBase c = Config[k];
                ConfigDescription dorig = c.Description ?? ConfigDescription.Empty;
                // Existing tags are kept, and the new attributes object is appended after them.
                var tags = new List<object>((object[])dorig.Tags ?? new object[0]);
                // These names must equal ClaveIngles output exactly, including the Row/Stone
                // patterns it produces.
                bool esOperativa = k.Key == "Item to place (dev)" || k.Key == "Place key" || k.Key == "Treasure key" || k.Key == "Treasure key places"
                    || k.Key == "Show all (testing)" || k.Key == "Treasure island" || k.Key == "Treasure position" || k.Key == "Treasure rotation"
                    || (k.Key.StartsWith("Row ") && k.Key.EndsWith(" count")) || (k.Key.StartsWith("Stone ") && (k.Key.EndsWith(" text") || k.Key.EndsWith(" island") || k.Key.EndsWith(" position") || k.Key.EndsWith(" rotation")));
                if (esOperativa && !teclasPruebas) tags.Add(new ConfigurationManagerAttributes { Browsable = false });
                else tags.Add(new ConfigurationManagerAttributes { IsAdvanced = true });
                // The text and acceptable values are carried over; only the tags array is
                // replaced.
                fDesc.SetValue(c, new ConfigDescription(dorig.Description, dorig.AcceptableValues, tags.ToArray()));
            }
        }

        private void Generar()
        {
            // Runs only while the feature is on and on the frame the configured key goes down.
            if (generarActivo == null || !generarActivo.Value || !Input.GetKeyDown(generarTecla.Value)) return;
            if (Camera.main == null || !registrado) return;
            string cual = generarCual.Value;
            GameObject prefab = null;
            if (cual == Ingles("Gancho"))
            {
                // The hook takes the first game prefab whose name contains "lamp hanger",
                // case-insensitively.
                foreach (GameObject o in PrefabsDirectory.instance.directory)
                    if (o != null && o.name.ToLower().Contains("lamp hanger")) { prefab = o; break; }
            }
            else
            {
                // The display name is rebuilt as the option list shows it: with no type the item's
                // own name, the "Cometa sin umbo" type as "Escudo cometa sin umbo", any other type
                // "Escudo " plus its shape, then translated; only items not flagged delJuego are
                // considered.
                foreach (Adorno a in adornos)
                    if (!a.delJuego && a.prefab != null && Ingles(a.tipo == null ? a.nombre : a.tipo.nombre == "Cometa sin umbo" ? "Escudo cometa sin umbo" : "Escudo " + a.tipo.forma) == cual) { prefab = a.prefab; break; }
            }
            if (prefab == null) { Logger.LogWarning("GENERAR: no encuentro '" + cual + "'"); return; }
            Transform cam = Camera.main.transform;
            // The facing is flattened to the horizontal; looking straight up or down leaves almost
            // nothing, so world forward is used instead.
            Vector3 frente = Vector3.ProjectOnPlane(cam.forward, Vector3.up);
            if (frente.sqrMagnitude < 0.01f) frente = Vector3.forward;
            // The position follows the full camera direction, pitch included, 1.2 units ahead,
            // while the rotation uses only the flattened facing, keeping the item upright.
            GameObject g = UnityEngine.Object.Instantiate(prefab, cam.position + cam.forward * 1.2f, Quaternion.LookRotation(frente.normalized, Vector3.up));
            // Copies the prefab's name so the clone does not carry Unity's "(Clone)" suffix.
            g.name = prefab.name;
            g.SetActive(true);
            ShipItem si = g.GetComponent<ShipItem>();
            // Marks the item as sold.
            if (si != null) si.sold = true;
            SaveablePrefab sp = g.GetComponent<SaveablePrefab>();
            // Registers the item with the save system when it has a SaveablePrefab component.
            if (sp != null) sp.RegisterToSave();
            Logger.LogInfo("GENERAR: " + cual);
        }

    }
}
