/*
 * Runs the rune-stone treasure hunt and places keepsakes for sale in island shops. Rune stones get
 * a generated mesh, a collider and a floating label. Reading a stone by click or key records the
 * current save slot in its config entry. VigilarTesoro runs every two seconds: it spawns unlocked
 * hidden keepsakes near the player and returns a found keepsake to its hiding place if no copy
 * exists in the slot. PonerEnTienda places the tables and one ShopItemSpawner per sellable
 * keepsake at each shop island's root, and many steps wait for the registrado flag first.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;
using System.Collections;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AdornosMod
{
    public partial class Plugin : BaseUnityPlugin
    {
        private void CrearPiedra(Piedra p, Transform raiz)
        {
            // The stone is parented to the island root with worldPositionStays false, so the saved
            // sitio is read as a local offset and moves with the island.
            p.obj = new GameObject("AdornosMod runestone " + p.n);
            p.obj.transform.SetParent(raiz, false);
            p.obj.transform.localPosition = p.sitio.Value;

            GameObject cuerpo = new GameObject("malla");
            cuerpo.transform.SetParent(p.obj.transform, false);
            cuerpo.AddComponent<MeshFilter>().sharedMesh = mallasPiedra[p.n];
            // The mesh and collider share mallasPiedra[p.n], so the clickable shape always matches
            // the visible one; the renderer gets the stone's own material followed by
            // matPiedraCanto.
            cuerpo.AddComponent<MeshRenderer>().sharedMaterials =
                new Material[] { matsPiedra[p.n], matPiedraCanto };
            MeshCollider col = cuerpo.AddComponent<MeshCollider>();
            col.sharedMesh = mallasPiedra[p.n];
            p.col = col;
            // La capa se copia de un botón de mundo del propio juego que no
            // sea un objeto recogible.
            GoPointerButton copiado = null;
            foreach (GoPointerButton g in
                UnityEngine.Object.FindObjectsOfType<GoPointerButton>())
            {
                // Pickupable items and their children are skipped, and so is anything on layer 5.
                // If no button qualifies, the stone stays on its default layer.
                if (g is PickupableItem || g.GetComponentInParent<PickupableItem>() != null) continue;
                if (g.gameObject.layer != 5) { copiado = g; break; }
            }
            if (copiado != null) cuerpo.layer = copiado.gameObject.layer;
            RunaBoton click = cuerpo.AddComponent<RunaBoton>();
            // The lambda captures p, so each stone's button activates its own stone;
            // ActivarPiedra's per-frame guard stops a click and a key press in the same frame from
            // both counting.
            click.alActivar = () => ActivarPiedra(p);
            click.lookText = "read the runes";
            click.description = "rune stone";
            Logger.LogInfo("GINCANA: piedra " + p.n + " lista para el puntero (capa " + cuerpo.layer
                + (copiado != null ? ", copiada de '" + copiado.name + "'" : "") + ")");
            // Rótulo (TextMesh): se muestra al activar la piedra.
            GameObject rot = new GameObject("rotulo");
            rot.transform.SetParent(p.obj.transform, false);
            p.rotulo = rot.AddComponent<TextMesh>();
            // The label uses Unity's built-in Arial font and that font's material, so no asset has
            // to be loaded.
            Font fuente = Resources.GetBuiltinResource<Font>("Arial.ttf");
            p.rotulo.font = fuente;
            rot.GetComponent<MeshRenderer>().sharedMaterial = fuente.material;
            p.rotulo.fontSize = 48;
            p.rotulo.characterSize = 0.035f;
            p.rotulo.anchor = TextAnchor.LowerCenter;
            p.rotulo.alignment = TextAlignment.Center;
            p.rotulo.color = new Color(1.0f, 0.95f, 0.80f);
            // The label starts hidden; ActivarPiedra fills in its text and shows it.
            rot.SetActive(false);
            Logger.LogInfo("GINCANA: piedra " + p.n + " en '" + raiz.name
                + "' (escala de la isla " + raiz.lossyScale.ToString("F3") + ")");
        }

        private void ComprobarClicPiedras()
        {
            // Los rótulos miran a la cámara y se ocultan al caducar o al
            // alejarse.
            if (Camera.main != null)
                foreach (Piedra p in piedras)
                {
                    // Only labels that are currently shown are turned toward the camera and
                    // checked for expiry.
                    if (p.rotulo == null || !p.rotulo.gameObject.activeSelf) continue;
                    p.rotulo.transform.rotation = Camera.main.transform.rotation;
                    // A label stays up while its 25 s have not run out and the camera is within 30
                    // m (900 is 30 squared); if either fails it is hidden.
                    if (Time.time <= p.verHasta && (p.obj.transform.position - Camera.main.transform.position).sqrMagnitude <= 900f) continue;
                    p.rotulo.gameObject.SetActive(false);
                }
            if (teclaActivar == null || Camera.main == null
                || !Input.GetKeyDown(teclaActivar.Value)) return;
            Piedra elegida = null;
            RaycastHit golpe;
            // The key press first tries an 8 m ray against all layers, ignoring triggers; the hit
            // counts only if its collider is exactly one of the stones' colliders.
            bool acierto = Physics.Raycast(Camera.main.transform.position,
                Camera.main.transform.forward, out golpe, 8f, ~0,
                QueryTriggerInteraction.Ignore);
            if (acierto)
                elegida = piedras.Find(delegate (Piedra x)
                    { return x.col != null && x.col == golpe.collider; });
            // Sin acierto directo: la piedra cercana con menor ángulo a su
            // centro.
            if (elegida == null)
            {
                // The fallback accepts stones less than 20° off the view direction whose centre is
                // within 6 m plus the collider's half-diagonal. For example, a stone 4 m away at
                // 12° beats one at 15°, and a stone at 25° is never chosen.
                float mejor = 20f;
                foreach (Piedra p in piedras)
                {
                    if (p.obj == null || p.col == null) continue;
                    Vector3 al = p.col.bounds.center - Camera.main.transform.position;
                    if (al.magnitude > 6f + p.col.bounds.extents.magnitude) continue;
                    float ang = Vector3.Angle(Camera.main.transform.forward, al);
                    if (ang < mejor) { mejor = ang; elegida = p; }
                }
            }
            if (elegida == null)
            {
                // When nothing is chosen, every stone within 15 m (225 squared) is logged with
                // what the ray hit, to help adjust placement.
                foreach (Piedra p in piedras)
                {
                    if (p.col == null) continue;
                    if ((p.col.bounds.center - Camera.main.transform.position).sqrMagnitude
                        < 225f)
                        Logger.LogInfo("GINCANA: clic cerca de la piedra " + p.n
                            + " sin acertar (el rayo toca '"
                            + (acierto ? golpe.collider.name : "nada")
                            + "'; la piedra mide " + p.col.bounds.size.y.ToString("F2")
                            + " m y esta a "
                            + (p.col.bounds.center - Camera.main.transform.position).magnitude.ToString("F1")
                            + " m)");
                }
                return;
            }
            ActivarPiedra(elegida);
        }

        private void ActivarPiedra(Piedra pq)
        {
            // ultimaActivacion holds the frame number, so a second call in the same frame returns
            // without doing anything. A stone without a label is ignored.
            if (Time.frameCount == ultimaActivacion || pq.rotulo == null) return;
            ultimaActivacion = Time.frameCount;
            // Recording happens once per slot. With an empty value and slot 2 the result is "2";
            // with "0" already there it becomes "0,2". The config is saved at once.
            if (!Hecha(pq.encontrado))
            {
                string old = pq.encontrado.Value.Trim();
                pq.encontrado.Value = old.Length == 0 ? Ranura()
                    : old + "," + Ranura();
                Config.Save();
                Logger.LogInfo("GINCANA: piedra " + pq.n + " activada (partida " + Ranura() + ")");
                // Setting the timer to zero makes the next VigilarTesoro call run its checks right
                // away, so an unlock can spawn keepsakes without waiting two seconds.
                relojTesoro = 0f;
            }
            MjolnirItem.Trueno(null);
            // The label is shown again on every read, even for stones already recorded, and lasts
            // 25 s from now.
            pq.rotulo.text = Envolver(pq.texto.Value, 34);
            pq.rotulo.gameObject.SetActive(true);
            pq.verHasta = Time.time + 25f;
        }

        private static string Envolver(string v, int ancho)
        {
            // Greedy word wrap on single spaces; words are never split. With width 5, "aaa bbb"
            // gives "aaa" and then, since 3+1+3 = 7 > 5, "aaa\nbbb". A word longer than the width
            // gets a line to itself.
            string salida = "", linea = "";
            foreach (string palabra in v.Split(' '))
            {
                if (linea.Length > 0 && linea.Length + 1 + palabra.Length > ancho)
                { salida += linea + "\n"; linea = palabra; }
                else linea = linea.Length == 0 ? palabra : linea + " " + palabra;
            }
            return salida + linea;
        }

        private static Mesh HacerMallaPiedra(int n)
        {
            // Seeding with 100 + n gives each stone the same irregular outline on every run, while
            // different stones still differ.
            System.Random r = new System.Random(100 + n);
            List<Vector2> silueta = new List<Vector2>();
            for (int i = 0; i < 48; i++)
            {
                float ang = 2f * Mathf.PI * i / 48f;
                // The outline is an ellipse, 0.11 half-width and 0.14 half-height, wobbled by two
                // sine terms and a little noise of up to ±1.2%.
                float s = 1f + 0.03f * Mathf.Sin(3f*ang + n)
                            + 0.02f * Mathf.Sin(5f*ang + 2f*n)
                            + 0.012f * (float)(r.NextDouble() * 2d - 1d);
                float x = 0.11f * Mathf.Cos(ang) * s;
                // Raising y by 0.14 puts the lowest point near 0. Points below 0.02, for example
                // the bottom one at ang = 3π/2 where y ≈ 0, are flattened to between 0 and 0.004,
                // which gives the stone a flat base.
                float y = 0.14f * Mathf.Sin(ang) * s + 0.14f;
                if (y < 0.02f) y = 0.004f * (float)r.NextDouble();
                silueta.Add(new Vector2(x, y));
            }
            // The bounds scale the face UVs to 0..1. The shoelace sum gives the sign of the
            // outline's winding, which picks the outward edge normal below.
            float minx = float.MaxValue, maxx = float.MinValue, miny = float.MaxValue, maxy = float.MinValue, area = 0f;
            for (int i = 0; i < 48; i++)
            {
                minx = Mathf.Min(minx, silueta[i].x); maxx = Mathf.Max(maxx, silueta[i].x);
                miny = Mathf.Min(miny, silueta[i].y); maxy = Mathf.Max(maxy, silueta[i].y);
                Vector2 a = silueta[i], b = silueta[(i + 1) % 48];
                area += a.x * b.y - b.x * a.y;
            }

            Constructor C = new Constructor();
            List<int> tris = Triangular(silueta);
            Vector2 centro = new Vector2(0f, 0.14f);
            // The two faces sit at z ±0.035 and are shrunk to 92% about the centre, so the chamfer
            // below can join them to the full outline.
            for (int ci = 0; ci < 2; ci++)
            {
                float z = ci == 0 ? 0.035f : -0.035f;
                Vector3 nz = ci == 0 ? Vector3.forward : Vector3.back;
                int[] a = new int[48];
                for (int i = 0; i < 48; i++)
                {
                    Vector2 p = centro + (silueta[i] - centro) * 0.92f;
                    float u = (p.x - minx) / (maxx - minx);
                    if (ci == 0) u = 1f - u;          // del revés se lee girada
                    a[i] = C.Punto(new Vector3(p.x, p.y, z), new Vector2(u, (p.y - miny) / (maxy - miny)));
                }
                for (int k = 0; k < tris.Count; k += 3)
                    C.Tri(0, a[tris[k]], a[tris[k + 1]], a[tris[k + 2]], nz);
            }

            // --- LA DEL LOMO: una junta en chaflán ---
            float[] zc = { 0.035f, 0.023f, -0.023f, -0.035f };
            // Four rings, inset face edge, full outline, full outline, inset face edge, make three
            // bands around the edge: chamfer, flat side, chamfer.
            float[] esc = { 0.92f, 1.00f, 1.00f, 0.92f };
            int[][] an = new int[4][];
            for (int k = 0; k < 4; k++)
            {
                an[k] = new int[48];
                for (int i = 0; i < 48; i++)
                {
                    Vector2 p = centro + (silueta[i] - centro) * esc[k];
                    an[k][i] = C.Punto(new Vector3(p.x, p.y, zc[k]), Vector2.zero);
                }
            }
            for (int ci = 0; ci < 3; ci++)
                for (int i = 0; i < 48; i++)
                {
                    int i2 = (i + 1) % 48;
                    Vector2 dir = silueta[i2] - silueta[i];
                    // For a counter-clockwise outline (positive area) the right-hand perpendicular
                    // of each edge points outward; the other sign flips it.
                    Vector3 nCant = (area > 0f) ? new Vector3(dir.y, -dir.x, 0f) : new Vector3(-dir.y, dir.x, 0f);
                    // Each band segment between outline points i and i+1 is two triangles, so the
                    // edge adds 3 × 48 × 2 = 288 triangles.
                    C.Tri(1, an[ci][i], an[ci + 1][i], an[ci + 1][i2], nCant);
                    C.Tri(1, an[ci][i], an[ci + 1][i2], an[ci][i2], nCant);
                }

            for (int i = 0; i < C.v.Count; i++) C.v[i] = C.v[i] - new Vector3(0f, 0.14f, 0f);

            return Terminar(C, "rune stone " + n, 2);
        }

        // #ranura del hallazgo: la partida actual del juego.
        private static string Ranura()
        {
            try
            {
                // The slot is read by reflection from the game's SaveSlots.currentSlot, as a field
                // first and then as a property. A missing type or member, or any exception,
                // including a null value, gives "0".
                Type t = typeof(ShipItem).Assembly.GetType("SaveSlots");
                if (t != null)
                {
                    FieldInfo f = t.GetField("currentSlot", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
                    if (f != null) return f.GetValue(null).ToString();
                    PropertyInfo p = t.GetProperty("currentSlot", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
                    if (p != null) return p.GetValue(null, null).ToString();
                }
            }
            catch { }
            return "0";
        }

        private static bool YaEncontrado(Escondido e) { return Hecha(e.encontrado); }

        // Encontrado, pero a los 20 s de partida no hay ninguno igual en el
        // mundo: se quita la partida actual y vuelve a su escondite.
        private void RevisarPerdido(Escondido e)
        {
            // With the two-second tick, 20 s of play is ten ticks, which leaves time for the
            // slot's items to appear.
            if (segundosEnPartida < 20f) return;
            if (!YaEncontrado(e)) return;
            if (e.revisadoEn == Ranura()) return;
            // revisadoEn is reset to null by VigilarTesoro whenever play stops, so each loaded
            // slot is checked once.
            e.revisadoEn = Ranura();   // una revisión por partida basta
            // Any object whose name starts with the keepsake's object name counts, whether it is a
            // shop copy or a found one, and it keeps the record.
            foreach (AdornoItem a in UnityEngine.Object.FindObjectsOfType<AdornoItem>())
                if (a.name.StartsWith(e.adorno.nombreObjeto)) return;
            var nuevo = new List<string>();
            // Only the current slot is removed: "0,2,3" in slot 2 becomes "0,3". Blank entries are
            // dropped along the way.
            foreach (string r in e.encontrado.Value.Split(','))
            {
                if (r.Trim().Length == 0) continue;
                if (r.Trim() != Ranura()) nuevo.Add(r.Trim());
            }
            e.encontrado.Value = string.Join(",", nuevo.ToArray());
            Config.Save();
            Logger.LogInfo("TESORO: " + e.nombre + " no esta en la partida " + Ranura()
                + " (¿saliste sin guardar?); vuelve a su escondite");
        }

        // Partida jugable: GameState.playing, sin currentlyLoading y con
        // cámara.
        private static bool EnPartida()
        {
            try
            {
                // When GameState cannot be found, or reflection throws, only the camera is
                // checked. A missing playing field counts as playing, and a missing
                // currentlyLoading counts as not loading.
                Type gs = typeof(ShipItem).Assembly.GetType("GameState");
                if (gs == null) return Camera.main != null;
                FieldInfo playing = gs.GetField("playing", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
                FieldInfo loading = gs.GetField("currentlyLoading", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
                bool play = playing == null || (bool)playing.GetValue(null);
                bool load = loading != null && (bool)loading.GetValue(null);
                return play && !load && Camera.main != null;
            }
            catch { return Camera.main != null; }
        }

        private bool Desbloqueado(Escondido e)
        {
            // verTodas shows every keepsake; otherwise all stones must pass Hecha.
            if (verTodas != null && verTodas.Value) return true;
            if (gincanaActiva == null || !gincanaActiva.Value) return true; // modo pruebas
            foreach (Piedra p in piedras) if (!Hecha(p.encontrado)) return false;
            return true;
        }

        private void MarcarEncontrado(AdornoItem item)
        {
            // The placed instance is matched by reference first; a copy that was not placed is
            // matched by name prefix, taking the first keepsake that fits.
            Escondido e = escondidos.Find(delegate (Escondido x)
            { return x.puesto == item; });
            if (e == null)
                e = escondidos.Find(delegate (Escondido x)
                { return item.name.StartsWith(x.adorno.nombreObjeto); });
            if (e == null || YaEncontrado(e)) return;
            string old = e.encontrado.Value.Trim();
            e.encontrado.Value = old.Length == 0 ? Ranura()
                : old + "," + Ranura();
            // Clearing puesto makes VigilarTesoro start Poner again, but Poner stops at once
            // because the keepsake is now marked found.
            e.puesto = null;
            Config.Save();
            Logger.LogInfo("GINCANA: ¡has encontrado " + e.nombre + "! (partida " + Ranura() + ")");
            relojTesoro = 0f;
        }

        // Sube hasta el hijo directo de la raíz de la escena.
        private static Transform IslaDe(Transform t)
        {
            // For Root/Island/Rock/Mesh the loop stops at Island. A transform that is a root, or a
            // direct child of one, is returned unchanged.
            Transform isla = t;
            while (isla.parent != null && isla.parent.parent != null) isla = isla.parent;
            return isla;
        }

        // Coloca lo que indica colocaConF9 (piedra o tesoro) donde apunta
        // la cámara.
        private void EsconderAqui()
        {
            if (Camera.main == null || colocaConF9 == null) return;
            Transform cam = Camera.main.transform;
            RaycastHit golpe;
            if (!Physics.Raycast(cam.position, cam.forward, out golpe, 30f, ~0,
                QueryTriggerInteraction.Ignore))
            {
                Logger.LogInfo("TESORO: no miras a nada cercano");
                return;
            }
            Transform isla = IslaDe(golpe.collider.transform);
            Piedra piedra = piedras.Find(delegate (Piedra x)
                { return "Piedra " + x.n == colocaConF9.Value; });
            if (piedra != null)
            {
                piedra.raiz.Value = isla.name;
                piedra.sitio.Value = isla.InverseTransformPoint(golpe.point);
                // The camera direction is flattened and turned into a yaw in island space, so the
                // stone faces the player. A direction of (1, 0, 0) gives Atan2(1, 0) = 90°.
                Vector3 mira = isla.InverseTransformDirection(cam.position - golpe.point);
                mira.y = 0f;
                piedra.giro.Value = new Vector3(0f, Mathf.Atan2(mira.x, mira.z) * Mathf.Rad2Deg, 0f);
                Config.Save();
                if (piedra.obj != null)
                {
                    // Only the stone's object is destroyed here; its new position is already saved
                    // in the config.
                    Destroy(piedra.obj);
                    piedra.obj = null;
                }
                Logger.LogInfo("TESORO: piedra " + piedra.n + " colocada en '" + isla.name
                    + "' " + piedra.sitio.Value.ToString("F2"));
                // The target moves on to the next stone, up to Piedra 5, so stones can be placed
                // one after another with the same key.
                if (piedra.n < 5)
                {
                    colocaConF9.Value = "Piedra " + (piedra.n + 1);
                    Config.Save();
                }
                return;
            }
            Escondido e = escondidos.Find(delegate (Escondido x)
                { return x.nombre == colocaConF9.Value; });
            if (e == null)
            {
                Logger.LogInfo("TESORO: no hay nada llamado '" + colocaConF9.Value + "'");
                return;
            }
            e.raiz.Value = isla.name;
            e.sitio.Value = isla.InverseTransformPoint(golpe.point);
            Config.Save();
            Logger.LogInfo("TESORO: " + e.nombre + " queda escondido en '" + isla.name
                + "' " + e.sitio.Value.ToString("F2"));
            // Existing hidden copies are removed and Poner is started, so the keepsake reappears
            // at the new spot.
            Quitar(e);
            StartCoroutine(Poner(e));
        }

        private void Quitar(Escondido e)
        {
            // Only copies marked esTesoro are destroyed; copies sold in shops stay where they are.
            foreach (AdornoItem a in UnityEngine.Object.FindObjectsOfType<AdornoItem>())
                if (a.esTesoro && a.name.StartsWith(e.adorno.nombreObjeto))
                    Destroy(a.gameObject);
            e.puesto = null;
        }

        // Saca el tesoro en su escondite cuando la isla está cargada y
        // cerca.
        private IEnumerator Poner(Escondido e)
        {
            // The poniendo flag stops a second Poner coroutine for the same keepsake while one is
            // waiting; the finally block clears it on every exit.
            if (e.poniendo) yield break;
            e.poniendo = true;
            try
            {
                while (!registrado) yield return new WaitForSeconds(1f);
                // Nothing is spawned for an inactive, unplaced, already found, already placed or
                // still locked keepsake.
                if (!e.activo.Value || e.raiz.Value.Trim().Length == 0 || YaEncontrado(e)
                    || e.puesto != null || !Desbloqueado(e)) yield break;
                GameObject raiz = GameObject.Find(e.raiz.Value);
                if (raiz == null || Camera.main == null) yield break;
                // Spawning happens only when the hiding spot is within 400 m of the camera (160000
                // is 400 squared).
                if ((raiz.transform.TransformPoint(e.sitio.Value)
                    - Camera.main.transform.position).sqrMagnitude > 160000f) yield break;
                yield return new WaitForSeconds(3f);
                // The root is looked up again after the 3 s wait, since the island may have been
                // unloaded meanwhile.
                raiz = GameObject.Find(e.raiz.Value);
                if (raiz == null || e.adorno.prefab == null) yield break;
                Vector3 sitio = raiz.transform.TransformPoint(e.sitio.Value);
                foreach (AdornoItem a in UnityEngine.Object.FindObjectsOfType<AdornoItem>())
                {
                    if (!a.name.StartsWith(e.adorno.nombreObjeto)) continue;
                    // An existing copy within 3 m of the spot stops the spawn. It is adopted only
                    // if it is a hidden keepsake, so a shop or player copy there blocks a
                    // duplicate.
                    if ((a.transform.position - sitio).sqrMagnitude >= 9f) continue;
                    if (a.esTesoro) e.puesto = a;
                    yield break;
                }
                GameObject obj = Instantiate(e.adorno.prefab, sitio, Quaternion.identity);
                // Renaming drops Unity's "(Clone)" suffix, so the instance has the same name as
                // the prefab for the prefix checks.
                obj.name = e.adorno.prefab.name;
                AdornoItem item = obj.GetComponent<AdornoItem>();
                item.sold = true;
                item.esTesoro = true;
                e.puesto = item;
                Colocar(e, raiz.transform);
                Logger.LogInfo("TESORO: " + e.nombre + " espera en '" + raiz.name + "'");
            }
            finally
            {
                e.poniendo = false;
            }
        }

        private void Colocar(Escondido e, Transform raiz)
        {
            if (e.puesto == null) return;
            // Rotation is the island's rotation followed by the configured Euler angles. The
            // height is raised by AlturaApoyo for that rotation, minus hundir.
            Quaternion giro = raiz.rotation * Quaternion.Euler(e.giro.Value);
            Vector3 pos = raiz.TransformPoint(e.sitio.Value) + Vector3.up
                * (AlturaApoyo(e.puesto.GetComponent<MeshFilter>().sharedMesh, giro) - e.hundir);
            e.puesto.transform.position = pos;
            e.puesto.transform.rotation = giro;
            // The item's separate rigidbody object is moved too and made kinematic with zero
            // velocity, so it does not fall away from the hiding spot.
            if (e.puesto.itemRigidbodyC != null)
            {
                e.puesto.itemRigidbodyC.transform.position = pos;
                e.puesto.itemRigidbodyC.transform.rotation = giro;
                Rigidbody rb = e.puesto.itemRigidbodyC.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    rb.isKinematic = true;
                    rb.velocity = Vector3.zero;
                }
            }
            // Recording the rotation used lets VigilarTesoro re-place the item only when the
            // configured rotation changes.
            e.giroPuesto = e.giro.Value;
        }

        private void VigilarTesoro()
        {
            // Unscaled time keeps the two-second tick running when the game's time scale changes.
            // The stones are checked on every tick, before the play-state test.
            relojTesoro -= Time.unscaledDeltaTime;
            if (relojTesoro > 0f) return;
            relojTesoro = 2f;
            VigilarPiedras();
            if (!EnPartida())
            {
                // Leaving play resets the 20 s counter and the once-per-slot marks, so a newly
                // loaded slot is checked again.
                segundosEnPartida = 0f;
                foreach (Escondido e in escondidos) e.revisadoEn = null;
            }
            else segundosEnPartida += 2f;
            foreach (Escondido e in escondidos)
            {
                if (!e.activo.Value) continue;
                RevisarPerdido(e);
                if (e.puesto == null)
                {
                    StartCoroutine(Poner(e));
                    continue;
                }
                // A reference to something that is no longer a hidden keepsake is dropped; one
                // still in place is re-placed only when nobody holds it and its rotation setting
                // has changed.
                if (!e.puesto.esTesoro) e.puesto = null;
                else if (e.puesto.held == null && e.giroPuesto != e.giro.Value)
                {
                    GameObject raiz = GameObject.Find(e.raiz.Value);
                    if (raiz != null) Colocar(e, raiz.transform);
                }
            }
        }

        private static string RaizDe(Adorno a)
        {
            // An empty or whitespace island setting falls back to raizTienda.
            string isla = a.isla != null ? a.isla.Value.Trim() : "";
            return isla.Length > 0 ? isla : raizTienda;
        }

        // "escena|raíz" da la escena; si no, el nombre sin " scenery".
        private static string EscenaDeRaiz(string raiz)
        {
            // "Scene|Root" gives "Scene"; "Dock scenery" loses its 8-character " scenery" suffix,
            // case ignored, and gives "Dock"; any other name is returned unchanged.
            int barra = raiz.IndexOf('|');
            if (barra >= 0) return raiz.Substring(0, barra);
            if (!raiz.EndsWith(" scenery", StringComparison.OrdinalIgnoreCase)) return raiz;
            return raiz.Substring(0, raiz.Length - 8);
        }

        private static GameObject BuscarRaiz(string raiz)
        {
            int barra = raiz.IndexOf('|');
            // Without a bar, GameObject.Find searches every scene but finds only active objects;
            // with "Scene|Root", only that loaded scene's root objects are searched, by exact
            // name.
            if (barra < 0) return GameObject.Find(raiz);
            Scene escena = SceneManager.GetSceneByName(raiz.Substring(0, barra));
            if (!escena.IsValid() || !escena.isLoaded) return null;
            string nombre = raiz.Substring(barra + 1);
            foreach (GameObject g in escena.GetRootGameObjects())
                if (g.name == nombre) return g;
            return null;
        }

        // Islas con tienda: las de los adornos y las de las mesas.
        private List<string> IslasDeTienda()
        {
            List<string> islas = new List<string>();
            foreach (Adorno a in adornos)
            {
                string raiz = RaizDe(a);
                if (!islas.Contains(raiz)) islas.Add(raiz);
            }
            // Table islands are added only if set and not already in the list, so each island
            // appears once.
            for (int j = 0; j < NumMesas; j++)
                if (mesaIsla[j] != null && mesaIsla[j].Value != ""
                    && !islas.Contains(mesaIsla[j].Value))
                    islas.Add(mesaIsla[j].Value);
            return islas;
        }

        // Pone las mesas y un ShopItemSpawner por adorno a la venta en la
        // raíz de la isla.
        private IEnumerator PonerEnTienda(string raizNombre)
        {
            // Yielding one frame first lets the caller finish before any lookup.
            yield return null;
            while (!registrado) yield return new WaitForSeconds(1f);
            GameObject raiz = null;
            // The root is retried once a second, for about 30 s, before an error is logged.
            for (int i = 0; i < 30 && raiz == null; i++)
            {
                raiz = BuscarRaiz(raizNombre);
                if (raiz == null) yield return new WaitForSeconds(1f);
            }
            if (raiz == null) { Logger.LogError("TIENDA: no encuentro " + raizNombre); yield break; }
            for (int k = 0; k < NumMesas; k++)
                if (mesaIsla[k].Value == raizNombre
                    && (mesaObj[k] == null || mesaObj[k].transform.parent != raiz.transform))
                    PonerMesa(k, raiz.transform);
            foreach (Adorno a in adornos)
            {
                if (RaizDe(a) != raizNombre) continue;
                string etiqueta = "adorno spawner " + a.nombre;
                if (a.prefab == null || a.puesto != null) continue;
                // The labelled child stops a second spawner from being added when this coroutine
                // runs again for the same island.
                if (raiz.transform.Find(etiqueta) != null) continue;
                // A keepsake is sold only when it is a game item or its prefab has a ShipItem, and
                // it has a shop position and is not marked noVender.
                if ((a.delJuego || a.prefab.GetComponent<ShipItem>() != null)
                    && a.tiendaPos != null && !a.noVender)
                {
                    GameObject slot = new GameObject(etiqueta);
                    slot.transform.parent = raiz.transform;
                    // The local rotation is set first, because PosicionTienda receives the slot's
                    // resulting world rotation.
                    slot.transform.localRotation = Quaternion.Euler(a.tiendaGiro.Value);
                    slot.transform.position = PosicionTienda(a, raiz.transform, slot.transform.rotation);
                    // The first MeshFilter found in the prefab, inactive children included, gives
                    // the display slot its shape.
                    MeshFilter mf = a.prefab.GetComponentInChildren<MeshFilter>(true);
                    if (mf != null) slot.AddComponent<MeshFilter>().sharedMesh = mf.sharedMesh;
                    slot.AddComponent<MeshRenderer>();
                    ShopItemSpawner sp = slot.AddComponent<ShopItemSpawner>();
                    sp.itemPrefab = a.prefab;
                    sp.availableAtNight = false;
                    a.puesto = slot.transform;
                    Logger.LogInfo("TIENDA: " + a.nombre + " a la venta en " + raizNombre);
                }
            }
        }

        private readonly List<Adorno> adornos = new List<Adorno>();
        /// <summary>
        /// The table arrays are indexed 0 and 1, one entry per table, and are read in parallel.
        /// </summary>
        private readonly ConfigEntry<string>[] mesaIsla = new ConfigEntry<string>[NumMesas];
        private readonly ConfigEntry<Vector3>[] mesaSitio = new ConfigEntry<Vector3>[NumMesas];
        private readonly ConfigEntry<Vector3>[] mesaGiro = new ConfigEntry<Vector3>[NumMesas];
        private readonly GameObject[] mesaObj = new GameObject[NumMesas];
        private readonly List<Escondido> escondidos = new List<Escondido>();
        private readonly List<TipoEscudo> tiposEscudo = new List<TipoEscudo>();
        private Dictionary<string, float> pesoAntes = new Dictionary<string, float>();
        private Dictionary<string, Vector3[]> colgadoAntes = new Dictionary<string, Vector3[]>();
        private readonly List<TavernRumorsDude> marineros = new List<TavernRumorsDude>();
        private readonly Dictionary<TavernRumorsDude, bool> botonAntes = new Dictionary<TavernRumorsDude, bool>();
        private readonly List<Piedra> piedras = new List<Piedra>();
        /// <summary>
        /// One mesh and one material per stone, indexed by the stone's n.
        /// </summary>
        private Mesh[] mallasPiedra = new Mesh[6];
        private Material[] matsPiedra = new Material[6];
        private float ultimaActivacion = -1f;  // anti doble lectura clic+pulsación
    }
}
