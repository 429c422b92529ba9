using System.Collections;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AdornosMod
{
    // Sailor's Keepsakes: souvenirs for sale at island shops, and a treasure hunt with keepsakes
    // hidden around the islands and rune stones to read.
    public partial class Plugin : BaseUnityPlugin
    {
        readonly List<Adorno> adornos = new List<Adorno>();
        readonly List<Escondido> escondidos = new List<Escondido>();
        readonly List<TipoEscudo> tiposEscudo = new List<TipoEscudo>();
        Dictionary<string, float> pesoAntes = new Dictionary<string, float>();
        Dictionary<string, Vector3[]> colgadoAntes = new Dictionary<string, Vector3[]>();
        readonly List<TavernRumorsDude> marineros = new List<TavernRumorsDude>();
        readonly Dictionary<TavernRumorsDude, bool> botonAntes = new Dictionary<TavernRumorsDude, bool>();
        readonly List<Piedra> piedras = new List<Piedra>();
        Mesh[] mallasPiedra = new Mesh[6];
        Material[] matsPiedra = new Material[6];
        float ultimaActivacion = -1f;

        void CrearPiedra(Piedra p, Transform raiz)
        {
            p.obj = new GameObject("AdornosMod runestone " + p.n);
            p.obj.transform.SetParent(raiz, false);
            p.obj.transform.localPosition = p.sitio.Value;

            // Rune faces are inscribed in a second material so the plain sides stay plain.
            var malla = new GameObject("malla");
            malla.transform.SetParent(p.obj.transform, false);
            malla.AddComponent<MeshFilter>().sharedMesh = mallasPiedra[p.n];
            malla.AddComponent<MeshRenderer>().sharedMaterials = new[] { matsPiedra[p.n], matPiedraCanto };

            var col = malla.AddComponent<MeshCollider>();
            col.sharedMesh = mallasPiedra[p.n];
            p.col = col;

            // El puntero mira los mismos rayos que el botón de comprar: va en la capa (layer) por donde los lanza y solo responde a GoPointerButton.
            // Tomar la capa de un botón de la isla en lugar de escribirla: así no depende de saber el número, y la capa resulta la del juego.
            GoPointerButton boton = null;
            foreach (var b in FindObjectsOfType<GoPointerButton>())
                if (!(b is PickupableItem) && !b.GetComponentInParent<PickupableItem>() && b.gameObject.layer != 5) { boton = b; break; }
            if (boton != null) malla.layer = boton.gameObject.layer;
            var pulsable = malla.AddComponent<RunaBoton>();
            pulsable.alActivar = () => ActivarPiedra(p);
            pulsable.lookText = "read the runes";
            pulsable.description = "rune stone";
            Logger.LogInfo("GINCANA: piedra " + p.n + " lista para el puntero (capa " + malla.layer + (boton != null ? ", copiada de '" + boton.name + "'" : "") + ")");

            var gr = new GameObject("rotulo");
            gr.transform.SetParent(p.obj.transform, false);
            p.rotulo = gr.AddComponent<TextMesh>();
            var fuente = Resources.GetBuiltinResource<Font>("Arial.ttf");
            p.rotulo.font = fuente;
            // The renderer must use the font's own material, since the glyphs live in that font's
            // texture.
            gr.GetComponent<MeshRenderer>().sharedMaterial = fuente.material;
            p.rotulo.fontSize = 48; p.rotulo.characterSize = 0.035f;
            p.rotulo.anchor = TextAnchor.LowerCenter; p.rotulo.alignment = TextAlignment.Center;
            p.rotulo.color = new Color(1f, 0.95f, 0.8f);
            gr.SetActive(false);

            Logger.LogInfo("GINCANA: piedra " + p.n + " en '" + raiz.name + "' (escala de la isla "
                + raiz.lossyScale.ToString("F3") + ")");
        }

        // Los rótulos miran a la cámara y se apagan al pasar su tiempo o al alejarse; con la tecla se lee la piedra apuntada.
        void ComprobarClicPiedras()
        {
            var cam = Camera.main;
            if (cam != null)
                foreach (var p in piedras)
                    if (p.rotulo != null && p.rotulo.gameObject.activeSelf) { p.rotulo.transform.rotation = cam.transform.rotation; if (Time.time <= p.verHasta && (p.obj.transform.position - cam.transform.position).sqrMagnitude <= 900f) continue; p.rotulo.gameObject.SetActive(false); }
            if (teclaActivar == null || cam == null || !Input.GetKeyDown(teclaActivar.Value)) return;
            Piedra pulsada = null;
            // An 8 m ray against every layer (~0), ignoring triggers.
            bool dio = Physics.Raycast(cam.transform.position, cam.transform.forward, out var golpe, 8f, ~0, QueryTriggerInteraction.Ignore);
            if (dio) pulsada = piedras.Find(x => x.col != null && x.col == golpe.collider);
            if (pulsada == null) // se decide por el ángulo, no por lo que toque el rayo
            {
                // Fallback: the stone closest in angle inside a 20° cone, and no farther than 6 m
                // plus its box's half-diagonal.
                float mejorAngulo = 20f;
                foreach (var q in piedras)
                {
                    if (q.obj == null || q.col == null) continue;
                    var hacia = q.col.bounds.center - cam.transform.position; // centro de la caja, no el origen (la caja va corrida)
                    if (hacia.magnitude > 6f + q.col.bounds.extents.magnitude) continue;
                    float ang = Vector3.Angle(cam.transform.forward, hacia);
                    if (ang < mejorAngulo) { mejorAngulo = ang; pulsada = q; }
                }
            }
            if (pulsada == null) // un clic cerca de una piedra sin acertar se anota para calibrar
            {
                // 225 is 15 m squared; only misses within 15 m are logged.
                foreach (var q in piedras) if (q.col != null) { var d = q.col.bounds.center - cam.transform.position; if (d.sqrMagnitude < 225f) Logger.LogInfo("GINCANA: clic cerca de la piedra " + q.n + " sin acertar (el rayo toca '" + (dio ? golpe.collider.name : "nada") + "'; la piedra mide " + q.col.bounds.size.y.ToString("F2") + " m y esta a " + d.magnitude.ToString("F1") + " m)"); }
                return;
            }
            ActivarPiedra(pulsada);
        }

        void ActivarPiedra(Piedra pq)
        {
            // Returns when the stone has no label yet. Otherwise it lets only one activation
            // through per frame, so a key press and a pointer click landing on the same frame mark
            // and thunder once.
            if (Time.frameCount == ultimaActivacion || pq.rotulo == null) return; // el botón y la malla son dos objetos encima de lo mismo
            ultimaActivacion = Time.frameCount;
            if (!Hecha(pq.encontrado))
            {
                var previo = pq.encontrado.Value.Trim();
                // encontrado is a comma-separated list of save slots, so a find in one slot
                // doesn't count in another. An empty value gets just the slot, with no leading
                // comma.
                pq.encontrado.Value = (previo.Length == 0 ? Ranura() : previo + "," + Ranura()); Config.Save();
                Logger.LogInfo("GINCANA: piedra " + pq.n + " activada (partida " + Ranura() + ")");
                // Zeroing the timer makes VigilarTesoro run its checks on its next call instead of
                // up to 2 s later.
                relojTesoro = 0f;
            }
            MjolnirItem.Trueno(null);
            pq.rotulo.text = Envolver(pq.texto.Value, 34);
            pq.rotulo.gameObject.SetActive(true);
            pq.verHasta = Time.time + 25f;
        }

        /// <summary>
        /// Greedy word wrap. With ancho 5, "aa bb cc" gives "aa bb\ncc". A word longer than ancho
        /// stays whole on its own line.
        /// </summary>
        static string Envolver(string v, int ancho)
        {
            var partes = v.Split(' '); string salida = "", linea = "";
            foreach (var w in partes)
            {
                if (linea.Length > 0 && linea.Length + 1 + w.Length > ancho) { salida += linea + "\n"; linea = w; }
                else linea = linea.Length == 0 ? w : linea + " " + w;
            }
            return salida + linea;
        }

        // Una lápida: planta irregular, dos caras planas (submalla 0) y el canto (submalla 1).
        static Mesh HacerMallaPiedra(int n)
        {
            // A fixed seed per stone gives the same shape on every run.
            var rnd = new System.Random(100 + n);
            var planta = new System.Collections.Generic.List<Vector2>();
            for (int i = 0; i < 48; i++)
            {
                float t = 6.2831855f * i / 48;
                float ruido = 1f + 0.03f * Mathf.Sin(3 * t + n) + 0.02f * Mathf.Sin(5 * t + 2 * n) + 0.012f * (float)(rnd.NextDouble() * 2 - 1);
                // An ellipse 0.22 wide and 0.28 tall, lifted by 0.14 so its lowest point sits near
                // y = 0; the noise changes the radius by at most about 6%.
                float x = 0.11f * Mathf.Cos(t) * ruido, y = 0.14f * Mathf.Sin(t) * ruido + 0.14f;
                // Points in the bottom 2 cm are pressed to y 0–0.004, which gives the stone a flat
                // foot.
                if (y < 0.02f) y = 0.004f * (float)rnd.NextDouble(); // descansa plano sobre la base
                planta.Add(new Vector2(x, y));
            }
            float minx = float.MaxValue, maxx = float.MinValue, miny = float.MaxValue, maxy = float.MinValue;
            float area = 0; // signo: si va en sentido horario las normales apuntan hacia dentro y hay que invertirlas
            for (int i = 0; i < 48; i++) { minx = Mathf.Min(minx, planta[i].x); maxx = Mathf.Max(maxx, planta[i].x); miny = Mathf.Min(miny, planta[i].y); maxy = Mathf.Max(maxy, planta[i].y); var a = planta[i]; var b = planta[(i + 1) % 48]; area += a.x * b.y - b.x * a.y; }
            var g = new Constructor();
            var orden = Triangular(planta);
            var centro = new Vector2(0, 0.14f); // un punto dentro, no el origen
            for (int cara = 0; cara < 2; cara++)
            {
                float z = cara == 0 ? 0.035f : -0.035f;
                var nml = cara == 0 ? Vector3.forward : Vector3.back;
                var vertices = new int[48];
                // The faces are inset to 92% toward centro, and the canto's outer rings at 0.92
                // and 1 make the bevel. The front face flips u, so the texture reads the right way
                // round when seen from its own side.
                for (int i = 0; i < 48; i++) { var q = centro + (planta[i] - centro) * 0.92f; vertices[i] = g.Punto(new Vector3(q.x, q.y, z), new Vector2(cara == 0 ? 1f - (q.x - minx) / (maxx - minx) : (q.x - minx) / (maxx - minx), (q.y - miny) / (maxy - miny))); }
                for (int i = 0; i < orden.Count; i += 3) g.Tri(0, vertices[orden[i]], vertices[orden[i + 1]], vertices[orden[i + 2]], nml);
            }
            // el canto, en cuatro secciones
            var zSeccion = new[] { 0.035f, 0.023f, -0.023f, -0.035f };
            var escala = new[] { 0.92f, 1f, 1f, 0.92f }; // se abomba en el centro
            var seccion = new int[4][];
            for (int s = 0; s < 4; s++) { seccion[s] = new int[48]; for (int i = 0; i < 48; i++) { var q = centro + (planta[i] - centro) * escala[s]; seccion[s][i] = g.Punto(new Vector3(q.x, q.y, zSeccion[s]), Vector2.zero); } }
            for (int banda = 0; banda < 3; banda++)
                for (int i = 0; i < 48; i++)
                {
                    // The sign of the shoelace sum gives the winding. For a counter-clockwise
                    // outline (area > 0), (dy, -dx) is the outward perpendicular of each edge;
                    // clockwise needs the opposite one.
                    int j = (i + 1) % 48; var dir = planta[j] - planta[i]; var nml = area > 0 ? new Vector3(dir.y, -dir.x, 0) : new Vector3(-dir.y, dir.x, 0);
                    g.Tri(1, seccion[banda][i], seccion[banda + 1][i], seccion[banda + 1][j], nml);
                    g.Tri(1, seccion[banda][i], seccion[banda + 1][j], seccion[banda][j], nml);
                }
            // La malla se baja 0.14 en vertical.
            for (int i = 0; i < g.v.Count; i++) g.v[i] = g.v[i] - new Vector3(0, 0.14f, 0);
            // Two submeshes, in the same order as the two materials given to the renderer in
            // CrearPiedra.
            return Terminar(g, "rune stone " + n, 2);
        }

        // La ranura de guardado actual: SaveSlots.currentSlot.
        static string Ranura()
        {
            try
            {
                var tipo = typeof(ShipItem).Assembly.GetType("SaveSlots");
                if (tipo != null)
                {
                    const System.Reflection.BindingFlags b = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
                    var campo = tipo.GetField("currentSlot", b);
                    // A null value throws on ToString; the catch turns that into "0".
                    if (campo != null) return campo.GetValue(null).ToString();
                    var prop = tipo.GetProperty("currentSlot", b);
                    if (prop != null) return prop.GetValue(null, null).ToString();
                }
            }
            catch { }
            // Without SaveSlots, or on any reflection error, every find is recorded under slot
            // "0".
            return "0";
        }

        static bool YaEncontrado(Escondido e) { return Hecha(e.encontrado); }

        // ¿Te lo has dejado al salir? Un escondido encontrado que no está en ningún sitio de la partida
        // vuelve a su escondrijo.
        void RevisarPerdido(Escondido e)
        {
            if (segundosEnPartida < 20f || !YaEncontrado(e)) return; // las carreras de carga de la entrada se dejan asentar
            // Runs once per slot per session. revisadoEn is cleared whenever EnPartida is false,
            // so the check runs again after each load.
            if (e.revisadoEn == Ranura()) return;
            e.revisadoEn = Ranura();
            // Matches by name prefix, so any item of this keepsake in the scene counts as present.
            foreach (var puesto in FindObjectsOfType<AdornoItem>()) if (puesto.name.StartsWith(e.adorno.nombreObjeto)) return; // está donde esté: en los muelles, en la mano o en un barco
            var antes = new System.Collections.Generic.List<string>();
            // Removes only the current slot; finds in other slots are kept.
            foreach (var x in e.encontrado.Value.Split(',')) if (x.Trim().Length > 0 && x.Trim() != Ranura()) antes.Add(x.Trim());
            e.encontrado.Value = string.Join(",", antes.ToArray()); Config.Save();
            Logger.LogInfo("TESORO: " + e.nombre + " no esta en la partida " + Ranura() + " (¿saliste sin guardar?); vuelve a su escondite");
        }

        // Estas dentro del juego (cargada una partida y no cargando)
        static bool EnPartida()
        {
            try
            {
                var gs = typeof(ShipItem).Assembly.GetType("GameState");
                // Without GameState, having a main camera is taken as being in game.
                if (gs == null) return Camera.main != null;
                const System.Reflection.BindingFlags b = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
                var pl = gs.GetField("playing", b); var ld = gs.GetField("currentlyLoading", b);
                // A missing playing field counts as playing; a missing currentlyLoading counts as
                // not loading.
                bool jugando = pl == null || (bool)pl.GetValue(null), cargando = ld != null && (bool)ld.GetValue(null);
                return jugando && !cargando && Camera.main != null;
            }
            catch { return Camera.main != null; }
        }

        // ¿Escondido disponible? Con la gincana apagada, sí; con todas las piedras halladas, sí; con alguna pendiente, no.
        bool Desbloqueado(Escondido e)
        {
            if (verTodas != null && verTodas.Value) return true; // override: las piedras no bloquean
            if (gincanaActiva == null || !gincanaActiva.Value) return true;
            foreach (var p in piedras) if (!Hecha(p.encontrado)) return false;
            return true;
        }

        void MarcarEncontrado(AdornoItem item)
        {
            var e = escondidos.Find(x => x.puesto == item);
            if (e == null) e = escondidos.Find(x => item.name.StartsWith(x.adorno.nombreObjeto)); // si no, por el nombre del objeto
            if (e == null || YaEncontrado(e)) return;
            var previo = e.encontrado.Value.Trim(); e.encontrado.Value = (previo.Length == 0 ? Ranura() : previo + "," + Ranura()); e.puesto = null; Config.Save();
            Logger.LogInfo("GINCANA: ¡has encontrado " + e.nombre + "! (partida " + Ranura() + ")");
            relojTesoro = 0f;
        }

        // El trozo de isla que cuelga directamente de la raíz de la escena.
        static Transform IslaDe(Transform t)
        {
            // Climbs to the ancestor whose parent is a root object. For root/isla/roca/malla it
            // gives isla; a root transform returns itself.
            var r = t; while (r.parent != null && r.parent.parent != null) r = r.parent; return r;
        }

        // Esconde donde mira la cámara lo que diga colocaConF9: una piedra ("Piedra n") o un escondido por su nombre.
        void EsconderAqui()
        {
            if (Camera.main == null || colocaConF9 == null) return;
            var ojo = Camera.main.transform;
            if (!Physics.Raycast(ojo.position, ojo.forward, out var golpe, 30f, ~0, QueryTriggerInteraction.Ignore))
            {
                Logger.LogInfo("TESORO: no miras a nada cercano");
                return;
            }
            var isla = IslaDe(golpe.collider.transform);
            var piedra = piedras.Find(x => "Piedra " + x.n == colocaConF9.Value);
            if (piedra != null)
            {
                piedra.raiz.Value = isla.name;
                // Stored in island-local coordinates, so the spot is kept relative to the island's
                // transform.
                piedra.sitio.Value = isla.InverseTransformPoint(golpe.point);
                var mira = isla.InverseTransformDirection(ojo.position - golpe.point);
                // Only the horizontal direction is used, so the stone turns about the vertical
                // axis and stays upright.
                mira.y = 0f;
                piedra.giro.Value = new Vector3(0f, Mathf.Atan2(mira.x, mira.z) * Mathf.Rad2Deg, 0f); // de cara a quien la coloca
                Config.Save();
                if (piedra.obj != null) { Destroy(piedra.obj); piedra.obj = null; }
                Logger.LogInfo("TESORO: piedra " + piedra.n + " colocada en '" + isla.name + "' " + piedra.sitio.Value.ToString("F2"));
                // Stones go from 0 to 5; after placing one, the next is selected, and after the
                // last the selection stays.
                if (piedra.n < 5) { colocaConF9.Value = "Piedra " + (piedra.n + 1); Config.Save(); } // la siguiente queda lista
                return;
            }
            var e = escondidos.Find(x => x.nombre == colocaConF9.Value);
            if (e == null)
            {
                Logger.LogInfo("TESORO: no hay nada llamado '" + colocaConF9.Value + "'");
                return;
            }
            e.raiz.Value = isla.name;
            e.sitio.Value = isla.InverseTransformPoint(golpe.point);
            Config.Save();
            Logger.LogInfo("TESORO: " + e.nombre + " queda escondido en '" + isla.name + "' " + e.sitio.Value.ToString("F2"));
            // The old copy is removed first, so the new spot doesn't find it and take it as
            // already placed.
            Quitar(e);
            StartCoroutine(Poner(e));
        }

        // Quita de la escena el tesoro puesto de este escondido.
        void Quitar(Escondido e)
        {
            foreach (var item in FindObjectsOfType<AdornoItem>())
                if (item.esTesoro && item.name.StartsWith(e.adorno.nombreObjeto)) Destroy(item.gameObject);
            e.puesto = null;
        }

        // Pone el tesoro en su escondrijo cuando la isla está cargada y cerca.
        IEnumerator Poner(Escondido e)
        {
            // VigilarTesoro starts Poner every 2 s while puesto is null; this flag keeps one
            // coroutine per hidden item.
            if (e.poniendo) yield break;
            e.poniendo = true;
            try
            {
                while (!registrado) yield return new WaitForSeconds(1f);
                if (!e.activo.Value || e.raiz.Value.Trim().Length == 0 || YaEncontrado(e) || e.puesto != null || !Desbloqueado(e)) yield break;
                var raiz = GameObject.Find(e.raiz.Value);
                if (raiz == null || Camera.main == null) yield break;
                if ((raiz.transform.TransformPoint(e.sitio.Value) - Camera.main.transform.position).sqrMagnitude > 160000f) yield break; // a más de 400 m, todavía no
                // After the wait the island may have unloaded, so it is looked up again.
                yield return new WaitForSeconds(3f);
                raiz = GameObject.Find(e.raiz.Value);
                if (raiz == null || e.adorno.prefab == null) yield break;
                var sitio = raiz.transform.TransformPoint(e.sitio.Value);
                // 9 is 3 m squared. A same-named item within 3 m blocks placement, but it is
                // adopted only if it is a treasure.
                foreach (var otro in FindObjectsOfType<AdornoItem>())
                    if (otro.name.StartsWith(e.adorno.nombreObjeto) && (otro.transform.position - sitio).sqrMagnitude < 9f)
                    {
                        if (otro.esTesoro) e.puesto = otro; // ya hay uno ahí
                        yield break;
                    }
                var nuevo = Instantiate(e.adorno.prefab, sitio, Quaternion.identity);
                // Drops the "(Clone)" suffix Unity adds, so the object has the prefab's name.
                nuevo.name = e.adorno.prefab.name;
                var item = nuevo.GetComponent<AdornoItem>();
                item.sold = true; item.esTesoro = true;
                e.puesto = item;
                Colocar(e, raiz.transform);
                Logger.LogInfo("TESORO: " + e.nombre + " espera en '" + raiz.name + "'");
            }
            finally { e.poniendo = false; }
        }

        // Asienta el tesoro en su sitio y con su giro, quieto sobre el suelo.
        void Colocar(Escondido e, Transform raiz)
        {
            if (e.puesto == null) return;
            var giro = raiz.rotation * Quaternion.Euler(e.giro.Value);
            var pos = raiz.TransformPoint(e.sitio.Value) + Vector3.up * (AlturaApoyo(e.puesto.GetComponent<MeshFilter>().sharedMesh, giro) - e.hundir);
            e.puesto.transform.position = pos;
            e.puesto.transform.rotation = giro;
            if (e.puesto.itemRigidbodyC != null)
            {
                // The rigidbody sits on its own object and is moved too. Kinematic with zero
                // velocity keeps it from falling or drifting off the spot.
                e.puesto.itemRigidbodyC.transform.position = pos;
                e.puesto.itemRigidbodyC.transform.rotation = giro;
                var rb = e.puesto.itemRigidbodyC.GetComponent<Rigidbody>();
                if (rb != null) { rb.isKinematic = true; rb.velocity = Vector3.zero; }
            }
            // Records the applied rotation; VigilarTesoro re-places the item only when the
            // configured one differs.
            e.giroPuesto = e.giro.Value;
        }

        // Cada dos segundos: piedras, escondidos perdidos, tesoros por poner y giros cambiados.
        void VigilarTesoro()
        {
            // Unscaled time, so the checks keep running while the game's time scale is 0.
            relojTesoro -= Time.unscaledDeltaTime;
            if (relojTesoro > 0f) return;
            relojTesoro = 2f;
            VigilarPiedras();
            // Leaving the game resets the settle counter and the per-slot lost checks; each tick
            // adds 2 s.
            if (!EnPartida()) { segundosEnPartida = 0f; foreach (var e in escondidos) e.revisadoEn = null; }
            else segundosEnPartida += 2f;
            foreach (var e in escondidos)
            {
                if (!e.activo.Value) continue;
                RevisarPerdido(e);
                if (e.puesto == null) StartCoroutine(Poner(e));
                else if (!e.puesto.esTesoro) e.puesto = null;
                else if (((PickupableItem)e.puesto).held == null && e.giroPuesto != e.giro.Value)
                {
                    var raiz = GameObject.Find(e.raiz.Value);
                    if (raiz != null) Colocar(e, raiz.transform);
                }
            }
        }

        // La isla de la tienda de un adorno: la suya si la tiene, si no la de siempre.
        static string RaizDe(Adorno a)
        {
            var isla = a.isla != null ? a.isla.Value.Trim() : "";
            return isla.Length > 0 ? isla : raizTienda;
        }

        // La escena de una raíz: "escena|objeto", o el nombre sin " scenery".
        static string EscenaDeRaiz(string raiz)
        {
            int barra = raiz.IndexOf('|');
            if (barra >= 0) return raiz.Substring(0, barra);
            // 8 is the length of " scenery". "A|B" gives "A", and "A scenery" gives "A".
            return raiz.EndsWith(" scenery", System.StringComparison.OrdinalIgnoreCase) ? raiz.Substring(0, raiz.Length - 8) : raiz;
        }

        static GameObject BuscarRaiz(string raiz)
        {
            int barra = raiz.IndexOf('|');
            // GameObject.Find only returns active objects. The "escena|objeto" form searches just
            // the root objects of that loaded scene.
            if (barra < 0) return GameObject.Find(raiz);
            var escena = SceneManager.GetSceneByName(raiz.Substring(0, barra));
            if (!escena.IsValid() || !escena.isLoaded) return null;
            var nombre = raiz.Substring(barra + 1);
            foreach (var go in escena.GetRootGameObjects()) if (go.name == nombre) return go;
            return null;
        }

        List<string> IslasDeTienda()
        {
            var islas = new List<string>();
            foreach (var a in adornos) { var r = RaizDe(a); if (!islas.Contains(r)) islas.Add(r); }
            return islas;
        }

        // Pone a la venta en la tienda de esa isla los adornos que le tocan.
        IEnumerator PonerEnTienda(string raizNombre)
        {
            yield return null;
            while (!registrado) yield return new WaitForSeconds(1f);
            GameObject raiz = null;
            // Up to 30 tries, one second apart, for the island to appear.
            for (int i = 0; i < 30 && raiz == null; i++)
            {
                raiz = BuscarRaiz(raizNombre);
                if (raiz == null) yield return new WaitForSeconds(1f);
            }
            if (raiz == null) { Logger.LogError("TIENDA: no encuentro " + raizNombre); yield break; }
            foreach (var a in adornos)
            {
                if (RaizDe(a) != raizNombre) continue;
                var nombre = "adorno spawner " + a.nombre;
                // Skips keepsakes already put up, or whose spawner child already exists, so a
                // rerun adds no duplicates.
                if (a.prefab == null || a.puesto != null || raiz.transform.Find(nombre) != null) continue;
                // Items not taken from the game are sold only if their prefab carries a ShipItem.
                if (!a.delJuego && a.prefab.GetComponent<ShipItem>() == null) continue;
                if (a.tiendaPos == null || a.noVender) continue;
                var go = new GameObject(nombre);
                go.transform.parent = raiz.transform;
                go.transform.localRotation = Quaternion.Euler(a.tiendaGiro.Value);
                // The rotation is set first because PosicionTienda receives the spawner's
                // resulting world rotation.
                go.transform.position = PosicionTienda(a, raiz.transform, go.transform.rotation);
                var malla = a.prefab.GetComponentInChildren<MeshFilter>(true);
                if (malla != null) go.AddComponent<MeshFilter>().sharedMesh = malla.sharedMesh;
                go.AddComponent<MeshRenderer>();
                var tienda = go.AddComponent<ShopItemSpawner>();
                tienda.itemPrefab = a.prefab;
                tienda.availableAtNight = venderDeNoche.Value;
                a.puesto = go.transform;
                Logger.LogInfo("TIENDA: " + a.nombre + " a la venta en " + raizNombre);
            }
        }
    }
}
