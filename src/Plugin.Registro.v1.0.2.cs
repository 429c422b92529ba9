/*
 * Builds a helmet mesh and a sword mesh entirely in code, and registers the mod's items in the
 * game's prefab directory. The mesh builders share one Constructor: helpers such as Tubo,
 * Elipsoide and ToroTumbado add points with Punto and triangles with Tri into numbered submeshes,
 * and Terminar, called last, turns what was collected into a Unity Mesh. Registration runs in the
 * Registrar coroutine. It waits for PrefabsDirectory.instance, inserts the items into enlarged
 * copies of the directory arrays if the Mjolnir slot shows they are missing, picks the game hook
 * to sell, sets registrado and starts the island shop coroutines. RegistrarAntiguos also copies
 * some items into older slots so saves that use those slots still load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;

namespace AdornosMod
{
    // Adornos para el barco: mallas hechas en código y su registro en la lista de objetos del juego.
    public partial class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Turns the Constructor's collected lists into a Mesh with subs submeshes, so subs must
        /// match the highest submesh number the builder used plus one.
        /// </summary>
        static Mesh Terminar(Constructor k, string nombre, int subs)
        {
            Mesh m = new Mesh(); m.name = nombre;
            // Unity's default 16-bit index buffer cannot address more than 65535 vertices, so
            // larger meshes switch to 32-bit indices before the vertices are set.
            if (k.v.Count > 65000) m.indexFormat = IndexFormat.UInt32;
            m.SetVertices(k.v); m.SetUVs(0, k.uv); m.subMeshCount = subs;
            for (int i = 0; i < subs; i++) m.SetTriangles(k.sub[i], i);
            m.RecalculateNormals(); m.RecalculateBounds();
            // Alguna normal queda como NaN o casi nula cuando una cara sale con área casi 0:
            // se cambia por la dirección desde el centro de la malla.
            Vector3[] n = m.normals;
            // Fallback directions are measured from the bounds centre, which RecalculateBounds has
            // just updated, so the order of the calls above matters.
            Vector3 c = m.bounds.center;
            bool arreglar = false;
            // A squared length under 0.25 means a length under 0.5. Unit normals never hit that,
            // so only the degenerate ones are replaced; a vertex sitting exactly on the centre
            // gets Vector3.up.
            for (int i = 0; i < n.Length; i++)
                if (float.IsNaN(n[i].x) || float.IsNaN(n[i].y) || float.IsNaN(n[i].z) || n[i].sqrMagnitude < 0.25f) { Vector3 q = k.v[i] - c; n[i] = q.sqrMagnitude > 0f ? q.normalized : Vector3.up; arreglar = true; }
            // The normals array is written back only when something was replaced.
            if (arreglar) m.normals = n;
            return m;
        }

        /// <summary>
        /// Stitches consecutive rings into a closed tube of quads, each split into two triangles.
        /// Every ring must have as many points as the first, and there must be at least one ring.
        /// With caps, a centre point is added and fanned to the end ring.
        /// </summary>
        static void Tubo(Constructor k, List<Vector3[]> anillos, int sub, bool tapaIni, bool tapaFin)
        {
            int seg = anillos[0].Length;
            int[][] id = new int[anillos.Count][];
            for (int i = 0; i < anillos.Count; i++)
            {
                id[i] = new int[seg];
                // Each ring point becomes its own vertex with zero UV, so neighbouring sections
                // share no vertices with the caps or with other parts.
                for (int j = 0; j < seg; j++) id[i][j] = k.Punto(anillos[i][j], Vector2.zero);
            }
            for (int i = 0; i < anillos.Count - 1; i++)
            {
                // The vector handed to Tri for each quad runs from the midpoint of the two ring
                // centres to the quad's diagonal midpoint, so it points outward from the tube
                // axis.
                Vector3 centroA = (Centro(anillos[i]) + Centro(anillos[i + 1])) / 2f;
                for (int j = 0; j < seg; j++)
                {
                    // The modulo closes the ring: with 32 points, j = 31 pairs with point 0.
                    int j2 = (j + 1) % seg;
                    Vector3 media = (anillos[i][j] + anillos[i + 1][j2]) / 2f - centroA;
                    k.Tri(sub, id[i][j], id[i + 1][j], id[i + 1][j2], media);
                    k.Tri(sub, id[i][j], id[i + 1][j2], id[i][j2], media);
                }
            }
            // The caps use the axis from the first ring's centre to the last one's. The start cap
            // gets -dir and the end cap gets dir, so both point away from the tube.
            Vector3 dir = Centro(anillos[anillos.Count - 1]) - Centro(anillos[0]);
            for (int e = 0; e < 2; e++)
            {
                if (e == 0 && !tapaIni) continue;
                if (e == 1 && !tapaFin) continue;
                int a = e == 0 ? 0 : anillos.Count - 1;
                int c = k.Punto(Centro(anillos[a]), Vector2.zero);
                for (int j = 0; j < seg; j++) k.Tri(sub, c, id[a][j], id[a][(j + 1) % seg], e == 0 ? -dir : dir);
            }
        }

        /// <summary>
        /// Plain average of the ring points. An empty array divides by zero.
        /// </summary>
        static Vector3 Centro(Vector3[] p)
        {
            Vector3 s = Vector3.zero; foreach (Vector3 q in p) s += q; return s / p.Length;
        }

        /// <summary>
        /// Four corners of an axis-aligned rectangle at height y, in the order x0z0, x1z0, x1z1,
        /// x0z1, so it can serve as a Tubo ring.
        /// </summary>
        static Vector3[] Rect(float x0, float x1, float y, float z0, float z1)
        {
            return new[] { new Vector3(x0, y, z0), new Vector3(x1, y, z0), new Vector3(x1, y, z1), new Vector3(x0, y, z1) };
        }

        /// <summary>
        /// Latitude-longitude ellipsoid with lat + 1 rows of seg points. Rows 0 and lat sit at the
        /// poles (sin 0 = 0), so each pole holds seg coincident points. The triangles that touch
        /// them have zero area, which is one case Terminar's normal fix handles.
        /// </summary>
        static void Elipsoide(Constructor k, Vector3 c, Vector3 r, int sub, int seg, int lat)
        {
            int[,] id = new int[lat + 1, seg];
            for (int i = 0; i <= lat; i++)
                for (int j = 0; j < seg; j++)
                {
                    float th = Mathf.PI * i / lat, ph = 2f * Mathf.PI * j / seg;
                    id[i, j] = k.Punto(c + new Vector3(r.x * Mathf.Sin(th) * Mathf.Cos(ph), r.y * Mathf.Cos(th), r.z * Mathf.Sin(th) * Mathf.Sin(ph)), Vector2.zero);
                }
            for (int i = 0; i < lat; i++)
                for (int j = 0; j < seg; j++)
                {
                    int j2 = (j + 1) % seg;
                    // The offset from the centre c to the quad's diagonal midpoint is the outward
                    // vector given to Tri.
                    Vector3 media = (k.v[id[i, j]] + k.v[id[i + 1, j2]]) / 2f - c;
                    k.Tri(sub, id[i, j], id[i + 1, j], id[i + 1, j2], media);
                    k.Tri(sub, id[i, j], id[i + 1, j2], id[i, j2], media);
                }
        }

        // Un toro tumbado (anillo en el plano XZ) alrededor de c.
        static void ToroTumbado(Constructor k, Vector3 c, float R, float r, int sub, int seg, int sg)
        {
            // seg steps go around the ring and sg steps around the tube cross-section; both wrap
            // with modulo, so the surface has no seams or caps.
            int[,] id = new int[seg, sg];
            for (int i = 0; i < seg; i++)
                for (int j = 0; j < sg; j++)
                {
                    float u = 2f * Mathf.PI * i / seg, v = 2f * Mathf.PI * j / sg;
                    // d is the distance from the vertical axis. It runs from R + r on the outer
                    // edge to R - r on the inner edge.
                    float d = R + r * Mathf.Cos(v);
                    id[i, j] = k.Punto(c + new Vector3(d * Mathf.Cos(u), r * Mathf.Sin(v), d * Mathf.Sin(u)), Vector2.zero);
                }
            for (int i = 0; i < seg; i++)
                for (int j = 0; j < sg; j++)
                {
                    int i2 = (i + 1) % seg, j2 = (j + 1) % sg;
                    float mu = 2f * Mathf.PI * (i + 0.5f) / seg;
                    // cen is the point on the core circle halfway between angles i and i + 1, so
                    // media points from the tube's own axis out to the quad.
                    Vector3 cen = c + R * new Vector3(Mathf.Cos(mu), 0f, Mathf.Sin(mu));
                    Vector3 media = (k.v[id[i, j]] + k.v[id[i2, j2]]) / 2f - cen;
                    k.Tri(sub, id[i, j], id[i2, j], id[i2, j2], media);
                    k.Tri(sub, id[i, j], id[i2, j2], id[i, j2], media);
                }
        }

        // ===== Geometría del casco =====
        static Mesh HacerMallaCasco()
        {
            // One Constructor collects every part of the helmet, so all later vertex indices refer
            // to the same lists.
            Constructor k = new Constructor();
            // Sub 0: cara interior del casco.
            // Sub 1: metal exterior del casco y el protector.
            // Sub 2: cintas y remaches.

            // Cúpula: 13 anillos ovalados que se cierran hacia la coronilla.
            List<Vector3[]> anillos = new List<Vector3[]>();
            // x runs from 0 at the rim (y = 0) to 1 at the crown (y = 0.13). The radius follows
            // sqrt(1 - x^2.2), shrinking an extra 8% toward the top. The last ring is forced to
            // 0.004 so the crown cap has a tiny but non-zero ring.
            for (int i = 0; i <= 12; i++)
            {
                float x = i / 12f, fi = 0.13f * x;
                float s = i == 12 ? 0.004f : YRX * Mathf.Sqrt(Mathf.Max(0f, 1f - Mathf.Pow(x, 2.2f))) * (1f - 0.08f * x);
                // Sección: óvalo un 12 % más ancho en el eje z.
                Vector3[] a = new Vector3[32];
                for (int j = 0; j < 32; j++)
                {
                    float th = 2f * Mathf.PI * j / 32f;
                    a[j] = new Vector3(s * Mathf.Cos(th), fi, s * Mathf.Sin(th) * 1.12f);
                }
                anillos.Add(a);
            }
            // The rim is left open and only the crown is capped, into submesh 1.
            Tubo(k, anillos, 1, false, true);
            // Capa interior, algo más pequeña, con las caras hacia dentro.
            int[][] sin = new int[anillos.Count][];
            for (int i = 0; i < anillos.Count; i++)
            {
                sin[i] = new int[32];
                // The inner shell reuses the outer rings, scaled 0.94 sideways and 0.95 in height,
                // as new vertices. It has no crown cap.
                for (int j = 0; j < 32; j++) { Vector3 v = anillos[i][j]; sin[i][j] = k.Punto(new Vector3(v.x * 0.94f, v.y * 0.95f, v.z * 0.94f), Vector2.zero); }
            }
            for (int i = 0; i < anillos.Count - 1; i++)
                for (int j = 0; j < 32; j++)
                {
                    int j2 = (j + 1) % 32;
                    // The vector given to Tri here is the negated horizontal position of the outer
                    // ring point, so it points toward the helmet's axis instead of away from it.
                    Vector3 hacia = -new Vector3(anillos[i][j].x, 0f, anillos[i][j].z);
                    k.Tri(0, sin[i][j], sin[i + 1][j], sin[i + 1][j2], hacia);
                    k.Tri(0, sin[i][j], sin[i + 1][j2], sin[i][j2], hacia);
                }

            // Cinta ancha alrededor del borde, con un hueco delante y un remache cada cuatro tramos.
            float ax = YRX * 1.03f, az = YRX * 1.12f * 1.03f; // Semiejes del óvalo de la cinta.
            // 96 straight pieces approximate the band's oval, with each piece's ends at angles
            // i/96 and (i+1)/96 of a full turn.
            for (int i = 0; i < 96; i++)
            {
                float a1 = 2f * Mathf.PI * i / 96f, a2 = 2f * Mathf.PI * (i + 1) / 96f;
                float x1 = ax * Mathf.Cos(a1), z1 = az * Mathf.Sin(a1), x2 = ax * Mathf.Cos(a2), z2 = az * Mathf.Sin(a2);
                // Pieces on the front half (both z > 0) with an end within 0.068 of x = 0 are
                // skipped. That matches the 0.068 half-width of the protector band in EnProtector,
                // so the band leaves room for the face guard.
                if (z1 > 0f && z2 > 0f && (Mathf.Abs(x1) < 0.068f || Mathf.Abs(x2) < 0.068f))
                    continue;
                Vector3 fuera = new Vector3((x1 + x2) / 2f, 0f, (z1 + z2) / 2f);
                // Cinta alrededor del borde: cara exterior, de abajo y de arriba.
                Anilla(k, new Vector3(x1, -0.004f, z1), new Vector3(x2, -0.004f, z2), new Vector3(x2, 0.022f, z2), new Vector3(x1, 0.022f, z1), fuera, 2);
                // The bottom and top faces run inward to 95% of the radius, which gives the band
                // its depth.
                Anilla(k, new Vector3(x1, -0.004f, z1), new Vector3(x2, -0.004f, z2), new Vector3(x2 * 0.95f, -0.004f, z2 * 0.95f), new Vector3(x1 * 0.95f, -0.004f, z1 * 0.95f), Vector3.down, 2);
                Anilla(k, new Vector3(x1, 0.022f, z1), new Vector3(x2, 0.022f, z2), new Vector3(x2 * 0.95f, 0.022f, z2 * 0.95f), new Vector3(x1 * 0.95f, 0.022f, z1 * 0.95f), Vector3.up, 2);
                // i % 4 == 2 puts a rivet on every fourth piece, at most 24 around, minus those in
                // the front gap. Each rivet is nudged 0.001 outward along its horizontal
                // direction.
                if (i % 4 == 2)
                    Elipsoide(k, new Vector3(x1, 0.009f, z1) + new Vector3(x1, 0f, z1).normalized * 0.001f, new Vector3(0.0035f, 0.0035f, 0.0035f), 2, 8, 5);
            }

            // ===== Dos cintas cruzadas por encima de la cúpula, con remaches =====
            for (int lado = 0; lado < 2; lado++)
            {
                // Each strap is a Tubo of 25 four-point sections (a flat rectangle 0.022 wide and
                // 0.006 thick) following the dome from one rim side over the crown to the other.
                List<Vector3[]> aleta = new List<Vector3[]>();
                for (int i = 0; i <= 24; i++)
                {
                    float th = Mathf.PI * i / 24f;
                    float z = Mathf.Sin(th);
                    float Y = 0.13f * z;
                    // This reuses the dome's radius formula with z = sin(th) in place of x,
                    // widened 3% plus 0.002 so the strap sits on the surface. The sign flips past
                    // the crown, so th = 0 gives the +side rim and th = π the -side rim, both at Y
                    // = 0.
                    float X = (YRX * Mathf.Sqrt(Mathf.Max(0f, 1f - Mathf.Pow(z, 2.2f))) * (1f - 0.08f * z) * 1.03f + 0.002f) * (Mathf.Cos(th) >= 0f ? 1f : -1f);
                    // Side 0 runs front to back in the YZ plane, with the 1.12 oval stretch; side
                    // 1 runs left to right in the XY plane.
                    Vector3 p = lado == 0 ? new Vector3(0f, Y, X * 1.12f) : new Vector3(X, Y, 0f); // eje de la cinta
                    Vector3 tan = lado == 0 ? Vector3.right : Vector3.forward;                      // ancho de la cinta
                    Vector3 nrm = lado == 0 ? new Vector3(0f, Mathf.Sin(th), Mathf.Cos(th)) : new Vector3(Mathf.Cos(th), Mathf.Sin(th), 0f); // grosor hacia fuera
                    float m = 0.011f;                                      // medio ancho de la cinta
                    aleta.Add(new[] { p - tan * m, p - tan * m + nrm * 0.006f, p + tan * m + nrm * 0.006f, p + tan * m });
                }
                Tubo(k, aleta, 2, true, true);
                // Candidates are sections 2, 5, 8, 11, 14, 17 and 20. The crossing rule below
                // drops 11 and 14, leaving five rivets per strap.
                for (int i = 2; i <= 22; i += 3)
                {
                    if (i >= 10 && i <= 14)
                        continue; // Sin remaches en lo alto, donde se cruzan las cintas.
                    Vector3[] an = aleta[i];
                    // The rivet centre is the midpoint of the two outer corners, points 1 and 2 of
                    // the section, which lie 0.006 out from the dome.
                    Vector3 c = (an[1] + an[2]) / 2f;
                    Elipsoide(k, c, new Vector3(0.0032f, 0.0032f, 0.0032f), 2, 8, 5);
                }
            }

            // ===== Protector =====
            ProtectorCasco(k, YRX, 1);

            // The final 0.95 squeeze on x is applied after everything is built, so the shell,
            // band, straps and protector all narrow together.
            for (int i = 0; i < k.v.Count; i++) k.v[i] = new Vector3(k.v[i].x * 0.95f, k.v[i].y, k.v[i].z);
            return Terminar(k, "casco vikingo", 3);
        }

        // Placa con grosor delante y abajo del casco, trazada en una rejilla de celdas de 1.6 mm: cada celda dentro de la silueta
        // pone su cara de fuera, la de dentro y los bordes que no tocan otra celda.
        static void ProtectorCasco(Constructor k, float R, int sub)
        {
            // Rx and Rz exceed the band's semi-axes by 0.003, so the plate lies just outside the
            // band. e is the plate thickness.
            float Rx = R * 1.03f + 0.003f, Rz = R * 1.12f * 1.03f + 0.003f, e = 0.004f;
            // Depth d is subtracted from z, so d = e gives the inner face.
            Func<float, float, float, Vector3> pt = (x, y, d) => // Punto sobre el óvalo del casco, metido 0.12 por cada metro por debajo del borde
                new Vector3(x, y, Rz * Mathf.Sqrt(Mathf.Max(0f, 1f - x / Rx * (x / Rx))) - 0.12f * Mathf.Max(0f, -y) - d); // y d hacia dentro
            const float paso = 0.0016f;
            // The grid spans 0.14 wide by 0.113 tall, about 88 by 71 cells, starting at x = -0.07
            // and going down from y = 0.022.
            int u0 = Mathf.RoundToInt(0.14f / paso), v0 = Mathf.RoundToInt(0.113f / paso);
            bool[,] m = new bool[u0, v0];
            for (int i = 0; i < u0; i++)
                for (int j = 0; j < v0; j++)
                {
                    float x = -0.07f + (i + 0.5f) * paso, y = 0.022f - (j + 0.5f) * paso;
                    // The silhouette is sampled at each cell centre, and the thickness e is passed
                    // as EnProtector's vertical shift.
                    m[i, j] = EnProtector(x, y, e, 0.022f);
                }
            for (int i = 0; i < u0; i++)
                for (int j = 0; j < v0; j++)
                    if (m[i, j])
                    {
                        float x0 = -0.07f + i * paso, x1 = x0 + paso, y1 = 0.022f - j * paso, y0 = y1 - paso;
                        Vector3 hacia = new Vector3((x0 + x1) / 2f / Rx, 0f, 1f); // Normal aproximada hacia fuera.
                        Anilla(k, pt(x0, y1, 0f), pt(x1, y1, 0f), pt(x1, y0, 0f), pt(x0, y0, 0f), hacia, sub);
                        Anilla(k, pt(x0, y1, e), pt(x1, y1, e), pt(x1, y0, e), pt(x0, y0, e), -hacia, sub);
                        // A side wall is added only where the neighbouring cell is outside the
                        // silhouette or off the grid, so walls between two filled cells are never
                        // built.
                        if (i == 0 || !m[i - 1, j]) Anilla(k, pt(x0, y1, 0f), pt(x0, y0, 0f), pt(x0, y0, e), pt(x0, y1, e), Vector3.left, sub);
                        if (i == u0 - 1 || !m[i + 1, j]) Anilla(k, pt(x1, y1, 0f), pt(x1, y0, 0f), pt(x1, y0, e), pt(x1, y1, e), Vector3.right, sub);
                        if (j == 0 || !m[i, j - 1]) Anilla(k, pt(x0, y1, 0f), pt(x1, y1, 0f), pt(x1, y1, e), pt(x0, y1, e), Vector3.up, sub);
                        if (j == v0 - 1 || !m[i, j + 1]) Anilla(k, pt(x0, y0, 0f), pt(x1, y0, 0f), pt(x1, y0, e), pt(x0, y0, e), Vector3.down, sub);
                    }
        }

        // Silueta del protector: banda de arriba, un hueco ovalado a cada lado dentro de un óvalo mayor y una tira central hacia abajo.
        static bool EnProtector(float x, float y, float dy, float arriba)
        {
            // The silhouette is symmetric, so only |x| is tested.
            float u = Mathf.Abs(x);
            // The top band is tested before the shift by dy, between -0.006 and the top edge.
            if (y > -0.006f && y < arriba && u < 0.068f)
                return true;
            // Every test below uses y lowered by dy. With dy = 0.004 from ProtectorCasco, a cell
            // at y = -0.026 is tested as -0.030.
            y -= dy;
            if (y > 0.001f)
                return false;
            if (y > -0.009f && u < 0.068f)
                return true;
            // The eye hole is centred at u = 0.034, shifted y = -0.03, with semi-axes 0.026 by
            // 0.02, an exponent of 1.6 on the horizontal term, and d2 sheared by 0.18·d1. For
            // example, u = 0.034 and y = -0.03 give r = 0, so the hole's centre is left empty.
            float d1 = (u - 0.034f) / 0.026f, d2 = (y + 0.03f) / 0.02f - 0.18f * ((u - 0.034f) / 0.026f);
            float r = Mathf.Pow(Mathf.Abs(d1), 1.6f) + d2 * d2;
            if (r < 1f)
                return false;                                  // El hueco de cada lado.
            // A larger oval with the same shape (0.04 by 0.035, centred 0.002 lower) forms the
            // solid frame around the hole.
            float e1 = (u - 0.034f) / 0.04f, e2 = (y + 0.032f) / 0.035f - 0.18f * ((u - 0.034f) / 0.04f);
            float rd = Mathf.Pow(Mathf.Abs(e1), 1.6f) + e2 * e2;
            if (rd < 1f)
                return true;                                   // El óvalo que rodea el hueco.
            // The nose strip's half-width is 0.013 at shifted y = -0.03 and shrinks with depth. At
            // y = -0.06 the factor is 0.5, giving 0.0095. The strip stops at -0.078.
            float hueco = 0.013f - 0.007f * Mathf.Min(1f, (-y - 0.03f) / 0.06f); // Tira central que se estrecha hacia abajo.
            return u < hueco && y > -0.078f;
        }

        // ===== Espada vikinga =====
        // Hoja de doce lados que se estrecha hacia la punta, guarda, empuñadura con seis anillas y pomo de tres lóbulos.
        static Mesh HacerMallaEspada()
        {
            // Submeshes 0, 1 and 2 receive the blade, the grip with its rings, and the guard with
            // the pommel.
            Constructor k = new Constructor();
            // Sub 0: la hoja.
            // Sub 1: la empuñadura y sus anillas.
            // Sub 2: la guarda y el pomo.

            // ===== Hoja: 21 secciones desde la guarda hacia abajo, acabando en punta =====
            List<Vector3[]> perfil = new List<Vector3[]>();
            for (int i = 0; i <= 20; i++)
            {
                // The blade hangs down from y = 0 (the guard's base) to y = -0.76.
                float f = i / 20f, y = -0.76f * f;
                // The half-width h falls linearly from 0.028 to 0.02184 at f = 0.88, which equals
                // 0.028 × 0.78, so the two branches meet. It then drops to 0.0005 at f = 1,
                // keeping a tiny non-zero width at the tip.
                float h = f < 0.88f ? 0.028f * (1f - 0.25f * f) : 0.021840f * (1f - (f - 0.88f) / 0.12f) + 0.0005f;
                float e = 0.0035f * (1f - YH * f);
                // hm, the half-width of the central groove, is 0.35h up to f = 0.8 and then fades
                // to 0 by f = 0.88. The last few sections therefore collapse their inner points
                // onto x = 0.
                float hm = f < 0.8f ? h * 0.35f : h * 0.35f * Mathf.Max(0f, (0.88f - f) / 0.08f);
                // The groove depth dm scales with how much of hm remains. Because h never drops
                // below 0.0005, the division is always defined.
                float dm = h > 0f ? e * 0.55f * (hm / (h * 0.35f)) : 0f;
                // Twelve points per section: the two edges at ±h, then on each face shoulders at
                // ±1.3hm, groove sides at ±hm, and a centre point sunk by dm.
                perfil.Add(new[] { new Vector3(h, y, 0f), new Vector3(hm * 1.3f, y, e), new Vector3(hm, y, e), new Vector3(0f, y, e - dm), new Vector3(-hm, y, e), new Vector3(-hm * 1.3f, y, e),
                    new Vector3(-h, y, 0f), new Vector3(-hm * 1.3f, y, -e), new Vector3(-hm, y, -e), new Vector3(0f, y, -e + dm), new Vector3(hm, y, -e), new Vector3(hm * 1.3f, y, -e) });
            }
            Tubo(k, perfil, 0, true, true);

            // Guarda: un bloque bajo.
            Tubo(k, new List<Vector3[]>
            {
                Rect(-0.06f, 0.06f, 0f, -0.012f, 0.012f),
                Rect(-0.057f, 0.057f, 0.016f, -0.0108f, 0.0108f)
            }, 2, true, true);

            // Empuñadura: óvalo algo más grueso en el centro.
            List<Vector3[]> cruz = new List<Vector3[]>();
            for (int i = 0; i <= 6; i++)
            {
                float t = i / 6f, y = 0.016f + 0.095f * t;
                float s = 0.013f + 0.003f * Mathf.Sin(Mathf.PI * t);
                Vector3[] a = new Vector3[14];
                for (int j = 0; j < 14; j++) { float th = 2f * Mathf.PI * j / 14f; a[j] = new Vector3(s * Mathf.Cos(th), y, s * 0.8f * Mathf.Sin(th)); }
                cruz.Add(a);
            }
            Tubo(k, cruz, 1, true, true);

            // Seis anillas alrededor de la empuñadura:
            for (int i = 0; i < 6; i++)
            {
                float y = 0.028f + i * 0.015f;
                // The ring radius uses the grip's swelling formula at the same height plus 1.2 mm.
                // The first ring sits at y = 0.028 and each next one 0.015 higher.
                float s = 0.0142f + 0.003f * Mathf.Sin(Mathf.PI * (y - 0.016f) / 0.095f);
                ToroTumbado(k, new Vector3(0f, y, 0f), s, 0.0018f, 1, 16, 5);
            }

            // ===== Pomo: una placa y tres lóbulos encima =====
            float ym = 0.111f;
            Tubo(k, new List<Vector3[]>
            {
                Rect(-0.035f, 0.035f, ym, -0.011f, 0.011f),
                Rect(-0.036f, 0.036f, ym + 0.012f, -0.011f, 0.011f)
            }, 2, true, true);
            // The middle lobe is scaled 1.15 and the outer two 0.9. A side lobe's centre is 0.0126
            // above the plate top while its vertical radius is 0.0153, so it sinks about 0.0027
            // into the plate.
            float[] mx = { -0.021f, 0f, 0.021f }, ms = { 0.9f, 1.15f, 0.9f };
            for (int i = 0; i < 3; i++)
                Elipsoide(k, new Vector3(mx[i], ym + 0.012f + 0.014f * ms[i], 0f), new Vector3(0.0135f * ms[i], 0.017f * ms[i], 0.0105f), 2, 12, 8);
            return Terminar(k, "espada vikinga", 3);
        }

        // ===== Registro de los objetos =====
        // Mete los adornos en la lista de prefabs del juego (ampliándola si hace falta), cada uno con su ShipItem y su
        // SaveablePrefab. Con rehacerItems se vuelve a llamar a PopulateShipItems.
        void InsertarEnDirectorio(PrefabsDirectory dir, bool rehacerItems)
        {
            try
            {
                // The new length is the largest of the current directory length, the ship-item
                // array length and 20470. The next loop raises it to fit the highest index of the
                // mod's own items.
                int longitud = Mathf.Max(dir.directory.Length, dir.shipItems != null ? dir.shipItems.Length : 0, 20470);
                foreach (Adorno a in adornos) if (!a.delJuego) longitud = Mathf.Max(longitud, a.indice + 1);
                GameObject[] nuevo = new GameObject[longitud];
                // The copies are filled first and assigned at the end. If an exception occurs
                // before that, the directory keeps its old arrays, though components already added
                // to prefabs stay.
                dir.directory.CopyTo(nuevo, 0);
                ShipItem[] nuevosItems = new ShipItem[longitud];
                if (dir.shipItems != null) dir.shipItems.CopyTo(nuevosItems, 0);
                foreach (Adorno a in adornos)
                {
                    if (a.delJuego || a.prefab == null) continue;
                    // A slot already holding a different object is left alone and only logged. A
                    // slot holding this same prefab, as on a repeat call, passes.
                    if (a.indice < dir.directory.Length && dir.directory[a.indice] != null && dir.directory[a.indice] != a.prefab)
                    { Logger.LogError("Sailor's Keepsakes: item slot " + a.indice + " is already used by another mod (" + dir.directory[a.indice].name + "); '" + a.nombreObjeto + "' is NOT registered. Please report this clash."); continue; }
                    ShipItem comp = a.prefab.GetComponent<ShipItem>();
                    if (comp == null)
                    {
                        // The order of the checks matters: "Soporte lampara" is tested before the
                        // general "Soporte" prefix, and every "Incensario…" name gets IncensoItem.
                        comp = a.nombre == "Mjolnir" ? (ShipItem)a.prefab.AddComponent<MjolnirItem>()
                             : a.nombre.StartsWith("Incensario") ? (ShipItem)a.prefab.AddComponent<IncensoItem>()
                             : a.nombre == "Espadero" ? (ShipItem)a.prefab.AddComponent<EspaderoItem>()
                             : a.nombre == "Soporte lampara" ? (ShipItem)a.prefab.AddComponent<SoporteLamparaItem>()
                             : a.nombre.StartsWith("Soporte") ? (ShipItem)a.prefab.AddComponent<SoporteItem>()
                             : a.prefab.AddComponent<AdornoItem>();
                        // Only censer variants other than the plain "Incensario" get their own
                        // smoke point, the hanging scale and, for "Incensario colgante", the
                        // hanging flag.
                        if (comp is IncensoItem ib && a.nombre != "Incensario")
                        {
                            ib.humoPropio = true;
                            ib.puntoHumo = HumoColgante(a.nombre == "Incensario de pared");
                            ib.tamHumo = EscalaColgante;
                            ib.colgante = a.nombre == "Incensario colgante";
                            ib.puntaGancho = new Vector3(0f, 0.392f, 0f) * EscalaColgante; // La punta del gancho, ya a escala.
                        }
                        comp.holdDistance = 1.5f; comp.furniturePlaceHeight = 0.15f;
                        // A configured weight is clamped to at least 0.1. Without one the mass is
                        // 3.
                        comp.mass = a.peso != null ? Mathf.Max(0.1f, a.peso.Value) : 3f;
                        comp.value = a.precio.Value; comp.name = a.nombreObjeto;
                        comp.category = TransactionCategory.Loot; comp.inventoryScale = 1f;
                        comp.floaterHeight = 1.6f;
                        comp.allowPlacingItems = comp is SoporteLamparaItem;
                        comp.big = a.clavar.Value == "floor";
                        // Swords and the four helmet names are never marked big, even if
                        // configured for the floor.
                        if (EspaderoItem.EsEspada(a.nombreObjeto)) { comp.big = false; comp.holdDistance = 1f; }
                        if (a.nombre == "Casco" || a.nombre == "Yelmo cruzado" || a.nombre == "Yelmo cruzado negro" || a.nombre == "Kabuto") comp.big = false;
                        comp.wallAttachment = a.clavar.Value == "wall";
                        // Setup runs only when the prefab had no ShipItem, so a repeat call reuses
                        // the existing component and does not add a second SaveablePrefab.
                        a.prefab.AddComponent<SaveablePrefab>().prefabIndex = a.indice;
                        if (!(comp is SoporteItem) && !(comp is EspaderoItem)) RegistrarColgado(a);
                    }
                    nuevo[a.indice] = a.prefab; nuevosItems[a.indice] = comp;
                }
                dir.directory = nuevo; dir.shipItems = nuevosItems;
                if (rehacerItems)
                    AccessTools.Method(typeof(PrefabsDirectory), "PopulateShipItems").Invoke(dir, null);
                Logger.LogInfo("ADORNOS: metidos en la lista de objetos del juego (" + (rehacerItems ? "tarde" : "a tiempo") + ")");
            }
            catch (Exception e) { Logger.LogError("ADORNOS: no pude meterlos en la lista del juego: " + e); }
        }

        // Ocupa también la posición antigua (indice - desplazamiento) de los adornos entre 23530 y 23550, si está libre,
        // para que carguen los objetos guardados con ella.
        public void RegistrarAntiguos()
        {
            try
            {
                // Unlike InsertarEnDirectorio, this writes into the existing arrays without
                // enlarging them, so old slots beyond the current length are skipped.
                PrefabsDirectory dir = PrefabsDirectory.instance;
                if (dir == null || dir.directory == null) return;
                int n = 0;
                foreach (Adorno a in adornos)
                    if (!a.delJuego && a.prefab != null && a.indice >= indiceBonsai && a.indice <= 23550)
                    {
                        int viejo = a.indice - desplazamiento;
                        if (viejo >= dir.directory.Length) continue;
                        // The old slot is taken only if it is empty or already holds this prefab.
                        if (dir.directory[viejo] != null && dir.directory[viejo] != a.prefab) continue;
                        dir.directory[viejo] = a.prefab;
                        if (dir.shipItems != null && viejo < dir.shipItems.Length) dir.shipItems[viejo] = a.prefab.GetComponent<ShipItem>();
                        n++;
                    }
                if (n > 0) Logger.LogInfo("Sailor's Keepsakes: old 1.0.0 item slots kept for " + n + " items (they move to their new slots when you save)");
            }
            catch (Exception e) { Logger.LogWarning("Sailor's Keepsakes: old slots: " + e.Message); }
        }

        /// <summary>
        /// Coroutine that polls once a second until the directory exists, then waits two more
        /// seconds before touching it.
        /// </summary>
        IEnumerator Registrar()
        {
            while (PrefabsDirectory.instance == null) yield return new WaitForSeconds(1f);
            yield return new WaitForSeconds(2f);
            PrefabsDirectory dir = PrefabsDirectory.instance;
            // Si el Mjolnir no está ya en la lista, se meten los adornos ahora y se rehacen los items.
            Adorno mjolnir = adornos.Find(x => x.nombre == "Mjolnir");
            // The Mjolnir's slot serves as the test for whether the items are already in. If the
            // list has no Mjolnir entry, no insertion happens here.
            if (mjolnir != null && (dir.directory.Length <= mjolnir.indice || dir.directory[mjolnir.indice] != mjolnir.prefab))
                InsertarEnDirectorio(dir, true);
            BuscarGancho(dir);
            // Se anota en el log la junta del gancho de lámpara del juego, para comparar.
            try
            {
                // Only the first "lamp hanger" match is logged, and the loop stops after it either
                // way.
                foreach (GameObject o in dir.directory)
                {
                    if (o == null || !o.name.ToLower().Contains("lamp hanger")) continue;
                    ConfigurableJoint cj = o.GetComponentInChildren<ConfigurableJoint>(true);
                    if (cj == null) { Logger.LogInfo("LAMPARA: el gancho del juego no tiene junta"); break; }
                    Logger.LogInfo("LAMPARA: junta del gancho: anchor " + cj.anchor.ToString("F3") + ", connectedAnchor " + cj.connectedAnchor.ToString("F3") + ", auto " + cj.autoConfigureConnectedAnchor);
                    break;
                }
            }
            catch (Exception e) { Logger.LogWarning("LAMPARA: " + e.Message); }
            // registrado is set before the shop coroutines start.
            registrado = true;
            // Shop placement starts only for islands whose root object is found now.
            foreach (string isla in IslasDeTienda()) if (BuscarRaiz(isla) != null) StartCoroutine(PonerEnTienda(isla));
            relojTesoro = 0f;
        }

        // Busca en la lista del juego el gancho que se vende: el primero con ShipItemLampHook o, si no hay, el primero
        // cuyo nombre contenga el texto configurado.
        void BuscarGancho(PrefabsDirectory dir)
        {
            // The game's own hook is represented by the first item marked delJuego. If there is
            // none, nothing is searched.
            Adorno gancho = adornos.Find(x => x.delJuego);
            if (gancho == null) return;
            string pedido = nombreGancho.Value.Trim().ToLowerInvariant();
            string candidatos = "";
            for (int i = 0; i < dir.directory.Length; i++)
            {
                GameObject o = dir.directory[i];
                // Only entries that carry a ShipItem are considered.
                if (o == null || o.GetComponent<ShipItem>() == null) continue;
                string n = o.name.ToLowerInvariant();
                bool esGancho = o.GetComponent("ShipItemLampHook") != null;
                if (n.Contains("hook") || n.Contains("gancho") || esGancho) candidatos += " [" + i + "] " + o.name + (esGancho ? " (gancho de lampara)" : "");
                // An object with the ShipItemLampHook component replaces a name match, but once
                // one lamp hook is chosen, later ones are ignored.
                if (esGancho)
                {
                    // The component is looked up by type name as a string.
                    if (gancho.prefab == null || gancho.prefab.GetComponent("ShipItemLampHook") == null) { gancho.prefab = o; gancho.indice = i; }
                }
                else if (gancho.prefab == null && pedido.Length > 0 && n.Contains(pedido)) { gancho.prefab = o; gancho.indice = i; }
            }
            Logger.LogInfo("GANCHO: candidatos:" + (candidatos.Length > 0 ? candidatos : " ninguno"));
            if (gancho.prefab == null) { Logger.LogWarning("GANCHO: no encuentro ningun objeto con '" + pedido + "' en el nombre"); return; }
            Logger.LogInfo("GANCHO: a la venta '" + gancho.prefab.name + "' (posicion " + gancho.indice + ")");
        }
    }
}
