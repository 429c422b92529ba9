/*
 * Builds the meshes for three bonsai trees, a katana, a zweihander, a scimitar and two stands from
 * primitive parts, with helpers for curved blades, rotated rings and double-sided grids, and an
 * OBJ exporter. Each Hacer method creates a fresh Constructor, adds parts to it, and returns
 * Terminar(Facetar(k), name, count). Some methods move or rotate every vertex already in k.v
 * partway through, so call order decides which parts a transform reaches. The bonsai methods
 * reseed the shared static azar, so their random draws repeat on every call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
namespace AdornosMod
{
    public partial class Plugin : BaseUnityPlugin
    {
        private static Mesh HacerBonsaiPino()
        {
            // Reseeding with a fixed value gives the same draws from azar on every call, so each
            // rebuild of this tree gives the same shape.
            azar = new System.Random(7);
            var k = new Constructor();
            Maceta(k, 0.22f, 0.150f, 0.045f, 0, 1, false);
            var pts = RamaB(k, new Vector3[] {
                new Vector3(0f,0.040f,0f), new Vector3(0.020f,0.080f,0.005f), new Vector3(-0.015f,0.130f,0f),
                new Vector3(0.010f,0.180f,-0.005f), new Vector3(0.035f,0.220f,0f), }, 0.022f, 0.008f, 2, 6);
            var ramas = new List<Vector3>();
            // Each row holds the attach height, the side sign, the sideways reach and the extra
            // rise of one side branch.
            float[,] LAT = { {0.090f,-1,0.080f,0f}, {0.130f,+1,0.070f,0.005f}, {0.170f,-1,0.050f,0f} };
            for (int i = 0; i < 3; i++)
            {
                // Dividing the height by 0.22, the y of the last trunk control point, gives a
                // fraction of the returned point list. For example, 0.090 / 0.22 ≈ 0.41 of the way
                // along it. All three heights are below 0.22, so the index stays below pts.Count.
                Vector3 p0 = pts[(int)(LAT[i, 0] / 0.22f * pts.Count)];
                // The branch end is the attach point moved by side × reach in x and by rise +
                // 0.010 in y, with a small z jitter from Normal(). For example, row 1 gives x
                // +0.070 and y +0.015.
                Vector3 p2 = p0 + new Vector3(LAT[i, 1] * LAT[i, 2], LAT[i, 3] + 0.010f, Normal() * 0.010f);
                RamaB(k, new Vector3[] { p0, (p0 + p2) / 2f + new Vector3(0f, 0.010f, 0f), p2 }, 0.008f, 0.004f, 2, 6);
                ramas.Add(p2);
            }
            // A fourth foliage centre sits 0.015 above the trunk tip, so the loop below places
            // four clouds.
            ramas.Add(pts[pts.Count - 1] + new Vector3(0f, 0.015f, 0f));
            for (int i = 0; i < ramas.Count; i++)
                Nube(k, ramas[i], new Vector3(i < 3 ? 0.060f : 0.045f, 0.022f, 0.045f), 3, 5, 0.6f);
            return Terminar(Facetar(k), "bonsai pino", 4);
        }

        private static Mesh HacerBonsaiArce()
        {
            // A different fixed seed from the other trees keeps this tree repeatable and gives it
            // its own pattern.
            azar = new System.Random(8);
            var k = new Constructor();
            // 1) Maceta
            Maceta(k, 0.20f, 0.170f, 0.045f, 0, 1, true);
            // 2) Tronco ancho y macizo
            RamaB(k, new Vector3[] {
                new Vector3(0f,0.040f,0f), new Vector3(0.006f,0.075f,0f), new Vector3(-0.004f,0.110f,0.003f),
                new Vector3(0f,0.150f,0f), new Vector3(0f,0.290f,0f), }, 0.026f, 0.006f, 2, 6);
            // 3) Raices del nebari: seis que se abren hacia fuera
            for (int i = 0; i < 6; i++)
            {
                // The six roots are spaced 60° apart, starting at 0.2 rad. Each starts at y 0.055
                // and ends 0.045 out and lower, at y 0.042, so it flares toward the rim.
                float an = i * 2 * Mathf.PI / 6f + 0.2f;
                Vector3 dir = new Vector3(Mathf.Cos(an), 0f, Mathf.Sin(an));
                RamaB(k, new Vector3[] { new Vector3(0f,0.055f,0f),
                    new Vector3(0, 0.048f, 0) + dir * 0.025f, new Vector3(0, 0.042f, 0) + dir * 0.045f }, 0.011f, 0.003f, 2, 5);
            }
            // 4) Copa en anillos de nubes, cada vez menores hacia arriba
            float[,] ANI = { {0.125f,0.100f}, {0.160f,0.085f}, {0.195f,0.068f}, { 0.230f,0.050f}, { 0.262f,0.033f}, { 0.290f,0.017f} };
            for (int i = 0; i < 6; i++)
            {
                // Each ANI row is a ring height and a ring radius. The radius shrinks from 0.100
                // to 0.017 going up, which tapers the crown.
                float h = ANI[i, 0], rr = ANI[i, 1];
                // Rings wider than 0.040 (the first four) get five clouds and the top two get
                // three.
                int nr = rr > 0.040f ? 5 : 3;
                for (int j = 0; j < nr; j++)
                {
                    // Adding i × 0.9 rad turns each ring against the one below, so the clouds do
                    // not stack in columns.
                    float an = j * 2 * Mathf.PI / nr + i * 0.9f;
                    Vector3 dir = new Vector3(Mathf.Cos(an), 0f, Mathf.Sin(an));
                    // Every ring except the top one (radius 0.017) gets a twig from the axis out
                    // to 0.7 of its radius.
                    if (rr > 0.030f) // rama sutil desde el centro
                        RamaB(k, new Vector3[] { new Vector3(0,h-0.012f,0), dir * rr * 0.7f + new Vector3(0,h-0.004f,0) }, 0.005f, 0.002f, 2, 4);
                    // A cloud sits at 0.75 of the ring radius and is rr × 0.55 + 0.012 wide. For
                    // rr = 0.100 that is 0.067.
                    Nube(k, dir * rr * 0.75f + new Vector3(0, h, 0), new Vector3(rr*0.55f + 0.012f, 0.016f, rr*0.55f + 0.012f), 3, 3, 0.7f);
                }
                // A central cloud 0.006 above each ring fills the middle of that ring.
                Nube(k, new Vector3(0, h + 0.006f, 0), new Vector3(rr*0.6f + 0.010f, 0.018f, rr*0.6f + 0.010f), 3, 2, 0.7f);
            }
            return Terminar(Facetar(k), "bonsai arce", 4);
        }

        private static Mesh HacerBonsaiCerezo()
        {
            azar = new System.Random(9);
            var k = new Constructor(); 
            Maceta(k, YH, 0.300f, 0.035f, 0, 1, true);
            // A wide flat ellipsoid at y 0.035 forms a low layer 0.128 across, under the trunk and
            // roots.
            Elipsoide(k, new Vector3(0, 0.035f, 0), new Vector3(0.128f, 0.028f, 0.128f), 5, 14, 6);
            // --- Tronco y raices ---
            var pts = RamaB(k, new Vector3[] { new Vector3(0, 0.045f, 0), new Vector3(0.016f, 0.085f, 0),
              new Vector3(-0.006f, 0.125f, 0.004f), new Vector3(0.008f, 0.16f, 0f) }, 0.022f, 0.012f, 2, 6);
            // Five short roots run 72° apart from y 0.070 down to 0.062, reaching 0.026 outward.
            for (int i = 0; i < 5; i++)
            {
                float an = i * 2 * Mathf.PI / 5f;
                Vector3 dir = new Vector3(Mathf.Cos(an), 0f, Mathf.Sin(an));
                RamaB(k, new Vector3[] { new Vector3(0, 0.070f, 0), new Vector3(0, 0.062f, 0) + dir * 0.026f }, 0.010f, 0.004f, 2, 5);
            }
            // --- Ramas desde la cima del tronco, con flores en cada nudo ---
            Vector3 top = pts[pts.Count - 1];
            // Six branches leave the trunk top, 60° apart, starting at 0.4 rad.
            for (int i = 0; i < 6; i++)
            {
                float an = i * 2 * Mathf.PI / 6f + 0.4f;
                Vector3 dir = new Vector3(Mathf.Cos(an), 0f, Mathf.Sin(an));
                // The reach is drawn from azar in 0.110–0.140. The draws follow the seed set at
                // the start, so the branches come out the same on each build.
                float s = 0.110f + 0.030f * (float)azar.NextDouble();
                // Each branch rises to a waypoint at 0.45 of its reach (+0.030), then to a knot at
                // full reach (+0.035), and then droops to a tip at 1.25 of its reach (+0.015).
                // With s = 0.120 these lie 0.054, 0.120 and 0.150 out.
                Vector3 pW = top + dir * s * 0.45f + new Vector3(0, 0.030f, 0);
                Vector3 pD = top + dir * s + new Vector3(0, 0.035f, 0);
                Vector3 pB = top + dir * s * 1.25f + new Vector3(0, 0.015f, 0);
                RamaB(k, new Vector3[] { top, pW, pD, pB }, 0.008f, 0.0025f, 2, 5);
                Vector3[] nd = new Vector3[] { pW, pD, pB };
                float[] tl = new float[] { 0.040f, 0.038f, 0.030f };
                for (int n = 0; n < 3; n++)
                {
                    // A blossom cluster floats 0.025 above each node. Its width shrinks from 0.040
                    // to 0.030 toward the tip.
                    Flores(k, nd[n] + new Vector3(0, 0.025f, 0),
                        new Vector3(tl[n], 0.026f, tl[n]), 3, 4, 12);
                    // A smaller cluster hangs under the tip of branches 0, 2 and 4.
                    if (n == 2 && i % 2 == 0) // flores colgando solo en ramas alternas
                        Flores(k, nd[n] + new Vector3(0, -0.006f, 0),
                            new Vector3(tl[n] * 0.5f, 0.025f, tl[n] * 0.5f), 3, 4, 4);
                }
            }
            // One larger cluster, 0.070 above the trunk top, caps the crown.
            Flores(k, top + new Vector3(0, 0.070f, 0), new Vector3(0.060f, 0.030f, 0.060f), 3, 4, 18);
            // --- Petalos cayendo alrededor de la copa ---
            for (int i = 0; i < 14; i++)
            {
                // Each falling petal gets an angle and a radius from Uni.
                float an = Uni(0, 2 * Mathf.PI), rr = Uni(0.020f, 0.14f);
                // Its height drops by 0.15 × rr², so petals further out sit lower. At rr = 0.14
                // the drop is about 0.003.
                Vector3 pc = top + new Vector3(rr * Mathf.Cos(an), 0.045f + Uni(-0.010f, 0.025f) - 0.15f * rr * rr,
                    rr * Mathf.Sin(an));
                Caja(k, pc, new Vector3(0.010f, 0.004f, 0.006f), 6);
            }
            for (int i = 0; i < 9; i++) // unos pocos en la bandeja
            {
                float an = Uni(0, 2 * Mathf.PI), rr = Uni(0.040f, 0.12f);
                // These petals follow y = 0.050 − 1.5 × rr². At rr = 0.04 that is about 0.048, and
                // at rr = 0.12 it is about 0.028.
                Caja(k, new Vector3(rr * Mathf.Cos(an), 0.050f - 1.5f * rr * rr, rr * Mathf.Sin(an)),
                    new Vector3(0.008f, 0.002f, 0.006f), 4);
            }
            return Terminar(Facetar(k), "bonsai cerezo", 7);
        }

        /// <summary>Centro de las secciones de una hoja.</summary>
        private static Vector3 CentroHoja(float t, float L, float sori)
            { return new Vector3(-sori * t * t, -L * t, 0f); }

        /// <summary>Hoja genérica curva (arriba en Z, filo en X).</summary>
        private static void HojaCurva(Constructor k, float L, Func<float, float> ancho,
            Func<float, float> grueso, float sori, int sub, int n)
        {
            // One section is built per station t = i/n, so n = 50 gives 51 sections from hilt to
            // tip.
            var hn = new List<List<Vector3>>();
            for (int i = 0; i <= n; i++)
            {
                float t = (float)i / n;
                // The tangent is a central difference over ±0.001, clamped to [0,1], so the end
                // sections still get a direction.
                Vector3 d = (CentroHoja(Mathf.Min(1, t + 0.001f), L, sori)
                    - CentroHoja(Mathf.Max(0, t - 0.001f), L, sori)).normalized;
                // The perpendicular in the XY plane is flipped, if needed, to point toward +x.
                // This keeps the edge on the same side along the whole curve.
                Vector3 lat = new Vector3(-d.y, d.x, 0);
                if (lat.x < 0) lat = -lat;
                // The width is held at 0.0006 or more, so a width that reaches zero at the tip
                // still leaves a section that is not flat.
                float e = Mathf.Max(ancho(t), 0.0006f), gz = grueso(t);
                Vector3 c = CentroHoja(t, L, sori), um = Vector3.forward;
                // The seven-point section starts at the edge (+lat × e), passes the flank, the +z
                // face and the back, whose two points sit 0.0015 behind the spine, then the −z
                // face, and returns along the lower flank.
                hn.Add(new List<Vector3> { c + lat * e, c + lat * e * .55f + um * gz * .55f, c + um * gz,
                    c - lat * 0.0015f + um * gz * .5f, c - lat * 0.0015f - um * gz * .5f, c - um * gz,
                    c + lat * e * .55f - um * gz * .55f });
            }
            // The flags passed to Loft match those of the other closed sections in this file.
            Loft(k, hn, sub, true, true);
        }

        // ========= KATANA =========

        private static Mesh HacerKatana()
        {
            // The blade below is 0.031 − 0.007t wide up to t = 0.93. From there an elliptical
            // taper starts at 0.02449, the same value at that t, and reaches zero at t = 1.
            // CentroHoja bends it 0.020 toward −x at the tip.
            var k = new Constructor();
            // Hoja: ancho casi constante y punta redondeada
            HojaCurva(k, 0.710f,
                t => t < 0.930f ? 0.031f - 0.007f * t
                    : 0.024489999f * Mathf.Sqrt(Mathf.Max(0, 1 - ((t - 0.93f) / 0.07f) * ((t - 0.93f) / 0.07f))),
                t => 0.0036f * (1 - YH * t), 0.020f, 0, 50);
            // Habaki
            Caja(k, new Vector3(0.0145f, -0.018f, 0f), new Vector3(0.035f, 0.036f, 0.016f), 2);
            // This shift moves only what exists so far, the blade and the habaki. It must run
            // before the tsuba is added, or the tsuba would move too.
            for (int s = 0; s < k.v.Count; s++) k.v[s] += new Vector3(-0.0115f, 0, 0);
            // Tsuba con dos seppa
            Torno(k, new float[,] { { 0f, 0f }, { 0.041f, 0f }, { 0.042f, 0.003f }, { 0.042f, 0.006f }, { 0.041f, 0.009f }, { 0f, 0.009f } },
                1, 28, true, true);
            // Two thin washers of radius 0.025 sit at y 0 and 0.009, the bottom and top faces of
            // the 0.009-thick disc.
            foreach (float yc in new[] { 0f, 0.009f })
                Torno(k, new float[,] { { 0f, yc - 0.0015f }, { 0.025f, yc - 0.0015f }, { 0.025f, yc + 0.0015f }, { 0f, yc + 0.0015f } },
                    2, 16, true, true);
            // Cuatro piezas sobre la tsuba
            for (int q = 0; q < 4; q++)
            {
                // The four blocks sit at 45°, 135°, 225° and 315° on an ellipse of 0.030 by 0.024.
                float an = Mathf.PI / 4 + q * Mathf.PI / 2;
                Caja(k, new Vector3(0.030f * Mathf.Cos(an), 0.0045f, 0.024f * Mathf.Sin(an)),
                    new Vector3(0.008f, 0.0094f, 0.006f), 4);
            }
            // Empuñadura larga con ito en espiral (cordón en ambas caras)
            float len = 0.27f, bot = 0.0105f;
            Caja(k, new Vector3(0.003f, bot + 0.012f, 0), new Vector3(0.034f, 0.024f, 0.026f), 1); // madera
            var rn = new List<List<Vector3>>();
            // The grip is lofted from six elliptical rings, 0.016 by 0.0122 and offset 0.003 in x.
            // They are spaced len/5 apart from bot + 0.020 up to bot + 0.020 + len.
            for (int v = 0; v < 6; v++)
            {
                var rg = new List<Vector3>();
                for (int a = 0; a < 16; a++)
                {
                    float an = 2 * Mathf.PI * a / 16;
                    rg.Add(new Vector3(0.016f * Mathf.Cos(an) + 0.003f, bot + 0.020f + len * v / 5f, 0.0122f * Mathf.Sin(an)));
                }
                rn.Add(rg);
            }
            Loft(k, rn, 3, true, true);
            // The wrap covers len − 0.03 in nine turns. Each turn is h2 = 0.24 / 9 ≈ 0.0267 high.
            int turns = 9; float h2 = (len - 0.03f) / turns;
            for (int t = 0; t < turns; t++)
            {
                float ytop = bot + 0.03f + t * h2;
                // On each face (z sign), two strands cross diagonally in every turn, which gives a
                // diamond pattern. Their middle points bulge to z ±0.0145, clear of the grip.
                for (int sgn = -1; sgn <= 1; sgn += 2)
                {
                    RamaB(k, new[] { new Vector3(0.022f, ytop, sgn * 0.0105f), new Vector3(0.003f, ytop + 0.5f * h2, sgn * 0.0145f),
                        new Vector3(-0.013f, ytop + h2, sgn * 0.0105f) }, 0.0042f, 0.0042f, 4, 4);
                    RamaB(k, new[] { new Vector3(-0.013f, ytop, sgn * 0.0105f), new Vector3(0.003f, ytop + 0.5f * h2, sgn * 0.0145f),
                        new Vector3(0.022f, ytop + h2, sgn * 0.0105f) }, 0.0042f, 0.0042f, 4, 4);
                }
            }
            // Menuki a los lados
            Elipsoide(k, new Vector3(0.003f, bot + 0.13f, 0.0155f), new Vector3(0.013f, 0.006f, 0.004f), 2, 10, 5);
            // The second statement on this line caps the grip end with a box centred 0.008 above
            // the top ring.
            Elipsoide(k, new Vector3(0.003f, bot + 0.17f, -0.0155f), new Vector3(0.013f, 0.006f, 0.004f), 2, 10, 5);            Caja(k, new Vector3(0.003f, bot + 0.020f + len + 0.008f, 0), new Vector3(0.034f, 0.018f, 0.026f), 1);
            // Postura: la hoja queda horizontal
            for (int v = 0; v < k.v.Count; v++) k.v[v] = new Vector3(-k.v[v].y - 0.100f, k.v[v].x + 0.013f, k.v[v].z);
            // The loop just above sends (x, y) to (−y − 0.100, x + 0.013). The blade tip at y
            // −0.710 moves to x 0.610, the grip goes toward −x, and the +x edge now faces up.
            return Terminar(Facetar(k), "katana", 5);
        }

        private static Mesh HacerSoporteKatana()
        {
            var k = new Constructor();
            // The hook positions come from SoporteItem.poseKatana, so changing that pose moves the
            // hooks with it.
            Vector3 po = SoporteItem.poseKatana;
            Caja(k, new Vector3(0f, 0.012f, 0f), new Vector3(0.90f, 0.024f, 0.130f), 0); // barra
            foreach (float bx in new[] { -0.4f, 0.4f })
                Caja(k, new Vector3(bx, 0.012f, 0f), new Vector3(0.020f, 0.026f, 0.134f), 1); // pestañas
            // Colgaderos con ganchos a la altura de la pose
            float[,] hks = { { -0.27f, 0f }, { 0.30f, -0.0045f } };
            // Two hooks sit at pose.x − 0.27 and pose.x + 0.30. The second is 0.0045 lower.
            for (int i = 0; i < 2; i++)
            {
                float cx = po.x + hks[i, 0], y1 = po.y + hks[i, 1];
                // Each post runs from the bar top (0.024) up to y1, so its centre is the midpoint
                // and its height is y1 − 0.024. The pose y must be above 0.024 to keep that height
                // positive.
                Caja(k, new Vector3(cx, (0.024f + y1) / 2f, 0f), new Vector3(0.030f, y1 - 0.024f, 0.070f), 0);
                // Two prongs at z ±0.026 leave a gap of 0.052 − 0.018 = 0.034 between them, above
                // each post.
                foreach (float gz in new[] { -0.026f, 0.026f })
                    Caja(k, new Vector3(cx, y1 + 0.015f, gz), new Vector3(0.030f, 0.030f, 0.018f), 0);
                Caja(k, new Vector3(cx, 0.026f, 0), new Vector3(0.05f, 0.006f, 0.09f), 1); // base
            }
            return Terminar(Facetar(k), "soporte katana", 2);
        }

        /// <summary>Aro de alambre girado y llevado al centro c.</summary>
        private static void AnillaX(Constructor k, Vector3 c, float R, float r, int sub)
        {
            // The vertex count before the torus marks where its vertices start, so only the new
            // ring is transformed.
            int mk = k.v.Count;
            ToroDePie(k, Vector3.zero, R, r, sub, maxEscudos, 6);
            // Mapping (x, y, z) to (z, y, −x) turns the ring 90° about y before it is moved to c.
            for (int i = mk; i < k.v.Count; i++)
                k.v[i] = c + new Vector3(k.v[i].z, k.v[i].y, -k.v[i].x);
        }

        private static Mesh HacerZweihander()
        {
            var k = new Constructor();
            float len = 0.200f;
            // The blade below runs from −len to −len − bot, so its tip ends at y −1.32.
            float bot = 1.12f;
            var hn = new List<List<Vector3>>();
            // Two diamond sections, 0.034 wide and 0.012 thick at y 0 and −len, are lofted into a
            // straight block.
            foreach (float y in new[] { 0f, -len })
                hn.Add(new List<Vector3> { new Vector3(-0.017f, y, 0f), new Vector3(0, y, -0.006f),
                    new Vector3(0.017f, y, 0f), new Vector3(0, y, 0.006f) });
            Loft(k, hn, 0, true, true);
            hn = new List<List<Vector3>>();
            // Nine oval sections run from y −0.025 down 0.14. Their radius swells by up to 0.002
            // at mid-length because of the sine.
            for (int i = 0; i <= 8; i++)
            {
                float t = i / 8f, y = -0.025f - t * (len - 0.06f);
                float a = 0.0195f + 0.002f * Mathf.Sin(Mathf.PI * t);
                var ri = new List<Vector3>();
                for (int j = 0; j < 12; j++) { float an = 2 * Mathf.PI * j / 12; ri.Add(new Vector3(a * Mathf.Cos(an), y, a * 0.55f * Mathf.Sin(an))); }
                hn.Add(ri);
            }
            Loft(k, hn, 2, true, true);
            // Six thin rings are spaced 0.025 apart along that oval part, from y −0.035 to −0.160.
            for (int i = 0; i < 6; i++)
                ToroTumbado(k, new Vector3(0, -0.035f - i * 0.025f, 0), 0.021f, 0.0016f, 2, 14, 4);
            // Each side gets a hook that curves from near the centre out to x ±0.068 and up about
            // 0.045, ending in a small ball.
            for (int sgn = -1; sgn <= 1; sgn += 2)
            {
                RamaB(k, new Vector3[] {
                    new Vector3(sgn*0.012f,-len+0.005f,0), new Vector3(sgn*0.040f,-len+0.012f,0),
                    new Vector3(sgn*0.062f,-len+0.030f,0), new Vector3(sgn*0.068f,-len+0.050f,0) }, 0.0065f, 0.0035f, 1, 6);
                Elipsoide(k, new Vector3(sgn*0.068f,-len+0.052f,0), new Vector3(0.006f,0.007f,0.006f), 1, 8, 5);
            }
            // Hoja larga
            hn = new List<List<Vector3>>();
            for (int i = 0; i <= 30; i++)
            {
                float t = i / 30f, y = -len - bot * t;
                // The half-width follows the first formula up to t = 0.9, then falls linearly to
                // 0.0006 at t = 1.
                float ah = t < 0.9f ? 0.026f * (1 - YH * t) : 0.018980f * (1 - (t - 0.9f) / 0.1f) + 0.0006f;
                // The thickness tapers from 0.0048 at the base to 0.00312 at the tip.
                float e = 0.0048f * (1 - 0.35f * t);
                // The groove half-width holds at ah × YH until t = 0.6, then fades linearly to
                // zero at t = 0.75.
                float ersec = t < 0.6f ? ah * YH : ah * YH * Mathf.Max(0f, (0.75f - t) / 0.15f);
                // The groove depth ze scales with the same ratio, from 0.5e down to 0. At t =
                // 0.675 the ratio is 0.5, so ze = 0.25e.
                float ze = e * 0.5f * (ersec / (ah * YH));
                // The twelve-point section runs from one edge (+ah), along the +z face with the
                // groove dipped to e − ze at x 0, to the other edge, and back along the −z face.
                hn.Add(new List<Vector3> {
                    new Vector3(ah, y, 0), new Vector3(ersec * EscalaColgante, y, e), new Vector3(ersec, y, e),
                    new Vector3(0, y, e - ze), new Vector3(-ersec, y, e), new Vector3(-ersec * EscalaColgante, y, e),
                    new Vector3(-ah, y, 0), new Vector3(-ersec * EscalaColgante, y, -e), new Vector3(-ersec, y, -e),
                    new Vector3(0, y, -e + ze), new Vector3(ersec, y, -e), new Vector3(ersec * EscalaColgante, y, -e) });
            }
            Loft(k, hn, 0, true, true);
            // Guarda con brazos curvados y anillas laterales
            for (int sgn = -1; sgn <= 1; sgn += 2)
            {
                // The rings sit at y −0.022, below the guard bar at y 0.004.
                float yC = -0.022f;
                RamaB(k, new Vector3[] { new Vector3(0,0.004f,0), new Vector3(sgn*0.12f,0.004f,0),
                    new Vector3(sgn*0.22f,-0.006f,0), new Vector3(sgn*0.27f,-0.035f,0), new Vector3(sgn*0.275f,-0.060f,0) }, 0.011f, 0.0075f, 1, 8);
                Elipsoide(k, new Vector3(sgn*0.275f,-0.068f,0), new Vector3(0.014f,0.016f,0.014f), 1, 10, 6);
                // Each ring is centred 0.030 to one side in z with radius 0.030, so its inner side
                // reaches the blade plane.
                AnillaX(k, new Vector3(0, yC, sgn * 0.030f), 0.030f, 0.005f, 1);

            }
            // A central block 0.050 wide joins the two guard arms over the blade root.
            Caja(k, new Vector3(0, 0.004f, 0), new Vector3(0.050f, 0.026f, 0.030f), 1);
            // ===== Empuñadura en dos tramos abombados =====
            float BLADE = 0.017f;
            // The handle spans hH from y 0.017, split into two lofts of 0.19 each: 0.017–0.207 and
            // 0.207–0.397.
            float hH = 0.38f;
            for (int tt = 0; tt < 2; tt++)
            {
                hn = new List<List<Vector3>>();
                for (int i = 0; i <= 6; i++)
                {
                    // Each segment swells from radius 0.0165 at its ends to 0.0205 at its middle.
                    // The section is squashed to 0.85 in z.
                    float t = i / 6f, y = BLADE + hH * (tt * 0.5f + 0.5f * t), a = 0.0165f + 0.004f * Mathf.Sin(Mathf.PI * t);
                    var ri = new List<Vector3>();
                    for (int j = 0; j < 14; j++) { float an = 2 * Mathf.PI * j / 14; ri.Add(new Vector3(a * Mathf.Cos(an), y, a * 0.85f * Mathf.Sin(an))); }
                    hn.Add(ri);
                }
                Loft(k, hn, 2, true, true);
            }
            // Anillo entre los dos tramos
            ToroTumbado(k, new Vector3(0, BLADE + hH * 0.5f, 0), 0.0175f, 0.0040f, 1, 16, 6);
            // Remate: pomo y botón
            float yBase = BLADE + hH;
            // The pommel is centred 0.035 above the handle top (y 0.432), and the button sits
            // above it at 0.475.
            Elipsoide(k, new Vector3(0, yBase + 0.035f, 0), new Vector3(0.030f, 0.040f, 0.030f), 1, 14, 9);
            Elipsoide(k, new Vector3(0, yBase + 0.078f, 0), new Vector3(0.009f, 0.008f, 0.009f), 1, 8, 5);

            return Terminar(Facetar(k), "zweihander", 3);
        }

        private static Mesh HacerCimitarra()
        {
            // The blade below widens from 0.026 as a 1.6 power up to 0.076 at t = EspAlto. From
            // there it narrows and reaches zero 0.22 later. HojaCurva keeps a minimum width where
            // it is zero. The bend of 0.15 puts the tip 0.15 toward −x.
            var k = new Constructor();
            // Hoja curva que se ensancha hacia la punta
            HojaCurva(k, 0.740f,
                t => t < EspAlto ? 0.026f + 0.050f * Mathf.Pow(t / EspAlto, 1.6f)
                    : 0.076f * Mathf.Sqrt(Mathf.Max(0f, 1f - Mathf.Pow((t - EspAlto) / 0.22f, 1.8f))),
                t => 0.0042f * (1 - 0.35f * t), 0.15f, 0, 70);
            // Like the katana, only the blade exists yet, so this shift does not touch the guard
            // or grip.
            for (int i = 0; i < k.v.Count; i++) k.v[i] += new Vector3(-0.0042f, 0, 0);
            // Guarda con brazos curvados
            Caja(k, new Vector3(0.008f,0.006f,0), new Vector3(0.040f,0.014f,0.024f), 1);
            for (int sg = -1; sg <= 1; sg += 2)
            {
                // The guard arms go out to x 0.008 ± 0.088 and curl down to y −0.035, each with a
                // ball below its end.
                RamaB(k, new Vector3[] { new Vector3(0.008f,0.006f,0), new Vector3(0.008f+sg*0.060f,0.004f,0),
                    new Vector3(0.008f+sg*0.085f,-0.015f,0), new Vector3(0.008f+sg*0.088f,-0.035f,0) }, 0.0065f, 0.0045f, 1, 8);
                Elipsoide(k, new Vector3(0.008f+sg*0.088f,-0.040f,0), new Vector3(0.008f,0.009f,0.008f), 1, 8, 5);
            }
            // A small tab hangs 0.020 below the guard, on the blade side.
            Caja(k, new Vector3(0.008f,-0.020f,0), new Vector3(0.022f,0.035f,0.012f), 1);
            // Mango con anillos
            var bs = new[] { new Vector3(0.008f,0.013f,0), new Vector3(0.011f,0.050f,0), new Vector3(0.016f,0.090f,0), new Vector3(0.026f,0.125f,0) };
            RamaB(k, bs, 0.0135f, 0.0125f, 2, 12);
            // The rings are placed along the straight line from bs[0] to bs[3], at fractions 0.1,
            // 0.3, 0.5, 0.7 and 0.9, not along the curve.
            for (int i = 0; i < 5; i++)
                ToroTumbado(k, Vector3.Lerp(bs[0], bs[3], (i + 0.5f) / 5), 0.0145f, 0.0017f, 1, 14, 4);
            // Pomo curvado con ojos
            RamaB(k, new Vector3[] { new Vector3(0.026f,0.122f,0), new Vector3(0.036f,0.140f,0),
                new Vector3(0.050f,0.148f,0), new Vector3(0.064f,0.145f,0)}, 0.016f, 0.009f, 1, 10);
            Elipsoide(k, new Vector3(0.066f,0.144f,0), new Vector3(0.011f,0.011f,0.011f), 1, 10, 6);
            // Two small flattened spheres sit on the two faces of the pommel neck, at z ±0.012.
            Elipsoide(k, new Vector3(0.034f,0.138f,0.012f), new Vector3(0.006f,0.006f,0.004f), 3, 8, 4);
            Elipsoide(k, new Vector3(0.034f,0.138f,-0.012f), new Vector3(0.006f,0.006f,0.004f), 3, 8, 4);

            return Terminar(Facetar(k), "cimitarra", 4);
        }

        /// <summary>Soporte para el casco: base, fuste y cabezal torneados.</summary>
        private static Mesh HacerSoporteCasco()
        {
            // Each Torno profile lists pairs of (radius, height) turned around the y axis.
            var k = new Constructor();
            // The base top (0.032) overlaps the shaft foot (0.030), and the head starts at C −
            // 0.036, below the shaft top at C − 0.030, so the parts overlap and leave no gaps.
            float C = 0.395f; // cima
            // Base
            Torno(k, new float[,] { {0f,0f}, {0.100f,0}, {0.102f,0.010f}, {0.098f,0.018f}, {0.092f,0.020f},
              {0.090f,0.028f}, {0.080f,0.032f}, {0, 0.032f} }, 0, 32, true, true);
            // Fuste sobrio
            Torno(k, new float[,] { {0f,0.030f}, {0.021f,0.030f}, {0.022f,0.080f}, {0.020f,0.200f},
              {0.016f,C-0.030f}, {0f,C-0.030f} }, 0, 16, true, true);
            // Cabezal
            Torno(k, new float[,] { {0f,C-0.036f}, {0.030f,C-0.036f}, {0.055f,C-0.030f}, {0.062f,C-0.020f},
              {0.060f,C-0.008f}, {0.045f,C-0.002f}, {0.025f,C}, {0f,C} }, 0, 28, true, true);
            // This small box sits on the base top at z 0.066, out beside the shaft.
            Caja(k, new Vector3(0, 0.0335f, 0.066f), new Vector3(0.018f,0.005f,0.036f), 1);
            Caja(k, new Vector3(0, C-0.017f, 0.064f), new Vector3(0.014f,0.012f,0.014f), 1);
            return Terminar(Facetar(k), "soporte casco", 2);
        }

        
        // ---------- Exporta el mesh como .obj (solo para revisar fuera) ----------
        private static void GuardarObj(Mesh m, string ruta)
        {
            // Only positions and faces are written, with no normals or UVs.
            var sb = new System.Text.StringBuilder();
            // The invariant culture keeps a dot as the decimal separator whatever the system
            // locale is.
            var ci = System.Globalization.CultureInfo.InvariantCulture;
            // The "R" format writes each float so that it reads back to the same value.
            foreach (var v in m.vertices)
                sb.Append("v ").Append(v.x.ToString("R", ci)).Append(' ').Append(v.y.ToString("R", ci)).Append(' ').Append(v.z.ToString("R", ci)).Append('\n');
            for (int s = 0; s < m.subMeshCount; s++)
            {
                // Each submesh becomes its own OBJ group, named sub0, sub1 and so on.
                sb.Append("g sub").Append(s).Append('\n');
                var tr = m.GetTriangles(s);
                // OBJ indices start at 1, so each Unity index is raised by one.
                for (int i = 0; i < tr.Length; i += 3)
                    sb.Append("f ").Append(tr[i] + 1).Append(' ').Append(tr[i + 1] + 1).Append(' ').Append(tr[i + 2] + 1).Append('\n');
            }
            // WriteAllText replaces any file already at ruta.
            System.IO.File.WriteAllText(ruta, sb.ToString());
        }

        /// <summary>Rejilla nu*nv sobre una superficie f(u,v) en [0,1]².</summary>
        private static void Placa2(Constructor k, Func<float, float, Vector3> f, int nu, int nv, int sub, Func<Vector3, Vector3> fuera)
        {
            // A grid of (nu + 1) × (nv + 1) points is sampled. For example, nu = nv = 2 gives 9
            // points and 16 triangles.
            var p = new Vector3[nu + 1, nv + 1]; var id = new int[nu + 1, nv + 1];
            for (int i = 0; i <= nu; i++)
                for (int j = 0; j <= nv; j++)
                {
                    // f is sampled at u = i/nu and v = j/nv, so the grid reaches both ends of
                    // [0,1].
                    p[i, j] = f(i / (float)nu, j / (float)nv);
                    // The point index from Punto is stored, so neighbouring cells share their
                    // corner points.
                    id[i, j] = k.Punto(p[i, j], Vector2.zero);
                }
            for (int i = 0; i < nu; i++)
                for (int j = 0; j < nv; j++)
                {
                    // fuera is evaluated at the cell centre, the midpoint of its diagonal.
                    Vector3 d = fuera((p[i, j] + p[i + 1, j + 1]) / 2f);
                    // These two triangles cover the cell with one winding and carry direction d.
                    k.Tri(sub, id[i, j], id[i + 1, j], id[i + 1, j + 1], d);
                    k.Tri(sub, id[i, j], id[i + 1, j + 1], id[i, j + 1], d);
                    // The same cell is covered again with the opposite winding and −d, so the
                    // plate has faces on both sides.
                    k.Tri(sub, id[i, j], id[i + 1, j + 1], id[i + 1, j], -d);
                    k.Tri(sub, id[i, j], id[i, j + 1], id[i + 1, j + 1], -d);
                }
        }
    }
}
