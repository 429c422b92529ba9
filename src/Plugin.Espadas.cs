/*
 * Builds decorative keepsake meshes by adding many simple pieces to one shared Constructor. Each
 * Hacer method creates a Constructor and adds lofted ring stacks, Bezier branches, ellipsoids,
 * boxes and lathe profiles in world units, then returns the result of Terminar applied to Facetar.
 * All pieces of a model go into the same Constructor, so a step that walks its points sees every
 * piece added before it. GuardarObj writes a finished mesh as Wavefront OBJ text. The remaining
 * helpers add double-sided patches and quads, interpolate tables, and compute dome and grid points
 * from shared constants.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace AdornosMod
{
    // ---------- geometria procedural con curvas de Bezier ----------
    public partial class Plugin : BaseUnityPlugin
    {
        // ---------- variantes por tipo de objeto ----------

        // Zweihander: papo de cinta con hoja gemela para que el filo se vea de frente,
        // ricasso forrado con anillos y ganchos de parada, cruz de dos ramas con ligera
        // caida, empunadura en dos tramos y pomo macizo.
        private static Mesh HacerZweihander()
        {
            var c = new Constructor();
            // The blade root sits at y = -tipoY (-0.20) and the blade runs down a further caida
            // (1.12), so its tip ends at y = -1.32.
            const float tipoY = 0.20f, caida = 1.12f;

            // hoja gemela: sigue al papo pero en perfil muy fino (filo visible de frente)
            var gemela = new List<List<Vector3>>();
            // Two identical four-point diamonds, 0.034 wide in X and 0.012 deep in Z, at y = 0 and
            // y = -0.20. They give a thin core running from the guard down to the blade root.
            foreach (float tl in new[] { 0f, -tipoY })
                gemela.Add(new List<Vector3>
                {
                    new Vector3(-0.017f, tl, 0f), new Vector3(0f, tl, -0.006f),
                    new Vector3(0.017f, tl, 0f), new Vector3(0f, tl, 0.006f)
                });
            Loft(c, gemela, 0, true, true);

            // ricasso forrado: anillos abombados y aplanados en Z
            var ricasso = new List<List<Vector3>>();
            for (int n = 0; n < 9; n++)
            {
                // y runs from -0.025 at n = 0 to -0.025 - 0.14 = -0.165 at n = 8, so the wrap
                // stops just above the blade root at -0.20. The radius swells from 0.0195 at both
                // ends to 0.0215 in the middle.
                float t = n / 8f, y = -0.025f - t * (tipoY - 0.06f);
                float rad = 0.0195f + 0.002f * Mathf.Sin(Mathf.PI * t);
                var ring = new List<Vector3>();
                for (int i = 0; i < 12; i++)
                {
                    float a = 2f * Mathf.PI * i / 12f;
                    // Z is scaled by 0.55, so each ring is an ellipse flattened front to back.
                    ring.Add(new Vector3(rad * Mathf.Cos(a), y, rad * 0.55f * Mathf.Sin(a)));
                }
                ricasso.Add(ring);
            }
            Loft(c, ricasso, 2, true, true);
            // Six rings at y = -0.035, -0.060, ... -0.160, all inside the span of the wrap.
            for (int k = 0; k < 6; k++)
                ToroTumbado(c, new Vector3(0f, -0.035f - k * 0.025f, 0f), 0.021f, 0.0016f, 2, 14, 4);

            // ganchos de parada sobre el arranque del papo
            for (int sg = -1; sg <= 1; sg += 2)
            {
                // For sg = -1 and +1 the hook mirrors in X. It starts at y = -0.195 near the blade
                // root and rises outward to (±0.068, -0.150). The ellipsoid on the next line caps
                // that end.
                RamaB(c, new[]
                {
                    new Vector3(sg * 0.012f, -tipoY + 0.005f, 0f), new Vector3(sg * 0.040f, -tipoY + 0.012f, 0f),
                    new Vector3(sg * 0.062f, -tipoY + 0.030f, 0f), new Vector3(sg * 0.068f, -tipoY + 0.050f, 0f)
                }, 0.0065f, 0.0035f, 1, 6);
                Elipsoide(c, new Vector3(sg * 0.068f, -tipoY + 0.052f, 0f), new Vector3(0.006f, 0.007f, 0.006f), 1, 8, 5);
            }

            var papo = new List<List<Vector3>>();
            for (int n = 0; n <= 30; n++)
            {
                float t = n / 30f, tl = -tipoY - caida * t;
                // The two branches meet at t = 0.9, where 0.026 * (1 - 0.27) = 0.01898, so the
                // edge has no step. From there it falls to 0.0006 at t = 1, which keeps the last
                // section from collapsing to a point.
                float rmax = t < 0.9f ? 0.026f * (1f - 0.30f * t)
                                      : 0.01898f * (1f - (t - 0.9f) / 0.1f) + 0.0006f; // remata circular
                float yfin = 0.0048f * (1f - 0.35f * t);      // perfil del papo (mas fino al final)
                // zm keeps rmax * 0.30 up to t = 0.6, then falls linearly to 0 at t = 0.75, and
                // Max holds it at 0 after that.
                float zm = t < 0.6f ? rmax * 0.30f : rmax * 0.30f * Mathf.Max(0f, (0.75f - t) / 0.15f);
                // zm / (rmax * 0.30) is 1 before t = 0.6 and 0 after t = 0.75. The middle notch
                // therefore fades out together with zm. rmax never drops below 0.0006, so the
                // division is never by zero.
                float w = yfin * 0.5f * (zm / (rmax * 0.30f)); // mordiscos de las olas
                papo.Add(new List<Vector3>
                {
                    new Vector3(rmax, tl, 0f), new Vector3(zm * 1.4f, tl, yfin), new Vector3(zm, tl, yfin),
                    new Vector3(0f, tl, yfin - w), new Vector3(-zm, tl, yfin), new Vector3(-zm * 1.4f, tl, yfin),
                    new Vector3(-rmax, tl, 0f), new Vector3(-zm * 1.4f, tl, -yfin), new Vector3(-zm, tl, -yfin),
                    new Vector3(0f, tl, -yfin + w), new Vector3(zm, tl, -yfin), new Vector3(zm * 1.4f, tl, -yfin)
                });
            }
            Loft(c, papo, 0, true, true);

            // cruz perpendicular a la hoja: cada rama es una Bezier con ligera caida y estrechamiento
            for (int sg = -1; sg <= 1; sg += 2)
            {
                // The cross arm leaves the centre at y = 0.004, reaches x = ±0.275 and droops to y
                // = -0.060. The ball on the next line sits just below that end, at -0.068.
                RamaB(c, new[]
                {
                    new Vector3(0f, 0.004f, 0f), new Vector3(sg * 0.120f, 0.004f, 0f),
                    new Vector3(sg * 0.220f, -0.006f, 0f), new Vector3(sg * 0.270f, -0.035f, 0f),
                    new Vector3(sg * 0.275f, -0.060f, 0f)
                }, 0.011f, 0.0075f, 1, 8);
                Elipsoide(c, new Vector3(sg * 0.275f, -0.068f, 0f), new Vector3(0.014f, 0.016f, 0.014f), 1, 10, 6);
                AnillaX(c, new Vector3(0f, -0.022f, sg * 0.030f), 0.030f, 0.0050f, 1);
            }
            Caja(c, new Vector3(0f, 0.004f, 0f), new Vector3(0.050f, 0.026f, 0.030f), 1);

            // empunadura: diametro buffado
            const float empLen = 0.38f;
            const float empTop = 0.017f;
            // The grip is two equal halves. cy = 0 covers y 0.017 to 0.207 and cy = 1 covers 0.207
            // to 0.397. Each half swells from radius 0.0165 to 0.0205 at its middle and is scaled
            // in Z by 0.85.
            for (int cy = 0; cy < 2; cy++)
            {
                var anillosEmp = new List<List<Vector3>>();
                for (int k = 0; k < 7; k++)
                {
                    float t = k / 6f;
                    float y = empTop + empLen * (cy * 0.5f + 0.5f * t);
                    float rad = 0.0165f + 0.004f * Mathf.Sin(Mathf.PI * t);
                    var ring = new List<Vector3>();
                    for (int i = 0; i < 14; i++)
                    {
                        float a = 2f * Mathf.PI * i / 14f;
                        ring.Add(new Vector3(rad * Mathf.Cos(a), y, rad * 0.85f * Mathf.Sin(a)));
                    }
                    anillosEmp.Add(ring);
                }
                Loft(c, anillosEmp, 2, true, true);
            }
            // This ring sits at y = 0.207, where the two grip halves meet.
            ToroTumbado(c, new Vector3(0f, empTop + empLen * 0.5f, 0f), 0.0175f, 0.004f, 1, 16, 6);
            // The pommel centre is 0.035 above the grip top at 0.397. With a Y half-extent of
            // 0.040 it overlaps the grip end. The small cap follows at y = 0.475.
            Elipsoide(c, new Vector3(0f, empTop + empLen + 0.035f, 0f),
                new Vector3(0.030f, 0.040f, 0.030f), 1, 14, 9);
            Elipsoide(c, new Vector3(0f, empTop + empLen + 0.078f, 0f), new Vector3(0.009f, 0.008f, 0.009f), 1, 8, 5);

            return Terminar(Facetar(c), "zweihander", 3);
        }

        // Cimitarra: hoja muy curva que se ensancha hacia la punta y remata redondeada;
        // cruzeta corta de dos ramas con bolas, empunadura con anillos y pomo globular.
        private static Mesh HacerCimitarra()
        {
            var c = new Constructor();
            HojaCurva(c, 0.74f,
                t => t < 0.78f ? 0.026f + 0.050f * Mathf.Pow(t / 0.78f, 1.6f)
                               : 0.076f * Mathf.Sqrt(Mathf.Max(0f, 1f - Mathf.Pow((t - 0.78f) / 0.22f, 1.8f))),
                t => 0.0042f * (1f - 0.35f * t),
                0.15f, 0, 70);
            // This must stay right after HojaCurva. At this point the Constructor holds only the
            // blade, so only the blade is shifted. Moving the loop later would also move the guard
            // and grip.
            for (int i = 0; i < c.v.Count; i++)
                c.v[i] += new Vector3(-0.0042f, 0f, 0f);   // hoja centrada en X

            Caja(c, new Vector3(0.008f, 0.006f, 0f), new Vector3(0.040f, 0.014f, 0.024f), 1);
            for (int sg = -1; sg <= 1; sg += 2)
            {
                RamaB(c, new[]
                {
                    new Vector3(0.008f, 0.006f, 0f), new Vector3(0.008f + sg * 0.060f, 0.004f, 0f),
                    new Vector3(0.008f + sg * 0.085f, -0.015f, 0f), new Vector3(0.008f + sg * 0.088f, -0.035f, 0f)
                }, 0.0065f, 0.0045f, 1, 8);
                Elipsoide(c, new Vector3(0.008f + sg * 0.088f, -0.040f, 0f), new Vector3(0.008f, 0.009f, 0.008f), 1, 8, 5);
            }
            Caja(c, new Vector3(0.008f, -0.020f, 0f), new Vector3(0.022f, 0.035f, 0.012f), 1);

            var p = new[] { new Vector3(0.008f, 0.013f, 0f), new Vector3(0.011f, 0.050f, 0f),
                new Vector3(0.016f, 0.090f, 0f), new Vector3(0.026f, 0.125f, 0f) };
            RamaB(c, p, 0.0135f, 0.0125f, 2, 12);
            // Five rings at fractions 0.1, 0.3, 0.5, 0.7 and 0.9 of the straight chord from p[0]
            // to p[3], not of the curve itself.
            for (int k = 0; k < 5; k++)
                ToroTumbado(c, Vector3.Lerp(p[0], p[3], (k + 0.5f) / 5f), 0.0145f, 0.0017f, 1, 14, 4);
            RamaB(c, new[] { new Vector3(0.026f, 0.122f, 0f), new Vector3(0.036f, 0.140f, 0f),
                new Vector3(0.050f, 0.148f, 0f), new Vector3(0.064f, 0.145f, 0f) }, 0.016f, 0.009f, 1, 10);
            Elipsoide(c, new Vector3(0.066f, 0.144f, 0f), new Vector3(0.011f, 0.011f, 0.011f), 1, 10, 6); // pomo globular
            // The two rubies mirror each other at z = ±0.012 and use index 3, unlike the other
            // pieces.
            Elipsoide(c, new Vector3(0.034f, 0.138f, 0.012f), new Vector3(0.006f, 0.006f, 0.004f), 3, 8, 4); // rubi plano
            Elipsoide(c, new Vector3(0.034f, 0.138f, -0.012f), new Vector3(0.006f, 0.006f, 0.004f), 3, 8, 4);
            return Terminar(Facetar(c), "cimitarra", 4);
        }

        // Soporte de casco (peana): perfil en tres tramos - base con pie que se abre en
        // reborde de taza, fuste que se estrecha suavemente, y cojin arriba donde asienta
        // el casco.
        private static Mesh HacerSoporteCasco()
        {
            var c = new Constructor();
            const float altura = 0.395f;
            // In each profile the first column starts and ends at 0. The pieces overlap in height:
            // the foot ends at 0.032 while the shaft starts at 0.03, and the shaft ends at 0.365
            // while the cushion starts at 0.359.
            Torno(c, new[,]
            {
                {0f, 0f}, {0.100f, 0f}, {0.102f, 0.010f}, {0.098f, 0.018f}, {0.092f, 0.020f},
                {0.090f, 0.028f}, {0.080f, 0.032f}, {0f, 0.032f}
            }, 0, 32, true, true);   // pie con reborde de taza
            Torno(c, new[,]
            {
                {0f, 0.03f}, {0.021f, 0.03f}, {0.022f, 0.08f}, {0.020f, 0.20f},
                {0.016f, altura - 0.03f}, {0f, altura - 0.03f}
            }, 0, 16, true, true);   // fuste
            Torno(c, new[,]
            {
                {0f, altura - 0.036f}, {0.030f, altura - 0.036f}, {0.055f, altura - 0.030f},
                {0.062f, altura - 0.020f}, {0.060f, altura - 0.008f}, {0.045f, altura - 0.002f},
                {0.025f, altura}, {0f, altura}
            }, 0, 28, true, true);   // cojin: hombro generoso y tapa plana de asiento

            // piezas de cuero en el frente del pie y del cojin
            Caja(c, new Vector3(0f, 0.0335f, 0.066f), new Vector3(0.018f, 0.005f, 0.036f), 1);
            Caja(c, new Vector3(0f, altura - 0.017f, 0.064f), new Vector3(0.014f, 0.012f, 0.014f), 1);
            return Terminar(Facetar(c), "soporte casco", 2);
        }

        // ---------- exportador Wavefront OBJ ----------
        private static void GuardarObj(Mesh m, string ruta)
        {
            // Only positions and faces are written, with no normals or UVs. Vertices are written
            // once for the whole mesh, so face indices from every submesh refer to the same list.
            var sb = new StringBuilder();
            CultureInfo inv = CultureInfo.InvariantCulture;
            // "R" keeps each float exact when read back, and InvariantCulture forces '.' as the
            // decimal mark whatever the system locale.
            foreach (Vector3 q in m.vertices)
                sb.Append("v ").Append(q.x.ToString("R", inv)).Append(' ')
                    .Append(q.y.ToString("R", inv)).Append(' ')
                    .Append(q.z.ToString("R", inv)).Append('\n');
            for (int s = 0; s < m.subMeshCount; s++)
            {
                // Each submesh becomes a group named sub0, sub1 and so on.
                sb.Append("g sub").Append(s).Append('\n');
                int[] t = m.GetTriangles(s);
                for (int i = 0; i < t.Length; i += 3)
                    sb.Append("f ").Append(t[i] + 1).Append(' ').Append(t[i + 1] + 1)
                        .Append(' ').Append(t[i + 2] + 1).Append('\n');
            }
            // Any existing file at ruta is overwritten, and IO errors are not caught here.
            File.WriteAllText(ruta, sb.ToString());
        }

        // parche 2D a doble cara: f da el punto para (u, v) y fuera la normal exterior
        private static void Placa2(Constructor k, Func<float, float, Vector3> f, int nu, int nv,
            int sub, Func<Vector3, Vector3> fuera)
        {
            // The grid holds (nu + 1) x (nv + 1) samples. For nu = 2 and nv = 3 that is 12 points
            // and 6 cells.
            var g = new Vector3[nu + 1, nv + 1];
            var id = new int[nu + 1, nv + 1];
            for (int a = 0; a <= nu; a++)
                for (int b = 0; b <= nv; b++)
                {
                    g[a, b] = f((float)a / nu, (float)b / nv);
                    id[a, b] = k.Punto(g[a, b], Vector2.zero);
                }
            for (int a = 0; a < nu; a++)
                for (int b = 0; b < nv; b++)
                {
                    // The outward normal for a cell is taken at the midpoint of its a,b to a+1,b+1
                    // diagonal.
                    Vector3 o = fuera((g[a, b] + g[a + 1, b + 1]) * 0.5f);
                    // Each cell gives two triangles facing o and, in the next two calls, the same
                    // two with reversed winding facing -o. This makes the patch visible from both
                    // sides.
                    k.Tri(sub, id[a, b], id[a + 1, b], id[a + 1, b + 1], o);
                    k.Tri(sub, id[a, b], id[a + 1, b + 1], id[a, b + 1], o);
                    k.Tri(sub, id[a, b], id[a + 1, b + 1], id[a + 1, b], -o);
                    k.Tri(sub, id[a, b], id[a, b + 1], id[a + 1, b + 1], -o);
                }
        }

        private static void Quad2(Constructor k, Vector3 c1, Vector3 c2, Vector3 c3, Vector3 c4,
            int sub, Vector3 fuera)
        {
            // The quad is split along the c1 to c3 diagonal.
            int a = k.Punto(c1, Vector2.zero), b = k.Punto(c2, Vector2.zero);
            int e = k.Punto(c3, Vector2.zero), f = k.Punto(c4, Vector2.zero);
            // The same two triangles are emitted once with fuera and once with -fuera, with
            // unchanged vertex order.
            foreach (Vector3 o in new[] { fuera, -fuera })
            {
                k.Tri(sub, a, b, e, o);
                k.Tri(sub, a, e, f, o);
            }
        }

        // interpolacion lineal por tramos con extremos planos
        private static float Interp(float x, float[] xs, float[] ys)
        {
            // xs must be ascending and no longer than ys. An empty xs throws. Below the first x
            // the result is ys[0], and above the last x it is the last ys value.
            if (x <= xs[0]) return ys[0];
            for (int i = 0; i < xs.Length - 1; i++)
                if (x <= xs[i + 1])
                    return Mathf.Lerp(ys[i], ys[i + 1], (x - xs[i]) / (xs[i + 1] - xs[i]));
            return ys[ys.Length - 1];
        }

        private static Vector3 Plano(Vector3 m) => new Vector3(m.x, 0f, m.z);

        private static Vector3 KCupula(float a, float t, float off)
        {
            // At t = 0 this gives r = KR, and at t = 1 it gives 0. The exponent 2.2 keeps the side
            // fuller before it closes in. Max stops t above 1 from making the root negative.
            float r = KR * Mathf.Sqrt(Mathf.Max(0f, 1f - Mathf.Pow(t, 2.2f))) * (1f - 0.05f * t);
            // The cosine ripples the radius by ±1.2% with 32 lobes around a full turn of a.
            r *= 1f + 0.012f * Mathf.Cos(a * 32f);   // transicion suave, sin dientes
            // off is added after the ripple, so it shifts every point by the same amount rather
            // than scaling with r.
            r += off;
            return new Vector3(r * Mathf.Sin(a), KHB * t, r * Mathf.Cos(a) * KFZ);
        }

        private static Vector3 MP(int f, int c, int s)
        {
            float ch = MANCHO[f];
            // s mirrors the X offset. When ch is not 1, Z blends MZB[c] by 0.5 + 0.5 * ch and adds
            // a small term that grows with c. For ch = 0.5 and c = 2 that is MZB[2] * 0.75 +
            // MFZ[f][2] + 0.02 * 0.5 * 0.5 = ... + 0.005. c / 4f is float division.
            return MD + new Vector3(s * MXS[c] * ch,
                MFY[f][c], MZB[c] * (ch == 1f ? 1f : 0.5f + 0.5f * ch) + MFZ[f][c] + 0.02f * (1f - ch) * (c / 4f));
        }
    }
}
