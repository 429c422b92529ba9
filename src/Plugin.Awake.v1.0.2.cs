/*
 * Builds the plugin's whole set of decorative items at startup and then wires the plugin into the
 * game. Awake creates a persistent inactive holder object and loads the shields and Mjolnir from
 * the plugin folder. It then registers each procedurally meshed item through CrearObjeto and
 * adjusts the finished prefab's materials or box collider by looking it up again in adornos. Each
 * item group runs in its own try/catch, so a failing group is logged and the rest still load.
 * Afterwards Awake reads the shop, rumour and spawn settings, applies the Harmony patches and
 * starts the Registrar coroutine. Metalizar and HacerMaterial set the same Standard-shader
 * properties in opposite directions.
 */
using System; 


using System.Collections.Generic; 


using System.IO; 

using System.Linq; 



using BepInEx; 

using BepInEx.Configuration; 

using HarmonyLib; 

using UIFoW; 

using UIFramework; 

using UnityEngine; 

using UnityEngine.SceneManagement; 

 

namespace AdornosMod 

{ 
    public partial class Plugin : BaseUnityPlugin 

    { 

        /// <summary>
        /// Order matters here: the adornos list is filled first, so the lookups, the noVender flag
        /// and the spawn list below see every item created so far. Patching and registration come
        /// last.
        /// </summary>
        void Awake() 

        { 

            // The holder is deactivated and marked DontDestroyOnLoad, so it survives scene changes
            // and anything parented under it stays inactive in the scene.
            almacen = new GameObject("AdornosMod almacen"); 

            almacen.SetActive(false); 

            UnityEngine.Object.DontDestroyOnLoad(almacen); 

 

            // Folder that holds the plugin's DLL. It is stored in carpetaMod and also passed to
            // the shield, Mjolnir and gincana loaders.
            string carpeta = Path.GetDirectoryName(Info.Location); 

            carpetaMod = carpeta; 

            try 

            { 

                string carpetaEscudos = Path.Combine(carpeta, "Shields"); 

                // The "Shields" folder is preferred. If it is missing, "Escudos" is used instead,
                // and that path is passed on even when it does not exist either.
                if (!Directory.Exists(carpetaEscudos)) carpetaEscudos = Path.Combine(carpeta, "Escudos"); 

                CargarEscudos(carpetaEscudos); 

            } 

            catch (Exception e) { Logger.LogError("ESCUDOS: " + e); } 

 

            // The Mjolnir loader gets its own try/catch, so a failure there is logged under its
            // own tag and does not stop the items after it.
            try { CargarMjolnir(carpeta); } catch (Exception e) { Logger.LogError("MJOLNIR: " + e); } 

 

            try 

            { 

                // The arguments are the internal name, a display name, an index, the mesh, one
                // label and one default colour per colour slot, a number, a factor, a shop
                // position, a rotation, two more offset/rotation vectors, a placement string and a
                // parent. The label and colour arrays are paired by position and have the same
                // length in every call here.
                CrearObjeto("Casco", "viking helmet", 20461, HacerMallaCasco(), 

                    new[] { "Color interior", "Color hierro", "Color bandas" }, 

                    new[] { new Color(0.3f, 0.2f, 0.13f), new Color(0.42f, 0.42f, 0.44f), new Color(0.3f, 0.29f, 0.28f) }, 

                    350, 2.0f, new Vector3(-412.89f, 3.29f, 285.45f), Vector3.zero, 

                    new Vector3(0f, -0.05f, -0.2f), new Vector3(50f, 180f, 0f), "floor", null); 

            } 

            catch (Exception e) { Logger.LogError("CASCO: " + e); } 

 

            try 

            { 

                CrearObjeto("Espada", "viking sword", 20462, HacerMallaEspada(), 

                    new[] { "Color hoja", "Color empunadura", "Color guarda y pomo" }, 

                    new[] { new Color(0.55f, 0.55f, 0.58f), new Color(0.4f, 0.26f, 0.16f), new Color(0.62f, 0.48f, 0.22f) }, 

                    450, 1.5f, new Vector3(-412.89f, 3.29f, 284.0f), new Vector3(90f, 0f, 0f), 

                    new Vector3(0f, 0.1f, -0.13f), Vector3.zero, "floor", null); 

            } 

            catch (Exception e) { Logger.LogError("ESPADA: " + e); } 

 

            try 

            { 

                // The first three bonsai calls share one label array but pass different default
                // colours. The cherry bonsai passes its own seven-entry arrays instead.
                string[] coloresBonsai = { "Color maceta", "Color tierra", "Color tronco", "Color hojas" }; 

                CrearObjeto("Bonsai pino", "pine bonsai", indiceBonsai, HacerBonsaiPino(), 

                    coloresBonsai, 

                    new[] { new Color(0.55f, 0.28f, 0.2f), new Color(0.3f, 0.22f, 0.15f), new Color(0.36f, 0.27f, 0.2f), new Color(0.18f, 0.36f, 0.17f) }, 

                    250, 3.0f, new Vector3(-412.2f, 3.29f, 285.45f), Vector3.zero, Vector3.zero, Vector3.zero, "floor", raizTienda); 

                CrearObjeto("Bonsai arce", "maple bonsai", 23531, HacerBonsaiArce(), 

                    coloresBonsai, 

                    new[] { new Color(0.55f, 0.42f, 0.38f), new Color(0.24f, 0.16f, 0.11f), new Color(0.4f, 0.32f, 0.26f), new Color(0.82f, 0.12f, 0.16f) }, 

                    250, 3.0f, new Vector3(-411.6f, 3.29f, 285.45f), Vector3.zero, Vector3.zero, Vector3.zero, "floor", raizTienda); 

                CrearObjeto("Bonsai cerezo", "cherry bonsai", 23532, HacerBonsaiCerezo(), 

                    new[] { "Color maceta", "Color tierra", "Color tronco", "Color flores", "Color flores claras", "Color musgo", "Color hojitas" }, 

                    new[] { new Color(0.42f, 0.44f, 0.46f), new Color(0.3f, 0.22f, 0.15f), new Color(0.26f, 0.21f, 0.19f), new Color(0.96f, 0.6f, 0.72f), new Color(0.99f, 0.82f, 0.88f), new Color(0.33f, 0.47f, 0.22f), new Color(0.5f, 0.65f, 0.25f) }, 

                    300, 4.0f, new Vector3(-411.0f, 3.29f, 285.45f), Vector3.zero, Vector3.zero, Vector3.zero, "floor", raizTienda); 

            } 

            catch (Exception e) { Logger.LogError("BONSAIS: " + e); } 

 

            try 

            { 

                // The scale setting is clamped to 0.5–4. A configured 10 becomes 4 and 0.2 becomes
                // 0.5. It is read before HacerIncensario is called below.
                escalaIncensario = Mathf.Clamp(Bind("Incensario", "Tamano", 1.6f, 

                    "Incense burner scale (1 = 14 cm tall, real size; 1.6 = game scale). Needs a game restart").Value, 0.5f, 4f); 

                 

                CrearObjeto("Incensario", "incense burner", indiceIncensario, HacerIncensario(), 

                    new[] { "Color bronce", "Color huecos", "Color patina" }, 

                    new[] { new Color(0.55f, 0.37f, 0.17f), new Color(0.1f, 0.08f, 0.05f), new Color(0.3f, 0.46f, 0.36f) }, 

                    220, 2.0f, new Vector3(-410.4f, 3.29f, 285.45f), Vector3.zero, Vector3.zero, Vector3.zero, "floor", raizTienda); 

                // List.Find returns null when no item has this name, for example when CrearObjeto
                // threw. The null and prefab checks skip the material tweak in that case.
                Adorno ia = adornos.Find(z => z.nombre == "Incensario"); 

                if (ia != null && ia.prefab != null) 

                { 

                    var brilloMetal = Bind("Incensario", "Brillo metal", 0.35f, 

                        "How shiny the bronze is (0 = matte, 0.6 = very polished). Needs a game restart"); 

                    // Only the first shared material is made metallic, with metal 0.75 and the
                    // configured shine clamped to 0–1. Because the material is shared, every copy
                    // using it shows the change.
                    Metalizar(ia.prefab.GetComponent<MeshRenderer>().sharedMaterials[0], 0.75f, Mathf.Clamp01(brilloMetal.Value)); 

                } 

                teclaIncienso = Bind("Incensario", "Tecla encender", KeyCode.R, 

                    "Looking at an incense burner, lights it or puts it out (right click also works)"); 

                // The burn time is copied into a static field on IncensoItem without clamping. A
                // negative config value passes through unchanged.
                IncensoItem.minutos = Bind("Incensario", "Minutos encendido", 10.0f, 

                    "How long it burns before going out by itself (0 = never)").Value; 

            } 

            catch (Exception e) { Logger.LogError("INCENSARIO: " + e); } 

 

            try 

            { 

                CrearObjeto("Katana", "katana", indiceKatana, HacerKatana(), 

                    new[] { "Color hoja", "Color guarda y remates", "Color dorados", "Color piel del puno", "Color cordon" }, 

                    new[] { new Color(0.74f, 0.76f, 0.79f), new Color(0.22f, 0.22f, 0.24f), new Color(0.8f, 0.62f, 0.26f), new Color(0.88f, 0.85f, 0.76f), new Color(0.07f, 0.06f, 0.06f) }, 

                    600, 1.2f, new Vector3(-409.6f, 3.29f, 285.45f), 

                    Vector3.zero, new Vector3(0f, 0.02f, -0.12f), Vector3.zero, "wall", raizTienda); 

                // The katana's first material gets fixed metal and shine values, with no config
                // setting, unlike the incense burner above.
                Adorno k = adornos.Find(z => z.nombre == "Katana"); 

                if (k != null && k.prefab != null) 

                    Metalizar(k.prefab.GetComponent<MeshRenderer>().sharedMaterials[0], 0.8f, 0.5f); 

 

                CrearObjeto("Soporte katana", "katana stand", 23535, HacerSoporteKatana(), 

                    new[] { "Color madera", "Color adornos" }, 

                    new[] { new Color(0.42f, 0.09f, 0.07f), new Color(0.8f, 0.62f, 0.26f) }, 

                    150, 3.0f, new Vector3(-409.6f, 3.29f, 284.6f), Vector3.zero, Vector3.zero, Vector3.zero, "floor", raizTienda); 

                // The stand's box collider is replaced by a thin slab. Its centre is at y 0.012
                // and its height is 0.024, so it spans y 0 to 0.024, 0.9 wide and 0.13 deep.
                Adorno sk = adornos.Find(z => z.nombre == "Soporte katana"); 

                if (sk != null && sk.prefab != null) 

                { 

                    BoxCollider boxK = sk.prefab.GetComponent<BoxCollider>(); 

                    boxK.center = new Vector3(0f, 0.012f, 0f); 

                    boxK.size = new Vector3(0.9f, 0.024f, 0.13f); 

                } 

            } 

            catch (Exception e) { Logger.LogError("KATANA: " + e); } 

 

            try 

            { 

                CrearObjeto("Zweihander", "zweihander", 23536, HacerZweihander(), 

                    new[] { "Color hoja", "Color guarda y pomo", "Color cuero" }, 

                    new[] { new Color(0.74f, 0.76f, 0.79f), new Color(0.24f, 0.24f, 0.26f), new Color(0.33f, 0.2f, 0.12f) }, 

                    900, 3.5f, new Vector3(-411.5f, 3.29f, 283.4f), 

                    new Vector3(90f, 0f, 0f), new Vector3(0f, 0.1f, -0.13f), Vector3.zero, "wall", raizTienda); 

                CrearObjeto("Cimitarra", "scimitar", 23537, HacerCimitarra(), 

                    new[] { "Color hoja", "Color dorados", "Color cuero", "Color piedras" }, 

                    new[] { new Color(0.74f, 0.76f, 0.79f), new Color(0.8f, 0.62f, 0.26f), new Color(0.33f, 0.2f, 0.12f), new Color(0.55f, 0.06f, 0.08f) }, 

                    500, 1.4f, new Vector3(-412.2f, 3.32f, 285.45f), 

                    new Vector3(90f, 0f, 0f), new Vector3(0f, 0.1f, -0.13f), Vector3.zero, "wall", raizTienda); 

                // Both blades get the same treatment. Material 0 gets a stronger metal than
                // material 1, and any further materials are left as created. A prefab with fewer
                // than two materials throws, and the group's catch logs it.
                foreach (string n in new[] { "Zweihander", "Cimitarra" }) 

                { 

                    Adorno ad = adornos.Find(z => z.nombre == n); 

                    if (ad != null && ad.prefab != null) 

                    { 

                        Material[] mats = ad.prefab.GetComponent<MeshRenderer>().sharedMaterials; 

                        Metalizar(mats[0], 0.8f, 0.5f); 

                        Metalizar(mats[1], 0.7f, 0.35f); 

                    } 

                } 

            } 

            catch (Exception e) { Logger.LogError("ESPADAS: " + e); } 

 

            try 

            { 

                // One mesh instance is built and passed to both helm variants, so they share
                // geometry and differ only in colours, price and position.
                Mesh yelmo = HacerYelmo(); 

                string[] coloresYelmo = { "Color metal", "Color dorados", "Color rendijas" }; 

                CrearObjeto("Yelmo cruzado", "crusader helm", 23538, yelmo, coloresYelmo, 

                    new[] { new Color(0.62f, 0.64f, 0.67f), new Color(0.8f, 0.62f, 0.28f), new Color(0.03f, 0.03f, 0.03f) }, 

                    450, 2.5f, new Vector3(-411.6f, 3.29f, 285.45f), Vector3.zero, 

                    new Vector3(0f, -0.05f, -0.2f), new Vector3(50f, 180f, 0f), "wall", raizTienda); 

                CrearObjeto("Yelmo cruzado negro", "black crusader helm", 23539, yelmo, coloresYelmo, 

                    new[] { new Color(0.09f, 0.09f, 0.1f), new Color(0.95f, 0.74f, 0.28f), new Color(0.0f, 0.0f, 0.0f) }, 

                    550, 2.5f, new Vector3(-411.0f, 3.29f, 285.45f), Vector3.zero, 

                    new Vector3(0f, -0.05f, -0.2f), new Vector3(50f, 180f, 0f), "wall", raizTienda); 

                foreach (string n in new[] { "Yelmo cruzado", "Yelmo cruzado negro" }) 

                { 

                    Adorno ad = adornos.Find(z => z.nombre == n); 

                    if (ad != null && ad.prefab != null) 

                    { 

                        // Each helm gets its own config section named after the item, so the two
                        // shine values can be set separately. The same clamped shine is then
                        // applied to materials 0 and 1.
                        var brilloYelmo = Bind(n, "Brillo metal", 0.45f, 

                            "How shiny it is (0 = matte, 0.8 = mirror). Needs a game restart"); 

                        float brillo = Mathf.Clamp01(brilloYelmo.Value); 

                        Material[] mats = ad.prefab.GetComponent<MeshRenderer>().sharedMaterials; 

                        Metalizar(mats[0], 0.6f, brillo); 

                        Metalizar(mats[1], 0.6f, brillo); 

                    } 

                } 

            } 

            catch (Exception e) { Logger.LogError("YELMOS: " + e); } 

 

            try 

            { 

                CrearObjeto("Soporte casco", "helmet stand", 23540, HacerSoporteCasco(), 

                    new[] { "Color madera", "Color marca delante" }, 

                    new[] { new Color(0.22f, 0.13f, 0.08f), new Color(0.8f, 0.62f, 0.26f) }, 

                    120, 2.0f, new Vector3(-410.4f, 3.29f, 285.45f), Vector3.zero, Vector3.zero, Vector3.zero, "floor", raizTienda); 

                Adorno sc = adornos.Find(z => z.nombre == "Soporte casco"); 

                if (sc != null && sc.prefab != null) 

                { 

                    BoxCollider boxSc = sc.prefab.GetComponent<BoxCollider>(); 

                    // The helmet stand's collider becomes a 0.2 × 0.2 base, 0.032 tall and centred
                    // at 0.016, so it spans y 0 to 0.032.
                    boxSc.center = new Vector3(0f, 0.016f, 0f); 

                    boxSc.size = new Vector3(0.2f, 0.032f, 0.2f); 

                } 

            } 

            catch (Exception e) { Logger.LogError("SOPORTE CASCO: " + e); } 

 

            try 

            { 

                CrearObjeto("Kabuto", "kabuto", 23541, HacerKabuto(), 

                    new[] { "Color laca", "Color dorados", "Color cordones", "Color interior", "Color mascara", "Color dientes", "Color boca" }, 

                    new[] { new Color(0.07f, 0.06f, 0.06f), new Color(0.92f, 0.72f, 0.28f), new Color(0.55f, 0.08f, 0.08f), new Color(0.02f, 0.02f, 0.02f), new Color(0.12f, 0.115f, 0.11f), new Color(0.9f, 0.87f, 0.78f), new Color(0.02f, 0.02f, 0.02f) }, 

                    700, 3.0f, new Vector3(-409.8f, 3.29f, 285.45f), Vector3.zero, 

                    new Vector3(0f, -0.25f, -0.2f), new Vector3(50f, 180f, 0f), "wall", raizTienda); 

                Adorno kb = adornos.Find(z => z.nombre == "Kabuto"); 

                if (kb != null && kb.prefab != null) 

                { 

                    Material[] mats = kb.prefab.GetComponent<MeshRenderer>().sharedMaterials; 

                    // The lacquer material gets low metal but high shine, and the gold material
                    // gets high metal. The kabuto's other five materials are not touched.
                    Metalizar(mats[0], 0.1f, 0.7f); 

                    Metalizar(mats[1], 0.85f, 0.6f); 

                } 

            } 

            catch (Exception e) { Logger.LogError("KABUTO: " + e); } 

 

            try 

            { 

                string[] coloresInc = { "Color laton", "Color calados", "Color hierro" }; 

                Color[] defInc = { new Color(0.8f, 0.6f, 0.28f), new Color(0.05f, 0.04f, 0.03f), new Color(0.18f, 0.18f, 0.19f) }; 

                // The hanging version passes "no" where other items pass "floor" or "wall". The
                // two burners differ only by the flag given to HacerIncensarioColgante.
                CrearObjeto("Incensario colgante", "hanging incense burner", 23542, 

                    HacerIncensarioColgante(false), coloresInc, defInc, 

                    260, 2.0f, new Vector3(-409.2f, 3.29f, 285.45f), Vector3.zero, 

                    new Vector3(0f, -0.55f, -0.08f), Vector3.zero, "no", raizTienda); 

                CrearObjeto("Incensario de pared", "wall incense burner", 23543, 

                    HacerIncensarioColgante(true), coloresInc, defInc, 

                    320, 3.0f, new Vector3(-408.6f, 3.85f, 285.45f), Vector3.zero, 

                    Vector3.zero, Vector3.zero, "wall", raizTienda); 

                foreach (string n in new[] { "Incensario colgante", "Incensario de pared" }) 

                { 

                    Adorno ad = adornos.Find(z => z.nombre == n); 

                    if (ad != null && ad.prefab != null) 

                    { 

                        Material[] mats = ad.prefab.GetComponent<MeshRenderer>().sharedMaterials; 

                        Metalizar(mats[0], 0.75f, 0.45f); 

                        // Materials 0 and 2 are made metallic and material 1 is skipped, so that
                        // slot keeps the matte settings it was created with.
                        Metalizar(mats[2], 0.5f, 0.2f); 

                    } 

                } 

            } 

            catch (Exception e) { Logger.LogError("INCENSARIOS COLGANTES: " + e); } 

 

            try 

            { 

                CrearObjeto("Espadero", "sword rack", 23544, HacerEspadero(), 

                    new[] { "Color madera", "Color clavos" }, 

                    new[] { new Color(0.55f, 0.38f, 0.2f), new Color(0.12f, 0.12f, 0.12f) }, 

                    300, 4.0f, new Vector3(-411.6f, 3.29f, 285.45f), new Vector3(-90f, 0f, 0f), 

                    Vector3.zero, Vector3.zero, "wall", raizTienda); 

                Adorno ez = adornos.Find(z => z.nombre == "Espadero"); 

                if (ez != null && ez.prefab != null) 

                { 

                    BoxCollider bez = ez.prefab.GetComponent<BoxCollider>(); 

                    // The rack's collider takes x and y extent from the mesh bounds but a fixed
                    // depth of 0.024 centred at z -0.024. That makes it span z -0.036 to -0.012
                    // whatever the mesh depth is.
                    Bounds bb = ez.prefab.GetComponent<MeshFilter>().sharedMesh.bounds; 

                    bez.center = new Vector3(bb.center.x, bb.center.y, -0.024f); 

                    bez.size = new Vector3(bb.size.x, bb.size.y, 0.024f); 

                } 

            } 

            catch (Exception e) { Logger.LogError("ESPADERO: " + e); } 

 

            try 

            { 

                CrearObjeto("Soporte lampara", "lamp bracket", 23545, HacerSoporteLampara(), 

                    new[] { "Color hierro" }, 

                    new[] { new Color(0.18f, 0.18f, 0.19f) }, 

                    120, 2.0f, new Vector3(-411.0f, 3.29f, 285.45f), new Vector3(-90f, 0f, 0f), 

                    Vector3.zero, Vector3.zero, "wall", raizTienda); 

                Adorno sl = adornos.Find(z => z.nombre == "Soporte lampara"); 

                // The bracket's single material is metallised lightly (metal 0.5, shine 0.2).
                if (sl != null && sl.prefab != null) 

                    Metalizar(sl.prefab.GetComponent<MeshRenderer>().sharedMaterials[0], 0.5f, 0.2f); 

            } 

            catch (Exception e) { Logger.LogError("SOPORTE LAMPARA: " + e); } 

 

            // Every item named in this array gets noVender set. A missing name is skipped silently
            // because Find returns null.
            foreach (string n in new[] { "Kabuto" }) 

            { 

                Adorno ygv = adornos.Find(z => z.nombre == n); 

                if (ygv != null) ygv.noVender = true; 

            } 

 

            // PrepararGincana runs after all items exist and before the count below is logged.
            try { PrepararGincana(carpeta); } catch (Exception e) { Logger.LogError("GINCANA: " + e); } 

 

            // The count includes shields and any other entries added before this point, but not
            // the optional hook added just below.
            Logger.LogInfo("Sailor's Keepsakes loaded with " + adornos.Count + " items"); 

 

            var pedirGancho = Bind("Gancho", "Vender gancho", false, 

                "Also sell a game hook in the tavern, to hang the items (HooksHangMore). Needs a game restart"); 

            nombreGancho = Bind("Gancho", "Nombre del gancho", "hook", 

                "Only if the game lamp hook is not found: part of the name of the item to sell. Needs a game restart"); 

            // The hook entry is only added when the setting is on. It is flagged delJuego and has
            // no prefab of its own, so the spawn list loop below skips it.
            if (pedirGancho.Value) 

            { 

                Adorno gan = new Adorno(); 

                gan.nombre = "Gancho"; 

                gan.delJuego = true; 

                // The hook's shop position and rotation are bound as config entries and stored
                // directly on the entry rather than passed through CrearObjeto.
                gan.tiendaPos = Bind("Gancho", "Tienda sitio", new Vector3(-412.89f, 3.29f, 286.1f), 

                    "Where it is sold in the tavern (relative to the island)"); 

                gan.tiendaGiro = Bind("Gancho", "Tienda giro", Vector3.zero, 

                    "Rotation in the shop, in degrees"); 

                adornos.Add(gan); 

            } 

 

            aColocar = Bind("General", "Adorno a colocar con F10", "Escudos", 

                "Only for the author (debug build): which item the place key moves"); 

            teclaColocar = Bind("General", "Tecla colocar", KeyCode.F11, 

                "Only for the author (debug build): look at a spot and press it to move the chosen shop there"); 

 

            rumoresActivos = Bind("Rumores", "Activos", true, 

                "Tavern sailors (when you buy them a drink) sometimes tell clues about the Mjolnir"); 

 

            rumores = Bind("Rumores", "Textos", 

                "The sirens still sing of a hammer lost long ago. Listen where their song is sung.", 

                "Rumors, separated by |. They are mixed with the game special rumors"); 

            // The probability is stored as given, with no clamp to 0–100.
            probRumor = Bind("Rumores", "Probabilidad (%)", 15f, 

                "Out of 100 drinks given to a sailor, how many (roughly) end in our clue"); 

 

            venderDeNoche = Bind("General", "Vender de noche", true, 

                "Items stay in the shops at night too (the game normally hides shop items from 18:00 to 7:00)"); 

 

            List<string> objetosGenerar = new List<string>(); 

            // Skips game-owned entries, entries whose prefab failed to build, and the kabuto.
            // Shields are labelled by their shape, so several shield types with the same shape
            // collapse into one label through the Contains check.
            foreach (Adorno blo in adornos) 

                if (!blo.delJuego && blo.prefab != null && blo.nombre != "Kabuto") 

                { 

                    string etiqueta = blo.tipo != null ? "Escudo " + blo.tipo.forma : blo.nombre; 

                    // This one shield type gets its own label, so it stays separate from other
                    // shields of the same shape.
                    if (blo.tipo != null && blo.tipo.nombre == "Cometa sin umbo") etiqueta = "Escudo cometa sin umbo"; 

                    etiqueta = Ingles(etiqueta); 

                    if (!objetosGenerar.Contains(etiqueta)) objetosGenerar.Add(etiqueta); 

                } 

            // The hook label is always appended, even when the hook is not sold. This keeps the
            // list non-empty, so objetosGenerar[0] below cannot fail.
            objetosGenerar.Add(Ingles("Gancho")); 

 

            if (teclasPruebas) 

            { 

                generarActivo = Bind("Generar objeto", "Activo", true, 

                    "Lets you spawn the mod items with the key (free, in front of you)"); 

                // The default is the first label collected, and AcceptableValueList limits the
                // setting to the labels in objetosGenerar.
                generarCual = Bind("Generar objeto", "Objeto", objetosGenerar[0], 

                    new ConfigDescription("The item that appears when you press the key", new AcceptableValueList<string>(objetosGenerar.ToArray()))); 

                generarTecla = Bind("Generar objeto", "Tecla", KeyCode.F7, 

                    "Key to spawn the chosen item in front of you"); 

            } 

 

            // Runs after every Bind call in this method.
            OcultarAvanzado(); 

            // Subscribes once per plugin instance. Each later scene load calls AlCargarEscena.
            SceneManager.sceneLoaded += AlCargarEscena; 

 

            // The static instance is set before the patches are applied and before the coroutine
            // starts.
            yo = this; 

            // This patch is not wrapped, so an exception here ends Awake before the next two
            // patches, the directory insert and the coroutine.
            Harmony.CreateAndPatchAll(typeof(ParcheDirectorio), "com.selvavel.adornosmod"); 

            // The next two patches use separate Harmony ids and catch their own errors, so either
            // can fail with only a warning.
            try { Harmony.CreateAndPatchAll(typeof(ParcheCargar), "com.selvavel.adornosmod.cargar"); } 

            catch (Exception e) { Logger.LogWarning("Old slots patch: " + e.Message); } 

            try { Harmony.CreateAndPatchAll(typeof(ParcheMirar), "com.selvavel.adornosmod.mirar"); } 

            catch (Exception e) { Logger.LogWarning("No pude poner los iconos del incensario: " + e.Message); } 

 

            // If the game's prefab directory already exists, the items are inserted into it right
            // away.
            if (PrefabsDirectory.instance != null) InsertarEnDirectorio(PrefabsDirectory.instance, true); 

 

            // Registrar is started last, once all items, settings and patches are in place.
            StartCoroutine(Registrar()); 

        } 

 

        /// <summary>
        /// Sets metal and shine and turns specular highlights and glossy reflections back on. This
        /// undoes the switches HacerMaterial turns off, so it only has an effect when called after
        /// the material is created.
        /// </summary>
        static void Metalizar(Material m, float metal, float brillo) 

        { 

            m.SetFloat("_Metallic", metal); 

            m.SetFloat("_Glossiness", brillo); 

            m.SetFloat("_SpecularHighlights", 1f); 

            m.DisableKeyword("_SPECULARHIGHLIGHTS_OFF"); 

            m.SetFloat("_GlossyReflections", 1f); 

            m.DisableKeyword("_GLOSSYREFLECTIONS_OFF"); 

        } 

 

        /// <summary>
        /// Returns a new, fully matte material in the given colour. Each call creates its own
        /// Material instance.
        /// </summary>
        static Material HacerMaterial(Color c) 

        { 

            Shader s = Shader.Find("Standard"); 

            // Falls back to the legacy diffuse shader when Standard cannot be found.
            if (s == null) s = Shader.Find("Legacy Shaders/Diffuse"); 

            Material m = new Material(s); 

            m.color = c; 

            m.SetFloat("_Glossiness", 0f); 

            m.SetFloat("_Metallic", 0f); 

            // The float and the matching _OFF keyword are both set, so specular highlights and
            // glossy reflections are turned off in the shader as well as in the property values.
            m.SetFloat("_SpecularHighlights", 0f); 

            m.EnableKeyword("_SPECULARHIGHLIGHTS_OFF"); 

            m.SetFloat("_GlossyReflections", 0f); 

            m.EnableKeyword("_GLOSSYREFLECTIONS_OFF"); 

            return m; 

        } 

    } 

} 
