/*
 * Runs the mod's per-frame upkeep from Update. Every half second it puts the two tables back in
 * place, reapplies hanging offsets and item masses, and snaps unsold shop items back to their
 * configured spots. Hanging support is reached only by reflection, once a loaded assembly defines
 * the HooksHangMore types. In test builds a placement key turns the point under the camera into
 * new config positions, and scene loads rebuild the shops of matching islands. It also appends
 * config rumours when a tavern talk starts, and builds the five runestones and shows them in trail
 * order for each save slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AdornosMod
{
    public partial class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Registers the keepsake's object name with HHM_Plugin.AddAttachedOffset, passing the
        /// hanging offset current at this moment. Later config changes reach the registry through
        /// CambiarOffsetRegistrado.
        /// </summary>
        private void RegistrarColgado(Adorno a)
        {
            // These bonsais and the incense burner return early, so they never get a registered
            // hanging offset.
            if (a.nombre == "Bonsai pino" || a.nombre == "Bonsai arce" || a.nombre == "Bonsai cerezo"
                || a.nombre == "Incensario")
                return;
            // The helmets and figures are excluded in the same way.
            if (a.nombre == "Casco" || a.nombre == "Yelmo cruzado" || a.nombre == "Yelmo cruzado negro"
                || a.nombre == "Kabuto" || a.nombre == "Casco espartano" || a.nombre == "Figura caballero"
                || a.nombre == "Busto Nefertiti")
                return;
            try
            {
                // HooksHangMore, si está instalado, expone un método estático para registrar un objeto
                // nuevo con su posición de colgado (no hace falta el DLL para compilar: va por reflexión)
                Type hhm = null;
                // Checks every loaded assembly and stops at the first one that defines the type.
                // If none does, it logs once and returns.
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    hhm = asm.GetType("HooksHangMore.HHM_Plugin");
                    if (hhm != null) break;
                }
                if (hhm == null)
                {
                    Logger.LogInfo("COLGAR: HooksHangMore no esta instalado; los adornos no se podran colgar");
                    return;
                }
                // If the method is missing, m is null and Invoke throws. Any failure here ends in
                // the catch, which only logs a warning.
                MethodInfo m = hhm.GetMethod("AddAttachedOffset",
                    BindingFlags.Public | BindingFlags.Static);
                object r = m.Invoke(null, new object[] { a.nombreObjeto, a.colgarPos.Value, a.colgarGiro.Value });
                Logger.LogInfo("COLGAR: AddAttachedOffset('" + a.nombreObjeto + "') -> " + (r == null ? "" : r.ToString()));
            }
            catch (Exception e) { Logger.LogWarning("COLGAR: no se pudo registrar '" + a.nombre + "': " + e.Message); }
        }

        // Con el objeto girado, ¿hasta dónde baja? (para que su base quede sobre la isla y no hundida)
        private static float AlturaApoyo(Mesh malla, Quaternion giro)
        {
            // Finds how far the rotated mesh reaches below its pivot, using the eight corners of
            // its local bounds.
            Bounds b = malla.bounds;
            float lo = float.MaxValue;
            for (int i = 0; i < 8; i++)
            {
                // Bits of i pick min or max on each axis: bit 0 for x, bit 1 for y, bit 2 for z.
                // For example, i = 5 gives (max.x, min.y, max.z).
                Vector3 esq = new Vector3((i & 1) == 0 ? b.min.x : b.max.x,
                                          (i & 2) == 0 ? b.min.y : b.max.y,
                                          (i & 4) == 0 ? b.min.z : b.max.z);
                lo = Mathf.Min(lo, (giro * esq).y);
            }
            // The lowest rotated y is negated and 2 cm is added. Example: unrotated bounds with y
            // from -0.1 to 0.3 give lo = -0.1 and a lift of 0.12.
            return -lo + 0.02f;
        }

        // Cada objeto en su sitio: una fila avanza hacia la derecha del puesto
        private static Vector3 PosicionTienda(Adorno a, Transform raiz, Quaternion giro)
        {
            // tiendaPos is local to raiz, which is the stall's parent.
            Vector3 p = raiz.TransformPoint(a.tiendaPos.Value);
            // Each row shifts along the rotated right axis. Example: fila 2 with separacion 0.3
            // moves the spot 0.6 to the right. This happens only when a separacion entry exists.
            if (a.separacion != null) p += giro * Vector3.right * (a.fila * a.separacion.Value);
            // The search includes inactive children and uses the first MeshFilter it finds on the
            // prefab, so the item's base rests on the surface.
            MeshFilter mf = a.prefab.GetComponentInChildren<MeshFilter>(true);
            if (mf != null) p += Vector3.up * AlturaApoyo(mf.sharedMesh, giro);
            return p;
        }

        // Se vigila cada medio segundo: lo vendido se queda en su sitio; lo que está a la venta
        // vuelve a su lugar.
        private void RecolocarTiendas()
        {
            // Unscaled time keeps the countdown running even when the game's time scale is zero.
            relojTienda -= Time.unscaledDeltaTime;
            if (relojTienda > 0f) return;
            // ActualizarColgados can raise relojTienda to 10 seconds. That delays this whole
            // cycle, including the tables and the shops.
            relojTienda = 0.5f;
            // las mesas vuelven a su parcela, en su sitio y orientadas
            for (int i = 0; i < NumMesas; i++)
            {
                // Tables are forced back to their local position and rotation on every tick, so
                // anything that moves them is undone within half a second.
                if (mesaObj[i] != null)
                {
                    mesaObj[i].transform.localPosition = mesaSitio[i].Value;
                    mesaObj[i].transform.localRotation = Quaternion.Euler(mesaGiro[i].Value);
                }
            }
            // Offsets and masses are refreshed before any shop item moves.
            ActualizarColgados();
            ActualizarPesos();
            foreach (Adorno a in adornos)
            {
                // Keepsakes without a stall or a shop position are left alone.
                if (a.puesto == null || a.tiendaPos == null) continue;
                // The old stall position is the anchor for finding this island's items, so it must
                // be read before the stall moves.
                Vector3 pos0 = a.puesto.position;
                Quaternion giro = a.puesto.parent.rotation * Quaternion.Euler(a.tiendaGiro.Value);
                Vector3 obj = PosicionTienda(a, a.puesto.parent, giro);
                // If the stall is already within 1 cm (squared distance 0.0001) and 0.1 degrees of
                // its target, nothing here is touched on this tick.
                if ((obj - pos0).sqrMagnitude < 0.0001f && Quaternion.Angle(giro, a.puesto.rotation) < 0.1f) continue;
                a.puesto.position = obj;
                a.puesto.rotation = giro;
                // Game items match any unsold ShipItem within 0.15 m of the old stall position,
                // whatever its name.
                if (a.delJuego)
                {
                    // objetos de uso común: solo el de esta misma isla (los suyos vendidos se quedan donde están)
                    foreach (ShipItem item in UnityEngine.Object.FindObjectsOfType<ShipItem>())
                        if (!item.sold && (item.transform.position - pos0).sqrMagnitude <= 0.15f * 0.15f)
                            MoverObjeto(item, obj, giro);
                    Logger.LogInfo("TIENDA: " + a.nombre + " movido");
                }
                else
                {
                    // Mod items must match the object name and lie within 3 m of the old stall, so
                    // the same keepsake on other islands stays where it is.
                    foreach (ShipItem item in UnityEngine.Object.FindObjectsOfType<ShipItem>())
                    {
                        if (item.sold) continue;
                        if (item.name != a.nombreObjeto) continue;   // solo los de su mismo tipo
                        // solo el de esta misma isla
                        if ((item.transform.position - pos0).sqrMagnitude > 3.0f * 3.0f) continue;
                        MoverObjeto(item, obj, giro);
                    }
                    Logger.LogInfo("TIENDA: " + a.nombre + " movido");
                }
            }

        }

        // El peso se lee cuando nace el objeto: si se cambia, hay que decírselo también a los que ya andan
        private void ActualizarPesos()
        {
            // pesoAntes keeps the last applied mass for each object name.
            foreach (Adorno a in adornos)
            {
                if (a.peso == null || a.prefab == null || a.nombreObjeto == null) continue;
                // The weight never goes below 0.1 kg. For example, a config value of 0 becomes
                // 0.1.
                float p = Mathf.Max(0.1f, a.peso.Value);
                float antes;
                // The first time a name is seen, the value is only recorded. Only a later,
                // different value is pushed to the prefab and to live items.
                if (pesoAntes.TryGetValue(a.nombreObjeto, out antes) && antes == p) continue;
                bool primera = !pesoAntes.ContainsKey(a.nombreObjeto);
                pesoAntes[a.nombreObjeto] = p;
                if (primera) continue;
                // Updating the prefab's ShipItem makes future spawns use the new mass.
                ShipItem si = a.prefab.GetComponent<ShipItem>();
                if (si != null) si.mass = p;
                // Every ShipItem with this name is updated, sold or not. Errors from UpdateMass
                // are ignored.
                foreach (ShipItem item in UnityEngine.Object.FindObjectsOfType<ShipItem>())
                {
                    if (item.name != a.nombreObjeto) continue;
                    item.mass = p;
                    try { if (item.itemRigidbodyC != null) item.itemRigidbodyC.UpdateMass(); } catch { }
                }
                Logger.LogInfo("PESO: " + a.nombre + " ahora pesa " + p + " kg");
            }
        }

        // Colgado de los suyos: si se cambia el offset en la configuración, se aplica al objeto que ya cuelga
        private void ActualizarColgados()
        {
            try
            {
                // The AttachableItem type is looked up once and cached. While it is missing, it is
                // looked for again every 30 seconds, and the shop cycle goes on.
                if (tipoColgable == null)
                {
                    if (Time.time < relojColgable) return;
                    foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        tipoColgable = asm.GetType("HooksHangMore.AttachableItem");
                        if (tipoColgable != null) break;
                    }
                    if (tipoColgable == null) { relojColgable = Time.time + 30f; return; }   // sin HooksHangMore, no hay nada que hacer
                }
                foreach (Adorno a in adornos)
                {
                    if (a.colgarPos == null || a.colgarGiro == null || a.nombreObjeto == null) continue;
                    Vector3 p = a.colgarPos.Value, g = a.colgarGiro.Value;
                    Vector3[] antes;
                    // Same first-seen pattern as the weights: the first value is stored, and only
                    // later changes are applied.
                    if (colgadoAntes.TryGetValue(a.nombreObjeto, out antes) && antes[0] == p && antes[1] == g) continue;
                    bool primera = antes == null;
                    colgadoAntes[a.nombreObjeto] = new Vector3[] { p, g };
                    if (primera) continue;
                    // Updating the registry covers items hung from now on. The loop below moves
                    // the ones already hanging.
                    CambiarOffsetRegistrado(a.nombreObjeto, p, g);
                    // recolocar el que ya está colgando de su pared
                    foreach (AdornoItem ai in UnityEngine.Object.FindObjectsOfType<AdornoItem>())
                    {
                        if (ai.name != a.nombreObjeto) continue;
                        Component ac = ai.GetComponent(tipoColgable);
                        if (ac == null) continue;
                        tipoColgable.GetProperty("PositionOffset").SetValue(ac, p, null);
                        tipoColgable.GetProperty("RotationOffset").SetValue(ac, g, null);
                        // Holder is looked up as public or non-public. When it or either rigidbody
                        // is missing, only the offset properties are changed.
                        PropertyInfo ph = tipoColgable.GetProperty("Holder",
                            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        Component holder = ph == null ? null : ph.GetValue(ac, null) as Component;
                        if (holder == null || ai.itemRigidbodyC == null) continue;
                        ShipItem horizonte = holder.GetComponent<ShipItem>();
                        if (horizonte == null || horizonte.itemRigidbodyC == null) continue;
                        // The offset is local to the holder's rigidbody transform. Position comes
                        // from TransformPoint, and rotation is the holder's rotation combined with
                        // the offset angles.
                        Transform base0 = horizonte.itemRigidbodyC.transform;
                        ai.itemRigidbodyC.transform.position = base0.TransformPoint(p);
                        ai.itemRigidbodyC.transform.rotation = base0.rotation * Quaternion.Euler(g);
                    }
                    Logger.LogInfo("COLGAR: " + a.nombre + " ahora en " + p.ToString("F3") + " giro " + g.ToString("F0"));
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning("COLGAR: no se pudo recolocar: " + e.Message);
                // Any reflection failure pauses the shop cycle for 10 seconds before the next try.
                relojTienda = 10f;
            }
        }

        /// <summary>
        /// Replaces this name's entry in the static GetAttachedOffsets dictionary with a new
        /// Offsets object. It is built through a constructor taking two Vector3 and three bools. If
        /// any type, property or constructor is missing, it returns silently.
        /// </summary>
        private void CambiarOffsetRegistrado(string nombre, Vector3 pos, Vector3 giro)
        {
            Type tipo = tipoColgable.Assembly.GetType("HooksHangMore.HHM_Plugin");
            Type tipoOff = tipoColgable.Assembly.GetType("HooksHangMore.Offsets");
            if (tipo == null || tipoOff == null) return;
            PropertyInfo pOff = tipo.GetProperty("GetAttachedOffsets",
                BindingFlags.Public | BindingFlags.Static);
            IDictionary dict = pOff == null ? null : pOff.GetValue(null, null) as IDictionary;
            ConstructorInfo ctor = tipoOff.GetConstructor(new Type[] {
                typeof(Vector3), typeof(Vector3), typeof(bool), typeof(bool), typeof(bool) });
            if (dict == null || ctor == null) return;
            dict[nombre] = ctor.Invoke(new object[] { pos, giro, true, true, false });
        }

        // Un objeto del juego: su transform y su cuerpo rígido, juntos
        private static void MoverObjeto(ShipItem item, Vector3 pos, Quaternion giro)
        {
            // The item's rigidbody may sit on its own transform, so both get the same pose. Errors
            // from GetItemRigidbody are swallowed.
            item.transform.position = pos;
            item.transform.rotation = giro;
            try
            {
                Component rb = item.GetItemRigidbody();
                if (rb != null) { rb.transform.position = pos; rb.transform.rotation = giro; }
            }
            catch { }
        }

        // Las varillas de incienso se encienden o apagan mirándolas y pulsando su tecla: la más
        // cercana que se mire, ya vendida y que no esté en la mano.
        private void EncenderIncienso()
        {
            // IncensoItem.Vigilar runs every frame, before and apart from the key check.
            IncensoItem.Vigilar();
            if (teclaIncienso == null || !Input.GetKeyDown(teclaIncienso.Value) || Camera.main == null) return;
            Transform cam = Camera.main.transform;
            // The ray reaches 3 m and includes triggers. Hits are sorted nearest first before
            // checking.
            RaycastHit[] miradas = Physics.RaycastAll(cam.position, cam.forward, 3f,
                -1, QueryTriggerInteraction.Collide);
            Array.Sort(miradas, (x, y) => x.distance.CompareTo(y.distance));
            IncensoItem[] varillas = UnityEngine.Object.FindObjectsOfType<IncensoItem>();
            foreach (RaycastHit hit in miradas)
            {
                // The first sold stick not in the hand that owns the hit collider is toggled, and
                // only that one.
                foreach (IncensoItem v in varillas)
                    if (v != null && v.Vendido && !v.EnLaMano && v.EsMio(hit.collider.transform))
                    { v.Alternar(); return; }
                if (!hit.collider.isTrigger) return;    // detrás de un muro no se encienden las del otro lado
            }
        }

        // Cada frame: con la tecla de colocar, el punto que se mira pasa a ser el sitio de lo escogido,
        // relativo a la caja "scenery" de la isla (o a la raíz de lo que se mira).
        private void Update()
        {
            // These steps run every frame in every build. The placement code further down runs
            // only when teclasPruebas is set.
            Generar();
            EncenderIncienso();
            RecolocarTiendas();

            // solo en la versión de pruebas: en build de release no hay tesoros con tecla
            if (teclasPruebas && teclaTesoro != null && Input.GetKeyDown(teclaTesoro.Value)) EsconderAqui();
            VigilarTesoro();
            ComprobarClicPiedras();
            AnadirRumores();

            if (!teclasPruebas || !Input.GetKeyDown(teclaColocar.Value) || adornos.Count == 0 || Camera.main == null) return;
            RaycastHit hit;
            Transform cam = Camera.main.transform;
            // This ray reaches 15 m and ignores triggers, so the point lands on solid geometry.
            if (!Physics.Raycast(cam.position, cam.forward, out hit, 15f, -1, QueryTriggerInteraction.Ignore)) { Logger.LogInfo("F10: no miras a nada cercano"); return; }

            // la caja de la isla: el primer padre que se llame "... scenery"
            Transform scenery = hit.collider.transform;
            while (scenery != null && !scenery.name.EndsWith(" scenery", StringComparison.OrdinalIgnoreCase)) scenery = scenery.parent;
            // Si no ha dado con la caja de la isla, buscar la caja más cercana al acierto; sin cajas, la raíz de lo que se mira.
            if (scenery == null)
            {
                // 360000 is 600 squared, so only scenery boxes within 600 m of the hit are
                // considered. The nearest one wins.
                float mejor = 360000f;
                foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
                {
                    if (!t.name.EndsWith(" scenery", StringComparison.OrdinalIgnoreCase)) continue;
                    float d = (t.position - hit.point).sqrMagnitude;
                    if (d < mejor) { mejor = d; scenery = t; }
                }
            }
            // The last fallback is the root of what was hit, as long as it is not the collider
            // itself.
            if (scenery == null) { Transform root = hit.collider.transform.root; if (root != null && root != hit.collider.transform) scenery = root; }
            if (scenery == null)        // ni caja de isla ni raíz distinta del suelo: no hay nada a lo que agarrarse
            {
                string desc = hit.collider.name;
                // Builds a "root / ... / collider" path for the log.
                for (Transform p = hit.collider.transform.parent; p != null; p = p.parent) desc = p.name + " / " + desc;
                Logger.LogInfo("F10: lo que miras no es de ninguna isla (" + desc + ")");
                return;
            }
            Vector3 puntoLocal = hit.point;
            // si se da en una cara vertical (canto de mesa, esquina) se corrige un poco hacia fuera por la normal
            if (Mathf.Abs(hit.normal.y) < 0.5f) puntoLocal += hit.normal * 0.04f;
            // The stored position is local to the chosen box, so it moves with the island.
            Vector3 posicion = scenery.InverseTransformPoint(puntoLocal);

            // The text in aColocar decides what is placed: a table, a keepsake for sale, or a
            // shield row.
            string tipoAColocar = aColocar.Value.Trim();
            // si se ha pedido colocar una mesa, mirar donde se quiere; las dos mesas
            // comparten esta tecla ("mesa" o "mesa 2")
            for (int mi = 0; mi < NumMesas; mi++)
            if (string.Equals(tipoAColocar, NombreMesa(mi), StringComparison.OrdinalIgnoreCase))
            {
                // la raíz: la caja tal cual, o escena|raíz
                string raiz0 = scenery.name.EndsWith(" scenery", StringComparison.OrdinalIgnoreCase)
                    ? scenery.name : scenery.gameObject.scene.name + "|" + scenery.name;
                // The island key is the box name when it ends in " scenery", otherwise
                // "scene|root". Tables store the raw hit point, without the nudge.
                mesaIsla[mi].Value = raiz0;
                mesaSitio[mi].Value = scenery.InverseTransformPoint(hit.point);
                Config.Save();
                PonerMesa(mi, scenery);
                Logger.LogInfo("F10: " + NombreMesa(mi) + " en " + mesaSitio[mi].Value.ToString("F3") + " (" + raiz0 + ")");
                return;
            }
            // en la misma tecla también cada adorno a la venta
            foreach (Adorno va in adornos)
                if (va.tipo == null && va.nombre == tipoAColocar
                    && va.tiendaPos != null)
                {
                    string raiz0 = scenery.name.EndsWith(" scenery", StringComparison.OrdinalIgnoreCase)
                        ? scenery.name : scenery.gameObject.scene.name + "|" + scenery.name;
                    // Keepsakes without an island entry accept only the raizTienda root.
                    if (va.isla == null && raiz0 != raizTienda)
                    { Logger.LogInfo("F10: '" + va.nombre + "' solo se vende en Mount Malefic"); return; }
                    va.tiendaPos.Value = posicion;
                    // The island counts as changed only when the keepsake has an island entry and
                    // its value differs.
                    bool cambioIsla = va.isla != null && va.isla.Value != raiz0;
                    if (va.isla != null) va.isla.Value = raiz0;    // apuntar sobre otra isla es escogerla
                    Config.Save();
                    Logger.LogInfo("F10: '" + va.nombre + "' se vendera en " + posicion.ToString("F3") + " (" + raiz0 + ")");
                    if (cambioIsla)
                    {
                        // que vuelva a aparecer en la tienda de la isla escogida, sin tener que recargar
                        if (va.puesto != null) { Destroy(va.puesto.gameObject); va.puesto = null; }
                        StartCoroutine(PonerEnTienda(raiz0));
                    }
                    return;
                }
            // un número al final escoge la fila ("nombre 3")
            int numFila = 1;
            // A trailing number picks the row. Example: "Escudo 3" gives row 3 and type "Escudo".
            // When the last word is not a number, the whole text is the type name.
            string forma = tipoAColocar;
            int esp = tipoAColocar.LastIndexOf(' '), sitio;
            if (esp > 0 && int.TryParse(tipoAColocar.Substring(esp + 1), out sitio))
            { numFila = sitio; forma = tipoAColocar.Substring(0, esp).Trim(); }
            TipoEscudo tipo = tiposEscudo.Find(x => string.Equals(x.nombre, forma, StringComparison.OrdinalIgnoreCase));
            if (tipo == null) { Logger.LogInfo("F10: no se que es '" + tipoAColocar + "'"); return; }
            // The row is clamped to the rows the type has. With four rows, "Escudo 9" becomes row
            // 4, and 0 becomes row 1.
            numFila = Mathf.Clamp(numFila, 1, tipo.sitio.Count);
            tipo.sitio[numFila - 1].Value = posicion;    // la caja de la isla y el sitio dentro de ella
            string raiz = scenery.name.EndsWith(" scenery", StringComparison.OrdinalIgnoreCase)
                ? scenery.name : scenery.gameObject.scene.name + "|" + scenery.name;
            // Moving the type to another island destroys every stall of that type and rebuilds
            // them there.
            bool cambio = tipo.isla.Value != raiz;
            tipo.isla.Value = raiz;
            Config.Save();
            Logger.LogInfo("F10: la fila " + numFila + " de '" + tipo.nombre + "' empieza ahora en " + posicion.ToString("F3") + " (" + scenery.name + ")");
            if (cambio)
            {
                foreach (Adorno a in adornos)
                    if (a.tipo == tipo && a.puesto != null) { Destroy(a.puesto.gameObject); a.puesto = null; }
                StartCoroutine(PonerEnTienda(raiz));
                Logger.LogInfo("F10: '" + tipo.nombre + "' se vende ahora en " + raiz + " (si queda alguno a la venta en la isla vieja, se va al reiniciar)");
            }
        }

        // Al cargarse una escena: las tiendas de las islas que trae se vuelven a poner.
        private void AlCargarEscena(Scene escena, LoadSceneMode modo)
        {
            List<string> raices = new List<string>();
            // Root object names of the loaded scene. If reading them fails, the list stays empty.
            try { foreach (GameObject go in escena.GetRootGameObjects()) raices.Add(go.name); } catch { }
            // An island key matches when its scene, from EscenaDeRaiz, is this scene. It also
            // matches when the key has no '|' and equals one of this scene's root names.
            foreach (string raiz in IslasDeTienda())
            {
                // a quién le toca: la caja con y por su escena, o la caja suelta en la raíz de la escena
                if (!string.Equals(EscenaDeRaiz(raiz), escena.name, StringComparison.OrdinalIgnoreCase)
                    && !(raiz.IndexOf('|') < 0 && raices.Contains(raiz)))
                    continue;
                Logger.LogInfo("TIENDA: cargada la escena '" + escena.name + "' con la isla " + raiz);
                StartCoroutine(PonerEnTienda(raiz));
            }
            // la gincana no tiene que mirar el reloj: si la escena está recién cargada, revisar ya
            relojTesoro = 0f;
        }

        // Los que hablan en taberna (TavernRumorsDude) guardan los rumores en un campo público
        // (specialRumors). Cuando en su conversación aparece el botón de beber con ellos (o sea, ahora
        // mismo hablan contigo), se añaden los rumores personalizados del config al final de la lista,
        // con probabilidad.
        private void AnadirRumores()
        {
            // Does nothing unless the rumours option is on.
            if (rumoresActivos == null || !rumoresActivos.Value) return;
            relojRumores -= Time.unscaledDeltaTime;
            // The list of talkers is refreshed every 5 seconds of unscaled time. Talkers that
            // appear in between are seen only at the next refresh.
            if (relojRumores <= 0f) { relojRumores = 5f; marineros.Clear(); marineros.AddRange(UnityEngine.Object.FindObjectsOfType<TavernRumorsDude>()); }
            List<string> nuevos = null;   // se prepara solo si alguna vez hay un marinero que hablar
            foreach (TavernRumorsDude dude in marineros)
            {
                if (dude == null || dude.drinkButton == null) continue;
                bool ahora = dude.drinkButton.activeSelf;
                // botonAntes holds each talker's last button state, and a talker never seen before
                // counts as false.
                bool antes; botonAntes.TryGetValue(dude, out antes); botonAntes[dude] = ahora;
                // Only the frame where the drink button turns on counts, so each conversation is
                // handled once.
                if (!ahora || antes) continue;            // solo al empezar la conversación
                if (nuevos == null)
                {
                    nuevos = new List<string>();
                    // Config rumours are split on '|', trimmed, and empty pieces dropped. This is
                    // parsed at most once per call.
                    foreach (string r in rumores.Value.Split('|')) if (r.Trim().Length > 0) nuevos.Add(r.Trim());
                }
                // cada vez, con probabilidad, se añaden los rumores propios
                List<string> lista = new List<string>();
                // The talker's current rumours are kept minus the custom ones, so custom lines are
                // removed before they are maybe added again.
                foreach (string r in (dude.specialRumors ?? new string[0])) if (!nuevos.Contains(r)) lista.Add(r);
                // Chance is probRumor percent times 2, scaled by (others + custom) / custom when
                // others exist, and clamped to 0–1. Example: probRumor 25, 3 others, 2 custom
                // gives 0.25 × 2 × 5 / 2 = 1.25, so always. With no others it is 0.5.
                if (UnityEngine.Random.value < Mathf.Clamp01((probRumor.Value / 100f) * (lista.Count == 0 ? 2f : 2f * (lista.Count + nuevos.Count) / Mathf.Max(1, nuevos.Count))))
                    lista.AddRange(nuevos);
                // The array is replaced every time, so a failed roll leaves that conversation
                // without custom rumours.
                dude.specialRumors = lista.ToArray();
            }
        }

        // ---- La gincana: 5 piedras runicas por las islas y el Mjolnir al final ----
        // Cada una se activa como cualquier objeto del juego (resaltado y clic), como el incienso.
        // Al activar una piedra se marca en esa partida, se dice su texto y aparece la siguiente;
        // la quinta descubre el Mjolnir.

        private void PrepararGincana(string carpeta)
        {
            string s = "Gincana";
            // Every entry here lives in the "Gincana" config section.
            gincanaActiva = B(s, "Activa", true, "Five runestones around the world: each one appears when you activate the previous one and its text leads to the next. The fifth reveals the Mjolnir");
            verTodas = B(s, "Ver todas (pruebas)", false, "For testing: all stones and the Mjolnir appear without doing the trail");
            colocaConF9 = B(s, "Coloca con la tecla del tesoro", "Piedra 1", new ConfigDescription("Only for the author (debug build): what the treasure key hides", new AcceptableValueList<string>("Mjolnir", "Piedra 1", "Piedra 2", "Piedra 3", "Piedra 4", "Piedra 5")));
            tamPiedra = B(s, "Altura de las piedras", 2.8f, "Runestone height, in game meters (2.8 = about your height). Between 0.5 and 10");
            altoAcertijo = B(s, "Altura del acertijo", 0.1f, "How high the riddle text sits above the stone, in game meters (0 = right on top; negative = lower). Updates at once");
            teclaActivar = B(s, "Tecla activar (reserva)", KeyCode.None, "Stones are activated like any game item (highlight and click). This is only a spare extra key; None = no key");
            // The edge colour is read once, here, so a change needs a restart.
            Color piedraColor = B(s, "Color piedra", new Color(0.40f, 0.40f, 0.42f), "Color of the stone edges. Needs a game restart").Value;
            matPiedraCanto = HacerMaterial(piedraColor);
            // The default arrays are read at index n-1. mallasPiedra and matsPiedra are indexed by
            // n itself, from 1 to 5.
            for (int n = 1; n <= 5; n++)
            {
                Piedra p = new Piedra(); p.n = n;
                p.raiz = B(s, "Piedra " + n + " isla", islasSerie[n - 1], "Island where it is");
                p.sitio = B(s, "Piedra " + n + " sitio", sitiosSerie[n - 1], "Position relative to the island");
                p.giro = B(s, "Piedra " + n + " giro", new Vector3(0f, girosSerie[n - 1], 0f), "Stone rotation, in degrees (y = where it faces). Updates at once");
                p.encontrado = B(s, "Piedra " + n + " encontrada en partidas", "", "Saves (slot number) where you already activated it. Delete a number to repeat the trail from here");
                p.texto = B(s, "Piedra " + n + " texto", acertijosSerie[n - 1], "What stone " + n + " says when activated (the riddle that leads to the next one)");
                mallasPiedra[n] = HacerMallaPiedra(n);
                Texture2D tex = null;
                // A stone texture is optional. If it is missing or fails to load, the material
                // uses the plain stone colour; with a texture it is tinted white so the image
                // shows unchanged.
                byte[] bytes = Recurso("Piedra" + n + ".png");
                if (bytes != null)
                {
                    tex = new Texture2D(2, 2, TextureFormat.RGBA32, true);
                    if (!ImageConversion.LoadImage(tex, bytes)) tex = null;
                    else tex.wrapMode = TextureWrapMode.Clamp;
                }
                matsPiedra[n] = HacerMaterial(tex != null ? Color.white : piedraColor);
                if (tex != null) matsPiedra[n].mainTexture = tex;
                // The order of piedras is the trail order, and PiedraVisible depends on it.
                piedras.Add(p);
            }

            // el Mjolnir como recompensa de la quinta piedra
            Adorno thor = null; foreach (Adorno x in adornos) if (x.nombre == "Mjolnir") { thor = x; break; }
            // The Mjolnir reward exists only if that keepsake is defined and tesoroActivo is set.
            // It reuses the treasure config entries.
            if (thor != null && tesoroActivo != null)
            {
                Escondido e = new Escondido();
                e.nombre = "Mjolnir"; e.adorno = thor;
                e.activo = tesoroActivo; e.raiz = tesoroRaiz; e.sitio = tesoroSitio; e.giro = tesoroGiro;
                e.encontrado = tesoroEncontrado; e.hundir = 0.06f;
                escondidos.Add(e);
            }
            // Picking up a mod item calls MarcarEncontrado through AdornoItem.alCoger.
            AdornoItem.alCoger = MarcarEncontrado;
            Logger.LogInfo("GINCANA: 5 piedras runicas preparadas");
        }

        // ¿Está marcada esta partida?
        private static bool Hecha(ConfigEntry<string> encontrado)
        {
            // encontrado is a comma-separated list of save slots, each compared trimmed with
            // Ranura(). Example: "1, 3" in slot "3" returns true.
            foreach (string s in encontrado.Value.Split(','))
                if (s.Trim() == Ranura()) return true;
            return false;
        }

        // Qué piedras están a la vista: todas en modo prueba; si no, las hechas y la siguiente
        private bool PiedraVisible(Piedra p)
        {
            // Hidden when the trail is off or the stone has no island set.
            if (gincanaActiva == null || !gincanaActiva.Value || p.raiz.Value.Trim().Length == 0) return false;
            if (verTodas.Value || Hecha(p.encontrado)) return true;
            // Walks the stones in order: p is visible if every stone before it is done. Example:
            // with 1 and 2 done, stone 3 shows, and stone 4 stops at 3 and is hidden.
            foreach (Piedra q in piedras)
            {
                if (q == p) return true;                 // es esta: la siguiente por hacer
                if (!Hecha(q.encontrado)) return false;  // va otra por medio
            }
            return true;
        }

        // Cada piedra a la vista se crea al acercarse a su isla y sigue su giro y su altura;
        // las que no tocan se quitan
        private void VigilarPiedras()
        {
            Camera cam = Camera.main;
            foreach (Piedra p in piedras)
            {
                if (!PiedraVisible(p))
                {
                    // A stone that should not show is destroyed if it exists.
                    if (p.obj != null) { Destroy(p.obj); p.obj = null; }
                    continue;
                }
                GameObject isla = GameObject.Find(p.raiz.Value);
                // If the island root or the camera is missing, the stone is removed, so it is
                // created again, once, when both are back.
                if (isla == null || cam == null) { if (p.obj != null) Destroy(p.obj); p.obj = null; continue; }
                if (p.obj == null)
                {
                    // A stone is created only within 600 m of the camera. Once made, it stays
                    // while visible.
                    if ((isla.transform.TransformPoint(p.sitio.Value) - cam.transform.position).sqrMagnitude > 600f * 600f) continue;
                    CrearPiedra(p, isla.transform);
                }
                p.obj.transform.localRotation = Quaternion.Euler(p.giro.Value);
                // la escala de la isla no cuenta
                Vector3 esc = isla.transform.lossyScale;
                // The inverse of the island's world scale keeps the stone at game size. Example:
                // island scale 2 gives local 0.5. The 0.0001 floor avoids dividing by zero.
                p.obj.transform.localScale = new Vector3(1f / Mathf.Max(0.0001f, Mathf.Abs(esc.x)),
                                                         1f / Mathf.Max(0.0001f, Mathf.Abs(esc.y)),
                                                         1f / Mathf.Max(0.0001f, Mathf.Abs(esc.z)));
                Transform malla = p.obj.transform.GetChild(0);
                float alto = Mathf.Clamp(tamPiedra.Value, 0.5f, 10f);
                // Height is clamped to 0.5–10 and divided by 0.28 for the mesh scale. Example: 2.8
                // gives a scale of 10.
                float escala = alto / 0.28f;
                malla.localScale = Vector3.one * escala;
                // The mesh is raised by 0.12 times the scale, and the riddle sits at the stone
                // height plus its offset, clamped to ±5.
                malla.localPosition = Vector3.up * 0.12f * escala;
                p.rotulo.transform.localPosition = Vector3.up * (alto + Mathf.Clamp(altoAcertijo.Value, -5f, 5f));
            }
        }

    }
}
