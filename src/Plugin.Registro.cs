/*
 * Builds procedural meshes for a helmet with a cut-out visor and for a sword, turns one item into
 * a lantern by cloning a candle lantern from the game, and registers every item in the game's
 * PrefabsDirectory. The mesh methods all append vertices and triangles to one shared Constructor,
 * and Terminar turns it into a Mesh. Registrar is a coroutine that waits for
 * PrefabsDirectory.instance. If the Mjolnir slot no longer holds its prefab, it calls
 * InsertarEnDirectorio again. It then picks the hook item, sets registrado and starts the shop
 * coroutines. RegistrarAntiguos also puts each prefab in its older slot (indice minus
 * desplazamiento) so that saves using those slots still load.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AdornosMod
{
    public partial class Plugin : BaseUnityPlugin
    {
        // Aro tumbado (el eje del aro queda hacia arriba y hacia abajo),
        // con la normal hacia fuera
        private static void ToroTumbado(Constructor k, Vector3 c,
                                        float R, float r, int sub, int seg, int sg)
        {
            // Vertex grid: i runs round the ring in the XZ plane (angle a) and j round the tube
            // section (angle b), so each point is c + (d·cos a, r·sin b, d·sin a) with d = R +
            // r·cos b. For example, with R 0.0142, r 0.0018 and i = j = 0, the point is c +
            // (0.016, 0, 0).
            int[,] v = new int[seg, sg];
            for (int i = 0; i < seg; i++)
            {
                for (int j = 0; j < sg; j++)
                {
                    float a = 2f * Mathf.PI * i / seg;
                    float b = 2f * Mathf.PI * j / sg;
                    float d = R + r * Mathf.Cos(b);
                    v[i, j] = k.Punto(c + new Vector3(d * Mathf.Cos(a), r * Mathf.Sin(b), d * Mathf.Sin(a)), Vector2.zero);
                }
            }
            for (int i = 0; i < seg; i++)
            {
                for (int j = 0; j < sg; j++)
                {
                    // The modulo joins the last segment to the first in both directions, which
                    // closes the torus without duplicate vertices.
                    int a2 = (i + 1) % seg, b2 = (j + 1) % sg;
                    float a = 2f * Mathf.PI * (i + 0.5f) / seg;
                    // sal is the centre-circle point at the middle of the segment, so n points
                    // from the tube's core out through the middle of the quad's diagonal. Tri gets
                    // this as the outward direction for both triangles.
                    Vector3 sal = c + R * new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                    Vector3 n = (k.v[v[i, j]] + k.v[v[a2, b2]]) / 2f - sal;
                    k.Tri(sub, v[i, j], v[a2, j], v[a2, b2], n);
                    k.Tri(sub, v[i, j], v[a2, b2], v[i, b2], n);
                }
            }
        }

        // Casco vikingo: cúpula ovalada con su cara interior, banda con remaches
        // en la base, dos crestas cruzadas por encima y protector delante.
        private static Mesh HacerMallaCasco()
        {
            // Dome rings: y rises from 0 to 0.130 and the radius follows 0.105·sqrt(1 − t^2.2)·(1
            // − 0.08t). At t = 0.5 that is about 0.089. The formula reaches 0 at the top, so the
            // last ring is forced to 0.004 to give a tiny cap instead of a collapsed ring. Scaling
            // z by 1.12 makes the dome oval.
            Constructor k = new Constructor();
            List<Vector3[]> anillos = new List<Vector3[]>();
            for (int i = 0; i <= 12; i++)
            {
                float t = (float)i / 12;
                float y = 0.130f * t;
                float r = (i == 12)
                    ? 0.004f
                    : 0.105f * Mathf.Sqrt(Mathf.Max(0f, 1f - Mathf.Pow(t, 2.2f))) * (1f - 0.08f * t);
                Vector3[] a = new Vector3[32];
                for (int j = 0; j < 32; j++)
                {
                    float b = 2f * Mathf.PI * j / 32;
                    a[j] = new Vector3(r * Mathf.Cos(b), y, r * Mathf.Sin(b) * 1.12f);
                }
                anillos.Add(a);
            }
            // Outer shell, lofted from the 13 rings of 32 points.
            Tubo(k, anillos, 1, false, true);
            // Inner face: a second copy of every ring point, 6% narrower and 5% lower, so the
            // shell has thickness.
            int[][] idx = new int[anillos.Count][];
            for (int i = 0; i < anillos.Count; i++)
            {
                idx[i] = new int[32];
                for (int j = 0; j < 32; j++)
                {
                    Vector3 p = anillos[i][j];
                    idx[i][j] = k.Punto(new Vector3(p.x * 0.94f, p.y * 0.95f, p.z * 0.94f), Vector2.zero);
                }
            }
            for (int i = 0; i < anillos.Count - 1; i++)
            {
                for (int j = 0; j < 32; j++)
                {
                    int j2 = (j + 1) % 32;
                    // The normal points horizontally toward the axis, so these triangles face the
                    // inside of the helmet.
                    Vector3 dentro = -new Vector3(anillos[i][j].x, 0f, anillos[i][j].z);
                    k.Tri(0, idx[i][j], idx[i + 1][j], idx[i + 1][j2], dentro);
                    k.Tri(0, idx[i][j], idx[i + 1][j2], idx[i][j2], dentro);
                }
            }
            // Banda alrededor de la base, un sector cada vez. Por delante, donde
            // va el protector, no se pinta.
            float rxBanda = 0.105f * 1.03f;
            // The band radii are 3% larger than the dome base, so the band sits just outside the
            // shell.
            float rzBanda = 0.105f * 1.12f * 1.03f;
            // There are 96 sectors. A sector is skipped when it lies in front (both z > 0) and
            // either end has |x| < 0.068, which leaves the same gap that EnProtector fills with
            // the visor. For example, j = 24 gives a1 = π/2, x1 = 0 and z1 > 0, so it is skipped.
            for (int j = 0; j < 96; j++)
            {
                float a1 = 2f * Mathf.PI * j / 96;
                float a2 = 2f * Mathf.PI * (j + 1) / 96;
                float x1 = rxBanda * Mathf.Cos(a1), z1 = rzBanda * Mathf.Sin(a1);
                float x2 = rxBanda * Mathf.Cos(a2), z2 = rzBanda * Mathf.Sin(a2);
                if (z1 > 0f && z2 > 0f && (Mathf.Abs(x1) < 0.068f || Mathf.Abs(x2) < 0.068f)) { continue; }
                Vector3 mid = new Vector3((x1 + x2) / 2f, 0f, (z1 + z2) / 2f);
                // Each sector adds three quads: the outer wall from y −0.004 to 0.022, then a
                // bottom lip and a top lip that run in to 95% of the radius.
                Anilla(k, new Vector3(x1, -0.004f, z1), new Vector3(x2, -0.004f, z2),
                       new Vector3(x2, 0.022f, z2), new Vector3(x1, 0.022f, z1), mid, 2);
                Anilla(k, new Vector3(x1, -0.004f, z1), new Vector3(x2, -0.004f, z2),
                       new Vector3(x2 * 0.95f, -0.004f, z2 * 0.95f), new Vector3(x1 * 0.95f, -0.004f, z1 * 0.95f), Vector3.down, 2);
                Anilla(k, new Vector3(x1, 0.022f, z1), new Vector3(x2, 0.022f, z2),
                       new Vector3(x2 * 0.95f, 0.022f, z2 * 0.95f), new Vector3(x1 * 0.95f, 0.022f, z1 * 0.95f), Vector3.up, 2);
                // remache cada cuatro sectores, un poco hacia afuera
                if (j % 4 == 2)
                {
                    // j % 4 == 2 gives one rivet every four sectors, at band mid-height and pushed
                    // 0.001 outward along the horizontal radius.
                    Elipsoide(k, new Vector3(x1, 0.009f, z1) + new Vector3(x1, 0f, z1).normalized * 0.001f,
                              new Vector3(0.0035f, 0.0035f, 0.0035f), 2, 8, 5);
                }
            }
            // Dos crestas de refuerzo cruzadas por encima del casco, con remaches
            for (int a = 0; a < 2; a++)
            {
                // Crest a = 0 runs front to back in the YZ plane, and a = 1 runs side to side in
                // the XY plane. As t goes from 0 to π, z = sin t serves as the height fraction in
                // the dome's profile formula, enlarged by 3% plus 0.002.
                List<Vector3[]> capa = new List<Vector3[]>();
                for (int i = 0; i <= 24; i++)
                {
                    float t = Mathf.PI * i / 24;
                    float z = Mathf.Sin(t);
                    float yz = 0.130f * z;
                    float rz = 0.105f * Mathf.Sqrt(Mathf.Max(0f, 1f - Mathf.Pow(z, 2.2f))) * (1f - 0.08f * z) * 1.03f + 0.002f;
                    // Past the top (cos t < 0), the offset flips sign so the crest comes down on
                    // the opposite side. At t = π/2 it reaches y 0.130 with an offset of only
                    // 0.002.
                    rz *= Mathf.Cos(t) >= 0f ? 1f : -1f;
                    Vector3 c0 = a == 0
                        ? new Vector3(0f, yz, rz * 1.12f)
                        : new Vector3(rz, yz, 0f);
                    Vector3 eje = a == 0 ? Vector3.right : Vector3.forward;
                    Vector3 ctr = a == 0
                        ? new Vector3(0f, Mathf.Sin(t), Mathf.Cos(t))
                        : new Vector3(Mathf.Cos(t), Mathf.Sin(t), 0f);
                    float rr = 0.011f;
                    float empuje = 0.006f;
                    // The four-point section is 2·rr = 0.022 wide along eje and raised by empuje
                    // along ctr. This unit direction from the centre approximates the outward
                    // normal.
                    capa.Add(new Vector3[] {
                        c0 - eje * rr, c0 - eje * rr + ctr * empuje,
                        c0 + eje * rr + ctr * empuje, c0 + eje * rr
                    });
                }
                Tubo(k, capa, 2, true, true);
                // remaches a lo largo de la cresta, salvo en lo alto, donde se cruzan
                for (int i = 2; i <= 22; i += 3)
                {
                    if (i >= 10 && i <= 14) { continue; }
                    Vector3[] an = capa[i];
                    Vector3 mid = (an[1] + an[2]) / 2f;
                    Elipsoide(k, mid, new Vector3(0.0032f, 0.0032f, 0.0032f), 2, 8, 5);
                }
            }
            // Protector delante del casco
            ProtectorCasco(k, 0.105f, 1);
            // Todo un poco más estrecho (0,95)
            for (int i = 0; i < k.v.Count; i++)
            {
                k.v[i] = new Vector3(k.v[i].x * 0.95f, k.v[i].y, k.v[i].z);
            }
            return Terminar(k, "casco vikingo", 3);
        }

        // Protector delante del casco: una rejilla de celdas sobre la curva de la
        // banda, con su grosor y los bordes cerrados
        private static void ProtectorCasco(Constructor k, float R, int sub)
        {
            // The radii match the band's and add 0.003, so the plate sits just in front of it. fz
            // gives the z on that ellipse for a given x. Below y = 0 it pulls back by 0.120 per
            // unit of depth, so the lower plate leans in. For example, at x = 0 and y = −0.05, z =
            // Rz − 0.006.
            float Rx = R * 1.03f + 0.003f, Rz = R * 1.12f * 1.03f + 0.003f;
            const float dy = 0.004f;        // grosor de la chapa
            const float arriba = 0.022f;    // borde de arriba
            System.Func<float, float, float> fz = (x, y) =>
                Rz * Mathf.Sqrt(Mathf.Max(0f, 1f - ((x / Rx) * (x / Rx)))) - 0.120f * Mathf.Max(0f, -y);
            const float c = 0.0016f;
            const float xMin = -0.070f;
            // With 0.0016 cells, the grid is about 88 columns (x from −0.070 to 0.070) by 71 rows
            // (y from 0.022 down to −0.091). Each cell is tested once at its centre.
            int nx = Mathf.RoundToInt((0.070f - xMin) / c);
            int ny = Mathf.RoundToInt((arriba - (-0.091f)) / c);
            bool[,] s = new bool[nx, ny];
            for (int a = 0; a < nx; a++)
            {
                for (int b = 0; b < ny; b++)
                {
                    s[a, b] = EnProtector(xMin + (a + 0.5f) * c, arriba - (b + 0.5f) * c, dy, arriba);
                }
            }
            // p places a grid point on the curved surface, moved back by d. Depth 0 is the front
            // face and depth dy is the back face.
            System.Func<float, float, float, Vector3> p = (x, y, d) => new Vector3(x, y, fz(x, y) - d);
            for (int i = 0; i < nx; i++)
            {
                for (int j = 0; j < ny; j++)
                {
                    // Every filled cell gets a front quad and a back quad. A side wall is added
                    // only where the neighbouring cell is empty or at the grid edge, so the
                    // plate's outline is closed and no faces are left inside it.
                    if (!s[i, j]) { continue; }
                    float x0 = xMin + i * c, x1 = x0 + c;
                    float y1 = arriba - j * c, y2 = y1 - c;
                    // The normal tilts sideways by x/Rx to follow the curve of the ellipse,
                    // roughly.
                    Vector3 fuera = new Vector3((x0 + x1) / 2f / Rx, 0f, 1f);
                    Anilla(k, p(x0, y1, 0f), p(x1, y1, 0f), p(x1, y2, 0f), p(x0, y2, 0f), fuera, sub);
                    Anilla(k, p(x0, y1, dy), p(x1, y1, dy), p(x1, y2, dy), p(x0, y2, dy), -fuera, sub);
                    if (i == 0 || !s[i - 1, j])
                    {
                        Anilla(k, p(x0, y1, 0f), p(x0, y2, 0f), p(x0, y2, dy), p(x0, y1, dy), Vector3.left, sub);
                    }
                    if (i == nx - 1 || !s[i + 1, j])
                    {
                        Anilla(k, p(x1, y1, 0f), p(x1, y2, 0f), p(x1, y2, dy), p(x1, y1, dy), Vector3.right, sub);
                    }
                    if (j == 0 || !s[i, j - 1])
                    {
                        Anilla(k, p(x0, y1, 0f), p(x1, y1, 0f), p(x1, y1, dy), p(x0, y1, dy), Vector3.up, sub);
                    }
                    if (j == ny - 1 || !s[i, j + 1])
                    {
                        Anilla(k, p(x0, y2, 0f), p(x1, y2, 0f), p(x1, y2, dy), p(x0, y2, dy), Vector3.down, sub);
                    }
                }
            }
        }

        /// <summary>
        /// Tells whether a point belongs to the visor plate. Besides the top strip, every test uses
        /// y lowered by dy. The eye-opening test runs before the rim test, so an opening cuts
        /// through the rim.
        /// </summary>
        private static bool EnProtector(float x, float y, float dy, float arriba)
        {
            float ax = Mathf.Abs(x);
            // Arriba, una franja entera; por debajo, el contorno de los ojos con
            // sus dos aberturas y la nasal en el centro.
            if (y > -0.006f && y < arriba && ax < 0.068f) { return true; }
            y -= dy;
            if (y > 0.001f) { return false; }
            if (y > -0.009f && ax < 0.068f) { return true; }
            // Eye opening: a superellipse with exponent 1.6, centred at |x| 0.034 and y −0.030,
            // with half-sizes 0.026 and 0.020 and sheared by 0.18·u. At |x| 0.034 and y −0.030, u0
            // = v0 = 0, so the point is open.
            float u0 = (ax - 0.034f) / 0.026f;
            float v0 = (y + 0.030f) / 0.020f - 0.18f * ((ax - 0.034f) / 0.026f);
            if (Mathf.Pow(Mathf.Abs(u0), 1.6f) + (v0 * v0) < 1f) { return false; }
            // Eye rim: a larger superellipse (half-sizes 0.040 and 0.035, centred at y −0.032)
            // around the opening.
            float u1 = (ax - 0.034f) / 0.040f;
            float v1 = (y + 0.032f) / 0.035f - 0.18f * u1;
            if (Mathf.Pow(Mathf.Abs(u1), 1.6f) + (v1 * v1) < 1f) { return true; }
            // La nasal, que se estrecha hacia abajo
            float ancho = 0.013f - 0.007f * Mathf.Min(1f, (-y - 0.030f) / 0.060f);
            return ax < ancho && y > -0.078f;
        }

        private static Mesh HacerMallaEspada()
        {
            Constructor k = new Constructor();
            // The blade is built downward from y 0 to −0.760 with t = i/20. Its half-width a goes
            // from 0.028 down to 0.02184 at t = 0.88, which is exactly the constant of the second
            // branch, so the taper to 0.0005 at the tip has no step.
            float empunadura = 0.88f;   // donde la hoja empieza a afilarse hacia la punta
            List<Vector3[]> hojaA = new List<Vector3[]>();
            for (int i = 0; i <= 20; i++)
            {
                float t = i / 20f;
                float y = -0.760f * t;
                float a = t < empunadura ? 0.028f * (1f - 0.25f * t)
                                         : 0.02184f * (1f - ((t - empunadura) / (1f - empunadura))) + 0.0005f;
                // Grosor de la hoja, menguando hacia la punta
                float b = 0.0035f * (1f - 0.30f * t);
                // Acanaladura central, que se cierra antes de la punta
                float cs = t < 0.8f ? a * 0.35f : (a * 0.35f) * Mathf.Max(0f, (empunadura - t) / (empunadura - 0.8f));
                // The fuller's depth ds follows the fuller's width. The ratio cs/(a·0.35) stays 1
                // until t 0.8, then falls to 0 at t 0.88, where the groove closes.
                float ds = a > 0f ? b * 0.55f * (cs / (a * 0.35f)) : 0f;
                // The twelve section points go round the edge, the fuller shoulders and the groove
                // floor on each face, so one Tubo loft gives edges, flats and the groove.
                hojaA.Add(new Vector3[] {
                    new Vector3(a, y, 0f),
                    new Vector3(cs * 1.30f, y, b),
                    new Vector3(cs, y, b),
                    new Vector3(0f, y, b - ds),
                    new Vector3(-cs, y, b),
                    new Vector3(-cs * 1.30f, y, b),
                    new Vector3(-a, y, 0f),
                    new Vector3(-cs * 1.30f, y, -b),
                    new Vector3(-cs, y, -b),
                    new Vector3(0f, y, -b + ds),
                    new Vector3(cs, y, -b),
                    new Vector3(cs * 1.30f, y, -b)
                });
            }
            Tubo(k, hojaA, 0, true, true);
            // Guarda
            Tubo(k, new List<Vector3[]> { Rect(-0.060f, 0.060f, 0.000f, -0.012f, 0.012f), Rect(-0.057f, 0.057f, 0.016f, -0.0108f, 0.0108f) }, 2, true, true);
            // Empuñadura, algo más gruesa en el medio
            List<Vector3[]> mujer = new List<Vector3[]>();
            // Grip: 7 elliptical rings from y 0.016 to 0.111, with z at 80% of x. The radius 0.013
            // + 0.003·sin(πt) peaks at 0.016 in the middle.
            for (int i = 0; i <= 6; i++)
            {
                float t = i / 6f;
                float y = 0.016f + 0.095f * t;
                float r = 0.013f + 0.003f * Mathf.Sin(Mathf.PI * t);
                Vector3[] a = new Vector3[14];
                for (int j = 0; j < 14; j++)
                {
                    float phi = 2f * Mathf.PI * j / 14;
                    a[j] = new Vector3(r * Mathf.Cos(phi), y, r * 0.8f * Mathf.Sin(phi));
                }
                mujer.Add(a);
            }
            Tubo(k, mujer, 1, true, true);
            // Six wire rings at y 0.028 to 0.103 use the grip's own radius formula at that height
            // plus 0.0012. With a tube radius of 0.0018, each ring half-sinks into the grip
            // surface.
            for (int i = 0; i < 6; i++)
            {
                float y = 0.028f + i * 0.015f;
                float r = 0.0142f + 0.003f * Mathf.Sin(Mathf.PI * (y - 0.016f) / 0.095f);
                ToroTumbado(k, new Vector3(0f, y, 0f), r, 0.0018f, 1, 16, 5);
            }
            // Pomo: una placa y tres bolas encima
            float yC = 0.016f + 0.095f;
            // The pommel plate starts at the top of the grip (yC = 0.111) and is 0.012 thick.
            Tubo(k, new List<Vector3[]> { Rect(-0.035f, 0.035f, yC, -0.011f, 0.011f), Rect(-0.036f, 0.036f, yC + 0.012f, -0.011f, 0.011f) }, 2, true, true);
            float[] px = { -0.021f, 0f, 0.021f };
            float[] pr = { 0.9f, 1.15f, 0.9f };
            // The middle ball is scaled 1.15 and the outer two 0.9. Each centre sits 0.014·pr
            // above the plate, while its vertical radius is 0.017·pr, so every ball sinks slightly
            // into the plate.
            for (int i = 0; i < 3; i++)
            {
                Elipsoide(k, new Vector3(px[i], yC + 0.012f + 0.014f * pr[i], 0f),
                          new Vector3(0.0135f * pr[i], 0.017f * pr[i], 0.0105f), 2, 12, 8);
            }
            return Terminar(k, "espada vikinga", 3);
        }

        // El farol árabe se hace a partir de la lampara de velas del juego
        // (lantern A): se copia con su luz y se le ponen nuestra malla, nuestros
        // materiales, el precio y el hueco propio.
        private void ConvertirEnFarol(Adorno a, PrefabsDirectory dir)
        {
            // Takes the first directory entry that has a ShipItemLight with usesOil false and
            // "lantern A" in its name.
            GameObject plantilla = null;
            for (int i = 0; i < dir.directory.Length && plantilla == null; i++)
            {
                GameObject g = dir.directory[i];
                if (g == null) { continue; }
                ShipItemLight l = g.GetComponent<ShipItemLight>();
                if (l != null && !l.usesOil && g.name.Contains("lantern A")) { plantilla = g; }
            }
            if (plantilla == null)
            {
                Logger.LogWarning("FAROL: no encuentro la lampara de velas del juego (lantern A)");
                // With no template, the item keeps its plain prefab without a ShipItem, so
                // InsertarEnDirectorio goes on to give it a generic AdornoItem.
                return;
            }
            GameObject propio = a.prefab;
            // The mesh and materials are read from the item's own prefab before that prefab is
            // destroyed at the end.
            Mesh forma = propio.GetComponent<MeshFilter>().sharedMesh;
            GameObject c = Instantiate<GameObject>(plantilla, almacen.transform, false);
            c.name = a.nombreObjeto;
            c.transform.localScale = Vector3.one;
            c.GetComponent<MeshFilter>().sharedMesh = forma;
            c.GetComponent<MeshRenderer>().sharedMaterials = propio.GetComponent<MeshRenderer>().sharedMaterials;
            // Every BoxCollider of the clone is resized to the new mesh's bounds, so the colliders
            // fit our shape rather than the template's.
            foreach (BoxCollider b in c.GetComponents<BoxCollider>())
            {
                b.center = forma.bounds.center;
                b.size = forma.bounds.size;
            }
            // La luz y la llama, a la altura de nuestro farol
            Transform luz = c.transform.Find("Cube");
            if (luz != null)
            {
                luz.localPosition = new Vector3(0f, FarolLuzAlto, 0f);
                // Y fuera la esfera visible de la luz
                MeshRenderer bola = luz.GetComponent<MeshRenderer>();
                if (bola != null) { bola.enabled = false; }
            }
            else
            {
                Logger.LogWarning("FAROL: la lampara del juego no tiene la pieza 'Cube' (luz y llama)");
            }
            ShipItem si = c.GetComponent<ShipItem>();
            si.value = a.precio.Value;
            si.mass = a.peso != null ? Mathf.Max(0.1f, a.peso.Value) : 1.5f;
            // The template's SaveablePrefab is reused if there is one and gets our slot number, so
            // the clone saves and loads under our index.
            SaveablePrefab sp = c.GetComponent<SaveablePrefab>();
            if (sp == null) { sp = c.AddComponent<SaveablePrefab>(); }
            sp.prefabIndex = a.indice;
            // From here on, the Adorno points at the clone, and callers must read components from
            // a.prefab again.
            a.prefab = c;
            Destroy(propio);
            Logger.LogInfo("FAROL: hecho a partir de '" + plantilla.name + "' (posicion " + a.indice + ")");
        }

        // El directorio de prefabs tiene un número fijo de huecos. Se copia más
        // grande con los nuestros en sus huecos y, si se pide, se vuelve a llamar
        // a PopulateShipItems. Un hueco que ya ocupa otro objeto no se pisa: se avisa.
        private void InsertarEnDirectorio(PrefabsDirectory dir, bool rehacerItems)
        {
            try
            {
                // The new length is the largest of the current directory length, the shipItems
                // length, 20470 and the highest own indice + 1, so every own slot fits.
                int tope = Mathf.Max(dir.directory.Length, dir.shipItems != null ? dir.shipItems.Length : 0);
                tope = Mathf.Max(tope, 20470);   // siempre detrás de los objetos del juego
                foreach (Adorno m in adornos)
                {
                    if (!m.delJuego) { tope = Mathf.Max(tope, m.indice + 1); }
                }
                GameObject[] nuevoDir = new GameObject[tope];
                dir.directory.CopyTo(nuevoDir, 0);
                ShipItem[] nuevoItems = new ShipItem[tope];
                if (dir.shipItems != null) { dir.shipItems.CopyTo(nuevoItems, 0); }
                foreach (Adorno m in adornos)
                {
                    if (m.delJuego || m.prefab == null) { continue; }
                    // A clash is possible only inside the old length; slots beyond it are new and
                    // empty. The item stays unregistered, and the loop goes on with the rest.
                    if (m.indice < dir.directory.Length && dir.directory[m.indice] != null && dir.directory[m.indice] != m.prefab)
                    {
                        Logger.LogError("Sailor's Keepsakes: item slot " + m.indice + " is already used by another mod (" + dir.directory[m.indice].name + "); '" + m.nombreObjeto + "' is NOT registered. Please report this clash.");
                        continue;
                    }
                    if (m.nombre == "Farol arabe" && m.prefab.GetComponent<ShipItem>() == null)
                    {
                        ConvertirEnFarol(m, dir);
                    }
                    ShipItem si = m.prefab.GetComponent<ShipItem>();
                    // Components are added and set up only when the prefab has no ShipItem yet. A
                    // repeat call from Registrar therefore adds no second component and only puts
                    // the prefab back into its slot. The converted lantern skips this block for
                    // the same reason.
                    if (si == null)
                    {
                        si = m.nombre == "Mjolnir" ? (ShipItem)m.prefab.AddComponent<MjolnirItem>()
                           : m.nombre.StartsWith("Incensario") ? (ShipItem)m.prefab.AddComponent<IncensoItem>()
                           : m.nombre == "Espadero" ? (ShipItem)m.prefab.AddComponent<EspaderoItem>()
                           : (m.nombre == "Soporte lampara" || m.nombre.StartsWith("Poste farol")) ? (ShipItem)m.prefab.AddComponent<SoporteLamparaItem>()
                           : m.nombre.StartsWith("Soporte") ? (ShipItem)m.prefab.AddComponent<SoporteItem>()
                           : (ShipItem)m.prefab.AddComponent<AdornoItem>();
                        IncensoItem inc = si as IncensoItem;
                        // Only the hanging and wall incense variants get their own smoke point and
                        // a hook tip 0.392 up, both scaled by EscalaColgante; plain "Incensario"
                        // does not.
                        if (inc != null && m.nombre != "Incensario")
                        {
                            inc.humoPropio = true;
                            inc.puntoHumo = HumoColgante(m.nombre == "Incensario de pared");
                            inc.tamHumo = EscalaColgante;
                            inc.colgante = m.nombre == "Incensario colgante";
                            inc.puntaGancho = new Vector3(0f, 0.392f, 0f) * EscalaColgante;
                        }
                        SoporteLamparaItem sl = si as SoporteLamparaItem;
                        if (sl != null && m.puntaLampara.HasValue) { sl.usaPunta = true; sl.puntaPropia = m.puntaLampara.Value; }
                        if (sl != null && m.centroMasa.HasValue)   { sl.usaCentro = true; sl.centroMasa = m.centroMasa.Value; }
                        // poste holds five values in a fixed order: altoBase, corte, altoMin,
                        // altoMax, altoChoque.
                        if (sl != null && m.poste != null)         { sl.esPoste = true; sl.altoBase = m.poste[0]; sl.corte = m.poste[1]; sl.altoMin = m.poste[2]; sl.altoMax = m.poste[3]; sl.altoChoque = m.poste[4]; }
                        si.holdDistance = 1.5f;
                        si.furniturePlaceHeight = 0.15f;
                        // The configured weight has a minimum of 0.1 and falls back to 3 when
                        // there is no setting.
                        si.mass = m.peso != null ? Mathf.Max(0.1f, m.peso.Value) : 3f;
                        si.value = m.precio.Value;
                        si.name = m.nombreObjeto;
                        si.category = TransactionCategory.OTHER;
                        si.inventoryScale = 1f;
                        si.floaterHeight = 1.6f;
                        // Solo los soportes de lampara admiten objetos encima
                        si.allowPlacingItems = si is SoporteLamparaItem;
                        // Only items set to clavar "floor" are big. The sword and helmet checks
                        // below can turn that off again, so they must run after it.
                        si.big = m.clavar.Value == "floor";
                        // Las espadas no son grandes y se llevan más cerca
                        if (EspaderoItem.EsEspada(m.nombreObjeto)) { si.big = false; si.holdDistance = 1f; }
                        // Cascos y figuras: no son grandes y giran en la mano
                        if (m.nombre == "Casco" || m.nombre == "Yelmo cruzado" || m.nombre == "Yelmo cruzado negro"
                            || m.nombre == "Kabuto" || m.nombre == "Casco espartano"
                            || m.nombre == "Figura caballero" || m.nombre == "Busto Nefertiti")
                        {
                            si.big = false;
                            AdornoItem ci = si as AdornoItem;
                            if (ci != null) { ci.girarEnMano = true; }
                        }
                        si.wallAttachment = m.clavar.Value == "wall";
                        SaveablePrefab sp = m.prefab.AddComponent<SaveablePrefab>();
                        sp.prefabIndex = m.indice;
                        // Stands and sword racks are never passed to RegistrarColgado.
                        if (!(si is SoporteItem) && !(si is EspaderoItem))
                        {
                            RegistrarColgado(m);
                        }
                    }
                    nuevoDir[m.indice] = m.prefab;
                    nuevoItems[m.indice] = si;
                }
                // Both arrays are swapped in only after the whole loop. An exception inside it is
                // caught and logged, and the directory keeps its old arrays.
                dir.directory = nuevoDir;
                dir.shipItems = nuevoItems;
                if (rehacerItems)
                {
                    // PopulateShipItems is reached through AccessTools by name and called with no
                    // arguments.
                    AccessTools.Method(typeof(PrefabsDirectory), "PopulateShipItems").Invoke(dir, null);
                }
                Logger.LogInfo("ADORNOS: metidos en la lista de objetos del juego (" + (rehacerItems ? "tarde" : "a tiempo") + ")");
            }
            catch (System.Exception e)
            {
                Logger.LogError("ADORNOS: no pude meterlos en la lista del juego: " + e);
            }
        }

        // Las partidas de la versión 1.0.0 guardaban nuestros objetos en los
        // huecos viejos (el índice menos el desplazamiento). Si esos huecos
        // están libres, se rellenan con nuestros prefabs para que carguen.
        public void RegistrarAntiguos()
        {
            try
            {
                PrefabsDirectory dir = PrefabsDirectory.instance;
                if (dir == null || dir.directory == null) { return; }
                int n = 0;
                foreach (Adorno a in adornos)
                {
                    // Only own items with indice from indiceBonsai to 23550 had an older slot.
                    if (a.delJuego || a.prefab == null || a.indice < indiceBonsai || a.indice > 23550) { continue; }
                    int viejo = a.indice - desplazamiento;
                    // This writes into the current arrays in place and never enlarges them. An old
                    // slot beyond the current length, or one held by another object, is skipped.
                    if (viejo >= dir.directory.Length) { continue; }
                    if (dir.directory[viejo] != null && dir.directory[viejo] != a.prefab) { continue; }
                    dir.directory[viejo] = a.prefab;
                    if (dir.shipItems != null && viejo < dir.shipItems.Length) { dir.shipItems[viejo] = a.prefab.GetComponent<ShipItem>(); }
                    n++;
                }
                if (n > 0)
                {
                    Logger.LogInfo("Sailor's Keepsakes: old 1.0.0 item slots kept for " + n + " items (they move to their new slots when you save)");
                }
            }
            catch (System.Exception e)
            {
                Logger.LogWarning("Sailor's Keepsakes: old slots: " + e.Message);
            }
        }

        private IEnumerator Registrar()
        {
            // Polls once a second until the directory exists, then waits 2 more seconds before
            // using it.
            while (PrefabsDirectory.instance == null) { yield return new WaitForSeconds(1f); }
            yield return new WaitForSeconds(2f);   // dar tiempo a los datos y a los objetos de la tienda

            PrefabsDirectory dir = PrefabsDirectory.instance;

            // Si el Mjolnir no está en su hueco, los nuestros no están en la
            // lista del juego: se vuelven a meter.
            Adorno mjol = adornos.Find(x => x.nombre == "Mjolnir");
            // Mjolnir acts as a check for all our items. If the array is too short or its slot
            // holds something else, everything is inserted again and the game's item list is
            // rebuilt. Without a Mjolnir entry, this re-insert never happens.
            if (mjol != null && (dir.directory.Length <= mjol.indice || dir.directory[mjol.indice] != mjol.prefab))
            {
                InsertarEnDirectorio(dir, true);
            }

            // Se busca el gancho del juego y se deja en el log la junta del
            // colgador de lamparas.
            BuscarGancho(dir);
            try
            {
                // Only the first "lamp hanger" found is inspected (break), and only to log its
                // joint settings.
                foreach (GameObject g in dir.directory)
                {
                    if (g == null || !g.name.ToLower().Contains("lamp hanger")) { continue; }
                    ConfigurableJoint j = g.GetComponentInChildren<ConfigurableJoint>(true);
                    if (j == null) { Logger.LogInfo("LAMPARA: el gancho del juego no tiene junta"); }
                    else
                    {
                        Logger.LogInfo("LAMPARA: junta del gancho: anchor " + j.anchor.ToString("F3")
                                     + ", connectedAnchor " + j.connectedAnchor.ToString("F3")
                                     + ", auto " + j.autoConfigureConnectedAnchor);
                    }
                    break;
                }
            }
            catch (System.Exception e) { Logger.LogWarning("LAMPARA: " + e.Message); }

            // registrado is set before the shop coroutines start. Each island from IslasDeTienda
            // gets PonerEnTienda only if BuscarRaiz finds its root.
            registrado = true;

            // A la venta en las islas cuya tienda se encuentra
            foreach (string t in IslasDeTienda())
            {
                if (BuscarRaiz(t) != null) { StartCoroutine(PonerEnTienda(t)); }
            }
            relojTesoro = 0f;
        }

        // Busca el gancho del juego que se pone a la venta: manda el que lleva el
        // script ShipItemLampHook; si no hay, el primero con el nombre pedido.
        private void BuscarGancho(PrefabsDirectory dir)
        {
            // The hook is the first Adorno marked delJuego. Its prefab and indice are filled from
            // the game's directory.
            Adorno gancho = adornos.Find(x => x.delJuego);
            if (gancho == null) { return; }
            // An empty name setting turns off name matching, so only an item with the
            // ShipItemLampHook script can be picked.
            string pedido = nombreGancho.Value.Trim().ToLowerInvariant();
            string vistos = "";
            for (int i = 0; i < dir.directory.Length; i++)
            {
                GameObject g = dir.directory[i];
                if (g == null || g.GetComponent<ShipItem>() == null) { continue; }
                string nombre = g.name.ToLowerInvariant();
                bool esLampara = g.GetComponent("ShipItemLampHook") != null;
                if ((nombre.Contains("hook") || nombre.Contains("gancho")) || esLampara)
                {
                    vistos += " [" + i + "] " + g.name + (esLampara ? " (gancho de lampara)" : "");
                }
                // A scripted lamp hook replaces any earlier name match, and the first scripted one
                // is kept. For example, a name match at [3] and a script at [7] end with [7].
                if (esLampara)
                {
                    // Se queda con el primero que lleve el script de gancho
                    if (gancho.prefab == null || gancho.prefab.GetComponent("ShipItemLampHook") == null)
                    {
                        gancho.prefab = g;
                        gancho.indice = i;
                    }
                    continue;
                }
                // A name match is taken only while nothing is chosen yet. A prefab already set
                // before this call also blocks it.
                if (gancho.prefab != null || pedido.Length == 0 || !nombre.Contains(pedido)) { continue; }
                gancho.prefab = g;
                gancho.indice = i;
            }
            Logger.LogInfo("GANCHO: candidatos:" + (vistos.Length > 0 ? vistos : " ninguno"));
            if (gancho.prefab == null)
            {
                Logger.LogWarning("GANCHO: no encuentro ningun objeto con '" + pedido + "' en el nombre");
            }
            else
            {
                Logger.LogInfo("GANCHO: a la venta '" + gancho.prefab.name + "' (posicion " + gancho.indice + ")");
            }
        }
    }
}
