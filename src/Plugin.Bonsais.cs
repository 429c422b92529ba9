/*
 * Builds bonsai, katana, stand and ring meshes by appending geometry to one Constructor through
 * small shared helpers. Each bonsai method reseeds the static azar field, feeds Maceta, RamaB,
 * Nube, Flores and primitives into one Constructor, then passes it through Facetar and Terminar.
 * Helpers only append: rings are swept with Loft, points are registered with k.Punto and triangles
 * with k.Tri, and several callers adjust exactly the k.v entries added after a saved count. Nube,
 * Flores and the cherry scatter read azar directly in sequence, so adding, removing or reordering
 * calls inside one method changes every shape drawn after that point.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace AdornosMod
{
    public partial class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Returns one horizontal ring of the pot outline at height y, with l across X and w across
        /// Z. The oval case gives 24 points and the rounded-rectangle case gives 16. Callers
        /// connect rings built with the same ovalada flag point by point, so both rings always have
        /// equal counts.
        /// </summary>
        private static List<Vector3> AnilloMaceta(float l, float w, float y, bool ovalada)
        {
            var anillo = new List<Vector3>();
            if (ovalada)
            {
                for (int i = 0; i < 24; i++)
                {
                    // Ellipse with half-axes l/2 and w/2, walked counterclockwise in the X-Z plane
                    // starting at +X.
                    float a = 2f * (float)Math.PI * i / 24f;
                    anillo.Add(new Vector3(l / 2f * Mathf.Cos(a), y, w / 2f * Mathf.Sin(a)));
                }
                return anillo;
            }
            // Corner radius is fixed rather than scaled, so l and w must exceed 0.024 or the inset
            // corner centres cross over.
            float r = 0.012f;
            // Each row holds a corner centre inset by r and the start angle of its arc. Corners
            // run +X+Z, -X+Z, -X-Z, +X-Z, matching the oval's winding.
            float[,] esquinas = { { l / 2f - r, w / 2f - r, 0f }, { -l / 2f + r, w / 2f - r, 90f },
                                  { -l / 2f + r, -w / 2f + r, 180f }, { l / 2f - r, -w / 2f + r, 270f } };
            for (int e = 0; e < 4; e++)
            {
                for (int s = 0; s < 4; s++)
                {
                    // s = 0..3 gives 0°, 30°, 60° and 90° past the corner's start angle. Corner 0
                    // ends at (l/2-r, w/2) and corner 1 starts at (-l/2+r, w/2), so each straight
                    // side is the single gap between two arcs. Example l = 0.22: corner 0 centre x
                    // = 0.098, first point x = 0.110.
                    float a = (esquinas[e, 2] + s * 30f) * Mathf.Deg2Rad;
                    anillo.Add(new Vector3(esquinas[e, 0] + r * Mathf.Cos(a), y, esquinas[e, 1] + r * Mathf.Sin(a)));
                }
            }
            return anillo;
        }

        /// <summary>
        /// Builds a pot. The outer wall and lip use subM, the soil surface uses subT, and
        /// rectangular pots get four feet. All rings are scaled copies of the same outline, so
        /// indices i and j line up across them.
        /// </summary>
        private static void Maceta(Constructor k, float L, float W, float H, int subM, int subT, bool ovalada)
        {
            // The base ring is narrowed to 0.86 and lifted 0.012, so the wall flares outward from
            // foot to mouth.
            var fondo = AnilloMaceta(L * 0.86f, W * 0.86f, 0.012f, ovalada);
            var boca = AnilloMaceta(L, W, H, ovalada);
            var labio = AnilloMaceta(L * 1.04f, W * 1.04f, H, ovalada);
            var bajoLabio = AnilloMaceta(L * 1.04f, W * 1.04f, H - 0.012f, ovalada);
            var interior = AnilloMaceta(L * 0.92f, W * 0.92f, H, ovalada);
            // Outer wall from base to mouth, then a short vertical band 0.012 tall at 1.04 scale,
            // forming the overhanging lip.
            Loft(k, new List<List<Vector3>> { fondo, boca }, subM, true, false);
            Loft(k, new List<List<Vector3>> { bajoLabio, labio }, subM, true, false);
            // The flat rim top is built from fresh points instead of reusing the Loft rings, so it
            // shares no points with the walls.
            var ext = new int[labio.Count];
            var interno = new int[interior.Count];
            for (int i = 0; i < ext.Length; i++)
            {
                ext[i] = k.Punto(labio[i], Vector2.zero);
                interno[i] = k.Punto(interior[i], Vector2.zero);
            }
            // Two triangles per step fill the annulus between the 1.04 lip ring and the 0.92 inner
            // ring. The modulo wraps the last segment back to index 0.
            for (int i = 0; i < ext.Length; i++)
            {
                int j = (i + 1) % ext.Length;
                k.Tri(subM, ext[i], interno[i], interno[j], Vector3.up);
                k.Tri(subM, ext[i], interno[j], ext[j], Vector3.up);
            }
            // Soil sits 0.008 below the rim at the inner ring's size. It is filled as a triangle
            // fan from the point Media gives for that ring.
            var tierra = AnilloMaceta(L * 0.92f, W * 0.92f, H - 0.008f, ovalada);
            int centro = k.Punto(Media(tierra), Vector2.zero);
            var borde = new int[tierra.Count];
            for (int i = 0; i < borde.Length; i++)
                borde[i] = k.Punto(tierra[i], Vector2.zero);
            for (int i = 0; i < borde.Length; i++)
                k.Tri(subT, centro, borde[i], borde[(i + 1) % borde.Length], Vector3.up);
            // Feet sit at ±0.34L, ±0.32W. Each is 0.012 tall centred at 0.006, so it spans y
            // 0..0.012, the same height the base ring is lifted.
            if (!ovalada)
            {
                for (int x = -1; x <= 1; x += 2)
                    for (int z = -1; z <= 1; z += 2)
                        Caja(k, new Vector3(x * L * 0.34f, 0.006f, z * W * 0.32f),
                            new Vector3(0.030f, 0.012f, 0.020f), subM);
            }
        }

        /// <summary>
        /// Sweeps a tube along a Catmull-Rom curve through pts, tapering from radius r0 to r1 with
        /// a ring of lados points. It returns the sampled axis so callers can attach branches or
        /// foliage to points along it. pts needs at least two entries.
        /// </summary>
        private static List<Vector3> RamaB(Constructor k, Vector3[] pts, float r0, float r1, int sub, int lados = 6)
        {
            // Repeating the first and last point as extra control points makes the curve start and
            // end exactly on pts[0] and the last point.
            var ctrl = new List<Vector3> { pts[0] };
            ctrl.AddRange(pts);
            ctrl.Add(pts[pts.Length - 1]);
            var eje = new List<Vector3>();
            // Each of the pts.Length-1 segments gives 5 samples, plus the final point added after
            // the loop. Five points therefore give 21 axis points; two points give 6.
            for (int i = 1; i < ctrl.Count - 2; i++)
            {
                for (int s = 0; s < 5; s++)
                {
                    float t = s / 5f;
                    Vector3 p0 = ctrl[i - 1], p1 = ctrl[i], p2 = ctrl[i + 1], p3 = ctrl[i + 2];
                    // Uniform Catmull-Rom interpolation between p1 (t = 0) and p2 (t = 1).
                    eje.Add(0.5f * (2f * p1 + (-p0 + p2) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t * t
                        + (-p0 + 3f * p1 - 3f * p2 + p3) * t * t * t));
                }
            }
            eje.Add(pts[pts.Length - 1]);
            var anillos = new List<List<Vector3>>();
            for (int i = 0; i < eje.Count; i++)
            {
                // Central difference, clamped at both ends. A zero-length tangent falls back to up
                // so that Normalize and the cross products stay defined.
                var tg = eje[Mathf.Min(i + 1, eje.Count - 1)] - eje[Mathf.Max(i - 1, 0)];
                if (tg.sqrMagnitude < 1e-10f) tg = Vector3.up;
                tg.Normalize();
                // The reference axis switches to X when the tangent is nearly along Z, which keeps
                // the cross product from approaching zero. u and v then form a frame perpendicular
                // to the tangent.
                var refe = Mathf.Abs(tg.z) < 0.9f ? Vector3.forward : Vector3.right;
                var u = Vector3.Cross(tg, refe).normalized;
                var v = Vector3.Cross(tg, u);
                float t = (float)i / (eje.Count - 1);
                // The exponent 0.8 makes the taper slightly faster near the base. At halfway, the
                // radius has covered about 57% of the way from r0 to r1.
                float radio = r0 + (r1 - r0) * Mathf.Pow(t, 0.8f);
                var anillo = new List<Vector3>();
                for (int l = 0; l < lados; l++)
                {
                    // Rotating each ring by 0.3 rad per step twists the faces along the tube. The
                    // Normal() factor varies each point's radius by a few percent.
                    float a = 2f * (float)Math.PI * l / lados + 0.3f * i;
                    anillo.Add(eje[i] + radio * (Mathf.Cos(a) * u + Mathf.Sin(a) * v) * (1f + Normal() * 0.06f));
                }
                anillos.Add(anillo);
            }
            Loft(k, anillos, sub, false, true);
            return eje;
        }

        /// <summary>
        /// Foliage cluster: n ellipsoids scattered around centre c within box radii r. plana
        /// squashes both their vertical spread and their height, so 0.6 gives flatter pads.
        /// </summary>
        private static void Nube(Constructor k, Vector3 c, Vector3 r, int sub, int n, float plana = 1f)
        {
            for (int i = 0; i < n; i++)
            {
                // Offsets are 0.45 of r sideways and only 0.25·plana vertically, so clusters
                // spread more than they rise.
                var desv = Vector3.Scale(new Vector3(Normal(), Normal(), Normal()),
                    Vector3.Scale(r, new Vector3(0.45f, 0.25f * plana, 0.45f)));
                // Each puff is 0.55 to 0.85 of r, using one azar draw per puff.
                var tam = r * (0.55f + 0.3f * (float)azar.NextDouble());
                int ini = k.v.Count;
                Elipsoide(k, c + desv, Vector3.Scale(tam, new Vector3(1f, plana, 1f)), sub, 7, 4);
                // Adds noise only to the k.v entries appended by this Elipsoide call, which are
                // those from ini onward.
                for (int j = ini; j < k.v.Count; j++) k.v[j] += RuidoV(0.004f);
            }
        }

        /// <summary>
        /// Blossom scatter: n small ellipsoids inside an ellipsoid of radii r around c, each using
        /// either a pale or a pink subset.
        /// </summary>
        private static void Flores(Constructor k, Vector3 c, Vector3 r, int subRosa, int subClaro, int n)
        {
            for (int i = 0; i < n; i++)
            {
                var dir = new Vector3(Normal(), Normal(), Normal());
                if (dir.sqrMagnitude < 1e-6f) dir = Vector3.up;
                // The direction is normalised and then scaled by the square root of a uniform
                // draw. This puts three quarters of the flowers in the outer half of the radius.
                dir = dir.normalized * Mathf.Sqrt((float)azar.NextDouble());
                var p = c + Vector3.Scale(dir, r);
                // Flower size follows the smallest radius of the cluster, so a flat cluster gets
                // small flowers in every direction.
                float tam = Mathf.Min(r.x, Mathf.Min(r.y, r.z)) * Uni(0.35f, 0.55f);
                // Flowers facing upward (dir.y > 0.6) are always pale. Others are pale one time in
                // four. NextDouble is drawn on every iteration, so the random sequence stays the
                // same length either way.
                int sub = azar.NextDouble() < 0.25 || dir.y > 0.6f ? subClaro : subRosa;
                int ini = k.v.Count;
                Elipsoide(k, p, new Vector3(tam, tam * 0.85f, tam), sub, 8, 5);
                for (int j = ini; j < k.v.Count; j++) k.v[j] += RuidoV(0.0012f);
            }
        }

        /// <summary>
        /// Copies every triangle into a new Constructor with three fresh points, so no point is
        /// shared between triangles: T triangles give 3T points. It reads triples and requires each
        /// k.sub list length to be a multiple of three and f.sub to have at least as many lists.
        /// </summary>
        private static Constructor Facetar(Constructor k)
        {
            var f = new Constructor();
            for (int s = 0; s < k.sub.Length; s++)
            {
                for (int i = 0; i < k.sub[s].Count; i += 3)
                {
                    int a = f.Punto(k.v[k.sub[s][i]], Vector2.zero);
                    int b = f.Punto(k.v[k.sub[s][i + 1]], Vector2.zero);
                    int c = f.Punto(k.v[k.sub[s][i + 2]], Vector2.zero);
                    f.sub[s].Add(a);
                    f.sub[s].Add(b);
                    f.sub[s].Add(c);
                }
            }
            return f;
        }

        // --- Mesas ---
        private static Mesh HacerBonsaiPino()
        {
            // The fixed seed makes Nube, RamaB and the branch offsets draw the same sequence on
            // every build.
            azar = new System.Random(7);
            var k = new Constructor();
            Maceta(k, 0.22f, 0.15f, 0.045f, 0, 1, false);
            // Five control points give 21 trunk axis points, which the branch lookup below
            // indexes.
            var tronco = RamaB(k, new[]{
                new Vector3(0f, 0.040f, 0f), new Vector3(0.02f, 0.080f, 0.005f),
                new Vector3(-0.015f, 0.130f, 0f), new Vector3(0.010f, 0.180f, -0.005f),
                new Vector3(0.035f, 0.220f, 0f) }, 0.022f, 0.008f, 2);
            var conos = new List<Vector3>();
            float[,] ramas = { { 0.090f, -1f, 0.080f, 0.000f }, { 0.130f, 1f, 0.070f, 0.005f },
                               { 0.170f, -1f, 0.050f, 0.000f } };
            for (int i = 0; i < 3; i++)
            {
                // Maps a branch height to an axis index by its share of the trunk top 0.220.
                // Example 0.090/0.220·21 = 8.59 → 8; the others give 12 and 16. Values must stay
                // below 0.220 to keep the index in range.
                var a = tronco[(int)(ramas[i, 0] / 0.220f * tronco.Count)];
                // Column 1 picks the side (±1), column 2 the reach along X and column 3 an extra
                // lift above the base 0.010. The Z offset is random.
                var b = a + new Vector3(ramas[i, 1] * ramas[i, 2], ramas[i, 3] + 0.010f, Normal() * 0.010f);
                RamaB(k, new[] { a, (a + b) / 2f + new Vector3(0f, 0.01f, 0f), b }, 0.008f, 0.004f, 2);
                conos.Add(b);
            }
            conos.Add(tronco[tronco.Count - 1] + new Vector3(0f, 0.015f, 0f));
            // The three branch tips get pads 0.060 wide. The fourth pad, 0.015 above the trunk
            // top, is narrower.
            for (int i = 0; i < conos.Count; i++)
                Nube(k, conos[i],
                    new Vector3(i < 3 ? 0.060f : 0.045f, 0.022f, 0.045f), 3, 5, 0.6f);
            return Terminar(Facetar(k), "bonsai pino", 4);
        }

        private static Mesh HacerBonsaiArce()
        {
            // Oval pot; the trunk rises almost straight to y 0.290.
            azar = new System.Random(8);
            var k = new Constructor();
            Maceta(k, 0.20f, 0.17f, 0.045f, 0, 1, true);
            RamaB(k, new[] {
                new Vector3(0f, 0.040f, 0f), new Vector3(0.006f, 0.075f, 0f),
                new Vector3(-0.004f, 0.110f, 0.003f), new Vector3(0f, 0.150f, 0f),
                new Vector3(0f, 0.290f, 0f) }, 0.026f, 0.006f, 2);
            // Six surface roots spaced 60° apart (offset 0.20 rad). Each runs from y 0.055 outward
            // 0.045 and down to y 0.042.
            for (int i = 0; i < 6; i++)
            {
                var ang = 2f * (float)Math.PI * i / 6f + 0.20f;
                var d = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                RamaB(k, new[] {
                    new Vector3(0f, 0.055f, 0f), new Vector3(0f, 0.048f, 0f) + d * 0.025f,
                    new Vector3(0f, 0.042f, 0f) + d * 0.045f }, 0.011f, 0.003f, 2, 5);
            }
            // Each row is a tier height and a horizontal reach that shrinks toward the top.
            float[,] ramas = { { 0.125f, 0.100f }, { 0.160f, 0.085f }, { 0.195f, 0.068f },
                               { 0.230f, 0.050f }, { 0.262f, 0.033f }, { 0.290f, 0.017f } };
            for (int i = 0; i < 6; i++)
            {
                var a = ramas[i, 0];
                var rad = ramas[i, 1];
                // Tiers wider than 0.040 (the first three) get five clusters, the rest get three.
                // Each tier is turned by i·0.9 rad so clusters do not stack vertically.
                int copa = rad > 0.040f ? 5 : 3;
                for (int c = 0; c < copa; c++)
                {
                    var ang = 2f * (float)Math.PI * c / copa + i * 0.9f;
                    var d = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                    // Only tiers wider than 0.030 get a visible twig. The top tier (0.017) is
                    // foliage only. Clusters sit at 0.75 of the reach, just past the twig end at
                    // 0.70.
                    if (rad > 0.030f)
                        RamaB(k, new[] { new Vector3(0f, a - 0.012f, 0f),
                            d * rad * 0.7f + new Vector3(0f, a - 0.004f, 0f) }, 0.005f, 0.002f, 2, 4);
                    Nube(k, d * rad * 0.75f + new Vector3(0f, a, 0f),
                        new Vector3(rad * 0.55f + 0.012f, 0.016f, rad * 0.55f + 0.012f), 3, 3, 0.7f);
                }
                Nube(k, new Vector3(0f, a + 0.006f, 0f),
                    new Vector3(rad * 0.6f + 0.010f, 0.018f, rad * 0.6f + 0.010f), 3, 2, 0.7f);
            }
            return Terminar(Facetar(k), "bonsai arce", 4);
        }

        private static Mesh HacerBonsaiCerezo()
        {
            // Round pot: equal sides make the oval ring a circle of radius 0.15. The interior
            // ring, at radius 0.138, encloses the 0.128 mound added next.
            azar = new System.Random(9);
            var k = new Constructor();
            Maceta(k, 0.30f, 0.30f, 0.035f, 0, 1, true);
            // Low mound in subset 5, centred on the soil and reaching y 0.063 at its top.
            Elipsoide(k, new Vector3(0f, 0.035f, 0f), new Vector3(0.128f, 0.028f, 0.128f), 5, 14, 6);
            var tronco = RamaB(k, new[] {
                new Vector3(0f, 0.045f, 0f), new Vector3(0.016f, 0.085f, 0f),
                new Vector3(-0.006f, 0.125f, 0.004f), new Vector3(0.008f, 0.160f, 0f) },
                0.022f, 0.012f, 2);
            for (int i = 0; i < 5; i++)
            {
                var a = 2f * (float)Math.PI * i / 5f;
                var d = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                RamaB(k, new[] { new Vector3(0f, 0.070f, 0f), new Vector3(0f, 0.0620f, 0f) + d * 0.026f },
                    0.010f, 0.004f, 2, 5);
            }
            var copa = tronco[tronco.Count - 1];
            // Six limbs, 60° apart and offset 0.4 rad, each 0.110 to 0.140 long. Control points at
            // 0.45, 1.0 and 1.25 of that length rise 0.030, 0.035 and then only 0.015, so each
            // limb lifts and then droops at the tip.
            for (int r = 0; r < 6; r++)
            {
                var a = 2f * (float)Math.PI * r / 6f + 0.4f;
                var d = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                float lr = 0.110f + 0.030f * (float)azar.NextDouble();
                var punta = copa + d * lr * 0.45f + new Vector3(0f, 0.03f, 0f);
                var rem = copa + d * lr + new Vector3(0f, 0.035f, 0f);
                var fin = copa + d * lr * 1.25f + new Vector3(0f, 0.015f, 0f);
                RamaB(k, new[] { copa, punta, rem, fin }, 0.008f, 0.0025f, 2, 5);
                var ext = new[] { punta, rem, fin };
                float[] rr = { 0.040f, 0.038f, 0.030f };
                // Twelve flowers above each of the three limb points. Even-numbered limbs get four
                // more just below the tip. Together with the top cluster this makes 6·36 + 3·4 +
                // 18 = 246 flowers.
                for (int s = 0; s < 3; s++)
                {
                    Flores(k, ext[s] + new Vector3(0f, 0.025f, 0f), new Vector3(rr[s], 0.026f, rr[s]), 3, 4, 12);
                    if (s == 2 && r % 2 == 0)
                        Flores(k, ext[s] + new Vector3(0f, -0.006f, 0f),
                            new Vector3(rr[s] * 0.5f, 0.025f, rr[s] * 0.5f), 3, 4, 4);
                }
            }
            Flores(k, copa + new Vector3(0f, 0.070f, 0f), new Vector3(0.060f, 0.030f, 0.060f), 3, 4, 18);
            // Fourteen small boxes around the crown. Their height drops by 0.15·pr² with distance
            // pr, so outer ones sit lower.
            for (int c = 0; c < 14; c++)
            {
                float a = Uni(0f, 2f * (float)Math.PI), pr = Uni(0.020f, 0.140f);
                Caja(k, copa + new Vector3(pr * Mathf.Cos(a), 0.045f + Uni(-0.010f, 0.025f) - 0.15f * pr * pr,
                    pr * Mathf.Sin(a)), new Vector3(0.010f, 0.004f, 0.006f), 6);
            }
            // Nine flat boxes near the soil, placed from the origin rather than the crown. y =
            // 0.050 - 1.5·pr² gives 0.0476 at pr 0.040 and 0.0284 at pr 0.120.
            for (int c = 0; c < 9; c++)
            {
                float a = Uni(0f, 2f * (float)Math.PI), pr = Uni(0.040f, 0.120f);
                Caja(k, new Vector3(pr * Mathf.Cos(a), 0.050f - 1.500f * pr * pr, pr * Mathf.Sin(a)),
                    new Vector3(0.008f, 0.002f, 0.006f), 4);
            }
            return Terminar(Facetar(k), "bonsai cerezo", 7);
        }

        // --- Katana ---
        private static Vector3 CentroHoja(float t, float L, float sori)
        {
            // Blade centre line at parameter t: it runs down -Y for length L and bends toward -X
            // by sori·t². Example: L 0.71 and sori 0.020 put t = 1 at (-0.020, -0.71, 0).
            return new Vector3(-sori * t * t, -L * t, 0f);
        }

        private static void HojaCurva(Constructor k, float L,
            Func<float, float> ancho, Func<float, float> grueso, float sori, int sub, int n)
        {
            var anillos = new List<List<Vector3>>();
            for (int i = 0; i <= n; i++)
            {
                float t = (float)i / n;
                // Finite-difference tangent with t clamped into 0..1, so both end rings still get
                // a valid direction.
                var tg = (CentroHoja(Mathf.Min(1f, t + 0.001f), L, sori)
                        - CentroHoja(Mathf.Max(0f, t - 0.001f), L, sori)).normalized;
                // Perpendicular to the tangent in the XY plane, flipped so it points toward +X.
                // That side holds the edge point of each ring.
                var nor = new Vector3(-tg.y, tg.x, 0f);
                if (nor.x < 0f) nor = -nor;
                // The minimum width keeps the edge point from reaching the centre where the width
                // function falls to zero at the tip.
                float w = Mathf.Max(ancho(t), 0.0006f);
                float g = grueso(t);
                var c = CentroHoja(t, L, sori);
                var atras = Vector3.forward;
                // Seven-point cross section: edge point, two shoulders at 0.55 of the width, the
                // full thickness g at the centre, and a back face 0.0015 behind the centre line.
                // The ring order is the same at every t, so Loft joins matching points.
                anillos.Add(new List<Vector3> {
                    c + nor * w, c + nor * w * 0.55f + atras * g * 0.55f, c + atras * g,
                    c - nor * 0.0015f + atras * g * 0.5f, c - nor * 0.0015f - atras * g * 0.5f,
                    c - atras * g, c + nor * w * 0.55f - atras * g * 0.55f });
            }
            Loft(k, anillos, sub, true, true);
        }

        private static Mesh HacerKatana()
        {
            var k = new Constructor();
            float L = 0.71f;
            // Width falls linearly from 0.031 to 0.024490 at t = 0.93. The tip then follows a
            // quarter ellipse from that same value down to 0 at t = 1, so the outline has no step.
            // Thickness tapers from 0.0036 to 0.00252.
            HojaCurva(k, L,
                t => t < 0.93f ? 0.031f - 0.0070f * t
                               : 0.024490f * Mathf.Sqrt(Mathf.Max(0f, 1f - ((t - 0.93f) / 0.07f) * ((t - 0.93f) / 0.07f))),
                t => 0.0036f * (1f - 0.3f * t), 0.020f, 0, 50);
            Caja(k, new Vector3(0.0145f, -0.018f, 0f), new Vector3(0.035f, 0.036f, 0.016f), 2);
            // Metal más hacia la izquierda
            for (int i = 0; i < k.v.Count; i++) k.v[i] += new Vector3(-0.0115f, 0f, 0f);
            // Tsuba: disco plano redondo
            Torno(k, new float[,] { { 0f, 0f }, { 0.041f, 0f }, { 0.042f, 0.003f }, { 0.042f, 0.006f },
                                    { 0.041f, 0.009f }, { 0f, 0.009f } }, 1, 28, true, true);
            // Two thin discs at cy = 0 and cy = 0.009, the two ends of the profile's second column
            // above, each 0.003 thick.
            foreach (float cy in new[] { 0f, 0.009f })
                Torno(k, new float[,] { { 0f, cy - 0.0015f }, { 0.025f, cy - 0.0015f },
                    { 0.025f, cy + 0.0015f }, { 0f, cy + 0.0015f } }, 2, 16, true, true);
            // Four blocks at 45°, 135°, 225° and 315° on an ellipse 0.030 by 0.024. They are
            // 0.0094 tall, centred at 0.0045, so they span the 0.009 profile.
            for (int i = 0; i < 4; i++)
            {
                float a = 0.25f * (float)Math.PI + i * (float)Math.PI / 2f;
                Caja(k, new Vector3(0.030f * Mathf.Cos(a), 0.0045f, 0.024f * Mathf.Sin(a)),
                    new Vector3(0.008f, 0.0094f, 0.006f), 4);
            }
            // Tsuka: mango de sección chata, apretado, cilindro fijado a la espiga.
            float tsukaLen = 0.27f, tsukaY = 0.0105f;
            // Espiga
            Caja(k, new Vector3(0.003f, tsukaY + 0.012f, 0f), new Vector3(0.034f, 0.024f, 0.026f), 1);
            {
                // Six elliptical rings (half-axes 0.016 by 0.0122, shifted +0.003 in X) run from
                // tsukaY+0.020 to tsukaY+0.290.
                var cil = new List<List<Vector3>>();
                for (int s = 0; s < 6; s++)
                {
                    float y = tsukaY + 0.020f + tsukaLen * s / 5f;
                    var anillo = new List<Vector3>();
                    for (int a = 0; a < 16; a++)
                    {
                        float th = 2f * (float)Math.PI * a / 16f;
                        anillo.Add(new Vector3(0.016f * Mathf.Cos(th) + 0.003f, y, 0.0122f * Mathf.Sin(th)));
                    }
                    cil.Add(anillo);
                }
                Loft(k, cil, 3, true, true);
            }
            int vueltas = 9;
            // Nine turns share 0.24 of the handle, so paso ≈ 0.0267. The wrap runs from
            // tsukaY+0.030 to tsukaY+0.270.
            float paso = (tsukaLen - 0.030f) / vueltas;
            for (int i = 0; i < vueltas; i++)
            {
                float y = tsukaY + 0.030f + i * paso;
                // On each Z side, two strands run across the handle in opposite X directions
                // within the same turn, forming a crossing. Each bulges out to |z| 0.0145 at
                // mid-height and has a constant radius of 0.0042.
                for (int barraTodo = -1; barraTodo <= 1; barraTodo += 2)
                {
                    RamaB(k, new[] {
                        new Vector3(0.022f, y, barraTodo * 0.0105f),
                        new Vector3(0.003f, y + 0.5f * paso, barraTodo * 0.0145f),
                        new Vector3(-0.013f, y + 1f * paso, barraTodo * 0.0105f) }, 0.0042f, 0.0042f, 4, 4);
                    RamaB(k, new[] {
                        new Vector3(-0.013f, y, barraTodo * 0.0105f),
                        new Vector3(0.003f, y + 0.5f * paso, barraTodo * 0.0145f),
                        new Vector3(0.022f, y + 1f * paso, barraTodo * 0.0105f) }, 0.0042f, 0.0042f, 4, 4);
                }
            }
            // Two small ovals on opposite faces at different heights. Their |z| 0.0155 places them
            // just outside the handle's 0.0122 half-depth.
            Elipsoide(k, new Vector3(0.003f, tsukaY + 0.13f, 0.0155f),
                new Vector3(0.013f, 0.006f, 0.004f), 2, 10, 5);
            Elipsoide(k, new Vector3(0.003f, tsukaY + 0.17f, -0.0155f),
                new Vector3(0.013f, 0.006f, 0.004f), 2, 10, 5);
            // End cap placed 0.008 past the top of the handle cylinder.
            Caja(k, new Vector3(0.003f, tsukaY + 0.020f + tsukaLen + 0.008f, 0f),
                new Vector3(0.034f, 0.018f, 0.026f), 1);
            // Maps (x, y, z) to (-y - 0.1, x + 0.013, z). The blade now runs along +X and its +X
            // edge faces +Y. Example: the tip at y -0.71 lands at x 0.61. This runs after all
            // parts are added, because anything appended afterward would stay unrotated.
            for (int i = 0; i < k.v.Count; i++)
                k.v[i] = new Vector3(-k.v[i].y - 0.1f, k.v[i].x + 0.013f, k.v[i].z);
            return Terminar(Facetar(k), "katana", 5);
        }

        private static Mesh HacerSoporteKatana()
        {
            var k = new Constructor();
            var pose = SoporteItem.poseKatana;
            // Base plank spanning y 0..0.024. The two caps at x ±0.40 are slightly taller and
            // wider (0.026 by 0.134), so they stand out from the plank.
            Caja(k, new Vector3(0f, 0.012f, 0f), new Vector3(0.90f, 0.024f, 0.13f), 0);
            foreach (float extremo in new[] { -0.40f, 0.40f })
                Caja(k, new Vector3(extremo, 0.012f, 0f), new Vector3(0.020f, 0.026f, 0.134f), 1);
            float[,] caballetes = { { -0.27f, 0f }, { 0.30f, -0.0045f } };
            for (int i = 0; i < 2; i++)
            {
                float cx = caballetes[i, 0], cy = caballetes[i, 1];
                // The post's centre is the midpoint and its height is the difference between the
                // plank top 0.024 and the pose height pose.y + cy. The post therefore spans
                // exactly that gap, which requires pose.y + cy > 0.024. The second support is
                // 0.0045 lower than the first.
                Caja(k, new Vector3(pose.x + cx, (0.024f + pose.y + cy) / 2f, 0f),
                    new Vector3(0.030f, pose.y + cy - 0.024f, 0.070f), 0);
                // Two arms at z ±0.026, each 0.018 deep and 0.030 tall from the pose height up.
                // They leave a 0.034 gap between them.
                foreach (float brazo in new[] { -0.026f, 0.026f })
                    Caja(k, new Vector3(pose.x + cx, pose.y + cy + 0.015f, brazo), new Vector3(0.030f, 0.030f, 0.018f), 0);
                // Foot plate 0.006 thick centred at 0.026, so it overlaps the plank top at 0.024.
                Caja(k, new Vector3(pose.x + cx, 0.026f, 0f), new Vector3(0.050f, 0.006f, 0.09f), 1);
            }
            return Terminar(Facetar(k), "soporte katana", 2);
        }

        /// <summary>
        /// Builds the torus at the origin first and then rotates only the points appended after
        /// ini, so earlier geometry in k stays untouched. Translating by c after the rotation keeps
        /// the rotation about the ring's own centre.
        /// </summary>
        private static void AnillaX(Constructor k, Vector3 c, float R, float r, int sub)
        {
            int ini = k.v.Count;
            ToroDePie(k, Vector3.zero, R, r, sub, 20, 6);
            for (int i = ini; i < k.v.Count; i++) // (x,y,z) → (z,y,−x): mira hacia +X
                k.v[i] = c + new Vector3(k.v[i].z, k.v[i].y, -k.v[i].x);
        }
    }
}
