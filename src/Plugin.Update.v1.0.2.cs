/*
 * Runs the plugin's per-frame work: Update keeps stall items and their display copies in place,
 * shows the treasure and runestone trail, and adds rumours to tavern sailors. Every half second
 * RecolocarTiendas first pushes changed hanging offsets and weights onto live objects, then moves
 * each stall whose configured spot changed. HooksHangMore is reached only by reflection, with the
 * found type cached in tipoColgable. Each live update compares config values with the caches
 * pesoAntes and colgadoAntes, so a value is applied only after it changes. A testing key stores
 * the point under the camera as a stall or shield-row position, and scene loads restart stall
 * placement for islands in that scene.
 */
using BepInEx;
using BepInEx.Configuration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AdornosMod
{
    public partial class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Asks HooksHangMore to hang this adorno's object at its colgarPos and colgarGiro offsets.
        /// If that mod is not loaded it only logs and returns. Every failure inside the try is
        /// caught and logged as a warning, including a missing AddAttachedOffset method, because
        /// Invoke on a null MethodInfo throws.
        /// </summary>
        void RegistrarColgado(Adorno a)
        {
            // Adornos with these names are never registered for hanging.
            if (a.nombre == "Bonsai pino" || a.nombre == "Bonsai arce" || a.nombre == "Bonsai cerezo" || a.nombre == "Incensario") return;
            if (a.nombre == "Casco" || a.nombre == "Yelmo cruzado" || a.nombre == "Yelmo cruzado negro" || a.nombre == "Kabuto") return;
            try
            {
                Type hhm = null;
                // Every loaded assembly is searched again on each call, and the first one that
                // defines the type is used.
                foreach (Assembly cargado in AppDomain.CurrentDomain.GetAssemblies())
                {
                    hhm = cargado.GetType("HooksHangMore.HHM_Plugin");
                    if (hhm != null) break;
                }
                if (hhm == null)
                {
                    Logger.LogInfo("COLGAR: HooksHangMore no esta instalado; los adornos no se podran colgar");
                    return;
                }
                // The call passes the object name with the configured position and rotation. The
                // returned value is only logged.
                var r = hhm.GetMethod("AddAttachedOffset", BindingFlags.Public | BindingFlags.Static)
                    .Invoke(null, new object[] { a.nombreObjeto, a.colgarPos.Value, a.colgarGiro.Value });
                Logger.LogInfo("COLGAR: AddAttachedOffset('" + a.nombreObjeto + "') -> " + (r == null ? null : r.ToString()));
            }
            catch (Exception e) { Logger.LogWarning("COLGAR: no se pudo registrar '" + a.nombre + "': " + e.Message); }
        }

        // Lowest point of the mesh once rotated, plus a small clearance
        static float AlturaApoyo(Mesh malla, Quaternion giro)
        {
            // The bounds are in the mesh's local space. The eight box corners enclose the whole
            // mesh, so the lowest rotated corner is never above the mesh's real lowest point.
            Bounds b = malla.bounds;
            float bajo = float.MaxValue;
            for (int e = 0; e < 8; e++)
            {
                // Bits 0, 1 and 2 of e choose min or max on x, y and z. For example, e = 5 (binary
                // 101) gives (max.x, min.y, max.z).
                Vector3 q = new Vector3((e & 1) == 0 ? b.min.x : b.max.x, (e & 2) == 0 ? b.min.y : b.max.y, (e & 4) == 0 ? b.min.z : b.max.z);
                bajo = Mathf.Min(bajo, (giro * q).y);
            }
            // The result is the lift that brings that lowest point to the pivot's height, plus 2
            // cm. For example, an unrotated mesh with min.y = -0.3 returns 0.32.
            return -bajo + 0.02f;
        }

        // Where an adorno stands at its stall: its spot on the island, shifted
        // along its row and raised so the mesh rests on the ground
        static Vector3 PosicionTienda(Adorno a, Transform raiz, Quaternion giro)
        {
            // tiendaPos is stored relative to the stall's parent (the island), so it follows that
            // transform.
            Vector3 pos = raiz.TransformPoint(a.tiendaPos.Value);
            // The row offset runs along the rotated right axis. For example, fila 2 with
            // separacion 0.5 shifts the position 1 m.
            if (a.separacion != null) pos += giro * Vector3.right * (a.fila * a.separacion.Value);
            // The first MeshFilter among the children is used, inactive ones included. Without
            // one, the position gets no lift.
            MeshFilter malla = a.prefab.GetComponentInChildren<MeshFilter>(true);
            if (malla == null) return pos;
            return pos + Vector3.up * AlturaApoyo(malla.sharedMesh, giro);
        }

        /// <summary>
        /// Moves every stall whose target pose differs from its current pose, and carries along the
        /// items for sale standing on it.
        /// </summary>
        void RecolocarTiendas()
        {
            // Cada medio segundo
            relojTienda -= Time.unscaledDeltaTime;
            // Unscaled time keeps this countdown running while the game's timeScale is 0.
            if (relojTienda > 0f) return;
            // The timer is reset before ActualizarColgados runs because that call may push it to
            // 10 s, and that longer wait must not be overwritten.
            relojTienda = 0.5f;
            // Hanging offsets and weights are refreshed before the stalls, on the same half-second
            // tick.
            ActualizarColgados();
            ActualizarPesos();
            foreach (Adorno a in adornos)
            {
                // Adornos with no stall object or no configured stall position are left alone.
                if (a.puesto == null || a.tiendaPos == null) continue;
                // The old position is read before the stall moves. Both searches below use it to
                // find the items that stood there.
                Vector3 puesto = a.puesto.position;
                Quaternion giroObjetivo = a.puesto.parent.rotation * Quaternion.Euler(a.tiendaGiro.Value);
                Vector3 objetivo = PosicionTienda(a, a.puesto.parent, giroObjetivo);
                // A stall is skipped when it is within 1 cm (0.0001 is 0.01 squared) and 0.1
                // degrees of its target, so unchanged stalls cost no item search.
                if ((objetivo - puesto).sqrMagnitude < 0.0001f && Quaternion.Angle(giroObjetivo, a.puesto.rotation) < 0.1f) continue;
                a.puesto.position = objetivo;
                a.puesto.rotation = giroObjetivo;
                // For game items, any unsold ShipItem within 0.15 m (0.0225 is 0.15 squared) of
                // the old spot moves, whatever its name.
                if (a.delJuego)
                {
                    // Solo los que siguen en el puesto: uno ya vendido puede
                    // venir de otra isla y no hay por qué moverlo.
                    foreach (ShipItem i in FindObjectsOfType<ShipItem>())
                        if (!i.sold && (i.transform.position - puesto).sqrMagnitude <= 0.0225f)
                            MoverObjeto(i, objetivo, giroObjetivo);
                    Logger.LogInfo("TIENDA: " + a.nombre + " movido");
                }
                else
                {
                    // Mod items move only if their name matches nombreObjeto, they are unsold, and
                    // they are within 3 m (9 is 3 squared) of the old spot.
                    foreach (ShipItem i in FindObjectsOfType<ShipItem>())
                        if (!i.sold && i.name == a.nombreObjeto && (i.transform.position - puesto).sqrMagnitude <= 9f)
                            MoverObjeto(i, objetivo, giroObjetivo);
                    Logger.LogInfo("TIENDA: " + a.nombre + " movido");
                }
            }
        }

        // new weight for the one on display, both prefab and owned copies
        void ActualizarPesos()
        {
            // pesoAntes is keyed by object name, so adornos that share a nombreObjeto share one
            // entry.
            foreach (Adorno a in adornos)
            {
                if (a.peso == null || a.prefab == null || a.nombreObjeto == null) {
                    continue;
                }
                // Weights are raised to at least 0.1. A configured 0 or a negative value becomes
                // 0.1.
                float p = Mathf.Max(0.1f, a.peso.Value);
                float before;
                // The compare is exact, so any edit to the value counts as a change.
                if (pesoAntes.TryGetValue(a.nombreObjeto, out before)
                    && before == p) continue;
                bool nuevo = !pesoAntes.ContainsKey(a.nombreObjeto);
                pesoAntes[a.nombreObjeto] = p;
                // The weight seen first is only recorded. Objects are touched only when the value
                // later differs from it.
                if (nuevo) continue;	// first pass: just note it

                // Setting the prefab gives copies made later the new mass. The loop below updates
                // copies that already exist.
                ShipItem item = a.prefab.GetComponent<ShipItem>();
                if (item != null) item.mass = p;
                foreach (ShipItem i in FindObjectsOfType<ShipItem>())
                {
                    if (i.name != a.nombreObjeto) continue;
                    i.mass = p;
                    // Errors from UpdateMass are ignored, so one failing item does not stop the
                    // others.
                    try
                    {
                        if (i.itemRigidbodyC != null)
                            i.itemRigidbodyC.UpdateMass();
                    }
                    catch { }
                }
                Logger.LogInfo("PESO: " + a.nombre + " ahora pesa " + p + " kg");
            }
        }
        /// <summary>
        /// Applies edited hanging offsets to HooksHangMore's registry and to adornos that are
        /// already hung.
        /// </summary>
        void ActualizarColgados()
        {
            // Solo cuando cambia el valor se toca el registro y se recolocan
            // los adornos ya colgados.
            try
            {
                // Once tipoColgable is found it is kept, so the assembly search runs only while it
                // is still missing.
                if (tipoColgable == null)
                {
                    // Time.time is scaled game time, so this 30 s wait does not advance while
                    // timeScale is 0.
                    if (Time.time < relojColgable) return;
                    foreach (Assembly cargado in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        tipoColgable = cargado.GetType("HooksHangMore.AttachableItem");
                        if (tipoColgable != null) break;
                    }
                    // Without HooksHangMore it is looked for again only after 30 s; the stall pass
                    // and the weights go on every half second.
                    if (tipoColgable == null) { relojColgable = Time.time + 30f; return; }
                }
                foreach (Adorno a in adornos)
                {
                    if (a.colgarPos == null || a.colgarGiro == null
                        || a.nombreObjeto == null) continue;
                    // Each cache entry holds the position at index 0 and the rotation at index 1.
                    Vector3 p = a.colgarPos.Value, g = a.colgarGiro.Value;
                    Vector3[] antes;
                    if (colgadoAntes.TryGetValue(a.nombreObjeto, out antes)
                        && antes[0] == p && antes[1] == g) continue;
                    // TryGetValue leaves antes null when the name has no entry, which marks a
                    // first pass.
                    bool nuevo = antes == null;
                    // The new pair is stored before it is applied, so a pair whose update throws
                    // is not tried again until the value changes once more.
                    colgadoAntes[a.nombreObjeto] = new Vector3[] { p, g };
                    if (nuevo) continue;	// first pass: just note it
                    // Updating the registry covers objects hung from now on. The loop below
                    // re-applies the offset to objects already hung.
                    CambiarOffsetRegistrado(a.nombreObjeto, p, g);
                    // objetos ya colgados
                    foreach (AdornoItem it in FindObjectsOfType<AdornoItem>())
                    {
                        if (it.name != a.nombreObjeto) continue;
                        // Only adornos that carry the HooksHangMore component are hung. Others are
                        // skipped.
                        Component bis = it.GetComponent(tipoColgable);
                        if (bis == null) continue;
                        tipoColgable.GetProperty("PositionOffset").SetValue(bis, p, null);
                        tipoColgable.GetProperty("RotationOffset").SetValue(bis, g, null);
                        // Holder is looked up as public or non-public, so either access level is
                        // found.
                        PropertyInfo holderProp = tipoColgable.GetProperty("Holder",
                            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        Component h = holderProp != null ? holderProp.GetValue(bis, null) as Component : null;
                        if (h == null || it.itemRigidbodyC == null) continue;
                        ShipItem barco = h.GetComponent<ShipItem>();
                        if (barco == null || barco.itemRigidbodyC == null) continue;
                        Transform t = barco.itemRigidbodyC.transform;
                        // The offset is in the holder rigidbody's local space. For example, p =
                        // (0, 0.1, 0) puts the item 0.1 units up the holder's y axis, scaled by
                        // the holder's transform.
                        it.itemRigidbodyC.transform.position = t.TransformPoint(p);
                        it.itemRigidbodyC.transform.rotation = t.rotation * Quaternion.Euler(g);
                    }
                    Logger.LogInfo("COLGAR: " + a.nombre + " ahora en " + p.ToString("F3") + " giro " + g.ToString("F0"));
                }
            }
            catch (Exception e)
            {
                // Any reflection error stops this pass, and the adornos not yet reached wait for
                // the next one.
                Logger.LogWarning("COLGAR: no se pudo recolocar: " + e.Message);
                relojTienda = 10f;
            }
        }
        /// <summary>
        /// Overwrites or adds the registry entry for one object name. It returns quietly if the
        /// type, the static dictionary property or the five-argument Offsets constructor is
        /// missing. It must only be called after tipoColgable is set, because it reads that type's
        /// assembly.
        /// </summary>
        void CambiarOffsetRegistrado(string nombre, Vector3 pos, Vector3 giro)
        {
            Type hhm = tipoColgable.Assembly.GetType("HooksHangMore.HHM_Plugin");
            Type offsets = tipoColgable.Assembly.GetType("HooksHangMore.Offsets");
            if (hhm == null || offsets == null) return;
            PropertyInfo p = hhm.GetProperty("GetAttachedOffsets", BindingFlags.Public | BindingFlags.Static);
            System.Collections.IDictionary dic = p != null ? p.GetValue(null, null) as System.Collections.IDictionary : null;
            ConstructorInfo c = offsets.GetConstructor(new Type[] {
                typeof(Vector3), typeof(Vector3), typeof(bool), typeof(bool), typeof(bool) });
            if (dic == null || c == null) return;
            // The three flags are passed as true, true, false, and the new entry replaces any
            // earlier one under the same name.
            dic[nombre] = c.Invoke(new object[] { pos, giro, true, true, false });
        }

        // Moves an item and its rigidbody
        static void MoverObjeto(ShipItem item, Vector3 pos, Quaternion giro)
        {
            // The item and the transform from its GetItemRigidbody are both set, so neither stays
            // at the old pose. Errors from getting the rigidbody are ignored.
            item.transform.position = pos;
            item.transform.rotation = giro;
            try
            {
                Component rb = item.GetItemRigidbody();
                if (rb != null)
                {
                    rb.transform.position = pos;
                    rb.transform.rotation = giro;
                }
            }
            catch { }
        }

        // Incense key (configurable): switches the incense burner you face
        void EncenderIncienso()
        {
            // IncensoItem.Vigilar runs every frame, before and whether or not the key was pressed.
            IncensoItem.Vigilar();
            if (teclaIncienso == null || !Input.GetKeyDown(teclaIncienso.Value)) return;
            Camera cam = Camera.main;
            if (cam == null) return;
            Transform t = cam.transform;
            // All colliders within 3 m on every layer are hit, triggers included, so trigger
            // volumes can be looked through.
            RaycastHit[] hits = Physics.RaycastAll(t.position, t.forward, 3f, -1, QueryTriggerInteraction.Collide);
            // RaycastAll returns hits in no set order. Sorting nearest first makes the closest
            // burner win.
            Array.Sort(hits, delegate (RaycastHit x, RaycastHit y) { return x.distance.CompareTo(y.distance); });
            IncensoItem[] incienso = FindObjectsOfType<IncensoItem>();
            // At each hit, the first burner that is sold, not held and reports the hit collider as
            // its own is toggled, and the search ends.
            foreach (RaycastHit h in hits)
            {
                foreach (IncensoItem inc in incienso)
                    if (inc != null && inc.Vendido && !inc.EnLaMano && inc.EsMio(h.collider.transform)) { inc.Alternar(); return; }
                // a non-trigger hit first blocks anything behind it
                if (!h.collider.isTrigger) return;
            }
        }

        /// <summary>
        /// Each frame runs generation, incense, stalls, treasure, stones and rumours, in that
        /// order. The placing-key code goes last because it returns from Update early, so anything
        /// added after it would be skipped on most frames.
        /// </summary>
        void Update()
        {
            Generar();
            EncenderIncienso();
            RecolocarTiendas();

            // The treasure-hiding key works only when teclasPruebas is on.
            if (teclasPruebas && teclaTesoro != null && Input.GetKeyDown(teclaTesoro.Value)) EsconderAqui();
            VigilarTesoro();
            ComprobarClicPiedras();
            AnadirRumores();

            // F10 (solo en pruebas): el adorno elegido se vende donde se mira.
            if (!teclasPruebas || !Input.GetKeyDown(teclaColocar.Value) || adornos.Count == 0 || Camera.main == null) return;
            // This ray reaches 15 m and ignores triggers, so only solid surfaces can be chosen.
            if (!Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out RaycastHit h2, 15f, -1, QueryTriggerInteraction.Ignore))
            {
                Logger.LogInfo("F10: no miras a nada cercano");
                return;
            }
            Transform island = h2.collider.transform;
            // The island is the nearest ancestor whose name ends in " scenery", compared without
            // regard to case.
            while (island != null && !island.name.EndsWith(" scenery", StringComparison.OrdinalIgnoreCase))
                island = island.parent;
            // Si lo que se mira no cuelga de ninguna " scenery", se toma la
            // mas cercana a menos de 600 m, y si no hay, la raiz del objeto.
            if (island == null)
            {
                float mejor = 360000f;
                // Every Transform in the loaded scenes is scanned, and the closest " scenery" one
                // becomes the island.
                foreach (Transform t in FindObjectsOfType<Transform>())
                {
                    if (!t.name.EndsWith(" scenery", StringComparison.OrdinalIgnoreCase)) continue;
                    float d = (t.position - h2.point).sqrMagnitude;
                    if (d < mejor) { mejor = d; island = t; }
                }
            }
            if (island == null)
            {
                Transform root = h2.collider.transform.root;
                // The hierarchy root is used only when it is not the hit collider itself.
                if (root != null && root != h2.collider.transform) island = root;
            }
            if (island == null)
            {
                string ruta = h2.collider.name;
                // Builds a "root / ... / collider" path for the log.
                for (Transform t = h2.collider.transform.parent; t != null; t = t.parent) ruta = t.name + " / " + ruta;
                Logger.LogInfo("F10: lo que miras no es de ninguna isla (" + ruta + ")");
                return;
            }
            Vector3 punto = h2.point;
            // On steep faces (a normal more than 60 degrees from vertical) the point is pushed 4
            // cm out along the normal, off the wall.
            if (Mathf.Abs(h2.normal.y) < 0.5f) punto += h2.normal * 0.04f;
            // The point is stored relative to the island so it follows the island's transform.
            Vector3 local = island.InverseTransformPoint(punto);

            // un adorno del catalogo, en la isla que miras:
            string nombre = aColocar.Value.Trim();
            // Catalog adornos (tipo null) are tried first. They need an exact, case-sensitive name
            // match and a stall position.
            foreach (Adorno a in adornos)
            {
                if (a.tipo != null || a.nombre != nombre || a.tiendaPos == null) continue;
                // The island key is the scenery name itself. For any other object it is
                // "scene|name", and a '|' marks that form.
                string raiz = island.name.EndsWith(" scenery", StringComparison.OrdinalIgnoreCase)
                    ? island.name : island.gameObject.scene.name + "|" + island.name;
                // An adorno with no isla entry can be placed only on the island keyed raizTienda.
                if (a.isla == null && raiz != raizTienda)
                {
                    Logger.LogInfo("F10: '" + a.nombre + "' solo se vende en Mount Malefic");
                    return;
                }
                // If the island stays the same, the half-second stall pass moves the existing
                // stall to this new position.
                a.tiendaPos.Value = local;
                bool cambio = a.isla != null && a.isla.Value != raiz;
                if (a.isla != null) a.isla.Value = raiz;
                Config.Save();
                Logger.LogInfo("F10: '" + a.nombre + "' se vendera en " + local.ToString("F3") + " (" + raiz + ")");
                // When the island changes, the old stall object is destroyed and PonerEnTienda
                // builds a new one on the new island.
                if (cambio)
                {
                    if (a.puesto != null) { Destroy(a.puesto.gameObject); a.puesto = null; }
                    StartCoroutine(PonerEnTienda(raiz));
                }
                return;
            }

            // un número al final del nombre elige la fila: "Yelmo cruzado 2".
            // Sin número, la primera.
            int colgar = 1;
            // If the text does not end in a number, the whole text is the type name and the first
            // row is used.
            string r0 = nombre;
            int cut = nombre.LastIndexOf(' ');
            // For example, "Kabuto 0" parses 0 and keeps "Kabuto", and the clamp below turns row 0
            // into row 1.
            if (cut > 0 && int.TryParse(nombre.Substring(cut + 1), out int cual)) { colgar = cual; r0 = nombre.Substring(0, cut).Trim(); }

            // la fila de un tipo de escudo empieza donde se mira:
            Plugin.TipoEscudo t0 = tiposEscudo.Find(delegate (Plugin.TipoEscudo x) { return string.Equals(x.nombre, r0, StringComparison.OrdinalIgnoreCase); });
            if (t0 == null) { Logger.LogInfo("F10: no se que es '" + nombre + "'"); return; }
            // The row number is clamped to the rows that exist. For example, 5 with three sitio
            // entries becomes 3.
            colgar = Mathf.Clamp(colgar, 1, t0.sitio.Count);
            t0.sitio[colgar - 1].Value = local;
            // The island key follows the same rule as for catalog adornos.
            string isla0 = island.name.EndsWith(" scenery", StringComparison.OrdinalIgnoreCase) ? island.name : island.gameObject.scene.name + "|" + island.name;
            bool moverIsla = t0.isla.Value != isla0;
            t0.isla.Value = isla0;
            Config.Save();
            Logger.LogInfo("F10: la fila " + colgar + " de '" + t0.nombre + "' empieza ahora en " + local.ToString("F3") + " (" + island.name + ")");
            // A new island removes the stall object of every adorno of this type, then restocks
            // them on the new island.
            if (moverIsla)
            {
                foreach (Adorno a in adornos)
                {
                    if (a.tipo != t0 || a.puesto == null) continue;
                    Destroy(a.puesto.gameObject);
                    a.puesto = null;
                }
                StartCoroutine(PonerEnTienda(isla0));
                Logger.LogInfo("F10: '" + t0.nombre + "' se vende ahora en " + isla0 + " (si queda alguno a la venta en la isla vieja, se va al reiniciar)");
            }
        }

        /// <summary>
        /// Starts stall placement for each stall island that belongs to the scene just loaded.
        /// </summary>
        void AlCargarEscena(Scene escena, LoadSceneMode modo)
        {
            List<string> nombres = new List<string>();
            // If reading the root objects fails, the list stays empty and only the scene-name test
            // below can match.
            try { foreach (GameObject g in escena.GetRootGameObjects()) nombres.Add(g.name); }
            catch { }
            foreach (string raiz in IslasDeTienda())
            {
                // An island matches when its key's scene equals this scene's name, or when a plain
                // key (no '|') is a root object name in this scene.
                if (!string.Equals(EscenaDeRaiz(raiz), escena.name, StringComparison.OrdinalIgnoreCase)
                    && (raiz.IndexOf('|') >= 0 || !nombres.Contains(raiz))) continue;
                Logger.LogInfo("TIENDA: cargada la escena '" + escena.name + "' con la isla " + raiz);
                StartCoroutine(PonerEnTienda(raiz));
            }
            // The treasure timer is reset on every scene load, whatever the scene.
            relojTesoro = 0f;
        }

        /// <summary>
        /// Adds the configured rumours to a sailor each time his drink button appears.
        /// </summary>
        void AnadirRumores()
        {
            if (rumoresActivos == null || !rumoresActivos.Value) return;
            // The sailor list is refreshed every 5 s of unscaled time, not every frame.
            relojRumores -= Time.unscaledDeltaTime;
            if (relojRumores <= 0f)
            {
                relojRumores = 5f;
                marineros.Clear();
                marineros.AddRange(FindObjectsOfType<TavernRumorsDude>());
            }
            List<string> cat = null;
            foreach (TavernRumorsDude p in marineros)
            {
                if (p == null || p.drinkButton == null) continue;
                bool ahora = p.drinkButton.activeSelf;
                bool antes;
                // An unseen sailor counts as having had the button off. Only an off-to-on change
                // is handled below.
                botonAntes.TryGetValue(p, out antes);
                botonAntes[p] = ahora;
                if (!ahora || antes) continue;
                // the drink button just appeared: our rumour list, built once
                if (cat == null)
                {
                    cat = new List<string>();
                    // Rumours are split on '|', trimmed, and empty pieces are dropped. The list is
                    // built at most once per call.
                    foreach (string r in rumores.Value.Split('|'))
                        if (r.Trim().Length > 0) cat.Add(r.Trim());
                }
                List<string> extras = new List<string>();
                // The sailor keeps only rumours that are not ours, so ours are never added twice.
                foreach (string r in p.specialRumors ?? new string[0])
                    if (!cat.Contains(r)) extras.Add(r);
                // ours are added with the configured chance, scaled by how
                // many rumours the sailor already has
                float probBase = Mathf.Clamp01(probRumor.Value / 100f
                    * (extras.Count == 0 ? 2f : 2f * (extras.Count + cat.Count) / Mathf.Max(1, cat.Count)));
                if (UnityEngine.Random.value < probBase) extras.AddRange(cat);
                // The array is replaced, so if the roll fails our rumours are absent for this
                // showing.
                p.specialRumors = extras.ToArray();
            }
        }


        // Five runestones around the world, each one's riddle leading to the
        // next; the Mjolnir is registered as a hidden item too.
        void PrepararGincana(string carpeta)
        {
            // All trail settings live in the "Gincana" config section.
            string seccion = "Gincana";
            gincanaActiva = this.B<bool>(seccion, "Activa", true,
                "Five runestones around the world: each one appears when you activate the previous one and its text leads to the next. The fifth reveals the Mjolnir");
            verTodas = this.B<bool>(seccion, "Ver todas (pruebas)", false,
                "For testing: all stones and the Mjolnir appear without doing the trail");
            colocaConF9 = this.B<string>(seccion, "Coloca con la tecla del tesoro",
                "Piedra 1", new ConfigDescription("Only for the author (debug build): what the treasure key hides",
                new AcceptableValueList<string>("Mjolnir", "Piedra 1", "Piedra 2", "Piedra 3", "Piedra 4", "Piedra 5")));
            tamPiedra = this.B<float>(seccion, "Altura de las piedras", 2.8f,
                "Runestone height, in game meters (2.8 = about your height). Between 0.5 and 10");
            altoAcertijo = this.B<float>(seccion, "Altura del acertijo", 0.1f,
                "How high the riddle text sits above the stone, in game meters (0 = right on top; negative = lower). Updates at once");
            teclaActivar = this.B<KeyCode>(seccion, "Tecla activar (reserva)", KeyCode.None,
                "Stones are activated like any game item (highlight and click). This is only a spare extra key; None = no key");
            // The edge colour is read once here, so changes take effect only after a restart.
            Color colorPiedra = this.B<Color>(seccion, "Color piedra", new Color(0.40f, 0.40f, 0.42f),
                "Color of the stone edges. Needs a game restart").Value;
            matPiedraCanto = HacerMaterial(colorPiedra);
            // Stones are numbered 1 to 5. mallasPiedra and matsPiedra are indexed by that number,
            // while the default arrays are indexed by i - 1.
            for (int i = 1; i <= 5; i++)
            {
                Piedra p = new Piedra();
                p.n = i;
                p.raiz = this.B<string>(seccion, "Piedra " + i + " isla", islasSerie[i - 1], "Island where it is");
                p.sitio = this.B<Vector3>(seccion, "Piedra " + i + " sitio", sitiosSerie[i - 1], "Position relative to the island");
                p.giro = this.B<Vector3>(seccion, "Piedra " + i + " giro", new Vector3(0f, girosSerie[i - 1], 0f), "Stone rotation, in degrees (y = where it faces). Updates at once");
                p.encontrado = this.B<string>(seccion, "Piedra " + i + " encontrada en partidas", "",
                    "Saves (slot number) where you already activated it. Delete a number to repeat the trail from here");
                p.texto = this.B<string>(seccion, "Piedra " + i + " texto", acertijosSerie[i - 1],
                    "What stone " + i + " says when activated (the riddle that leads to the next one)");
                mallasPiedra[i] = HacerMallaPiedra(i);
                Texture2D tex = null;
                byte[] png = Recurso("Piedra" + i + ".png");
                if (png != null)
                {
                    // The 2x2 size is only a start, because LoadImage resizes the texture to the
                    // PNG. A failed load drops the texture.
                    tex = new Texture2D(2, 2, TextureFormat.RGBA32, true);
                    if (!tex.LoadImage(png)) tex = null;
                    else tex.wrapMode = TextureWrapMode.Clamp;
                }
                // A textured stone gets a white material colour so the texture shows untinted. An
                // untextured stone uses the edge colour.
                matsPiedra[i] = HacerMaterial(tex != null ? Color.white : colorPiedra);
                if (tex != null) matsPiedra[i].mainTexture = tex;
                piedras.Add(p);
            }
            // the Mjolnir, hidden like the rest
            Adorno m = adornos.Find(delegate (Adorno x) { return x.nombre == "Mjolnir"; });
            // Mjolnir joins the hidden items only if that adorno exists and the treasure config is
            // bound. It reuses the treasure's entries.
            if (m != null && tesoroActivo != null)
            {
                Escondido e = new Escondido();
                e.nombre = "Mjolnir";
                e.adorno = m;
                e.activo = tesoroActivo;
                e.raiz = tesoroRaiz;
                e.sitio = tesoroSitio;
                e.giro = tesoroGiro;
                e.encontrado = tesoroEncontrado;
                e.hundir = 0.06f;
                escondidos.Add(e);
            }
            // MarcarEncontrado becomes AdornoItem's static pickup callback.
            AdornoItem.alCoger = MarcarEncontrado;
            Logger.LogInfo("GINCANA: 5 piedras runicas preparadas");
        }
        static bool Hecha(ConfigEntry<string> encontrado)
        {
            // encontrado holds comma-separated slots. For example, "1, 3" counts as done when
            // Ranura() returns "3".
            foreach (string r in encontrado.Value.Split(','))
                if (r.Trim() == Ranura()) return true;
            return false;
        }
        // Hunt order: the next stone to find is the first without its slot
        // mark; collected stays until the mark is removed from the config.
        bool PiedraVisible(Piedra p)
        {
            // A disabled trail or a stone with a blank island is never shown.
            if (gincanaActiva == null || !gincanaActiva.Value || p.raiz.Value.Trim().Length == 0) return false;
            if (verTodas.Value || Hecha(p.encontrado)) return true;
            // Stones are walked in list order. Reaching p means all earlier ones are done. For
            // example, with stones 1 and 2 done, stone 3 shows and stone 4 does not.
            foreach (Piedra q in piedras)
            {
                if (q == p) return true;
                if (!Hecha(q.encontrado)) return false;
            }
            // This is reached only when p is not in the list.
            return true;
        }

        /// <summary>
        /// Creates, updates or destroys each stone's object so it matches PiedraVisible and the
        /// current config.
        /// </summary>
        void VigilarPiedras()
        {
            Camera cam = Camera.main;
            foreach (Piedra p in piedras)
            {
                if (!PiedraVisible(p))
                {
                    if (p.obj != null) { Destroy(p.obj); p.obj = null; }
                    continue;
                }
                // GameObject.Find returns only active objects, so an inactive island counts as
                // missing and its stone is removed.
                GameObject isla = GameObject.Find(p.raiz.Value);
                if (isla == null || cam == null) { if (p.obj != null) Destroy(p.obj); p.obj = null; continue; }
                if (p.obj == null)
                {
                    // A missing stone is created only within 600 m of the camera. A stone that
                    // already exists is not removed at distance.
                    if ((isla.transform.TransformPoint(p.sitio.Value) - cam.transform.position).sqrMagnitude > 600f * 600f) continue;
                    CrearPiedra(p, isla.transform);
                }
                // Rotation, scale and heights are set again on every call, so config edits show at
                // once.
                p.obj.transform.localRotation = Quaternion.Euler(p.giro.Value);
                Vector3 pad = isla.transform.lossyScale;
                // The scale is the inverse of the island's lossyScale. For example, under an
                // island scaled 2 the factor is 0.5, which brings the stone back to unit size.
                p.obj.transform.localScale = new Vector3(1f / Mathf.Max(0.0001f, Mathf.Abs(pad.x)),
                    1f / Mathf.Max(0.0001f, Mathf.Abs(pad.y)), 1f / Mathf.Max(0.0001f, Mathf.Abs(pad.z)));
                Transform cuerpo = p.obj.transform.GetChild(0);
                float alto = Mathf.Clamp(tamPiedra.Value, 0.5f, 10f);
                // For example, the 2.8 m default gives escala 10.
                float escala = alto / 0.28f;	// the hull is 0.28 m tall
                cuerpo.localScale = Vector3.one * escala;
                cuerpo.localPosition = Vector3.up * 0.12f * escala;	// its base on the floor
                // The riddle sits at the stone's height plus the clamped offset. With the defaults
                // that is 2.8 + 0.1 = 2.9.
                p.rotulo.transform.localPosition = Vector3.up * (alto + Mathf.Clamp(altoAcertijo.Value, -5f, 5f));
            }
        }
    }
}
