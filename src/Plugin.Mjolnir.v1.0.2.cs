/*
 * Registers the Mjolnir and other shop decorations as prefabs in a shared list, and builds their
 * meshes in code from basic shapes. CargarMjolnir reads its settings, loads an embedded PNG for
 * the head, builds the hammer mesh with HacerMallaMjolnir and attaches three materials that match
 * the mesh's three submeshes. CrearObjeto does the same for other items whose mesh is built
 * elsewhere. The static helpers add vertices and triangles to a Constructor: prisms, cylinders,
 * tori, lofted tubes, pots, branches, clouds and flowers. Facetar then gives each triangle its own
 * vertices, and random helpers draw from the shared azar generator.
 */
using BepInEx;
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AdornosMod
{
    public partial class Plugin : BaseUnityPlugin
    {
        void CargarMjolnir(string carpeta)
        {
            const string sec = "Mjolnir";
            // When the switch is off the method returns before any later setting is read, so none
            // of the storm or treasure entries below are created and no prefab is added.
            if (!In(sec, "Activo", true, "Enables the Mjolnir. Needs a game restart").Value)
            {
                return;
            }
            // Both colours are read only here, at load time, which is why their descriptions ask
            // for a restart.
            ConfigEntry<Color> colHierro = In(sec, "Color hierro", new Color(0.42f, 0.42f, 0.44f), "Color of the iron (head, rings and loop). Needs a game restart");
            ConfigEntry<Color> colMadera = In(sec, "Color madera", new Color(0.42f, 0.27f, 0.16f), "Color of the handle. Needs a game restart");
            Adorno m = new Adorno();
            m.nombre = "Mjolnir"; m.nombreObjeto = "mjolnir"; m.indice = indiceMjolnir;
            m.precio = In(sec, "Precio", 400, "Price in the shop. Needs a game restart");
            // The setting asks whether to sell the item, and the stored field holds the opposite,
            // so the default false means it is not sold and can only be found as treasure.
            m.noVender = !In(sec, "Vender en la tienda", false, "Also sell the Mjolnir in the tavern. If not, it can only be found as a treasure. Needs a game restart").Value;
            m.peso = In(sec, "Peso", 1250f, "Weight in kg. It is the hammer of a god: your boat will feel it (a normal item weighs about 3). Updates at once");
            // The accepted values are limited to wall, floor and no.
            m.clavar = In(sec, "Clavar con martillo", "wall",
                new ConfigDescription("wall / floor / no: how the game hammer fixes it. Needs a game restart",
                new AcceptableValueList<string>("wall", "floor", "no")));
            m.colgarPos = In(sec, "Colgar posicion", new Vector3(0f, 0.05f, -0.13f),
                "Position relative to the hook (HooksHangMore). Updates at once if already hanging");
            m.colgarGiro = In(sec, "Colgar giro", new Vector3(180f, 0f, 180f),
                "Rotation relative to the hook, in degrees. Updates at once if already hanging");
            m.tiendaPos = In(sec, "Tienda sitio", new Vector3(-412.89f, 3.29f, 284.72f),
                "Where it is sold in the tavern (relative to the island)");
            m.tiendaGiro = In(sec, "Tienda giro", new Vector3(90f, 0f, 0f),
                "Rotation in the shop, in degrees (90,0,0 = lying with the carvings up)");
            // These four values are stored in static fields of MjolnirItem, so every Mjolnir
            // instance reads the same storm settings.
            MjolnirItem.tormentaActiva = In(sec, "Tormenta", true,
                "With the Mjolnir in hand, holding the use button raises it to the sky: lightning strikes and a storm comes to you");
            MjolnirItem.distancia = In(sec, "Tormenta distancia", 1500f,
                "Meters from the storm edge to you, upwind (the wind brings it at about 12 m/s: 1500 = a couple of minutes)");
            MjolnirItem.espera = In(sec, "Tormenta espera (minutos)", 10f,
                "Real minutes to wait between one storm and the next");
            MjolnirItem.segundos = In(sec, "Segundos levantando", 1.2f,
                "How long the hammer must be held up to call the storm");
            // The treasure settings go into plugin fields rather than into the Adorno record.
            tesoroActivo = In(sec, "Tesoro", true,
                "The Mjolnir is hidden somewhere in the world (at the end of the runestone trail): free to take, once per save");
            tesoroRaiz = In(sec, "Tesoro isla", escenaTienda,
                "Island where it is hidden");
            tesoroSitio = In(sec, "Tesoro sitio", new Vector3(21.905f, 293.485f, 67.958f),
                "Treasure position relative to the island");
            tesoroGiro = In(sec, "Tesoro giro", new Vector3(180f, 0f, 0f),
                "Rotation of the hidden Mjolnir, in degrees (180,0,0 = head down, handle up; 90,0,0 = lying). Updates at once");
            teclaTesoro = In(sec, "Tecla tesoro", KeyCode.F9,
                "Only for the author (debug build): hides the chosen treasure where you look");
            // Holds the save slot numbers where the treasure was already taken; it starts empty,
            // so nothing is marked as taken at first.
            tesoroEncontrado = In(sec, "Tesoro encontrado en partidas", "",
                "Saves (slot number) where you already took it. Delete a number to make it appear again in that save");

            Texture2D tex = null;
            // The image bytes come from a resource inside the plugin; a null result leaves tex
            // null and the head plain.
            byte[] png = Recurso("Mjolnir.png");
            if (png != null)
            {
                // The 2x2 size is only a starting size, because LoadImage resizes the texture to
                // the PNG's real dimensions.
                tex = new Texture2D(2, 2, TextureFormat.RGBA32, true);  // con mipmaps, más nítido de lejos
                // If decoding fails the texture is dropped, so the code below treats it exactly
                // like a missing image.
                if (!ImageConversion.LoadImage(tex, png)) { tex = null; }
                else { tex.wrapMode = TextureWrapMode.Clamp; }
            }
            if (tex == null)
            {
                Logger.LogWarning("MJOLNIR: no encuentro la imagen dentro de la DLL, la cabeza va lisa");
            }

            // The mesh is built before the prefab because its bounds size the collider below.
            Mesh malla = HacerMallaMjolnir();
            GameObject prefab = new GameObject(m.nombreObjeto);
            // The prefab hangs under almacen with worldPositionStays false, so it keeps its local
            // transform rather than its world placement.
            prefab.transform.SetParent(almacen.transform, false);
            prefab.AddComponent<MeshFilter>().sharedMesh = malla;
            // Cabeza con imagen en blanco (la imagen pone el color); lisa va en color hierro
            Material mCabeza = HacerMaterial(tex != null ? Color.white : colHierro.Value);
            if (tex != null) { mCabeza.mainTexture = tex; }
            // Material order must follow the submesh indices used by HacerMallaMjolnir: 0 for the
            // carved head faces, 1 for the wooden handle, and 2 for the head's edge and every iron
            // part.
            prefab.AddComponent<MeshRenderer>().sharedMaterials = new Material[]
            {
                mCabeza, HacerMaterial(colMadera.Value), HacerMaterial(colHierro.Value)
            };
            // The box collider fits the whole mesh, from the top of the head down to the loop at
            // the end of the handle.
            BoxCollider col = prefab.AddComponent<BoxCollider>();
            col.center = malla.bounds.center;
            col.size = malla.bounds.size;
            m.prefab = prefab;
            // Adding the record to adornos is the last step, so the list only ever gets a record
            // that already has its prefab.
            adornos.Add(m);

            Logger.LogInfo("MJOLNIR: listo (posicion " + m.indice + "), mide " + malla.bounds.size.ToString("F2") + " m");
        }

        // Malla del Mjolnir: cabeza extruida desde su sección en el plano XY,
        // mango y anillos de cilindros, y una anilla al final del mango.
        static Mesh HacerMallaMjolnir()
        {
            // Builds the head as an outline polygon: a domed top edge, two corner points on each
            // side and a curved bottom edge, with the points in order around the outline.
            Constructor k = new Constructor();
            List<Vector2> poly = new List<Vector2>();
            // Sección de la cabeza en el plano XY
            int pasos = 40;
            // 41 samples from x = -0.18 to 0.18, raised by a sine: y is 0.128 at both ends and
            // 0.163 at the middle (t = 0.5).
            for (int i = 0; i <= pasos; i++)
            {
                float t = (float)i / pasos;
                poly.Add(new Vector2(-0.18f + t * 0.36f, 0.128f + 0.035f * Mathf.Sin(Mathf.PI * t)));
            }                           // cara de arriba, abombada
            poly.Add(new Vector2(0.192f, 0.016f));
            poly.Add(new Vector2(0.176f, -0.012f));
            // The bottom edge bulges by up to 0.028 at its middle sample, because 1 - |2t - 1|
            // peaks at 1 when t = 0.5.
            for (int i = 0; i <= pasos; i++)
            {
                float t = (float)i / pasos;
                poly.Add(new Vector2(0.15f - t * YH, 0.012f + 0.028f * Mathf.Pow(1f - Mathf.Abs(2f * t - 1f), 1.3f)));
            }
            poly.Add(new Vector2(-0.176f, -0.012f));
            poly.Add(new Vector2(-0.192f, 0.016f));

            int n = poly.Count;
            // cSec is the point that the faces and bevel rings are scaled toward.
            Vector2 cSec = new Vector2(0f, 0.088f);
            // área con signo de la sección (da la orientación del polígono)
            float area = 0f;
            // Shoelace sum (twice the signed area); its sign tells which way the outline winds,
            // and the side normals below depend on it.
            for (int i = 0; i < n; i++)
            {
                Vector2 p = poly[i], q = poly[(i + 1) % n];
                area += p.x * q.y - q.x * p.y;
            }
            // yMin and yMax set the vertical range that maps to the texture's v from 0 to 1; 0.163
            // is the top of the dome.
            float yMin = 0.005f, yMax = 0.163f;
            // Two flat caps at z = +0.0425 and -0.0425, each shrunk to 93% of the outline so they
            // meet the bevel ring.
            for (int h = 0; h < 2; h++)
            {
                // las dos caras planas, con la imagen
                float fz = (h == 0 ? 1f : -1f) * 0.0425f;
                Vector3 normal = h == 0 ? Vector3.forward : Vector3.back;
                int[] cara = new int[n];
                for (int i = 0; i < n; i++)
                {
                    // Example: the top middle point (0, 0.163) becomes (0, 0.088 + 0.075 * 0.93) =
                    // (0, 0.15775), so v = (0.15775 - 0.005) / 0.158 ≈ 0.967.
                    Vector2 p = cSec + (poly[i] - cSec) * 0.93f;
                    // u spreads x from -0.18..0.18 over 0..1, so the image spans the full head
                    // width.
                    float u = (p.x + 0.18f) / 0.36f;
                    if (h == 1) { u = 1f - u; }   // la cara de atrás, en horizontal, sin reflejos
                    cara[i] = k.Punto(new Vector3(p.x, p.y, fz), new Vector2(u, (p.y - yMin) / (yMax - yMin)));
                }
                // The same index triples serve both caps because cara follows the polygon's own
                // order.
                List<int> tris = Triangular(poly);
                for (int i = 0; i < tris.Count; i += 3)
                {
                    k.Tri(0, cara[tris[i]], cara[tris[i + 1]], cara[tris[i + 2]], normal);
                }
            }
            // panel lateral (canto): loft de 4 anillos, biselado en los bordes
            float[] zs = { 0.0425f, 0.0305f, -0.0305f, -0.0425f };
            // The outer rings at ±0.0425 use the 93% outline and the inner rings at ±0.0305 use
            // the full one, so the three bands form a front bevel, a straight edge and a back
            // bevel.
            float[] esc = { 0.93f, 1f, 1f, 0.93f };
            int[][] anillo = new int[4][];
            for (int r = 0; r < 4; r++)
            {
                anillo[r] = new int[n];
                for (int i = 0; i < n; i++)
                {
                    Vector2 p = cSec + (poly[i] - cSec) * esc[r];
                    anillo[r][i] = k.Punto(new Vector3(p.x, p.y, zs[r]), Vector2.zero);
                }
            }
            // Each of the three bands between neighbouring rings becomes one quad per outline
            // edge, split into two triangles.
            for (int r = 0; r < 3; r++)
            {
                for (int i = 0; i < n; i++)
                {
                    int j = (i + 1) % n;
                    Vector2 arista = poly[j] - poly[i];
                    // The edge vector rotated by 90° gives the side normal; which rotation is used
                    // depends on the winding sign, so the normal points away from the head.
                    Vector3 normal = area > 0f ? new Vector3(arista.y, -arista.x, 0f) : new Vector3(-arista.y, arista.x, 0f);
                    k.Tri(2, anillo[r][i], anillo[r + 1][i], anillo[r + 1][j], normal);
                    k.Tri(2, anillo[r][i], anillo[r + 1][j], anillo[r][j], normal);
                }
            }

            // Mango de madera
            Cilindro(k, 0.03f, -0.340f, 0.024f, 0.020f, 1, true);
            // Piezas de hierro
            Cilindro(k, 0.045f, 0.000f, 0.034f, 0.030f, 2, false);  // virola (abrazadera)
            Cilindro(k, -0.092f, -0.108f, 0.0255f, 0.0245f, 2, true);  // anillo
            Cilindro(k, -0.212f, -0.228f, 0.0255f, 0.0245f, 2, true);  // anillo
            Cilindro(k, -0.336f, -0.370f, 0.026f, 0.022f, 2, true);    // casquillo del final
            Toro(k, -0.392f, 0.022f, 0.006f, 2);                       // anilla del final

            // The vertex, UV and per-submesh index lists of the Constructor become the three
            // submeshes that CargarMjolnir fills with its three materials.
            Mesh malla = new Mesh();
            malla.name = "mjolnir";
            malla.SetVertices(k.v);
            malla.SetUVs(0, k.uv);
            malla.subMeshCount = 3;
            for (int i = 0; i < 3; i++) { malla.SetTriangles(k.sub[i], i); }
            // Bounds are recalculated because CargarMjolnir sizes the collider from them.
            malla.RecalculateNormals();
            malla.RecalculateBounds();
            return malla;
        }

        // Triangular un polígono simple recortando orejas: devuelve índices de vértice en tripletes.
        static List<int> Triangular(List<Vector2> poly)
        {
            // Ear clipping: rest holds the polygon indices not yet cut away, and each pass removes
            // one ear vertex.
            List<int> tris = new List<int>(), rest = new List<int>();
            for (int i = 0; i < poly.Count; i++) { rest.Add(i); }
            float area = 0f;
            for (int i = 0; i < poly.Count; i++)
            {
                Vector2 p = poly[i], q = poly[(i + 1) % poly.Count];
                area += p.x * q.y - q.x * p.y;
            }
            // The winding sign lets the convexity test below accept ears for either orientation.
            float signo = area > 0f ? 1f : -1f;
            int puertas = 0;                       // por si el polígono ya no da (no debería)
            // The 10000 cap stops the loop even if an ear is found every pass without the polygon
            // shrinking as expected.
            while (rest.Count > 3 && puertas++ < 10000)
            {
                bool partido = false;
                for (int i = 0; i < rest.Count; i++)
                {
                    int ia = rest[(i + rest.Count - 1) % rest.Count], ib = rest[i], ic = rest[(i + 1) % rest.Count];
                    Vector2 a = poly[ia], b = poly[ib], c = poly[ic];
                    // Skips vertices that are reflex or nearly straight: the cross product, taken
                    // with the winding sign, must be positive.
                    if (((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x)) * signo <= 1e-9f) { continue; }
                    bool vacia = true;
                    foreach (int ir in rest)
                    {
                        // An ear is valid only if no other remaining vertex lies inside the
                        // triangle or on its edges.
                        if (ir != ia && ir != ib && ir != ic && DentroTriangulo(poly[ir], a, b, c)) { vacia = false; break; }
                    }
                    if (!vacia) { continue; }
                    tris.Add(ia); tris.Add(ib); tris.Add(ic);
                    rest.RemoveAt(i); partido = true; break;
                }
                // If a full pass finds no ear, the loop stops and the triangles found so far are
                // returned.
                if (!partido) { break; }
            }
            // Adds the last three vertices as a triangle; an input with fewer than three points
            // returns an empty list.
            if (rest.Count == 3) { tris.Add(rest[0]); tris.Add(rest[1]); tris.Add(rest[2]); }
            return tris;
        }

        static bool DentroTriangulo(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            // Each d is the side of one edge that p lies on; a value of zero means p is on that
            // edge.
            float d1 = (p.x - b.x) * (a.y - b.y) - (a.x - b.x) * (p.y - b.y);
            float d2 = (p.x - c.x) * (b.y - c.y) - (b.x - c.x) * (p.y - c.y);
            float d3 = (p.x - a.x) * (c.y - a.y) - (c.x - a.x) * (p.y - a.y);
            bool neg = d1 < 0f || d2 < 0f || d3 < 0f, pos = d1 > 0f || d2 > 0f || d3 > 0f;
            // p counts as inside unless it lies strictly on opposite sides of two edges, so points
            // on an edge or corner return true.
            return !(neg && pos);
        }

        // Cilindro/cono recto con tapas opcionales.
        static void Cilindro(Constructor k, float y0, float y1, float r0, float r1, int sub, bool tapas)
        {
            // One ring of points at each end, placed at steps of 2π/20 around the Y axis; r0 and
            // r1 can differ, which makes a cone section.
            int[] c0 = new int[maxEscudos], c1 = new int[maxEscudos];
            for (int i = 0; i < maxEscudos; i++)
            {
                float a = 2f * Mathf.PI * i / 20f;
                c0[i] = k.Punto(new Vector3(r0 * Mathf.Cos(a), y0, r0 * Mathf.Sin(a)), Vector2.zero);
                c1[i] = k.Punto(new Vector3(r1 * Mathf.Cos(a), y1, r1 * Mathf.Sin(a)), Vector2.zero);
            }
            for (int i = 0; i < maxEscudos; i++)
            {
                int j = (i + 1) % maxEscudos;
                // Each side quad's normal uses the angle halfway between its two columns.
                float a = 2f * Mathf.PI * (i + 0.5f) / 20f;
                Vector3 normal = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                k.Tri(sub, c0[i], c1[i], c1[j], normal);
                k.Tri(sub, c0[i], c1[j], c0[j], normal);
            }
            // Without caps the tube stays open, as with the iron collar around the top of the
            // handle.
            if (!tapas) { return; }
            for (int t = 0; t < 2; t++)
            {
                int[] c = t == 0 ? c0 : c1;
                float y = t == 0 ? y0 : y1;
                // Whichever end has the larger y gets an upward normal. Example: the handle runs
                // from y = 0.03 to -0.34, so the 0.03 cap faces up.
                Vector3 normal = new Vector3(0f, y == Mathf.Max(y0, y1) ? 1f : -1f, 0f);
                int centro = k.Punto(new Vector3(0f, y, 0f), Vector2.zero);
                for (int i = 0; i < maxEscudos; i++) { k.Tri(sub, centro, c[i], c[(i + 1) % maxEscudos], normal); }
            }
        }

        // Toro (donut) en el plano XY.
        static void Toro(Constructor k, float cy, float R, float r, int sub)
        {
            // A 24 by 10 grid: i walks the large circle in the XY plane and j walks the tube's
            // cross section.
            int[,] idx = new int[24, 10];
            for (int i = 0; i < 24; i++)
            {
                for (int j = 0; j < 10; j++)
                {
                    float a = 2f * Mathf.PI * i / 24f, b = 2f * Mathf.PI * j / 10f;
                    // dist is the distance from the ring's centre, so every point lies on a tube
                    // of radius r around a circle of radius R centred at (0, cy). For the end
                    // loop, cy + R = -0.392 + 0.022 = -0.370, which is the bottom of the end cap.
                    float dist = R + r * Mathf.Cos(b);
                    idx[i, j] = k.Punto(new Vector3(dist * Mathf.Cos(a), cy + dist * Mathf.Sin(a), r * Mathf.Sin(b)), Vector2.zero);
                }
            }
            for (int i = 0; i < 24; i++)
            {
                for (int j = 0; j < 10; j++)
                {
                    int i1 = (i + 1) % 24, j1 = (j + 1) % 10;
                    float a = 2f * Mathf.PI * (i + 0.5f) / 24f, b = 2f * Mathf.PI * (j + 0.5f) / 10f;
                    // The normal is the direction from the tube's centre line, taken at the middle
                    // of the grid cell.
                    Vector3 normal = new Vector3(Mathf.Cos(b) * Mathf.Cos(a), Mathf.Cos(b) * Mathf.Sin(a), Mathf.Sin(b));
                    k.Tri(sub, idx[i, j], idx[i1, j], idx[i1, j1], normal);
                    k.Tri(sub, idx[i, j], idx[i1, j1], idx[i, j1], normal);
                }
            }
        }

        // Crea un adorno de la tienda a partir de su malla, con sus opciones de configuración.
        void CrearObjeto(string sec, string nombreObjeto, int indice, Mesh malla, string[] nombresColor,
            Color[] coloresSerie, int precioSerie, float pesoSerie, Vector3 sitioSerie, Vector3 giroSerie, Vector3 colgarPosSerie, Vector3 colgarGiroSerie,
            string clavarSerie = "floor", string islaSerie = null)
        {
            // A disabled item reads no further settings and registers nothing.
            if (!In(sec, "Activo", true, "Sell this item in the tavern. Needs a game restart").Value) { return; }

            // nombresColor and coloresSerie are read in parallel, one material per name, so
            // coloresSerie needs at least as many entries.
            Material[] mats = new Material[nombresColor.Length];
            for (int i = 0; i < nombresColor.Length; i++)
            {
                mats[i] = HacerMaterial(In(sec, nombresColor[i], coloresSerie[i], "Needs a game restart").Value);
            }

            Adorno a = new Adorno();
            a.nombre = sec; a.nombreObjeto = nombreObjeto; a.indice = indice;
            a.precio = In(sec, "Precio", precioSerie, "Price in the shop. Needs a game restart");
            a.peso = In(sec, "Peso", pesoSerie, "Weight in kg. Updates at once");
            a.clavar = In(sec, "Clavar con martillo", clavarSerie,
                new ConfigDescription("wall / floor / no: how the game hammer fixes it. Needs a game restart",
                new AcceptableValueList<string>("wall", "floor", "no")));
            // The island setting exists only when the caller passes one; otherwise a.isla is left
            // unset.
            if (islaSerie != null)
            {
                a.isla = In(sec, "Tienda isla", islaSerie, "Island where it is sold");
            }
            a.colgarPos = In(sec, "Colgar posicion", colgarPosSerie,
                "Position relative to the hook (HooksHangMore). Updates at once if already hanging");
            a.colgarGiro = In(sec, "Colgar giro", colgarGiroSerie,
                "Rotation relative to the hook, in degrees. Updates at once if already hanging");
            a.tiendaPos = In(sec, "Tienda sitio", sitioSerie,
                "Where it is sold in the tavern (relative to the island)");
            a.tiendaGiro = In(sec, "Tienda giro", giroSerie,
                "Rotation in the shop, in degrees");

            GameObject prefab = new GameObject(nombreObjeto);
            prefab.transform.SetParent(almacen.transform, false);
            prefab.AddComponent<MeshFilter>().sharedMesh = malla;
            prefab.AddComponent<MeshRenderer>().sharedMaterials = mats;
            // The collider takes its size from the given mesh's bounds, so those must already be
            // up to date.
            BoxCollider col = prefab.AddComponent<BoxCollider>();
            col.center = malla.bounds.center;
            col.size = malla.bounds.size;
            a.prefab = prefab;
            adornos.Add(a);

            Logger.LogInfo(sec.ToUpperInvariant() + ": listo (posicion " + indice + "), mide " + malla.bounds.size.ToString("F2") + " m");
        }

        // Número aleatorio con distribución normal estándar (Box-Muller).
        static float Normal()
        {
            // 1 - NextDouble lies in (0, 1], so the logarithm never receives zero.
            double u1 = 1.0 - azar.NextDouble();
            double u2 = azar.NextDouble();
            // Box-Muller: it turns two uniform values into one standard normal sample.
            return (float)(Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Cos(2.0 * Math.PI * u2));
        }

        // Aleatorio uniforme en [a, b].
        static float Uni(float a, float b)
        {
            // Scales one uniform sample from azar onto the interval starting at a with width b -
            // a.
            return a + (float)azar.NextDouble() * (b - a);
        }

        // Ruido aleatorio en las tres direcciones, de escala s.
        static Vector3 RuidoV(float s)
        {
            // Each axis gets its own standard normal sample, then the whole vector is scaled by s.
            return new Vector3(Normal(), Normal(), Normal()) * s;
        }

        // Promedio de una lista de puntos.
        static Vector3 Media(List<Vector3> l)
        {
            // Sums the points and divides by the count; the list must not be empty.
            Vector3 s = Vector3.zero;
            foreach (Vector3 v in l) { s += v; }
            return s / l.Count;
        }

        // Une secciones sucesivas en un tubo, con tapas opcionales en los extremos.
        static void Loft(Constructor k, List<List<Vector3>> secs, int sub, bool cerrarIni, bool cerrarFin)
        {
            // Every section must have as many points as the first, since points with the same
            // index are joined between neighbouring sections.
            int lados = secs[0].Count;
            int[][] idx = new int[secs.Count][];
            for (int s = 0; s < secs.Count; s++)
            {
                idx[s] = new int[lados];
                for (int i = 0; i < lados; i++)
                {
                    idx[s][i] = k.Punto(secs[s][i], Vector2.zero);
                }
            }
            for (int s = 0; s < secs.Count - 1; s++)
            {
                // The normal hint for each quad points from the middle of the two section centres
                // out to that quad.
                Vector3 dentro = (Media(secs[s]) + Media(secs[s + 1])) / 2f;
                for (int i = 0; i < lados; i++)
                {
                    int j = (i + 1) % lados;
                    Vector3 fuera = (secs[s][i] + secs[s + 1][j]) / 2f - dentro;
                    k.Tri(sub, idx[s][i], idx[s + 1][i], idx[s + 1][j], fuera);
                    k.Tri(sub, idx[s][i], idx[s + 1][j], idx[s][j], fuera);
                }
            }
            for (int q = 0; q < 2; q++)
            {
                if ((q == 0 && !cerrarIni) || (q == 1 && !cerrarFin)) { continue; }
                int tapa = q == 0 ? 0 : secs.Count - 1;
                // A cap faces along the line from the first section's centre to the last one's,
                // reversed for the starting cap.
                Vector3 afuera = (Media(secs[secs.Count - 1]) - Media(secs[0])) * (q == 0 ? -1f : 1f);
                // Each cap is a fan of triangles around a new vertex at its section's centroid.
                int centro = k.Punto(Media(secs[tapa]), Vector2.zero);
                for (int i = 0; i < lados; i++) { k.Tri(sub, centro, idx[tapa][i], idx[tapa][(i + 1) % lados], afuera); }
            }
        }

        // Anillo horizontal de la maceta a altura y: ovalado, o rectangular con esquinas redondeadas.
        static List<Vector3> AnilloMaceta(float l, float w, float y, bool ovalada)
        {
            List<Vector3> p = new List<Vector3>();
            // Both shapes keep the same point count for any size (24 or 16), so rings built with
            // the same flag can be lofted together.
            if (ovalada)
            {
                for (int i = 0; i < 24; i++)
                {
                    float a = 2f * Mathf.PI * i / 24f;
                    p.Add(new Vector3(l / 2f * Mathf.Cos(a), y, w / 2f * Mathf.Sin(a)));
                }
                return p;
            }
            float e = 0.012f;   // radio de las esquinas: 4 puntos cada 30 grados en cada una
            float[,] c = { { l / 2f - e, w / 2f - e, 0f }, { -l / 2f + e, w / 2f - e, 90f },
                { -l / 2f + e, -w / 2f + e, 180f }, { l / 2f - e, -w / 2f + e, 270f } };
            // Four corner arcs, each starting at 0°, 90°, 180° or 270° and adding 0°, 30°, 60° and
            // 90°, giving 16 points that run counterclockwise from the +x, +z corner.
            for (int q = 0; q < 4; q++)
            {
                for (int i = 0; i < 4; i++)
                {
                    float a = (c[q, 2] + i * 30f) * Mathf.Deg2Rad;
                    p.Add(new Vector3(c[q, 0] + e * Mathf.Cos(a), y, c[q, 1] + e * Mathf.Sin(a)));
                }
            }
            return p;
        }

        // Maceta: pared que se ensancha hacia arriba con su fondo, borde exterior,
        // tierra a ras y, en las rectangulares, cuatro patas.
        static void Maceta(Constructor k, float L, float W, float H, int subM, int subT, bool ovalada)
        {
            // The wall runs from a 86% ring at y = 0.012 up to the full-size ring at height H; the
            // bottom of that loft is capped to form the floor.
            List<Vector3> inf = AnilloMaceta(L * 0.86f, W * 0.86f, 0.012f, ovalada);
            List<Vector3> pie = AnilloMaceta(L, W, H, ovalada);
            List<Vector3> bord = AnilloMaceta(L * 1.04f, W * 1.04f, H, ovalada);
            List<Vector3> bordI = AnilloMaceta(L * 1.04f, W * 1.04f, H - 0.012f, ovalada);
            List<Vector3> sup = AnilloMaceta(L * 0.92f, W * 0.92f, H, ovalada);
            Loft(k, new List<List<Vector3>> { inf, pie }, subM, true, false);
            // The rim is a short band 0.012 high at 104% size, capped only at its lower ring.
            Loft(k, new List<List<Vector3>> { bordI, bord }, subM, true, false);
            int[] ib = new int[bord.Count], isup = new int[sup.Count];
            for (int i = 0; i < ib.Length; i++)
            {
                ib[i] = k.Punto(bord[i], Vector2.zero);
                isup[i] = k.Punto(sup[i], Vector2.zero);
            }
            // An upward-facing flat band joins the outer rim ring to the 92% ring at the same
            // height.
            for (int i = 0; i < ib.Length; i++)   // casquete horizontal del borde
            {
                int j = (i + 1) % ib.Length;
                k.Tri(subM, ib[i], isup[i], isup[j], Vector3.up);
                k.Tri(subM, ib[i], isup[j], ib[j], Vector3.up);
            }
            // The soil is a flat disc in submesh subT, 0.008 below the rim, at 92% size.
            List<Vector3> sint = AnilloMaceta(L * 0.92f, W * 0.92f, H - 0.008f, ovalada);
            int centro = k.Punto(Media(sint), Vector2.zero);
            int[] iVuelta = new int[sint.Count];
            for (int i = 0; i < iVuelta.Length; i++) { iVuelta[i] = k.Punto(sint[i], Vector2.zero); }
            for (int i = 0; i < iVuelta.Length; i++) { k.Tri(subT, centro, iVuelta[i], iVuelta[(i + 1) % iVuelta.Length], Vector3.up); }
            // Only rectangular pots get the four small boxes at the corners, placed at ±34% of the
            // length and ±32% of the width near the ground.
            if (!ovalada)
            {
                for (int sx = -1; sx <= 1; sx += 2)
                {
                    for (int sz = -1; sz <= 1; sz += 2)
                    {
                        Caja(k, new Vector3(sx * L * 0.34f, 0.006f, sz * W * 0.32f), new Vector3(0.03f, 0.012f, 0.02f), subM);
                    }
                }
            }
        }

        // Rama: tubo por una curva suave (Catmull-Rom) que pasa por los puntos dados,
        // torcido y estrechándose hacia la punta. Devuelve los puntos de la curva.
        static List<Vector3> RamaB(Constructor k, Vector3[] pts, float r0, float r1, int sub, int lados = 6)
        {
            // The first and last points are repeated so that the Catmull-Rom curve starts and ends
            // exactly on them.
            List<Vector3> ext = new List<Vector3> { pts[0] };
            ext.AddRange(pts);
            ext.Add(pts[pts.Length - 1]);
            List<Vector3> curva = new List<Vector3>();
            // Five samples per segment. Example: 3 points give 2 segments, so 10 samples plus the
            // final point make 11 sections. The formula needs at least two points.
            for (int i = 1; i < ext.Count - 2; i++)
            {
                for (int s = 0; s < 5; s++)
                {
                    float t = s / 5f;
                    Vector3 p0 = ext[i - 1], p1 = ext[i], p2 = ext[i + 1], p3 = ext[i + 2];
                    curva.Add(0.5f * (2f * p1 + (-p0 + p2) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t * t
                        + (-p0 + 3f * p1 - 3f * p2 + p3) * t * t * t));
                }
            }
            // The end point is added on its own, since the sampling loop stops just before t = 1
            // of the last segment.
            curva.Add(pts[pts.Length - 1]);

            List<List<Vector3>> secs = new List<List<Vector3>>();
            for (int i = 0; i < curva.Count; i++)
            {
                // The tangent is the difference between the neighbouring samples, falling back to
                // up when two samples coincide.
                Vector3 t = (curva[Mathf.Min(i + 1, curva.Count - 1)] - curva[Mathf.Max(i - 1, 0)]);
                if (t.sqrMagnitude < 1e-10f) { t = Vector3.up; }
                t.Normalize();
                // The helper axis avoids being almost parallel to the tangent, so the cross
                // products give a usable frame.
                Vector3 aux = Mathf.Abs(t.z) < 0.9f ? Vector3.forward : Vector3.right;
                Vector3 u = Vector3.Cross(t, aux).normalized;
                Vector3 v = Vector3.Cross(t, u);
                float u1 = (float)i / (curva.Count - 1);
                // The radius moves from r0 at the base to r1 at the tip, and the 0.8 power makes
                // it shrink a little faster near the base.
                float rad = Mathf.Lerp(r0, r1, Mathf.Pow(u1, 0.8f));
                List<Vector3> aro = new List<Vector3>();
                for (int o = 0; o < lados; o++)
                {
                    // Each section turns 0.3 rad further than the one before, which twists the
                    // branch, and each point's radius is jittered by about 6%.
                    float ang = 2f * Mathf.PI * o / lados + 0.3f * i;
                    aro.Add(curva[i] + rad * (Mathf.Cos(ang) * u + Mathf.Sin(ang) * v) * (1f + Normal() * 0.06f));
                }
                secs.Add(aro);
            }
            // Only the tip is capped; the open base is left for whatever the branch grows from.
            Loft(k, secs, sub, false, true);
            return curva;
        }

        // Nube: un racimo de elipsoides irregulares alrededor de c.
        static void Nube(Constructor k, Vector3 c, Vector3 r, int sub, int n, float plana = 1f)
        {
            for (int i = 0; i < n; i++)
            {
                // Offsets are normal samples scaled by the radii, with the vertical spread reduced
                // by 0.25 and by plana.
                Vector3 o = Vector3.Scale(new Vector3(Normal(), Normal(), Normal()),
                    Vector3.Scale(r, new Vector3(0.45f, 0.25f * plana, 0.45f)));
                // Each blob's size is 55% to 85% of r on every axis.
                Vector3 e = r * (0.55f + 0.3f * (float)azar.NextDouble());
                int a = k.v.Count;
                Elipsoide(k, c + o, Vector3.Scale(e, new Vector3(1f, plana, 1f)), sub, 7, 4);
                // Only the vertices this blob added (from index a onward) are jittered, so earlier
                // geometry is left alone.
                for (int j = a; j < k.v.Count; j++) { k.v[j] += RuidoV(0.004f); }   // desordena un poco los vértices
            }
        }

        // Flores: pequeños elipsoides repartidos dentro de un volumen, rosas o claras.
        static void Flores(Constructor k, Vector3 c, Vector3 r, int subRosa, int subClaro, int n)
        {
            for (int i = 0; i < n; i++)
            {
                Vector3 p = new Vector3(Normal(), Normal(), Normal());
                if (p.sqrMagnitude < 1e-6f) { p = Vector3.up; }
                // A normalised Gaussian vector gives a random direction, and the square root of a
                // uniform value gives a length from 0 to 1, so the point falls inside the
                // ellipsoid with radii r.
                p = p.normalized * Mathf.Sqrt((float)azar.NextDouble());
                Vector3 pos = c + Vector3.Scale(p, r);
                // Flower size follows the smallest radius, times 0.35 to 0.55.
                float tam = Mathf.Min(r.x, Mathf.Min(r.y, r.z)) * Uni(0.35f, 0.55f);
                // Flowers near the top (p.y above 0.6) are always light; the others are light with
                // a 25% chance and pink otherwise.
                int sub = azar.NextDouble() < 0.25 || p.y > 0.6f ? subClaro : subRosa;
                int a = k.v.Count;
                Elipsoide(k, pos, new Vector3(tam, tam * 0.85f, tam), sub, 8, 5);
                for (int j = a; j < k.v.Count; j++) { k.v[j] += RuidoV(0.0012f); }
            }
        }

        // Copia la malla con vértices propios para cada triángulo (sombreado facetado).
        static Constructor Facetar(Constructor k)
        {
            // Each triangle's three corners are added as new points, copying positions only with
            // zero UVs, and the submesh each triangle came from is kept.
            Constructor r = new Constructor();
            for (int s = 0; s < k.sub.Length; s++)
            {
                for (int i = 0; i < k.sub[s].Count; i += 3)
                {
                    int a = r.Punto(k.v[k.sub[s][i]], Vector2.zero);
                    int b = r.Punto(k.v[k.sub[s][i + 1]], Vector2.zero);
                    int c = r.Punto(k.v[k.sub[s][i + 2]], Vector2.zero);
                    r.sub[s].Add(a); r.sub[s].Add(b); r.sub[s].Add(c);
                }
            }
            return r;
        }
    }
}
