/*
 * Builds the shop's shields: for the round shape and three other outlines it reads the settings,
 * registers a TipoEscudo with per-row shop places and, when the shape is enabled, turns each
 * readable PNG whose name is in that shape's drawing list into a prefab Adorno. The geometry is
 * generated rather than loaded. Contorno gives a counter-clockwise outline in radius-one units,
 * Encoger insets it, and HacerMallaEscudo extrudes it into a mesh with three submeshes, using
 * Anilla and Caja for quads and boxes. Each shape gets one mesh, shared by all its shields, while
 * each image gets its own texture and material.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace AdornosMod
{
    public partial class Plugin : BaseUnityPlugin
    {
        private void CargarEscudos(string carpeta)
        {
            string seccion = "Escudos";
            // These colours are kept on fields because CargarFormaEscudo builds the wood and metal
            // materials of each shield from them, so they must be read before any shape loads.
            colorEscudoMadera = B(seccion, "Color madera y cuero",
                new Color(0.36f, 0.24f, 0.15f), "Color of the back, rim and handle (all shapes). Needs a game restart").Value;
            colorEscudoMetal = B(seccion, "Color metal", new Color(0.42f, 0.42f, 0.44f),
                "Color of the boss (the metal center of the round shields). Needs a game restart").Value;

            // Escudos redondos
            var activosRedondos = B(seccion, "Activos", true,
                "Sell the round shields (folder Shields/Round). Needs a game restart");
            var diametro = B(seccion, "Diametro", 1f,
                "Shield diameter in meters (a real viking one: about 0.85). Needs a game restart");
            // cuantos, sitio and giro are parallel per-row lists; CargarFormaEscudo indexes all
            // three with the same row number, so they must stay the same length.
            var redondo = new TipoEscudo { nombre = "Escudos", forma = "redondo" };
            // comunRedondo only carries the settings shared by the round shields;
            // CargarFormaEscudo copies them into each Adorno it creates.
            var comunRedondo = new Adorno();
            comunRedondo.precio = B(seccion, "Precio", 300,
                "Price of each shield. Needs a game restart");
            comunRedondo.clavar = B(seccion, "Clavar con martillo", "floor",
                new ConfigDescription("wall / floor / no: how the game hammer fixes it. Needs a game restart",
                    new AcceptableValueList<string>("wall", "floor", "no")));
            comunRedondo.colgarPos = B(seccion, "Colgar posicion", new Vector3(0f, 0f, -0.1f),
                "Position relative to the hook (HooksHangMore). Updates at once if already hanging");
            comunRedondo.colgarGiro = B(seccion, "Colgar giro", new Vector3(0f, 180f, 0f),
                "Rotation relative to the hook. Updates at once if already hanging");
            redondo.isla = B(seccion, "Tienda isla", raizTienda,
                "Island where they are sold");
            var sitioRedondo = B(seccion, "Tienda sitio", new Vector3(-413.79f, 2.62f, 281.59f),
                "Where the first shield of row 1 goes (relative to the island)");
            var giroRedondo = B(seccion, "Tienda giro", new Vector3(1f, 10f, 0f),
                "Rotation of the row 1 shields, in degrees");
            redondo.separacion = B(seccion, "Tienda separacion", 0.95f,
                "Distance between one shield and the next in the shop, in meters");
            // The default row sizes 8 + 4 + 0 cover exactly the twelve round drawings listed in
            // CargarFormaEscudo, so row 3 only fills if the other counts are lowered.
            var cuantosRedondo = new[] { 8, 4, 0 };
            for (int fila = 1; fila <= 3; fila++)
            {
                redondo.cuantos.Add(B(seccion, "Fila " + fila + " cuantos", cuantosRedondo[fila - 1],
                    "How many shields fit in row " + fila + ". The rest go to the next row. Needs a game restart"));
                // Row 1 reuses the shop site and rotation read above. Rows 2 and 3 get their own
                // keys, and their rotation defaults to the row-1 value as it stands here.
                if (fila == 1)
                {
                    redondo.sitio.Add(sitioRedondo);
                    redondo.giro.Add(giroRedondo);
                }
                else
                {
                    var sitioFila = fila == 2 ? new Vector3(-409.9321f, 3.7405f, 280.7356f) : new Vector3(-413.74f, 2.62f, 279.07f);
                    redondo.sitio.Add(B(seccion, "Fila " + fila + " sitio", sitioFila,
                        "Where the first shield of row " + fila + " goes (relative to the island)"));
                    redondo.giro.Add(B(seccion, "Fila " + fila + " giro", giroRedondo.Value,
                        "Rotation of the row " + fila + " shields"));
                }
            }
            // The type is registered even when the shape is disabled; only the images and prefabs
            // depend on Activos.
            tiposEscudo.Add(redondo);
            // The folder lookup falls back from Round to Redondos and finally to the shields
            // folder itself.
            var carpetaRedondos = Path.Combine(carpeta, "Round");
            if (!Directory.Exists(carpetaRedondos)) carpetaRedondos = Path.Combine(carpeta, "Redondos");
            if (!Directory.Exists(carpetaRedondos)) carpetaRedondos = carpeta;
            // The radius is half the diameter because the round outline has radius one, so the
            // default 1 m gives 0.5. The boss sits at the centre (umboY 0), with radius 0.2 of
            // that, 0.1 m.
            if (activosRedondos.Value) CargarFormaEscudo(redondo, carpetaRedondos, 20440, "escudo ",
                HacerMallaEscudo(Contorno("redondo"), diametro.Value / 2f, true, EscalaColgante, 0f, 0.2f, false), comunRedondo);

            // Las otras tres formas: cada una con su seccion y su carpeta.
            var secciones = new[] { "cometa", "cometa sin umbo", "caballero" };
            var titulos = new[] { "Cometa", "Cometa sin umbo", "Caballero" };
            var nombresIngles = new[] { "Kite", "Plain kite", "Knight" };
            var carpetas = new[] { "Cometa", "Cometa sin umbo", "Caballero" };
            // These are full top-to-tip heights. The outlines span y from -1 to 1, so the mesh is
            // built with half of each.
            var alto = new[] { 1.6f, 1.6f, 0.95f };       // top to tip
            var separacion = new[] { 0.8f, 0.8f, 0.9f };  // separation between them in the shop
            var isla = new[] {
                raizTienda,
                "island 34 M (monastery)|_scenery",
                "island 19 M (Eastwind) scenery"
            };
            // Each shape's rows add up to six, the number of drawings each non-round shape lists.
            var cuantos = new[] { new[] { 6, 0, 0 }, new[] { 3, 2, 1 }, new[] { 6, 0, 0 } };
            var sitios = new[] {
                new[] { new Vector3(-424.03f, 3.91f, 298.69f), new Vector3(-424.03f, 5.81f, 298.69f), new Vector3(-424.03f, 7.71f, 298.69f) },
                new[] { new Vector3(416.73f, 4.19f, 392.02f), new Vector3(416.1f, 4.15f, 389.73f), new Vector3(418.19f, 4.03f, 387.83f) },
                new[] { new Vector3(296.89f, 2.76f, -104.65f), new Vector3(296.89f, 4.01f, -104.65f), new Vector3(296.89f, 5.26f, -104.65f) }
            };
            var giro = new[] { new[] { -45f, -45f, -45f }, new[] { 130f, 43f, 43f }, new[] { 87f, 87f, 87f } };
            // Each non-round shape has six drawings, so the ranges 20470–20475, 20510–20515 and
            // 20490–20495 stay apart from each other and from the round 20440–20451.
            var indiceBase = new[] { 20470, 20510, 20490 };
            // Each pass builds one shape from the m-th entry of every parallel array above, so
            // they must all keep three entries in the same order.
            for (int m = 0; m < 3; m++)
            {
                var sec = "Escudos " + secciones[m];
                var bind = B(sec, "Activos", true,
                    "Sell the shields of the folder Shields/" + nombresIngles[m] + (m == 1 ? " (if missing, the Shields/Kite images are used)" : "") + ". Needs a game restart");
                var escala = B(sec, "Alto", alto[m],
                    "Shield height in meters (top to tip). Needs a game restart");

                // Both kite variants share the cometa outline; forma picks the contour, the
                // drawing list and whether the rim is metal.
                var t = new TipoEscudo { nombre = titulos[m], forma = secciones[m] == "caballero" ? "caballero" : "cometa" };
                var comun = new Adorno();
                comun.precio = B(sec, "Precio", 300,
                    "Price of each shield. Needs a game restart");
                comun.clavar = B(sec, "Clavar con martillo", "floor",
                    new ConfigDescription("wall / floor / no: how the game hammer fixes it. Needs a game restart",
                        new AcceptableValueList<string>("wall", "floor", "no")));
                comun.colgarPos = B(sec, "Colgar posicion", new Vector3(0f, 0f, -0.18f),
                    "Position relative to the hook (HooksHangMore). Updates at once if already hanging");
                comun.colgarGiro = B(sec, "Colgar giro", new Vector3(0f, 180f, 0f),
                    "Rotation relative to the hook. Updates at once if already hanging");
                t.isla = B(sec, "Tienda isla", isla[m],
                    "Island where they are sold");
                t.separacion = B(sec, "Tienda separacion", separacion[m],
                    "Distance between one shield and the next in the shop, in meters");
                for (int fila = 1; fila <= 3; fila++)
                {
                    t.cuantos.Add(B(sec, "Fila " + fila + " cuantos", cuantos[m][fila - 1],
                        "How many shields fit in row " + fila + ". The rest go to the next row. Needs a game restart"));
                    t.sitio.Add(B(sec, "Fila " + fila + " sitio", sitios[m][fila - 1],
                        "Where the first shield of row " + fila + " goes (relative to the island)"));
                    t.giro.Add(B(sec, "Fila " + fila + " giro", new Vector3(1f, giro[m][fila - 1], 0f),
                        "Rotation of the row " + fila + " shields"));
                }
                tiposEscudo.Add(t);

                // The lookup tries the English folder name, then the Spanish one. Only the plain
                // kite then falls back to the Kite and Cometa folders, so it can reuse the kite
                // images.
                var carpetaM = Path.Combine(carpeta, nombresIngles[m]);
                if (!Directory.Exists(carpetaM)) carpetaM = Path.Combine(carpeta, carpetas[m]);
                if (m == 1 && !Directory.Exists(carpetaM)) carpetaM = Path.Combine(carpeta, "Kite");
                if (m == 1 && !Directory.Exists(carpetaM)) carpetaM = Path.Combine(carpeta, "Cometa");
                // Only the kite at m 0 gets a boss. It sits 0.45 outline units up, which is 0.36 m
                // with the default 1.6 m height (escala 0.8), with radius 0.13 × 0.8 ≈ 0.10 m. The
                // knight shape gets the metal rim.
                var umboM = m == 0;
                if (bind.Value) CargarFormaEscudo(t, carpetaM, indiceBase[m], "escudo " + secciones[m] + " ",
                    HacerMallaEscudo(Contorno(t.forma), escala.Value / 2f, umboM, KFZ, 0.45f, 0.13f, t.forma == "caballero"), comun);
            }
        }

        /// <summary>
        /// Maps a Spanish name prefix to the English one used for object names; any other prefix is
        /// returned unchanged.
        /// </summary>
        private static string PrefijoIngles(string p)
        {
            switch (p)
            {
                case "escudo ": return "round shield ";
                case "escudo cometa ": return "kite shield ";
                case "escudo cometa sin umbo ": return "plain kite shield ";
                case "escudo caballero ": return "knight shield ";
                default: return p;
            }
        }

        // Un escudo por cada imagen.
        private void CargarFormaEscudo(TipoEscudo t, string carpeta, int indiceBase,
            string prefijo, Mesh malla, Adorno comun)
        {
            // A missing folder only logs and returns, leaving the type registered with no shields.
            if (!Directory.Exists(carpeta))
            {
                Logger.LogInfo("ESCUDOS: no hay carpeta " + carpeta);
                return;
            }
            var ficheros = Directory.GetFiles(carpeta, "*.png");
            // Sorting fixes the order of loading and logging. Shop order and indices come from the
            // drawing list, not from this sort.
            Array.Sort(ficheros, StringComparer.OrdinalIgnoreCase);

            var dibujos = new Dictionary<string, int>();
            // A drawing's place in this list gives both its indice offset and its slot in the shop
            // rows. Lookups use the file name without extension and the dictionary's default
            // case-sensitive comparison.
            var orden = t.forma == "redondo"
                ? new[] { "rings", "cross", "quarters", "plain_wood", "rays", "whirl",
                          "red_white", "saltire", "diagonals", "spiral", "half_sun", "three_colors" }
                : t.forma == "caballero"
                    ? new[] { "bend", "chevron", "red_cross", "quartered", "bars", "per_pale" }
                    : new[] { "ring", "black_saltire", "chevrons", "norman_cross", "halves", "lozenges" };
            for (int i = 0; i < orden.Length; i++) dibujos[orden[i]] = i;
            // Unlisted files are only warned about here; the main loop skips them again.
            foreach (var f in ficheros)
                if (!dibujos.ContainsKey(Path.GetFileNameWithoutExtension(f)))
                    Logger.LogWarning("SHIELDS: '" + Path.GetFileName(f) + "' is not one of the shop shields and is ignored (replace an existing image instead)");

            var capas = t.cuantos.Count;
            for (int n = 0; n < ficheros.Length; n++)
            {
                var dibujo = Path.GetFileNameWithoutExtension(ficheros[n]);
                if (!dibujos.ContainsKey(dibujo)) continue;

                // LoadImage replaces the 2×2 size with the image's own. A false result skips only
                // this file.
                var textura = new Texture2D(2, 2, TextureFormat.RGBA32, mipChain: true);
                if (!textura.LoadImage(File.ReadAllBytes(ficheros[n])))
                {
                    Logger.LogWarning("ESCUDOS: no puedo leer " + ficheros[n]);
                    continue;
                }
                // Clamp keeps the face image from repeating at the edges of the 0–1 UV square.
                textura.wrapMode = TextureWrapMode.Clamp;

                var g = new Adorno();
                g.tipo = t;
                g.isla = t.isla;
                g.nombre = prefijo + dibujo;
                // For example, prefix 'escudo cometa ' and drawing black_saltire give nombre
                // 'escudo cometa black_saltire' and object name 'kite shield black saltire'.
                g.nombreObjeto = PrefijoIngles(prefijo) + dibujo.ToLowerInvariant().Replace('_', ' ');
                g.indice = indiceBase + dibujos[dibujo];
                g.precio = comun.precio;
                g.clavar = comun.clavar;
                g.colgarPos = comun.colgarPos;
                g.colgarGiro = comun.colgarGiro;
                // The loop walks the rows, subtracting each row's size until the index fits, and
                // negative counts count as zero. With round rows 8, 4, 0, spiral is index 9: it
                // passes row 1 (9 ≥ 8, leaving 1) and stops in row 2 at position 1.
                int idx = dibujos[dibujo];
                int fila = 0;
                while (fila < capas && idx >= Mathf.Max(0, t.cuantos[fila].Value)) { idx -= Mathf.Max(0, t.cuantos[fila].Value); fila++; }
                g.separacion = t.separacion;
                // The fila field of the Adorno receives the position inside the row, not the row
                // number; the row shows only through which sitio and giro are copied.
                g.fila = idx;
                // An index past the last row gets no shop place, so both fields are null.
                if (fila < capas)
                {
                    g.tiendaPos = t.sitio[fila];
                    g.tiendaGiro = t.giro[fila];
                }
                else { g.tiendaPos = null; g.tiendaGiro = null; }

                // Each prefab hangs under almacen keeping local coordinates, and all prefabs of a
                // shape share the one mesh passed in.
                var cuerpo = new GameObject(g.nombreObjeto);
                cuerpo.transform.SetParent(almacen.transform, false);
                cuerpo.AddComponent<MeshFilter>().sharedMesh = malla;
                var matG = HacerMaterial(Color.white);  // blanco: vale para cualquier dibujo de la carpeta
                matG.mainTexture = textura;
                // The material order follows the submesh order: 0 is the face with the image, 1 is
                // wood for the back, rim and handle, and 2 is metal for the boss, the knight rim
                // and the rivets.
                cuerpo.AddComponent<MeshRenderer>().sharedMaterials = new[] { matG, HacerMaterial(colorEscudoMadera), HacerMaterial(colorEscudoMetal) };

                // The collider is sized from the mesh bounds, which HacerMallaEscudo recalculates
                // before returning.
                var caja = cuerpo.AddComponent<BoxCollider>();
                caja.center = malla.bounds.center;
                caja.size = malla.bounds.size;

                g.prefab = cuerpo;
                adornos.Add(g);
                Logger.LogInfo("ESCUDOS: '" + g.nombreObjeto + "' listo (posicion " + g.indice + ")");
            }
        }

        // La forma del escudo, en dos dimensiones y a radio uno.
        private static List<Vector2> Contorno(string forma)
        {
            // Each outline runs counter-clockwise with y within -1..1, which Encoger and the rim
            // normals rely on to find the inside. Any other forma string gets the 48-point circle.
            var c = new List<Vector2>();
            if (forma == "cometa")
            {
                // Semicirculo de arriba con una pluma aguzada abajo.
                float r = 0.420f, q = r;
                // With q equal to r, the top arc is a half circle of radius 0.42 centred at y
                // 0.58, so its highest point is at y 1.
                float ymax = 1 - q;
                for (int i = 0; i < 24; i++) // semicirculo arriba
                {
                    float a = Mathf.PI * i / 24;
                    c.Add(new Vector2(r * Mathf.Cos(a), ymax + q * Mathf.Sin(a)));
                }
                // The pluma runs from t 0 at the arc's left end down towards the tip (0, -1). Its
                // half-width is r times the square root of 1 − t^EscalaColgante, which is zero at
                // t 1.
                for (int i = 0; i < 24; i++) // pluma: de un lado hacia abajo
                {
                    float t = i / 24f;
                    c.Add(new Vector2(-r * Mathf.Pow(1 - Mathf.Pow(t, EscalaColgante), 0.5f), ymax - t * (ymax + 1)));
                }
                // Counting t down from 1 makes the first point exactly the tip, then climbs the
                // right side, stopping one step before the arc's first point so no point repeats.
                for (int i = 0; i < 24; i++) // y de vuelta por el otro lado
                {
                    float t = 1f - i / 24f;
                    c.Add(new Vector2(r * Mathf.Pow(1 - Mathf.Pow(t, EscalaColgante), 0.5f), ymax - t * (ymax + 1)));
                }
                return c;
            }
            if (forma == "caballero")
            {
                // Borde recto arriba y dos arcos que bajan hasta la punta.
                float w = 0.85f;              // la mitad del ancho
                float top = 0.985f;
                // bot puts the tip (0, -1) exactly 2w from each arc centre, since w² + (w√3)² =
                // (2w)². With w 0.85, bot ≈ 0.472.
                float bot = -1 + w * Mathf.Sqrt(3);
                c.Add(new Vector2(w, top));
                c.Add(new Vector2(-w, top));
                var r1 = new Vector2(w, bot);
                // a1 is the 240° angle from the left arc's centre (w, bot) to the tip, shifted by
                // 2π so the loop can sweep up from π. The loop stops one step short, so the tip
                // comes only from the right arc.
                float a1 = Mathf.Atan2(-1 - bot, -w) + 2 * Mathf.PI;
                for (int i = 0; i < 14; i++)
                {
                    float a = Mathf.PI + (a1 - Mathf.PI) * i / 14;
                    c.Add(r1 + w * 2f * new Vector2(Mathf.Cos(a), Mathf.Sin(a)));
                }
                var r2 = new Vector2(-w, bot);
                // a2 is −60°, the angle from (−w, bot) to the tip. The right arc sweeps back to
                // 0°, ending at (w, bot), right under the first point.
                float a2 = Mathf.Atan2(-1 - bot, w);
                for (int i = 0; i <= 14; i++)
                {
                    float a = a2 - a2 * i / 14;
                    c.Add(r2 + w * 2f * new Vector2(Mathf.Cos(a), Mathf.Sin(a)));
                }
                return c;
            }
            for (int i = 0; i < 48; i++)
            {
                float a = i * Mathf.PI * 2 / 48;
                c.Add(new Vector2(Mathf.Cos(a), Mathf.Sin(a)));
            }
            return c;
        }

        // Desplaza cada vertice hacia dentro para recortar, contra la perpendicular
        // media de sus dos ejes empalmados.
        private static List<Vector2> Encoger(List<Vector2> c, float d)
        {
            // On a counter-clockwise outline, (y, −x) of an edge direction points outwards, so
            // subtracting along the bisector p moves the vertex in. Dividing d by the cosine
            // between p and the edge normal keeps both neighbouring edges d away: about d on the
            // circle, d·1.41 at a square corner. At sharp points the cosine nears zero, and the
            // Max bounds the divisor.
            int n = c.Count;
            var s = new List<Vector2>(n);
            for (int i = 0; i < n; i++)
            {
                Vector2 q = c[i];
                var a = (q - c[(i + n - 1) % n]).normalized;
                var b = (c[(i + 1) % n] - q).normalized;
                var pa = new Vector2(a.y, -a.x);
                var pb = new Vector2(b.y, -b.x);
                var p = (pa + pb).normalized;
                s.Add(q - p * (d / Mathf.Max(YH, Vector2.Dot(p, pb))));
            }
            return s;
        }

        /// <summary>
        /// escala is meters per outline unit, so the Encoger insets grow with the shield, while the
        /// thickness, rim heights and rivets stay fixed in meters.
        /// </summary>
        private static Mesh HacerMallaEscudo(List<Vector2> contorno,
            float escala, bool umbo, float manilla, float umboY = 0f, float umboR = 0.2f, bool bordeMetal = false)
        {
            var k = new Constructor();
            float gs = 0.012f;       // grosor
            // The body is 12 mm thick, with the front at z +0.006 and the back at −0.006.
            float delA = gs / 2, atrasA = -gs / 2;
            int n = contorno.Count;
            Func<Vector2, float, Vector3> fi = (p, z) =>
                new Vector3(p.x * escala, p.y * escala + (p.y > 0f ? 0.00f * escala : 0f), z);

            var tabla = contorno;
            // dentro is the rim's inner edge (wider on the knight shape) and retro the edge of the
            // face and back plates. Since retro lies between dentro and the outline, the raised
            // rim covers the plates' edge.
            var dentro = Encoger(contorno, bordeMetal ? 0.075f : 0.050f);
            var retro = Encoger(contorno, 0.030f);
            // sub picks the rim's submesh: metal (2) for the knight shape, wood (1) otherwise.
            int sub = bordeMetal ? 2 : 1;
            // Face and back are fans from the origin, which needs every outline point to be
            // reachable in a straight line from the centre, as with the three outlines Contorno
            // builds.
            int frenteCentro = k.Punto(new Vector3(0, 0, delA), new Vector2(0.5f, 0.5f));
            int retroCentro = k.Punto(new Vector3(0, 0, atrasA), Vector2.zero);
            var frente = new int[n]; var atras = new int[n];
            // UVs map outline units −1..1 to 0..1, so the image spans the radius-one square. The
            // kite, only 0.84 wide, uses about the middle 42% of the image width.
            for (int i = 0; i < n; i++)
            {
                // Los de la vuelta llevan su posición en la textura.
                frente[i] = k.Punto(fi(retro[i], delA), new Vector2(0.5f + retro[i].x / 2, 0.5f + retro[i].y / 2));
                atras[i] = k.Punto(fi(retro[i], atrasA), Vector2.zero);
            }
            // Submesh 0 takes the textured front fan and submesh 1 the plain back.
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                k.Tri(0, frenteCentro, frente[i], frente[j], Vector3.forward);
                k.Tri(1, retroCentro, atras[i], atras[j], Vector3.back);
            }

            // El canto: cara, dentro, fuera y atras.
            float frenteA = delA + 0.006f, atrasA2 = atrasA - 0.004f;
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                // N is the outward normal of the outer segment, from the same (y, −x) rule Encoger
                // uses; the inner wall takes −N.
                Vector2 c2 = tabla[j] - tabla[i];
                var N = new Vector3(c2.y, -c2.x, 0).normalized;
                Anilla(k, fi(dentro[i], frenteA), fi(dentro[j], frenteA), fi(tabla[j], frenteA), fi(tabla[i], frenteA), Vector3.forward, sub);
                Anilla(k, fi(dentro[i], delA), fi(dentro[j], delA), fi(dentro[j], frenteA), fi(dentro[i], frenteA), -N, sub);
                Anilla(k, fi(tabla[i], atrasA2), fi(tabla[j], atrasA2), fi(tabla[j], frenteA), fi(tabla[i], frenteA), N, sub);
                Anilla(k, fi(dentro[i], atrasA2), fi(dentro[j], atrasA2), fi(tabla[j], atrasA2), fi(tabla[i], atrasA2), Vector3.back, sub);
            }
            if (bordeMetal)
            {
                // Remaches a lo largo del canto, a distancia fija.
                float avance = 0, paso = 0.08f;
                for (int i = 0; i < n; i++)
                {
                    var pi = fi((dentro[i] + tabla[i]) / 2, frenteA);
                    var pj = fi((dentro[(i + 1) % n] + tabla[(i + 1) % n]) / 2, frenteA);
                    float len = Vector3.Distance(pi, pj);
                    while (avance <= len && len > 0)
                    {
                        Elipsoide(k, Vector3.Lerp(pi, pj, avance / len), new Vector3(0.0055f, 0.0055f, 0.0055f), 2, 8, 5);
                        avance += paso;
                    }
                    avance -= len;
                }
            }

            if (umbo)
            {
                // The boss centre is raised umboY outline units, scaled like the rest, so the
                // round shields keep it at the origin.
                var centro = new Vector3(0f, umboY * escala, 0);
                Func<float, float, Vector3> fj = (rr, a) =>
                    new Vector3(rr * Mathf.Cos(a), centro.y + rr * Mathf.Sin(a), 0);
                // rb is the dome radius and reb, 1.3 times it, the outer edge of the flat flange.
                float rb = escala * umboR; float reb = escala * umboR * 1.3f;
                for (int i = 0; i < 48; i++)
                {
                    float a0 = i * Mathf.PI * 2 / 48, a1 = (i + 1) % 48 * Mathf.PI * 2 / 48;
                    float zt = delA + 0.003f;
                    // The flange is a flat ring 3 mm above the face, plus an outer wall from the
                    // face up to it, facing radially out.
                    Anilla(k, fj(rb, a0) + Vector3.forward * zt, fj(rb, a1) + Vector3.forward * zt,
                           fj(reb, a1) + Vector3.forward * zt, fj(reb, a0) + Vector3.forward * zt, Vector3.forward, 2);
                    Anilla(k, fj(reb, a0) + Vector3.forward * delA, fj(reb, a1) + Vector3.forward * delA,
                           fj(reb, a1) + Vector3.forward * zt, fj(reb, a0) + Vector3.forward * zt, fj(1f, (a0 + a1) / 2) - centro, 2);
                    // gg gives a point on a hemisphere of radius rb resting on the flange: a2 goes
                    // around, and b2 rises from 0 at the base to π/2 at the top.
                    Func<float, float, Vector3> gg = (a2, b2) => new Vector3(
                        rb * Mathf.Cos(a2) * Mathf.Cos(b2), centro.y + rb * Mathf.Sin(a2) * Mathf.Cos(b2),
                        zt + rb * Mathf.Sin(b2));
                    for (int s = 0; s < 8; s++)
                    {
                        float al = s * Mathf.PI / 2 / 8, be = (s + 1) * Mathf.PI / 2 / 8;
                        Vector3 p1 = gg(a0, al), p2 = gg(a1, al), p3 = gg(a1, be), p4 = gg(a0, be);
                        var fuera = (p1 + p3) / 2 - centro - new Vector3(0, 0, zt);
                        // The last band ends at the pole, where p3 and p4 meet, so one triangle
                        // replaces the quad. fuera points from the dome centre through the band.
                        if (s == 7) k.Tri(2, k.Punto(p1, Vector2.zero), k.Punto(p2, Vector2.zero), k.Punto(p3, Vector2.zero), fuera);
                        else Anilla(k, p1, p2, p3, p4, fuera, 2);
                    }
                }

            }

            // La manilla es una placa sobre la cara de atrás.
            Caja(k, new Vector3(0, 0, atrasA - 0.02f), new Vector3(0.050f, escala * manilla, 0.03f), 1);

            // The three submeshes are filled from k's lists. Normals come from the triangles, and
            // the bounds feed the BoxCollider in CargarFormaEscudo.
            var m = new Mesh();
            m.name = "escudo";
            m.SetVertices(k.v);
            m.SetUVs(0, k.uv);
            m.subMeshCount = 3;
            for (int g = 0; g < 3; g++) m.SetTriangles(k.sub[g], g);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        // Un paño plano entre cuatro esquinas.
        private static void Anilla(Constructor k, Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 fuera, int sub = 1)
        {
            int pa = k.Punto(a, Vector2.zero), pb = k.Punto(b, Vector2.zero),
                pc = k.Punto(c, Vector2.zero), pd = k.Punto(d, Vector2.zero);
            // The quad a-b-c-d splits into a-b-c and a-c-d, so the corners must be given in order
            // around it.
            k.Tri(sub, pa, pb, pc, fuera);
            k.Tri(sub, pa, pc, pd, fuera);
        }

        // Caja rectangular.
        private static void Caja(Constructor k, Vector3 centro, Vector3 tam, int sub)
        {
            Vector3 m = tam / 2;
            foreach (var normal in new[] { Vector3.right, Vector3.left, Vector3.up,
                                           Vector3.down, Vector3.forward, Vector3.back })
            {
                // u is an axis at right angles to the face normal (right for the up and down
                // faces, up otherwise) and w their cross product; scaling by m picks the half-size
                // along each. For the right face, u is up and w is forward, giving corners at
                // centro + (m.x, ±m.y, ±m.z).
                Vector3 u = Mathf.Abs(normal.y) > 0.5f ? Vector3.right : Vector3.up;
                Vector3 w = Vector3.Cross(normal, u);
                Vector3 c = centro + Vector3.Scale(normal, m);
                Vector3 tu = Vector3.Scale(u, m), tw = Vector3.Scale(w, m);
                Anilla(k, c - tu - tw, c + tu - tw, c + tu + tw, c - tu + tw, normal, sub);
            }
        }
    }
}
