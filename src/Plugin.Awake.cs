/*
 * Builds every decoration at load time, adds each one to the shared adornos list through
 * CrearObjeto, then looks it up again by name to texture or metallize its materials and reshape
 * its colliders. Each item or group of items sits in its own try/catch, so a missing mesh or
 * texture only loses that group and loading goes on. After the items come the options for the
 * hook, the two display tables, the rumors and the spawn keys. The English names for the spawn
 * dropdown are gathered only once every item exists. It then hooks scene loading, sets the static
 * yo, applies the Harmony patches, inserts the items into a prefabs directory if one already
 * exists, and last starts the Registrar coroutine.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AdornosMod
{
    //Adds new decorations ("adornos") to the game, each with its own mesh.
    public partial class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// The whole setup runs here in one pass, and the order matters: later lookups with
        /// adornos.Find only see items that CrearObjeto has already added, and options such as
        /// escalaIncensario must be set before the builder that reads them is called.
        /// </summary>
        private void Awake()
        {
            //Textures of the items: Detailed (realistic textures) or Simple (flat, like the game)
            texturasSimples = Config.Bind("Textures", "Texture style", "Detailed",
                new ConfigDescription("Detailed = realistic textures (default). Simple = low-detail textures, closer to Sailwind's own style. Restart the game to apply.",
                new AcceptableValueList<string>("Detailed", "Simple"))).Value == "Simple";
            //Parent of the mod's own models, kept inactive so nothing in them runs at once.
            //It is never destroyed, so every spawned copy stays valid.
            almacen = new GameObject("AdornosMod almacen");
            // The holder is switched off before anything is placed under it, so no model parked
            // here ever renders or runs its scripts; only copies taken out of it become active.
            almacen.SetActive(false);
            // DontDestroyOnLoad only works on a root object, and almacen has no parent. Without
            // this call the first scene change would destroy every model the shops copy from.
            UnityEngine.Object.DontDestroyOnLoad(almacen);
            // Info.Location is the path of the plugin's own assembly, so carpeta is the folder
            // next to the DLL, where the .malla meshes and textures are looked for.
            string carpeta = Path.GetDirectoryName(Info.Location);
            // The folder is also kept in the field carpetaMod, while the local carpeta is what the
            // loaders below receive.
            carpetaMod = carpeta;
            try
            {
                string carpetaEscudos = Path.Combine(carpeta, "Shields");
                // The older folder name is used only when "Shields" does not exist. If neither
                // folder exists, CargarEscudos is still called with the "Escudos" path.
                if (!Directory.Exists(carpetaEscudos)) carpetaEscudos = Path.Combine(carpeta, "Escudos"); //old name
                CargarEscudos(carpetaEscudos);
            }
            catch (Exception ex) { Logger.LogError("ESCUDOS: " + ex); }
            //Each item is loaded on its own: if one fails, the rest still come out.
            try { CargarMjolnir(carpeta); } catch (Exception ex) { Logger.LogError("MJOLNIR: " + ex); }
            // The local is declared outside the try and only assigned inside it, so a failing
            // CrearObjeto leaves it unassigned but still compiles.
            Adorno casco;
            try
            {
                // The tint names and default colors are passed as two arrays of equal length. The
                // viking helmet passes null as the last argument, while the items from the bonsais
                // on pass raizTienda.
                CrearObjeto("Casco", "viking helmet", 20461, LeerMalla("casco_vikingo.malla"),
                    new[] {"Tinte casco"}, new[] {Color.white}, 350, 2f, new Vector3(-412.89f, 3.29f, 285.45f),
                    Vector3.zero, new Vector3(0f, -0.05f, -0.2f), new Vector3(50f, 180f, 0f),
                    "floor", null);
                // Find matches nombre exactly against the first argument of CrearObjeto. The null
                // checks skip texturing when CrearObjeto added nothing or left the prefab empty.
                casco = adornos.Find(z => z.nombre == "Casco");
                if (casco != null && casco.prefab != null)
                    Texturizar(casco.prefab.GetComponent<MeshRenderer>().sharedMaterials[0], "casco_vikingo");
            }
            catch (Exception ex) { Logger.LogError("CASCO: " + ex); }
            Adorno espada;
            try
            {
                CrearObjeto("Espada", "viking sword", 20462, LeerMalla("espada.malla"),
                    new[] {"Tinte hoja", "Tinte guarda", "Tinte empunadura", "Tinte pomo"},
                    new[] {Color.white, Color.white, Color.white, Color.white}, 450, 1.5f, new Vector3(-412.89f, 3.29f, 284f),
                    new Vector3(90f, 0f, 0f), new Vector3(0f, 0.1f, -0.13f), Vector3.zero,
                    "floor", null);
                espada = adornos.Find(z => z.nombre == "Espada");
                if (espada != null && espada.prefab != null)
                {
                    // sharedMaterials holds the materials shared by every copy of the prefab, so
                    // texturing them here changes every sword the shops later spawn.
                    var mEsp = espada.prefab.GetComponent<MeshRenderer>().sharedMaterials;
                    string[] nomEsp = {"hoja", "guarda", "empunadura", "pomo"};
                    // The loop is bounded by both arrays. If the mesh had only 3 material slots,
                    // hoja, guarda and empunadura would be textured and pomo skipped, with no
                    // exception.
                    for (int e = 0; e < nomEsp.Length && e < mEsp.Length; e++)
                        Texturizar(mEsp[e], "espada_" + nomEsp[e]);
                }
            }
            catch (Exception ex) { Logger.LogError("ESPADA: " + ex); }
            //Every one of them is its own item, with its own name, description, price and shop place.
            try
            {
                // All three bonsais share one try, so if the pine throws, the maple and the cherry
                // are never created either.
                CrearObjeto("Bonsai pino", "pine bonsai", indiceBonsai, LeerMalla("bonsai_pino.malla"),
                    new[] {"Tinte bonsai"}, new[] {Color.white}, 250, 3f, new Vector3(-412.2f, 3.29f, 285.45f),
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    "floor", raizTienda);

                // The maple mesh comes from ArbolEnMaceta, which takes the mesh file and two
                // floats instead of a plain LeerMalla. Its pot and soil get brown default colors
                // rather than white.
                CrearObjeto("Bonsai arce", "maple bonsai", 23531,
                    ArbolEnMaceta("bonsai_arce.malla", 0.22f, 0.15f),
                    new[] {"Tinte arbol", "Color maceta de barro", "Color tierra"},
                    new[] {Color.white, new Color(0.42f, 0.25f, 0.14f), new Color(0.24f, 0.16f, 0.11f)}, 250, 3f, new Vector3(-411.6f, 3.29f, 285.45f),
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    "floor", raizTienda);

                CrearObjeto("Bonsai cerezo", "cherry bonsai", 23532,
                    LeerMalla("bonsai_cerezo.malla"),
                    new[] {"Tinte maceta", "Tinte tierra", "Tinte tronco", "Tinte ramas",
                           "Tinte capullos", "Tinte nudo", "Tinte flores"},
                    new[] {Color.white, Color.white, Color.white, Color.white, Color.white, Color.white, Color.white}, 300, 4f, new Vector3(-411f, 3.29f, 285.45f),
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    "floor", raizTienda);
            }
            catch (Exception ex) { Logger.LogError("BONSAIS: " + ex); }
            // Texturing has its own try so that a texture error cannot stop the bonsais from being
            // created. If one bonsai failed to be created, Find returns null and only that one is
            // skipped.
            try
            {
                var bPino = adornos.Find(z => z.nombre == "Bonsai pino");
                if (bPino != null && bPino.prefab != null)
                    Texturizar(bPino.prefab.GetComponent<MeshRenderer>().sharedMaterials[0], "bonsai_pino");

                var bArce = adornos.Find(z => z.nombre == "Bonsai arce");
                if (bArce != null && bArce.prefab != null)
                    Texturizar(bArce.prefab.GetComponent<MeshRenderer>().sharedMaterials[0], "bonsai_arce");

                var bCer = adornos.Find(z => z.nombre == "Bonsai cerezo");
                if (bCer != null && bCer.prefab != null)
                {
                    var mats = bCer.prefab.GetComponent<MeshRenderer>().sharedMaterials;
                    string[] nomBon = {"maceta", "tierra", "tronco", "ramas", "capullos", "nudo", "flores"};
                    // The names follow the order of the cherry's seven tints, so material t is
                    // textured as bonsai_cerezo_ plus the name at index t.
                    for (int t = 0; t < nomBon.Length && t < mats.Length; t++)
                        Texturizar(mats[t], "bonsai_cerezo_" + nomBon[t]);
                    // Index 0 is the pot (maceta). Its glossiness is set after Texturizar, so 0.75
                    // is the last value written. If the mesh has fewer than 7 materials, mats[6]
                    // on the next line throws into the catch below.
                    mats[0].SetFloat("_Glossiness", 0.75f);
                    // Index 6 is the flowers material (flores), which gets Recortar with 0.4.
                    Recortar(mats[6], 0.4f);
                }
            }
            catch (Exception ex) { Logger.LogError("BONSAI PINO: " + ex); }
            Adorno incensario;
            try
            {
                // The value is clamped to 0.5 to 4, so 10 becomes 4 and 0.2 becomes 0.5. It is
                // stored before HacerIncensario is called as an argument on the next statement, so
                // the builder always sees the clamped scale.
                escalaIncensario = Mathf.Clamp(B("Incensario", "Tamano", 1.6f,
                    "Incense burner scale (1 = 14 cm tall, real size; 1.6 = game scale). Needs a game restart").Value, 0.5f, 4f);
                CrearObjeto("Incensario", "incense burner", indiceIncensario, HacerIncensario(),
                    new[] {"Color bronce", "Color huecos", "Color patina"},
                    new[] {new Color(0.55f, 0.37f, 0.17f), new Color(0.10f, 0.08f, 0.05f), new Color(0.30f, 0.46f, 0.36f)}, 220, 2f, new Vector3(-410.4f, 3.29f, 285.45f),
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    "floor", raizTienda);
                // This assigns the local declared above the try, not a field.
                incensario = adornos.Find(z => z.nombre == "Incensario");
                if (incensario != null && incensario.prefab != null)
                {
                    var gm = B("Incensario", "Brillo metal", 0.35f,
                        "How shiny the bronze is (0 = matte, 0.6 = very polished). Needs a game restart");
                    // Clamp01 keeps the gloss from the option between 0 and 1, for example 1.5
                    // becomes 1, while the first value is fixed at 0.75.
                    Metalizar(incensario.prefab.GetComponent<MeshRenderer>().sharedMaterials[0], 0.75f, Mathf.Clamp01(gm.Value));
                }
                teclaIncienso = B("Incensario", "Tecla encender", KeyCode.R,
                    "Looking at an incense burner, lights it or puts it out (right click also works)");
                // The number of minutes is read once into the static IncensoItem.minutos, so a
                // change made in the config during play is not picked up here.
                IncensoItem.minutos = B("Incensario", "Minutos encendido", 10f,
                    "How long it burns before going out by itself (0 = never)").Value;
            }
            catch (Exception ex) { Logger.LogError("INCENSARIO: " + ex); }
            //Katanas and their stand.
            try
            {
                // The katanas pass "wall" where the helmets and bonsais passed "floor", and the
                // same offset vector as each other.
                CrearObjeto("Katana", "katana", indiceKatana, LeerMalla("katana.malla"),
                    new[] {"Tinte katana"}, new[] {Color.white}, 600, 1.2f, new Vector3(-409.6f, 3.29f, 285.45f),
                    Vector3.zero, new Vector3(0f, 0.02f, -0.12f), Vector3.zero,
                    "wall", raizTienda);
                CrearObjeto("Katana enfundada", "sheathed katana", 23548, LeerMalla("katana_enfundada.malla"),
                    new[] {"Tinte katana"}, new[] {Color.white}, 700, 1.6f, new Vector3(-409f, 3.29f, 285.45f),
                    Vector3.zero, new Vector3(0f, 0.02f, -0.12f), Vector3.zero,
                    "wall", raizTienda);
                CrearObjeto("Katana ornamentada", "ornate katana", 23549, LeerMalla("katana_ornamentada.malla"),
                    new[] {"Tinte katana"}, new[] {Color.white}, 2000, 1.6f, new Vector3(-408.4f, 3.29f, 285.45f),
                    Vector3.zero, new Vector3(0f, 0.02f, -0.12f), Vector3.zero,
                    "wall", raizTienda);

                // Each pair is an item name and a texture base name; the plain and the sheathed
                // katana share the "katana" texture.
                foreach (var kv in new[] {new[] {"Katana", "katana"}, new[] {"Katana enfundada", "katana"},
                                          new[] {"Katana ornamentada", "katana_ornamentada"}})
                {
                    var katana = adornos.Find(z => z.nombre == kv[0]);
                    if (katana != null && katana.prefab != null)
                        Texturizar(katana.prefab.GetComponent<MeshRenderer>().sharedMaterials[0], kv[1]);
                }

                // The stand's mesh comes from HacerSoporteKatana rather than a file.
                CrearObjeto("Soporte katana", "katana stand", 23535, HacerSoporteKatana(),
                    new[] {"Color madera", "Color adornos"},
                    new[] {new Color(0.42f, 0.09f, 0.07f), new Color(0.8f, 0.62f, 0.26f)}, 150, 3f, new Vector3(-409.6f, 3.29f, 284.6f),
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    "floor", raizTienda);
                var soporte = adornos.Find(z => z.nombre == "Soporte katana");
                if (soporte != null && soporte.prefab != null)
                {
                    // If CrearObjeto gave the prefab no BoxCollider, bc is null and the next line
                    // throws into this group's catch.
                    BoxCollider bc = soporte.prefab.GetComponent<BoxCollider>();
                    // The center y is half the height (0.024 / 2 = 0.012), so the thin box starts
                    // at the pivot and rises 2.4 cm, 90 cm long and 13 cm deep.
                    bc.center = new Vector3(0f, 0.012f, 0f);
                    bc.size = new Vector3(0.9f, 0.024f, 0.13f);
                }
            }
            catch (Exception ex) { Logger.LogError("KATANA: " + ex); }
            try
            {
                // The zweihander passes 4082 as its price, the highest in this file.
                CrearObjeto("Zweihander", "zweihander", 23536, LeerMalla("zweihander.malla"),
                    new[] {"Tinte espada"}, new[] {Color.white}, 4082, 3.5f, new Vector3(-411.5f, 3.29f, 283.4f),
                    new Vector3(90f, 0f, 0f), new Vector3(0f, 0.1f, -0.13f), Vector3.zero,
                    "wall", raizTienda);
                var zw = adornos.Find(z => z.nombre == "Zweihander");
                if (zw != null && zw.prefab != null)
                    Texturizar(zw.prefab.GetComponent<MeshRenderer>().sharedMaterials[0], "zweihander");

                CrearObjeto("Cimitarra", "scimitar", 23537, LeerMalla("cimitarra.malla"),
                    new[] {"Tinte espada"}, new[] {Color.white}, 500, 1.4f, new Vector3(-412.2f, 3.32f, 285.45f),
                    new Vector3(90f, 0f, 0f), new Vector3(0f, 0.1f, -0.13f), Vector3.zero,
                    "wall", raizTienda);
                var cim = adornos.Find(z => z.nombre == "Cimitarra");
                if (cim != null && cim.prefab != null)
                    Texturizar(cim.prefab.GetComponent<MeshRenderer>().sharedMaterials[0], "cimitarra");
            }
            catch (Exception ex) { Logger.LogError("ESPADAS: " + ex); }
            try
            {
                // The steel helm has three tint names and default colors, one for each of the
                // three textures below.
                CrearObjeto("Yelmo cruzado", "crusader helm", 23538, LeerMalla("yelmo_acero.malla"),
                    new[] {"Tinte remaches", "Tinte casco", "Tinte adornos"},
                    new[] {Color.white, Color.white, Color.white}, 450, 2.5f, new Vector3(-411.6f, 3.29f, 285.45f),
                    Vector3.zero, new Vector3(0f, -0.05f, -0.2f), new Vector3(50f, 180f, 0f),
                    "wall", raizTienda);
                CrearObjeto("Yelmo cruzado negro", "black crusader helm", 23539, LeerMalla("yelmo_negro.malla"),
                    new[] {"Tinte casco"}, new[] {Color.white}, 550, 2.5f, new Vector3(-411f, 3.29f, 285.45f),
                    Vector3.zero, new Vector3(0f, -0.05f, -0.2f), new Vector3(50f, 180f, 0f),
                    "wall", raizTienda);

                var yAcero = adornos.Find(z => z.nombre == "Yelmo cruzado");
                if (yAcero != null && yAcero.prefab != null)
                {
                    var mats = yAcero.prefab.GetComponent<MeshRenderer>().sharedMaterials;
                    // The bound of 3 matches the three tints, so slots 0 to 2 get yelmo_acero_0,
                    // yelmo_acero_1 and yelmo_acero_2, and any extra slots are left untextured.
                    for (int k = 0; k < mats.Length && k < 3; k++)
                        Texturizar(mats[k], "yelmo_acero_" + k);
                }
                var yNeg = adornos.Find(z => z.nombre == "Yelmo cruzado negro");
                if (yNeg != null && yNeg.prefab != null)
                    Texturizar(yNeg.prefab.GetComponent<MeshRenderer>().sharedMaterials[0], "yelmo_negro");
            }
            catch (Exception ex) { Logger.LogError("YELMOS: " + ex); }
            try
            {
                // The helmet stand is built in code by HacerSoporteCasco, and its front mark
                // shares the katana stand's default color.
                CrearObjeto("Soporte casco", "helmet stand", 23540, HacerSoporteCasco(),
                    new[] {"Color madera", "Color marca delante"},
                    new[] {new Color(0.22f, 0.13f, 0.08f), new Color(0.8f, 0.62f, 0.26f)}, 120, 2f, new Vector3(-410.4f, 3.29f, 285.45f),
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    "floor", raizTienda);
                var soporteC = adornos.Find(z => z.nombre == "Soporte casco");
                if (soporteC != null && soporteC.prefab != null)
                {
                    BoxCollider bcC = soporteC.prefab.GetComponent<BoxCollider>();
                    // As with the katana stand, the center is half the height (0.032 / 2), so the
                    // 20 by 20 cm box sits on the pivot.
                    bcC.center = new Vector3(0f, 0.016f, 0f);
                    bcC.size = new Vector3(0.2f, 0.032f, 0.2f);
                }
            }
            catch (Exception ex) { Logger.LogError("SOPORTE CASCO: " + ex); }
            try
            {
                CrearObjeto("Kabuto", "kabuto", 23541, LeerMalla("kabuto.malla"),
                    new[] {"Tinte casco", "Tinte mascara"},
                    new[] {Color.white, Color.white}, 700, 3f, new Vector3(-409.8f, 3.29f, 285.45f),
                    Vector3.zero, new Vector3(0f, -0.25f, -0.2f), new Vector3(50f, 180f, 0f),
                    "wall", raizTienda);
                var kab = adornos.Find(z => z.nombre == "Kabuto");
                if (kab != null && kab.prefab != null)
                {
                    var mats = kab.prefab.GetComponent<MeshRenderer>().sharedMaterials;
                    // Slots 0 and 1 are indexed directly, so a kabuto mesh with a single material
                    // throws into the catch after the helmet is already textured.
                    Texturizar(mats[0], "kabuto_casco");
                    Texturizar(mats[1], "kabuto_mascara");
                }
            }
            catch (Exception ex) { Logger.LogError("KABUTO: " + ex); }
            try
            {
                // The spartan helmet passes "floor" and zero vectors where the crusader helms pass
                // "wall" and offsets.
                CrearObjeto("Casco espartano", "spartan helmet", 23546, LeerMalla("espartano.malla"),
                    new[] {"Tinte casco"},
                    new[] {Color.white}, 600, 2.5f, new Vector3(-410.4f, 3.29f, 285.45f),
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    "floor", raizTienda);
                var esp = adornos.Find(z => z.nombre == "Casco espartano");
                if (esp != null && esp.prefab != null)
                    Texturizar(esp.prefab.GetComponent<MeshRenderer>().sharedMaterials[0], "espartano");
            }
            catch (Exception ex) { Logger.LogError("CASCO ESPARTANO: " + ex); }
            try
            {
                CrearObjeto("Figura caballero", "knight figurine", 23547, LeerMalla("caballero.malla"),
                    new[] {"Tinte figura", "Color madera", "Color placa"},
                    new[] {Color.white, new Color(0.22f, 0.13f, 0.08f), new Color(0.85f, 0.65f, 0.30f)}, 1500, 4f, new Vector3(-408f, 3.29f, 285.45f),
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    "floor", raizTienda);
                var fig = adornos.Find(z => z.nombre == "Figura caballero");
                if (fig != null && fig.prefab != null)
                {
                    var mats = fig.prefab.GetComponent<MeshRenderer>().sharedMaterials;
                    // Only slot 0 gets a texture.
                    Texturizar(mats[0], "caballero");
                    Metalizar(mats[1], 0f, 0.35f);
                    Metalizar(mats[2], 0.85f, 0.6f);
                }
                // The lantern passes "no" as its placement word, like the hanging incense burner
                // below.
                CrearObjeto("Farol arabe", "arabic lantern", 23553, LeerMalla("farol_arabe.malla"),
                    new[] {"Tinte farol"}, new[] {Color.white}, 300, 1.5f, new Vector3(-406.8f, 3.29f, 285.45f),
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    "no", raizTienda);
                var farol = adornos.Find(z => z.nombre == "Farol arabe");
                if (farol != null && farol.prefab != null)
                {
                    var mat = farol.prefab.GetComponent<MeshRenderer>().sharedMaterials[0];
                    Texturizar(mat, "farol_arabe");
                    // Recortar is applied after Texturizar on the same material, here with 0.5.
                    Recortar(mat, 0.5f);
                }
                // The bust is the priciest item here at 2500 and passes 8 as its float argument.
                CrearObjeto("Busto Nefertiti", "nefertiti bust", 23552, LeerMalla("nefertiti.malla"),
                    new[] {"Tinte figura"}, new[] {Color.white}, 2500, 8f, new Vector3(-407.4f, 3.29f, 285.45f),
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    "floor", raizTienda);
                var neft = adornos.Find(z => z.nombre == "Busto Nefertiti");
                if (neft != null && neft.prefab != null)
                    Texturizar(neft.prefab.GetComponent<MeshRenderer>().sharedMaterials[0], "nefertiti");
            }
            catch (Exception ex) { Logger.LogError("FIGURA CABALLERO: " + ex); }
            try
            {
                // The same two arrays are passed to both burners, so both items receive the same
                // array instances.
                string[] nomInce = {"Color laton", "Color calados", "Color hierro"};
                Color[] bCalados = {new Color(0.8f, 0.6f, 0.28f), new Color(0.05f, 0.04f, 0.03f), new Color(0.18f, 0.18f, 0.19f)};
                // One builder makes both variants: false gives the hanging burner and true gives
                // the wall burner, which sells for more and sits higher in the shop (3.85 against
                // 3.29).
                CrearObjeto("Incensario colgante", "hanging incense burner", 23542,
                    HacerIncensarioColgante(false), nomInce, bCalados, 260, 2f, new Vector3(-409.2f, 3.29f, 285.45f),
                    Vector3.zero, new Vector3(0f, -0.55f, -0.08f), Vector3.zero,
                    "no", raizTienda);
                CrearObjeto("Incensario de pared", "wall incense burner", 23543,
                    HacerIncensarioColgante(true), nomInce, bCalados, 320, 3f, new Vector3(-408.6f, 3.85f, 285.45f),
                    Vector3.zero, Vector3.zero, Vector3.zero,
                    "wall", raizTienda);
                foreach (var n in new[] {"Incensario colgante", "Incensario de pared"})
                {
                    var inc = adornos.Find(z => z.nombre == n);
                    if (inc != null && inc.prefab != null)
                    {
                        var mats = inc.prefab.GetComponent<MeshRenderer>().sharedMaterials;
                        // Brass in slot 0 and iron in slot 2 are metallized; the openwork in slot
                        // 1 keeps its plain dark color.
                        Metalizar(mats[0], 0.75f, 0.45f);
                        Metalizar(mats[2], 0.5f, 0.2f);
                    }
                }
            }
            catch (Exception ex) { Logger.LogError("INCENSARIOS COLGANTES: " + ex); }
            try
            {
                // The rack and the lamp bracket pass -90 degrees on x as their first vector, where
                // the others pass zero.
                CrearObjeto("Espadero", "sword rack", 23544, HacerEspadero(),
                    new[] {"Color madera", "Color clavos"},
                    new[] {new Color(0.55f, 0.38f, 0.2f), new Color(0.12f, 0.12f, 0.12f)}, 300, 4f, new Vector3(-411.6f, 3.29f, 285.45f),
                    new Vector3(-90f, 0f, 0f), Vector3.zero, Vector3.zero,
                    "wall", raizTienda);
                var espadero = adornos.Find(z => z.nombre == "Espadero");
                if (espadero != null && espadero.prefab != null)
                {
                    BoxCollider bc = espadero.prefab.GetComponent<BoxCollider>();
                    // The collider takes the mesh bounds in x and y but a fixed depth. A center z
                    // of -0.024 with size 0.024 makes the box span z from -0.036 to -0.012.
                    Bounds bo = espadero.prefab.GetComponent<MeshFilter>().sharedMesh.bounds;
                    bc.center = new Vector3(bo.center.x, bo.center.y, -0.024f);
                    bc.size = new Vector3(bo.size.x, bo.size.y, 0.024f);
                }
            }
            catch (Exception ex) { Logger.LogError("ESPADERO: " + ex); }
            try
            {
                // The bracket has a single iron material and is metallized like the iron of the
                // hanging burners (0.5, 0.2).
                CrearObjeto("Soporte lampara", "lamp bracket", 23545, HacerSoporteLampara(),
                    new[] {"Color hierro"}, new[] {new Color(0.18f, 0.18f, 0.19f)}, 120, 2f, new Vector3(-411f, 3.29f, 285.45f),
                    new Vector3(-90f, 0f, 0f), Vector3.zero, Vector3.zero,
                    "wall", raizTienda);
                var soporte = adornos.Find(z => z.nombre == "Soporte lampara");
                if (soporte != null && soporte.prefab != null)
                    Metalizar(soporte.prefab.GetComponent<MeshRenderer>().sharedMaterials[0], 0.5f, 0.2f);
            }
            catch (Exception ex) { Logger.LogError("SOPORTE LAMPARA: " + ex); }
            try
            {
                // Each row is the item name, the English name and the mesh file. Index 0 is the
                // floor post and index 1 the rail post, and the arrays below follow the same
                // order.
                string[][] postes = {new[] {"Poste farol", "lantern post", "poste_suelo.malla"},
                                     new[] {"Poste farol barandilla", "rail lantern post", "poste_barandilla.malla"}};
                Vector3[] puntas = {new Vector3(-0.54f, 2.056f, 0f), new Vector3(-0.54f, 1.756f, 0f)};
                float[] altoPoste = {2.385f, 2.085f};
                for (int i = 0; i < 2; i++)
                {
                    // The ids come from 23550 + i, so 23550 and 23551. The floor post costs 150
                    // with 14 as its float and the rail post 110 with 8. The shop spots are 0.9
                    // apart: x of -406.8 and -405.9.
                    CrearObjeto(postes[i][0], postes[i][1], 23550 + i, LeerMalla(postes[i][2]),
                        new[] {"Tinte madera", "Color hierro", "Color bronce"},
                        new[] {Color.white, new Color(0.16f, 0.16f, 0.17f), new Color(0.62f, 0.43f, 0.2f)},
                        i == 0 ? 150 : 110, i == 0 ? 14f : 8f,
                        new Vector3(-406.8f + i * 0.9f, 3.29f, 284.6f), Vector3.zero, Vector3.zero, Vector3.zero,
                        "floor", raizTienda);
                    var poste = adornos.Find(z => z.nombre == postes[i][0]);
                    // A post whose creation failed is skipped with continue, so the other post is
                    // still set up.
                    if (poste == null || poste.prefab == null) continue;
                    var mats = poste.prefab.GetComponent<MeshRenderer>().sharedMaterials;
                    Texturizar(mats[0], "poste_madera");
                    Metalizar(mats[1], 0.8f, 0.45f);
                    Metalizar(mats[2], 0.9f, 0.6f);
                    // The rail post's tip is 0.3 lower (1.756 against 2.056), the same gap as
                    // between the two heights in altoPoste (2.385 against 2.085).
                    poste.puntaLampara = puntas[i];
                    BoxCollider body = poste.prefab.GetComponent<BoxCollider>();
                    if (body != null)
                    {
                        // The body becomes a 14 cm square column from the pivot to the top. For
                        // the floor post, the center is 2.385 / 2 = 1.1925.
                        body.center = new Vector3(0f, altoPoste[i] / 2f, 0f);
                        body.size = new Vector3(0.14f, altoPoste[i], 0.14f);
                    }
                    // A child named "base" holds a second collider. Parenting with
                    // worldPositionStays false keeps its local position at zero, so it sits at the
                    // post's pivot, and it gets the post's layer and the ItemSubcollider tag.
                    GameObject estab = new GameObject("base");
                    estab.transform.SetParent(poste.prefab.transform, false);
                    estab.layer = poste.prefab.layer;
                    estab.tag = "ItemSubcollider";
                    BoxCollider sueloP = estab.AddComponent<BoxCollider>();
                    // It is a trigger, so it does not push against anything. The floor post gets a
                    // 60 by 60 cm foot 5 cm high, and the rail post a 13 by 17 cm plate 1.2 cm
                    // high.
                    sueloP.isTrigger = true;
                    sueloP.center = i == 0 ? new Vector3(0f, 0.025f, 0f) : new Vector3(0f, 0.006f, 0f);
                    sueloP.size = i == 0 ? new Vector3(0.6f, 0.05f, 0.6f) : new Vector3(0.13f, 0.012f, 0.17f);
                    // The center of mass is set low (4 cm for the floor post, 1 cm for the rail
                    // post) against the tall column above.
                    poste.centroMasa = new Vector3(0f, i == 0 ? 0.04f : 0.01f, 0f);
                    // Each post gets five numbers, the last of which is its own height from
                    // altoPoste.
                    poste.poste = i == 0
                        ? new[] {2.3f, 1f, 1.8f, 3f, altoPoste[i]}
                        : new[] {2f, 0.6f, 1f, 2.5f, altoPoste[i]};
                }
                // Both keys are read once as values into static fields, so a change made in the
                // config during play is not picked up here.
                SoporteLamparaItem.teclaSubir = B("Poste farol", "Tecla subir", KeyCode.PageUp,
                    "Holding a lantern post, raises it 10 cm (each post keeps its own height)").Value;
                SoporteLamparaItem.teclaBajar = B("Poste farol", "Tecla bajar", KeyCode.PageDown,
                    "Holding a lantern post, lowers it 10 cm").Value;
            }
            catch (Exception ex) { Logger.LogError("POSTES FAROL: " + ex); }
            // PrepararGincana receives the same plugin folder and has its own try, so a failure
            // there only logs an error.
            try { PrepararGincana(carpeta); }
            catch (Exception ex) { Logger.LogError("GINCANA: " + ex); }
            // The count covers everything in adornos at this point, so the optional hook added
            // below is not included.
            Logger.LogInfo("Sailor's Keepsakes loaded with " + adornos.Count + " items");
            //Optional extra item: a hook from the game itself.
            ConfigEntry<bool> venderGancho = B("Gancho", "Vender gancho", false,
                "Also sell a game hook in the tavern, to hang the items (HooksHangMore). Needs a game restart");
            nombreGancho = B("Gancho", "Nombre del gancho", "hook",
                "Only if the game lamp hook is not found: part of the name of the item to sell. Needs a game restart");
            if (venderGancho.Value)
            {
                // The hook entry is marked delJuego and gets no prefab, mesh or price here, only a
                // shop position and rotation.
                Adorno gancho = new Adorno();
                gancho.nombre = "Gancho";
                gancho.delJuego = true;
                gancho.tiendaPos = B("Gancho", "Tienda sitio", new Vector3(-412.89f, 3.29f, 286.1f),
                    "Where it is sold in the tavern (relative to the island)");
                gancho.tiendaGiro = B("Gancho", "Tienda giro", Vector3.zero,
                    "Rotation in the shop, in degrees");
                adornos.Add(gancho);
            }
            //Two display tables, each on its own island.
            string[] mesaIslas = new[] {"island 15 M (Fort) scenery", "island 1 A (gold rock) scenery"};
            // There is one default position and one rotation per table, matching the loop over m
            // from 0 to 1 and the two island names above.
            Vector3[] mesaSitiosDefecto = {new Vector3(-163.32f, 2.24f, 40.44f), new Vector3(1463.7f, 5f, -394.45f)};
            Vector3[] mesaGirosDefecto = {Vector3.zero, new Vector3(0f, 55f, 0f)};
            for (int m = 0; m < NumMesas; m++)
            {
                // NombreMesa(m) gives each table its own config section, so the island, position
                // and rotation of table 0 and table 1 never share keys.
                string nIsla = NombreMesa(m);
                mesaIsla[m] = B(nIsla, "Tienda isla", mesaIslas[m],
                    "Island of this display table (empty = no table). Placed with the place key choosing '" + nIsla + "'");
                mesaSitio[m] = B(nIsla, "Tienda sitio", mesaSitiosDefecto[m],
                    "Where this display table stands (relative to the island)");
                mesaGiro[m] = B(nIsla, "Tienda giro", mesaGirosDefecto[m],
                    "Rotation of this display table, in degrees");
            }
            // aColocar defaults to "Escudos", and teclaColocar defaults to F11.
            aColocar = B("General", "Adorno a colocar con F10", "Escudos",
                "Only for the author (debug build): which item the place key moves");
            teclaColocar = B("General", "Tecla colocar", KeyCode.F11,
                "Only for the author (debug build): look at a spot and press it to move the chosen shop there");
            rumoresActivos = B("Rumores", "Activos", true,
                "Tavern sailors (when you buy them a drink) sometimes tell clues about the Mjolnir");
            // The rumor texts are one string whose entries are separated by |.
            rumores = B("Rumores", "Textos", "The sirens still sing of a hammer lost long ago. Listen where their song is sung.",
                "Rumors, separated by |. They are mixed with the game special rumors");
            probRumor = B("Rumores", "Probabilidad (%)", 15f,
                "Out of 100 drinks given to a sailor, how many (roughly) end in our clue");
            //Names to choose from in the generator dropdown, in English.
            List<string> opciones = new List<string>();
            // Game items and items without a prefab are left out of the dropdown. Shields collapse
            // to one entry per shape through "Escudo " + forma, so two shield types with the same
            // shape give a single option. The only exception is "Cometa sin umbo", which gets its
            // own entry.
            foreach (var adorno in adornos)
            {
                if (adorno.delJuego || adorno.prefab == null) continue;
                string n2 = adorno.tipo != null ? "Escudo " + adorno.tipo.forma : adorno.nombre;
                if (adorno.tipo != null && adorno.tipo.nombre == "Cometa sin umbo") n2 = "Escudo cometa sin umbo";
                // Ingles turns the name into the English label, and the Contains check removes
                // duplicates after that step.
                n2 = Ingles(n2);
                if (!opciones.Contains(n2)) opciones.Add(n2);
            }
            // The hook's name is always added, even when venderGancho is off. This also means
            // opciones is never empty, so opciones[0] below always exists.
            opciones.Add(Ingles("Gancho"));
            //Test controls: spawn any item with a key, in front of you, for free.
            if (teclasPruebas)
            {
            // These three options are only bound when teclasPruebas is true. Otherwise the generar
            // fields keep whatever values they already hold.
            generarActivo = B("Generar objeto", "Activo", true,
                "Lets you spawn the mod items with the key (free, in front of you)");
            // The dropdown is limited to the names just collected, and the first of them is the
            // default.
            generarCual = B("Generar objeto", "Objeto", opciones[0],
                new ConfigDescription("The item that appears when you press the key",
                new AcceptableValueList<string>(opciones.ToArray())));
            generarTecla = B("Generar objeto", "Tecla", KeyCode.F7,
                "Key to spawn the chosen item in front of you");
            }
            // OcultarAvanzado is called only after every option above has been bound.
            OcultarAvanzado();
            // AlCargarEscena runs on each scene load from now on, after all items and options
            // exist.
            SceneManager.sceneLoaded += AlCargarEscena;
            // yo is set before any patch is applied.
            yo = this;
            // This first patch is not wrapped in a try, so a failure here ends Awake: the
            // directory insert and Registrar never run. The patches below are each wrapped and
            // only log a warning. Each patch has its own Harmony id.
            Harmony.CreateAndPatchAll(typeof(ParcheDirectorio), "com.selvavel.adornosmod");
            try { Harmony.CreateAndPatchAll(typeof(ParcheCargar), "com.selvavel.adornosmod.cargar"); }
            catch (Exception ex) { Logger.LogWarning("Old slots patch: " + ex.Message); }
            try { Harmony.CreateAndPatchAll(typeof(ParcheGirarEnMano), "com.selvavel.adornosmod.girar"); }
            catch (Exception ex) { Logger.LogWarning("GIRAR EN MANO: " + ex.Message); }
            try { Harmony.CreateAndPatchAll(typeof(ParcheMirar), "com.selvavel.adornosmod.mirar"); }
            catch (Exception ex) { Logger.LogWarning("No pude poner los iconos del incensario: " + ex.Message); }
            //If the directory already exists, add our items to it now.
            if (PrefabsDirectory.instance != null)
                InsertarEnDirectorio(PrefabsDirectory.instance, true);
            // Registrar starts last, once the items, options and patches are in place. If the
            // directory already existed, InsertarEnDirectorio has just run with true.
            StartCoroutine(Registrar());
        }
    }
}
