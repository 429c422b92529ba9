/*
 * Builds several decorative meshes from procedural pieces: closed 2D profiles extruded along an
 * axis, profiles rounded by corner cutting, surfaces of revolution, upright tori, and a parametric
 * shell. The shell is defined by YBase, pushed outward by YSup, inverted from x to angle by YAngX,
 * and sampled into grids that YTira and YMalla turn into triangles. Each Hacer method fills a
 * fresh Constructor, getting vertex indices from Punto and adding triangles with Tri. It then
 * edits c.v in place and hands the result to Facetar and Terminar. Profiles are rounded with
 * Redondear before they are extruded.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using UnityEngine;

namespace AdornosMod {

public partial class Plugin : BaseUnityPlugin {

    /// <summary>Extruye un perfil cerrado entre t0 y t1 según el mapeo dado:
    /// paredes laterales y tapas rellenadas por franjas horizontales.</summary>
    static void Extruir(Constructor k, List<Vector2> pf, Func<Vector2, float, Vector3> map, float t0, float t1, int sub) {
        // Shoelace sum, giving twice the signed area. For the square (0,0),(1,0),(1,1),(0,1) it
        // sums to 2, so signo is 1 (counterclockwise). A zero or negative sum gives -1.
        int n = pf.Count;
        float area = 0f;
        for (int i = 0; i < n; i++) {
            Vector2 p = pf[i], q = pf[(i + 1) % n];
            area += p.x * q.y - q.x * p.y;
        }
        float signo = area > 0f ? 1f : -1f;
        float tm = (t0 + t1) / 2f;
        // The axis is measured at one profile point and reused as the cap normal. That holds
        // because both maps used here shift every point equally along t.
        Vector3 eje = map(pf[0], t1) - map(pf[0], t0);

        for (int i = 0; i < n; i++) {
            Vector2 p = pf[i], q = pf[(i + 1) % n];
            // Repeated consecutive points would give a zero-length outward vector and an empty
            // quad, so they are skipped.
            if ((q - p).sqrMagnitude < 1e-12f) continue;
            Vector2 medio = (p + q) / 2f;
            // (q.y-p.y, p.x-q.x) is the edge turned to its right. For a counterclockwise profile
            // that side is outward: edge (0,0)->(1,0) gives (0,-1). signo flips it for clockwise
            // profiles.
            Vector2 fuera = new Vector2(q.y - p.y, p.x - q.x).normalized * signo;
            // Finite difference: the midpoint nudged 0.01 outward is mapped and subtracted, then
            // scaled by 100. This gives the 3D wall direction for any map, taken at the middle of
            // the extrusion.
            Vector3 normal = (map(medio + fuera * 0.01f, tm) - map(medio, tm)) * 100f;
            // Each wall quad gets its own four vertices, so neighbouring walls do not share
            // vertices.
            int v0 = k.Punto(map(p, t0), Vector2.zero);
            int v1 = k.Punto(map(q, t0), Vector2.zero);
            int v2 = k.Punto(map(q, t1), Vector2.zero);
            int v3 = k.Punto(map(p, t1), Vector2.zero);
            k.Tri(sub, v0, v1, v2, normal);
            k.Tri(sub, v0, v2, v3, normal);
        }

        // Caps are filled in horizontal slabs between the profile's distinct heights. Heights are
        // rounded to 1e-5 so near-equal values merge into one slab boundary.
        var alturas = new List<float>();
        foreach (var p in pf) {
            float y = Mathf.Round(p.y * 100000f) / 100000f;
            if (!alturas.Contains(y)) alturas.Add(y);
        }
        alturas.Sort();
        for (int j = 0; j < alturas.Count - 1; j++) {
            float y0 = alturas[j], y1 = alturas[j + 1], ym = (y0 + y1) / 2f;
            var cortes = new List<Vector3>();
            for (int i = 0; i < n; i++) {
                Vector2 p1 = pf[i], p2 = pf[(i + 1) % n];
                // Only edges strictly crossing the slab's mid-height count, so horizontal edges
                // and edges that merely touch ym are dropped. No vertex lies strictly inside a
                // slab, so each kept edge spans the whole slab.
                if ((p1.y - ym) * (p2.y - ym) >= 0f) continue;
                // Linear x at height y along the edge. The division is safe because the crossing
                // test rules out p1.y == p2.y.
                Func<float, float> xEn = y => p1.x + (p2.x - p1.x) * (y - p1.y) / (p2.y - p1.y);
                cortes.Add(new Vector3(xEn(y0), xEn(y1), xEn(ym)));
            }
            // Sorted by x at mid-height, crossings pair up as (0,1), (2,3)… to bound the filled
            // spans of a closed profile. With an odd count, the last crossing stays unused.
            cortes.Sort((u, w) => u.z.CompareTo(w.z));
            for (int i = 0; i + 1 < cortes.Count; i += 2) {
                Vector3 izq = cortes[i], der = cortes[i + 1];
                // Each span is emitted twice, once at each end of the extrusion, with the start
                // cap facing -eje and the end cap facing eje.
                foreach (float t in new[] { t0, t1 }) {
                    int a = k.Punto(map(new Vector2(izq.x, y0), t), Vector2.zero);
                    int b = k.Punto(map(new Vector2(der.x, y0), t), Vector2.zero);
                    int c = k.Punto(map(new Vector2(der.y, y1), t), Vector2.zero);
                    int d = k.Punto(map(new Vector2(izq.y, y1), t), Vector2.zero);
                    Vector3 normal = t == t0 ? -eje : eje;
                    k.Tri(sub, a, b, c, normal);
                    k.Tri(sub, a, c, d, normal);
                }
            }
        }
    }

    /// <summary>Redondea las esquinas no fijas de un perfil cerrado por corte de esquinas.</summary>
    static List<Vector2> Redondear(List<Vector2> pf, List<bool> fija, int veces) {
        // Each free vertex becomes two points a quarter of the way toward its neighbours, while
        // fixed vertices are copied unchanged. For cur (0,0), prev (-4,0), next (0,4) the result
        // is (-1,0) and (0,1). Free runs double in length each pass, so three passes turn one free
        // corner into 8 points. fija must have the same count as pf.
        for (int pasada = 0; pasada < veces; pasada++) {
            var nuevo = new List<Vector2>();
            var nuevaFija = new List<bool>();
            int n = pf.Count;
            for (int i = 0; i < n; i++) {
                Vector2 prev = pf[(i + n - 1) % n];
                Vector2 cur = pf[i];
                Vector2 next = pf[(i + 1) % n];
                if (fija[i]) {
                    nuevo.Add(cur);
                    nuevaFija.Add(true);
                } else {
                    nuevo.Add(Vector2.Lerp(cur, prev, 0.25f));
                    nuevaFija.Add(false);
                    nuevo.Add(Vector2.Lerp(cur, next, 0.25f));
                    nuevaFija.Add(false);
                }
            }
            // The new flags replace the old ones together with the points, so they stay
            // index-aligned for the next pass.
            pf = nuevo;
            fija = nuevaFija;
        }
        return pf;
    }

    /// <summary>Extruye un perfil (x, y) a lo largo del eje X entre x0 y x1.</summary>
    static void ExtruirPerfil(Constructor k, List<Vector2> pf, float x0, float x1, int sub) {
        // Profile x goes to world Z, profile y to world Y, and the extrusion parameter to world X.
        Extruir(k, pf, (q, t) => new Vector3(t, q.y, q.x), x0, x1, sub);
    }

    static Mesh HacerEspadero() {
        var c = new Constructor();

        // The first and last points (x = 0) are fixed, so the back edge stays a straight line
        // while every other corner is rounded.
        var perfilMuralla = new List<Vector2> { new Vector2(0f, 0f), new Vector2(0.020f, 0f) };
        var fijaMuralla = new List<bool> { true, false };
        // Offsets relative to each height in EspHuecos. The same notch outline is appended once
        // per height.
        var vent = new float[,] { {0.030f, -0.060f}, {0.032f, -0.030f}, {0.045f, -0.012f}, {0.070f, -0.006f},
                                  {0.088f, 0.010f}, {0.092f, 0.035f}, {0.080f, 0.050f}, {0.070f, 0.035f},
                                  {0.066f, 0.018f}, {0.055f, 0.008f}, {0.040f, 0.012f}, {0.032f, 0.030f} };
        foreach (var yH in EspHuecos) {
            for (int i = 0; i < vent.GetLength(0); i++) {
                perfilMuralla.Add(new Vector2(vent[i, 0], yH + vent[i, 1]));
                fijaMuralla.Add(false);
            }
        }
        perfilMuralla.Add(new Vector2(0.030f, 0.720f));
        perfilMuralla.Add(new Vector2(0.045f, 0.760f));
        perfilMuralla.Add(new Vector2(0.040f, EspAlto));
        perfilMuralla.Add(new Vector2(0.000f, EspAlto));
        fijaMuralla.Add(false); fijaMuralla.Add(false); fijaMuralla.Add(false); fijaMuralla.Add(true);
        perfilMuralla = Redondear(perfilMuralla, fijaMuralla, 3);
        // Two copies centred at x = ±0.25, each 0.024 thick.
        foreach (int side in new[] { -1, 1 })
            ExtruirPerfil(c, perfilMuralla, side * 0.5f / 2f - 0.012f, side * 0.5f / 2f + 0.012f, 0);

        // Maps the profile onto the XY plane and extrudes along Z, between z = 0.003 and 0.021 in
        // both uses below.
        Func<Vector2, float, Vector3> plano = (q, t) => new Vector3(q.x, q.y, t);
        float e = 0.25f;
        var travesano = new List<Vector2> { new Vector2(-e, 0.6975f), new Vector2(e, 0.6975f),
                                            new Vector2(e, 0.74249995f), new Vector2(-e, 0.74249995f) };
        // All four corners are free, so three passes give a rounded rectangle 0.5 wide.
        travesano = Redondear(travesano, new List<bool> { false, false, false, false }, 3);
        Extruir(c, travesano, plano, 0.003f, 0.021f, 0);

        var malla = new List<Vector2>();
        // 41 samples across x = -0.25..0.25. y = 0.030 + 0.012·cos(4πu) + 0.008·cos(2πu) gives
        // 0.050 at u = 0, 0.018 at u = 0.25 and 0.034 at u = 0.5.
        for (int i = 0; i <= 40; i++) {
            float u = i / 40f;
            float x = -e + 0.5f * u;
            float y = 0.030f + 0.012f * Mathf.Cos(u * 4 * Mathf.PI)
                    + 0.008f * Mathf.Cos(u * 2 * Mathf.PI);
            malla.Add(new Vector2(x, y));
        }
        // Two top corners close the outline, giving a counterclockwise loop: along the wavy
        // bottom, then back along y = 0.085.
        malla.Add(new Vector2(e, 0.085f));
        malla.Add(new Vector2(-e, 0.085f));
        var fijaMalla = new List<bool>();
        // Only wave samples 1..39 are fixed. The two wave ends and the two top corners get
        // rounded, while the sampled curve is kept as is.
        for (int i = 0; i < malla.Count; i++) fijaMalla.Add(i > 0 && i < 40);
        malla = Redondear(malla, fijaMalla, 3);
        Extruir(c, malla, plano, 0.003f, 0.021f, 0);
        foreach (int side in new[] { -1, 1 }) {
            // A pair of small ellipsoids at x = ±0.25, level with the top of the crossbar.
            Elipsoide(c, new Vector3(side * (0.5f * 0.5f), 0.74499995f, -0.006f),
                new Vector3(0.012f, 0.012f, 0.006f), 1, 10, 4);
        }

        // Negating both x and z is a half turn about Y, not a mirror, so triangle winding is
        // preserved. The whole mesh is then shifted 0.012 toward -Z.
        for (int i = 0; i < c.v.Count; i++)
            c.v[i] = new Vector3(-c.v[i].x, c.v[i].y, -c.v[i].z - 0.012f);

        return Terminar(Facetar(c), "espadero", 2);
    }

    /// <summary>
    /// Fixed point, not multiplied by EscalaColgante.
    /// </summary>
    public static Vector3 PuntaLampara() { return new Vector3(0f, -0.022400001f, -0.348f); }

    static Mesh HacerSoporteLampara() {
        var c = new Constructor();
        float L = 0.240f;                          // brazo, Z 0 → L

        Caja(c, new Vector3(0, 0, -0.006f), new Vector3(0.070f, 0.160f, 0.012f), 0);
        foreach (var zb in new[] { -0.060f, 0.060f })
            Elipsoide(c, new Vector3(0, zb, 0.001f), new Vector3(0.006f, 0.006f, 0.004f), 0, 8, 4);
        // Main arm in the YZ plane at x = 0. It runs from the plate out to L, then curls up and
        // back.
        RamaB(c, new[] { new Vector3(0, 0.040f, 0), new Vector3(0, 0.045f, L*0.5f), new Vector3(0, 0.040f, L),
                         new Vector3(0, 0.060f, L+0.020f), new Vector3(0, 0.075f, L), new Vector3(0, 0.062f, L-0.012f) }, 0.009f, 0.006f, 0, 6);
        // Lower brace, rising from below the plate to meet the arm near 0.85·L.
        RamaB(c, new[] { new Vector3(0, -0.060f, 0), new Vector3(0, -0.030f, L*0.3f),
                         new Vector3(0,  0.010f, L*0.65f), new Vector3(0, 0.038f, L*0.85f) }, 0.007f, 0.005f, 0, 6);

        // Each Vector3 packs (position along the arm, height, ring radius). AnillaX receives them
        // as centre (0, y, position) and radius z.
        foreach (var an in new[] { new Vector3(L*0.35f, 0f, 0.022f), new Vector3(L*0.62f, 0.020f, 0.016f) }) {
            AnillaX(c, new Vector3(0, an.y, an.x), an.z, 0.0030f, 0);
        }

        // A short vertical link dropping from the arm's end, with a ring below it at y = -0.008.
        RamaB(c, new[] { new Vector3(0, 0.040f, L), new Vector3(0, 0.020f, L),
                         new Vector3(0, 0.000f, L) }, 0.003f, 0.003f, 0, 6);
        AnillaX(c, new Vector3(0, -0.008f, L), 0.008f, 0.0022f, 0);

        // Escala global del conjunto
        for (int i = 0; i < c.v.Count; i++) {
            var q = c.v[i] * EscalaColgante;
            // The same half turn about Y as the other mount. It is done after scaling, so the
            // 0.012 shift is not scaled.
            c.v[i] = new Vector3(-q.x, q.y, -q.z - 0.012f);
        }
        return Terminar(Facetar(c), "soporte lampara", 1);
    }

    static Vector3 YBase(float a, float y) {
        // Full size up to YOJOS, then shrinking linearly to 0.62 at YOJOS+KHB.
        float b = y <= YOJOS ? 1f : 1f - 0.38f * (y - YOJOS) / KHB;
        float c = Mathf.Cos(a), s = Mathf.Sin(a);
        // Angle 0 points to +Z, and ±π/2 to ±X with z = 0.
        float x = YRX * b * s;
        float z = YRZ * b * c;
        // On the front half, z is capped by a line that falls with |x|, forming a ridge at a = 0.
        // At a = 0 itself, x = 0, so the cap equals YRZ·b and changes nothing.
        if (c > 0f)
            z = Mathf.Min(z, YRZ * b * (1f - 0.42f * Mathf.Abs(x) / (YRX * b)));
        return new Vector3(x, y, z);
    }

    /// <summary>Punto de la superficie del cuerpo desplazado off hacia fuera por su normal.</summary>
    static Vector3 YSup(float a, float y, float off) {
        Vector3 b = YBase(a, y);
        // Zero offset returns the base point exactly, skipping the derivative work.
        if (off == 0f) return b;
        Vector3 da = YBase(a + 0.001f, y) - YBase(a - 0.001f, y);
        // Central differences along height and angle, crossed to get the surface normal. The ×1000
        // scaling does not change the normalised direction.
        Vector3 n = Vector3.Cross((YBase(a, y + 0.001f) - YBase(a, y - 0.001f)) * 1000f, da * 1000f).normalized;
        // Forces the normal to point away from the Y axis horizontally, whatever the cross-product
        // order gives.
        if (Vector3.Dot(n, new Vector3(b.x, 0f, b.z)) < 0f) n = -n;
        return b + n * off;
    }

    /// <summary>
    /// Bisection for the angle whose base x equals px at height py. It depends on x = YRX·b·sin(a)
    /// rising over -π/2..π/2. Thirty halvings shrink the interval to π/2^30. The answer is always
    /// on the front half.
    /// </summary>
    static float YAngX(float px, float py) {
        float lo = -Mathf.PI / 2f, hi = Mathf.PI / 2f;
        for (int i = 0; i < 30; i++) {
            float A = (lo + hi) / 2f;
            if (YBase(A, py).x < px) lo = A; else hi = A;
        }
        return (lo + hi) / 2f;
    }

    /// <summary>
    /// Vertices are shared within the grid. Each cell is emitted twice with opposite winding, using
    /// ±G, the horizontal vector from the Y axis to the cell centre.
    /// </summary>
    static void YMalla(Constructor k, Vector3[,] P, int sub) {
        int a = P.GetLength(0), b = P.GetLength(1);
        var id = new int[a, b];
        for (int i = 0; i < a; i++)
            for (int j = 0; j < b; j++) id[i, j] = k.Punto(P[i, j], Vector2.zero);
        for (int u = 0; u < a - 1; u++)
            for (int l = 0; l < b - 1; l++) {
                Vector3 C = (P[u, l] + P[u + 1, l + 1]) * 0.5f,
                        G = new Vector3(C.x, 0, C.z);
                k.Tri(sub, id[u, l], id[u + 1, l], id[u + 1, l + 1], G);
                k.Tri(sub, id[u, l], id[u + 1, l + 1], id[u, l + 1], G);
                k.Tri(sub, id[u, l], id[u + 1, l + 1], id[u + 1, l], -G);
                k.Tri(sub, id[u, l], id[u, l + 1], id[u + 1, l + 1], -G);
            }
    }

    /// <summary>Tira de cinturón: franja del cuerpo entre dos líneas de ángulo.</summary>
    static void YTira(Constructor k, float a0, float a1,
                      float y0, float y1, float off, int sub, int na, int ny = 1) {
        // (na+1)×(ny+1) points spaced evenly in angle and height on the surface pushed out by off.
        var P = new Vector3[na + 1, ny + 1];
        for (int i = 0; i <= na; i++)
            for (int j = 0; j <= ny; j++)
                P[i, j] = YSup(a0 + (a1 - a0) * i / na,
                               y0 + (y1 - y0) * j / ny, off);
        YMalla(k, P, sub);
    }

    static void YRemache(Constructor k, float ang, float py, float off = 0.009f) {
        Elipsoide(k, YSup(ang, py, off), new Vector3(0.0042f, 0.0042f, 0.0042f), 1, 7, 4);
    }

    static Mesh HacerYelmo() {
        var c = new Constructor();
        const int na = 56;

        var anillos = new List<float>();
        // Five equal intervals from 0 to YOJOS, then six from YOJOS to YOJOS+KHB: 12 rings in
        // total.
        for (int i = 0; i < 6; i++) anillos.Add(YOJOS * i / 5f);
        for (int i = 1; i < 7; i++) anillos.Add(YOJOS + KHB * i / 6);
        var perfil3 = new List<List<Vector3>>();
        foreach (float py in anillos) {
            var cap = new List<Vector3>();
            for (int i = 0; i < na; i++) {
                // Angles start at -π and step 2π/56, so ring points run from the back around the
                // shell.
                float a = 2f * Mathf.PI * i / na - Mathf.PI;
                cap.Add(YSup(a, py, 0f));
            }
            perfil3.Add(cap);
        }
        var borde = perfil3[perfil3.Count - 1];
        // Rows are (scale, rise above YH). The top ring is shrunk toward the axis three times to
        // close the crown.
        var sup = new[,] { {0.800f, 0.004f}, {0.450f, 0.007f}, {0.150f, 0.008f} };
        for (int i = 0; i < 3; i++) {
            var capa = new List<Vector3>();
            foreach (var s in borde)
                capa.Add(new Vector3(s.x * sup[i, 0], YH + sup[i, 1], s.z * sup[i, 0]));
            perfil3.Add(capa);
        }
        Loft(c, perfil3, 0, false, true);
        // Bottom cap: a fan from a centre at y = 0.002 to fresh copies of ring 0, in sub-mesh 2
        // and facing down.
        var pc = c.Punto(new Vector3(0, 0.002f, 0), Vector2.zero);
        var id = new List<int>();
        foreach (var p in perfil3[0]) id.Add(c.Punto(p, Vector2.zero));
        for (int i = 0; i < na; i++) c.Tri(2, pc, id[i], id[(i + 1) % na], Vector3.down);

        // Two bands centred at heights 0.1975 and 0.1595; the rivet rows below use 0.198 and
        // 0.160.
        YTira(c, -1.35f, 1.35f, 0.188f, 0.207f, 0.006f, 1, 40, 1);
        YTira(c, -1.35f, 1.35f, 0.150f, 0.169f, 0.006f, 1, 40, 1);
        for (int side = -1; side <= 1; side += 2) {
            // Between the bands, the thinner strip starts where x = 0.024 at y = 0.178. This
            // leaves a gap at the front, from -YAngX to +YAngX.
            YTira(c, side * YAngX(0.024f, 0.178f), side * 1.00f,
                  0.169f, 0.188f, 0.0035f, 2, 14, 1);
            YTira(c, side * 0.980f, side * 1.35f, 0.168f, 0.189f, 0.006f, 1, 10, 1);
        }

        // Central ridge: ay lists heights and ah half-widths, with zero width at both ends.
        float[] ay = { 0.012f, 0.030f, 0.060f, 0.110f, 0.150f, 0.207f,
                       0.235f, 0.262f, 0.282f, 0.298f };
        float[] ah = { 0f, 0.021f, 0.018f, 0.016f, 0.017f, 0.020f,
                       0.030f, 0.036f, 0.022f, 0f };
        var P = new Vector3[5, 30];
        for (int j = 0; j < 30; j++) {
            float py = 0.012f + 0.286f * j / 29f;
            float h = 0f;
            // Piecewise linear lookup. At py = 0.021, halfway from 0.012 to 0.030, h = 0.0105. A
            // py slightly past the table leaves h = 0.
            for (int k = 0; k < ay.Length - 1; k++)
                if (py >= ay[k] && py <= ay[k + 1]) {
                    h = Mathf.Lerp(ah[k], ah[k + 1], (py - ay[k]) / (ay[k + 1] - ay[k]));
                    break;
                }
            // Columns sit at x = -h, -h/2, 0, h/2, h. Where h is 0 they collapse to one point.
            for (int i = 0; i < 5; i++)
                P[i, j] = YSup(YAngX((i / 2f - 1f) * h, py), py, 0.009f);
        }
        YMalla(c, P, 1);

        // (x, height) pairs, turned into angles with YAngX.
        float[,] puntos = { {0.011f, 0.035f}, {-0.011f, 0.035f},
                            {0.020f, 0.255f}, {-0.020f, 0.255f}, {0f, 0.282f} };
        for (int i = 0; i < 5; i++)
            YRemache(c, YAngX(puntos[i, 0], puntos[i, 1]), puntos[i, 1], 0.012f);
        for (int side = -1; side <= 1; side += 2) {
            // Three rivets per side on each of the two bands.
            foreach (float dr in new float[] { 0.35f, 0.70f, 1.05f }) {
                YRemache(c, side * dr, 0.198f, 0.009f);
                YRemache(c, side * dr, 0.160f, 0.009f);
            }
            foreach (float y in new float[] { 0.030f, 0.070f, 0.110f })
                YRemache(c, side * 1.45f, y, 0.003f);
        }
        // 18 rivets evenly spaced all the way around at y = 0.288.
        for (int i = 0; i < 18; i++)
            YRemache(c, -Mathf.PI + 2f * Mathf.PI * i / 18f, 0.28800002f, 0.003f);

        return Terminar(Facetar(c), "yelmo cruzado", 3);
    }

    /// <summary>Sólido de revolución alrededor del eje Y a partir de un perfil (radio, altura).</summary>
    static void Torno(Constructor k, float[,] perfil, int sub, int lados = 20, bool cerrarAbajo = true, bool cerrarArriba = true) {
        // Profile rows are (radius, height). Each row is copied to lados points around Y, and the
        // last column wraps to the first through the modulo.
        int n = perfil.GetLength(0);
        var id = new int[n, lados];
        for (int i = 0; i < n; i++)
            for (int j = 0; j < lados; j++) {
                float ang = 2f * Mathf.PI * j / lados;
                id[i, j] = k.Punto(new Vector3(perfil[i, 0] * Mathf.Cos(ang), perfil[i, 1], perfil[i, 0] * Mathf.Sin(ang)), Vector2.zero);
            }
        for (int i = 0; i < n - 1; i++)
            for (int j = 0; j < lados; j++) {
                int j1 = (j + 1) % lados;
                float ang = 2f * Mathf.PI * (j + 0.5f) / lados;
                float dy = perfil[i + 1, 1] - perfil[i, 1];
                float dr = perfil[i + 1, 0] - perfil[i, 0];
                // Perpendicular to the profile segment at the quad's middle angle. A vertical
                // segment rising by dy gives a horizontal outward vector. A widening segment (dr >
                // 0) tilts it downward.
                var normal = new Vector3(Mathf.Cos(ang) * dy, -dr, Mathf.Sin(ang) * dy);
                k.Tri(sub, id[i, j], id[i + 1, j], id[i + 1, j1], normal);
                k.Tri(sub, id[i, j], id[i + 1, j1], id[i, j1], normal);
            }
        for (int tapa = 0; tapa < 2; tapa++) {
            if (tapa == 0 ? !cerrarAbajo : !cerrarArriba) continue;
            int fila = tapa == 0 ? 0 : n - 1;
            // Each cap is a fan from a new centre vertex at that row's height. A row with radius 0
            // gives flat, zero-area triangles.
            int centro = k.Punto(new Vector3(0f, perfil[fila, 1], 0f), Vector2.zero);
            for (int j = 0; j < lados; j++)
                k.Tri(sub, centro, id[fila, j], id[fila, (j + 1) % lados], tapa == 0 ? Vector3.down : Vector3.up);
        }
    }

    /// <summary>Toro de pie alrededor de c, en el plano XY.</summary>
    static void ToroDePie(Constructor k, Vector3 c, float R, float r, int sub, int seg, int sg) {
        var id = new int[seg, sg];
        for (int i = 0; i < seg; i++)
            for (int j = 0; j < sg; j++) {
                float u = 2f * Mathf.PI * i / seg;
                float w = 2f * Mathf.PI * j / sg;
                float rr = R + r * Mathf.Cos(w);
                // u goes around the main circle in the XY plane, and w around the tube. The tube's
                // cross-section bulges along Z.
                id[i, j] = k.Punto(c + new Vector3(rr * Mathf.Cos(u), rr * Mathf.Sin(u), r * Mathf.Sin(w)), Vector2.zero);
            }
        for (int i = 0; i < seg; i++)
            for (int j = 0; j < sg; j++) {
                int i1 = (i + 1) % seg;
                int j1 = (j + 1) % sg;
                float um = 2f * Mathf.PI * (i + 0.5f) / seg;
                Vector3 centro = c + R * new Vector3(Mathf.Cos(um), Mathf.Sin(um), 0f);
                // Positions are read back from k.v by the indices Punto returned. The vector runs
                // from the ring's centre at the cell's middle angle to the midpoint of the cell
                // diagonal.
                Vector3 normal = (k.v[id[i, j]] + k.v[id[i1, j1]]) / 2f - centro;
                k.Tri(sub, id[i, j], id[i1, j], id[i1, j1], normal);
                k.Tri(sub, id[i, j], id[i1, j1], id[i, j1], normal);
            }
    }

    static Mesh HacerIncensario() {
        var c = new Constructor();
        // Base body, capped at both ends; the next parts stack on its top at y = 0.079.
        Torno(c, new float[,] { {0f, 0.025f}, {0.035f, 0.026f}, {0.052f, 0.035f}, {0.058f, 0.050f},
                                {0.055f, 0.065f}, {0.050f, 0.072f}, {0.054f, 0.075f}, {0.054f, 0.079f} }, 0, 20, true, true);
        ToroTumbado(c, new Vector3(0f, 0.079f, 0f), 0.054f, 0.0022f, 0, 24, 5);
        // An open band in sub-mesh 2, standing just outside the body between y = 0.054 and 0.064.
        Torno(c, new float[,] { {0.0585f, 0.054f}, {0.0595f, 0.056f}, {0.0595f, 0.062f}, {0.0585f, 0.064f} }, 2, 20, false, false);
        for (int i = 0; i < 16; i++) {
            float ang = 2f * Mathf.PI * i / 16f;
            var p = new Vector3(0.0596f * Mathf.Cos(ang), 0.059f, 0.0596f * Mathf.Sin(ang));
            // Tangent to the band. The second box of each pair is moved 0.004 along it and raised
            // 0.0025.
            var tg = new Vector3(-Mathf.Sin(ang), 0f, Mathf.Cos(ang));
            Caja(c, p, new Vector3(0.0025f, 0.006f, 0.0025f), 1);
            Caja(c, p + tg * 0.004f + new Vector3(0f, 0.0025f, 0f), new Vector3(0.0025f, 0.0012f, 0.0025f), 1);
        }
        // Dome from the body's top edge up to the axis, closed only at the top.
        Torno(c, new float[,] { {0.052f, 0.079f}, {0.050f, 0.088f}, {0.042f, 0.100f},
                                {0.028f, 0.109f}, {0.012f, 0.113f}, {0f, 0.114f} }, 0, 20, false, true);
        for (int i = 0; i < 12; i++) {
            float ang = 2f * Mathf.PI * i / 12f;
            var dir = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
            RamaB(c, new[] { dir * 0.051f + new Vector3(0f, 0.081f, 0f), dir * 0.046f + new Vector3(0f, 0.094f, 0f),
                             dir * 0.033f + new Vector3(0f, 0.106f, 0f), dir * 0.016f + new Vector3(0f, 0.112f, 0f) }, 0.0016f, 0.0012f, 0, 4);
            // Half a step past rib i, so the two boxes sit between neighbouring ribs.
            float medio = 2f * Mathf.PI * (i + 0.5f) / 12f;
            Caja(c, new Vector3(0.0468f * Mathf.Cos(medio), 0.091f, 0.0468f * Mathf.Sin(medio)), Vector3.one * 0.0055f, 1);
            Caja(c, new Vector3(0.0345f * Mathf.Cos(medio), 0.1035f, 0.0345f * Mathf.Sin(medio)), Vector3.one * 0.004f, 1);
        }
        Torno(c, new float[,] { {0f, 0.112f}, {0.012f, 0.114f}, {0.014f, 0.117f}, {0.011f, 0.120f}, {0f, 0.121f} }, 0, 12, true, true);
        for (int i = 0; i < 8; i++) {
            float ang = 2f * Mathf.PI * i / 8f;
            Elipsoide(c, new Vector3(0.012f * Mathf.Cos(ang), 0.119f, 0.012f * Mathf.Sin(ang)), new Vector3(0.005f, 0.004f, 0.005f), 0, 6, 3);
        }
        Elipsoide(c, new Vector3(0f, 0.127f, 0.002f), new Vector3(0.006f, 0.0065f, 0.0085f), 0, 8, 5);
        Elipsoide(c, new Vector3(0f, 0.136f, 0.007f), new Vector3(0.0055f, 0.0055f, 0.005f), 0, 8, 5);
        ToroDePie(c, new Vector3(0f, 0.134f, 0.0065f), 0.0058f, 0.0022f, 0, 12, 5);
        for (int side = -1; side <= 1; side += 2) {
            Elipsoide(c, new Vector3(side * 0.003f, 0.140f, 0.006f), new Vector3(0.0016f, 0.0018f, 0.0012f), 0, 5, 3);
            Elipsoide(c, new Vector3(side * 0.002f, 0.137f, 0.0115f), new Vector3(0.0009f, 0.0009f, 0.0006f), 1, 5, 3);
            Elipsoide(c, new Vector3(side * 0.004f, 0.1215f, 0.009f), new Vector3(0.0018f, 0.0022f, 0.0018f), 0, 5, 3);
        }
        RamaB(c, new[] { new Vector3(0f, 0.125f, -0.006f), new Vector3(0f, 0.131f, -0.011f), new Vector3(0.003f, 0.135f, -0.009f) }, 0.0015f, 0.0008f, 0, 4);
        for (int i = 0; i < 3; i++) {
            // The +0.5 rad start turns the three legs away from the X and Z axes.
            float ang = 2f * Mathf.PI * i / 3f + 0.5f;
            var dir = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
            var tg = new Vector3(-Mathf.Sin(ang), 0f, Mathf.Cos(ang));
            RamaB(c, new[] { dir * 0.040f + new Vector3(0f, 0.032f, 0f), dir * 0.052f + new Vector3(0f, 0.016f, 0f),
                             dir * 0.056f + new Vector3(0f, 0.004f, 0f) }, 0.0075f, 0.0055f, 0, 6);
            var pie = dir * 0.058f + new Vector3(0f, 0.004f, 0f);
            Elipsoide(c, pie, new Vector3(0.007f, 0.004f, 0.007f), 0, 7, 4);
            // Three small bumps at the tip of each foot, spread sideways along the tangent by
            // -0.004, 0 and 0.004.
            for (int t = -1; t <= 1; t++)
                Elipsoide(c, pie + dir * 0.006f + tg * t * 0.004f + new Vector3(0f, -0.001f, 0f), new Vector3(0.0022f, 0.0018f, 0.0022f), 0, 5, 3);
        }
        for (int side = -1; side <= 1; side += 2) {
            // Side pieces at x = ±0.0575, each with two studs and an upright ring at x = ±0.066.
            Elipsoide(c, new Vector3(side * 0.0575f, 0.066f, 0f), new Vector3(0.004f, 0.0075f, 0.0085f), 0, 8, 5);
            for (int z = -1; z <= 1; z += 2)
                Elipsoide(c, new Vector3(side * 0.0612f, 0.068f, z * 0.0035f), Vector3.one * 0.0012f, 1, 5, 3);
            ToroDePie(c, new Vector3(side * 0.066f, 0.058f, 0f), 0.011f, 0.0028f, 0, 14, 6);
        }
        // A single uniform scale. Unlike the other meshes, this one gets no half turn or Z shift.
        for (int i = 0; i < c.v.Count; i++)
            c.v[i] *= escalaIncensario;
        return Terminar(Facetar(c), "incensario", 3);
    }
}
}
