/*
 * Builds procedural meshes for a helmet-like "kabuto" piece and for two hanging incense burners by
 * adding vertices and triangles to a Constructor, through Punto, Tri and the shape helpers. Each
 * builder creates its own Constructor and adds parts placed from shared constants such as KR, KHB,
 * KFZ, MD, MXS and MZB. Once every part is in, it moves or scales every vertex in k.v and passes
 * the result through Facetar and then Terminar. These whole-mesh transforms must run after the
 * last part is added, because they only affect vertices that already exist.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using UnityEngine;

namespace AdornosMod
{
public partial class Plugin : BaseUnityPlugin
{
    // ---------------------------------------------------------------------
    // Helpers de geometría de placas (del lado positivo de una media-placa).
    // ---------------------------------------------------------------------

    // Cuadrilátero con la normal hacia fuera y también con la opuesta.
    static void Quad2(Constructor k, Vector3 a, Vector3 b, Vector3 c, Vector3 d, int sub, Vector3 fuera)
    {
        // The four corners are created once with zero UVs and shared by both faces, so only the
        // normal passed to Tri differs between them.
        int p = k.Punto(a, Vector2.zero), q = k.Punto(b, Vector2.zero), r2 = k.Punto(c, Vector2.zero), s = k.Punto(d, Vector2.zero);
        // Each pass emits the triangles p,q,r2 and p,r2,s with the same vertex order, so the quad
        // ends up as four triangles, two per normal direction.
        foreach (Vector3 n in new Vector3[]{fuera, -fuera})
        {
            k.Tri(sub,p,q,r2,n); k.Tri(sub,p,r2,s,n);
        }
    }

    // Interpolación lineal de una función segmentada, cerrada por los extremos.
    static float Interp(float x, float[] xs, float[] ys)
    {
        // xs must be ascending and match ys in length. With xs {0,1}, ys {2,4} and x = 0.25, the
        // result is Lerp(2,4,0.25) = 2.5, and any x past the last knot returns the last y.
        if (x <= xs[0]) return ys[0];
        for (int i = 0; i < xs.Length - 1; i++) if (x <= xs[i + 1]) return Mathf.Lerp(ys[i], ys[i + 1], (x - xs[i]) / (xs[i + 1] - xs[i]));
        return ys[ys.Length - 1];
    }

    /// <summary>
    /// Projects onto the horizontal plane, giving a direction away from the vertical axis that is
    /// used to push strands outward.
    /// </summary>
    static Vector3 Plano(Vector3 m) => new Vector3(m.x, 0f, m.z);

    // Sección de la cúpula (radio a altura t del cuenco entero, con su ondulación)
    // desplazada hacia afuera; con off = 0 es el fondo interior de HacerKabuto.
    static Vector3 KCupula(float a, float t, float off)
    {
        // At t = 0 the radius is KR and at t = 1 it is 0. The Max clamp keeps t > 1 at radius 0
        // instead of producing NaN, and the last factor tapers the radius by up to 5%.
        float R = KR * Mathf.Sqrt(Mathf.Max(0f, 1f - Mathf.Pow(t, 2.2f))) * (1f - 0.05f * t);
        // The ripple has 32 lobes around the ring at 1.2% amplitude. off is added after the
        // ripple, so it is an absolute distance, and z is then scaled by KFZ, which makes the
        // section elliptical.
        R *= 1f + 0.012f * Mathf.Cos(a * 32f); R += off;
        return new Vector3(R * Mathf.Sin(a), KHB * t, R * Mathf.Cos(a) * KFZ);
    }

    static Vector3 MP(int f, int c, int s) => MD + new Vector3(s * MXS[c] * MANCHO[f], MFY[f][c], MZB[c] * (MANCHO[f] == 1f ? 1f : 0.5f + 0.5f * MANCHO[f]) + MFZ[f][c] + 0.02f * (1f - MANCHO[f]) * (c / 4f));

    static Mesh HacerKabuto()
    {
        var k = new Constructor();
        // Vertices per ring, shared by the loft rings and by the closing fan.
        int nl = 64;
        var perfil = new List<List<Vector3>>();
        // cuerpo: la cúpula desde la copa hasta el ojal de la ranura
        for (int h = 0; h < 12; h++) { float t = 0.97f * h / 11f; var an = new List<Vector3>(); for (int i = 0; i < nl; i++) an.Add(KCupula(2f * Mathf.PI * i / nl, t, 0f)); perfil.Add(an); }
        // Twelve rings run from t = 0, the full base radius at y = 0, up to t = 0.97, where the
        // radius is still slightly above zero.
        Loft(k, perfil, 0, false, true);
        // The fan centre sits 0.003 above the base ring and gets its own copies of the ring
        // vertices, so the cap does not share vertices with the loft.
        int cup = k.Punto(new Vector3(0, 0.003f, 0), Vector2.zero); var anCup = new List<int>();
        foreach (Vector3 p in perfil[0]) anCup.Add(k.Punto(p, Vector2.zero));
        // (i+1) % nl joins the last segment back to ring vertex 0, closing the fan.
        for (int i = 0; i < nl; i++) k.Tri(3, cup, anCup[i], anCup[(i+1) % nl], Vector3.down);

        // herrajes y piedras de la cara exterior
        for (int n = 0; n < 32; n += 2) foreach (float h in new float[]{0.25f, 0.50f, 0.72f}) Elipsoide(k, KCupula(2f * Mathf.PI * n / 32, h, 0.002f), new Vector3(0.003f, 0.003f, 0.003f), 1, 6, 4);
        // tirador de la ranura
        ToroTumbado(k, new Vector3(0, 0.13495f, 0), 0.016f, 0.004f, 1, 16, 6);
        // pie de base y borde del cuello
        ToroTumbado(k, new Vector3(0, 0.004f, 0), KR, 0.004f, 1, 48, 5);
        // contraportada de la ranura
        Placa2(k, (u, v) => { float th = -0.85f + 1.7f * u, r = KR + 0.035f * Mathf.Cos(th * 1.2f) * v; return new Vector3(r*Mathf.Sin(th), 0.012f + 0.025f*v*Mathf.Cos(th*0.9f), r*Mathf.Cos(th)*KFZ); }, 24, 2, 0, m => Vector3.up);
        // flecos de cuerda y su lazada
        for (int fl = 0; fl < 4; fl++)
        {
            // Each of the four fringe layers steps 0.03 lower and 0.013 wider. For fl = 0 the band
            // runs from y -0.004 to -0.044 and from radius 0.11845 to 0.13645.
            float y0 = -0.004f - fl * 0.03f, y1 = y0 - 0.04f, r0 = 0.11845f + fl * 0.013f, r1 = r0 + 0.018f;
            // th spans 0.95 to 2π−0.95, which leaves a 1.9 rad gap centred on the +z side, where
            // sin is 0 and cos is 1.
            Vector3 P(float u, float v) { float th = 0.95f + (2f * Mathf.PI - 1.9f) * u, r = r0 + (r1 - r0) * v; return new Vector3(r * Mathf.Sin(th), y0 + (y1 - y0) * v, r * Mathf.Cos(th) * KFZ); }
            Placa2(k, P, 40, 2, 0, Plano);
            // There are 26 strands, each 0.012 wide in u and centred on (m+0.5)/26. Each covers v
            // from 0.08 to 0.93 and is pushed 0.002 horizontally out from the band. u is declared
            // inside the loop, so every lambda keeps its own value.
            for (int m = 0; m < 26; m++) { float u = (m + 0.5f) / 26f; Placa2(k, (s, v) => { Vector3 q = P(u - 0.006f + 0.012f*s, v*0.85f+0.08f); return q + Plano(q).normalized*0.002f; }, 1, 2, 2, Plano); }
            // The edge strip covers only v 0.95–1 and sits 0.0025 out, just beyond the strands.
            Placa2(k, (u, v) => { Vector3 q = P(u, 0.95f + 0.05f*v); return q + Plano(q).normalized*0.0025f; }, 40, 1, 1, Plano);
        }
        // cintas de cuello
        for (int sg = -1; sg <= 1; sg += 2)
        {
            // The ribbon roots sit at angle ±0.95 on the base circle, the two ends of the fringe
            // gap.
            Vector3 bas = new Vector3(sg * KR * Mathf.Sin(0.95f), 0f, KR * Mathf.Cos(0.95f) * KFZ);
            // The direction at the gap end is blended with the fixed vector (sg*0.6, 0, 0.55) and
            // renormalized, so both ribbons splay outward and forward.
            Vector3 fu = new Vector3(sg * Mathf.Cos(0.95f), 0f, -Mathf.Sin(0.95f)).normalized; fu = (fu * 0.55f + new Vector3(sg * 0.6f, 0f, 0.55f)).normalized;
            // The ribbon reaches 0.05 along fu and drops 0.05 over v, with a u² term lifting its
            // far end by up to 0.010.
            Vector3 en(float u, float v) => bas + fu * (0.050f * u) + new Vector3(0, -0.050f*v + 0.004f + 0.010f*u*u, 0f);
            Placa2(k, en, 6, 4, 0, m => Vector3.forward);
            // The knot disc sits at u 0.55, v 0.45, moved 0.004 forward so it stays in front of
            // the ribbon surface.
            Elipsoide(k, en(0.55f, 0.45f) + new Vector3(0, 0, 0.004f), new Vector3(0.011f, 0.011f, 0.004f), 1, 12, 5);
        }
        // lazo de la ranura
        Elipsoide(k, new Vector3(0, 0.05f, 0.126705f), new Vector3(0.022f, 0.020f, 0.008f), 1, 12, 6);
        // Both loop arms use the same control points with x mirrored by sg2.
        for (int sg2 = -1; sg2 <= 1; sg2 += 2)
        {
            Vector3[] c = {new Vector3(sg2*0.012f, 0.055f, 0.13270502f), new Vector3(sg2*0.035f, 0.110f, 0.15270501f), new Vector3(sg2*0.075f, 0.180f, 0.15638001f), new Vector3(sg2*0.130f, 0.240f, 0.13752500f)};
            var ras = new List<List<Vector3>>();
            // Twenty-five samples walk the three segments of c, and the Min clamp makes t = 1 land
            // on c[3] instead of indexing past it. For example, t = 0.5 gives s2 = 1 and u = 0.5,
            // the midpoint of c[1] and c[2].
            for (int i = 0; i < 25; i++){ float t = i / 24f; int s2 = Mathf.Min((int)(t*3), 2); float u = t*3-s2; Vector3 q = Vector3.Lerp(c[s2],c[s2+1],u);
                // The half-width tapers from 0.013 to 0.00325 along the arm, while the thickness
                // stays 2*0.0025 along z.
                float r = 0.013f*(1f-0.75f*t); float dr = 0.0025f; Vector3 fr = Vector3.forward, lt = Vector3.right*sg2;
                ras.Add(new List<Vector3>(){q+fr*dr+lt*r, q+fr*dr-lt*r, q-fr*dr-lt*r, q-fr*dr+lt*r}); }
            Loft(k, ras, 1, true, true);
        }

        // ----- contraportada del tambor (charnela abajo) -----
        for (int sg = -1; sg <= 1; sg += 2)
        {
            // Each side gets a 5×4 grid of cells, and each cell's normal leans sideways by
            // sg*MXS[c]*YH.
            for (int f = 0; f < 5; f++) for (int c = 0; c < 4; c++) Quad2(k, MP(f, c, sg), MP(f, c+1, sg), MP(f+1, c+1, sg), MP(f+1, c, sg), 4, new Vector3(sg*MXS[c]*YH, 0f, 1f));
            Vector3 u0 = MD + new Vector3(0f, -0.004f, 0.08f), yi = MD + new Vector3(0f, -0.05f, 0.098f), hi = MD + new Vector3(sg*0.026f, -0.052f, 0.080f), hd = MD + new Vector3(sg*0.012f, -0.012f, 0.076f), pp = MD + new Vector3(0f, -0.058f, 0.085f);
            Quad2(k, u0, yi, hi, hd, 4, new Vector3(sg, YH, 1f));
            // pp appears twice, so the first triangle collapses and only yi, pp, hi remains
            // visible.
            Quad2(k, yi, pp, pp, hi, 4, new Vector3(0f, -1f, YH));
            // charnela, horquilla de aros y clavija
            Elipsoide(k, MD + new Vector3(sg*0.011f, -0.055f, 0.088f), new Vector3(0.005f, 0.0025f, 0.003f), 3, 6, 3);
            RamaB(k, new[]{MD+new Vector3(sg*0.020f, -0.022f, 0.076f), MD+new Vector3(sg*0.045f, -0.034f, 0.062f), MD+new Vector3(sg*0.066f, -0.030f, 0.036f), MD+new Vector3(sg*0.080f, -0.010f, 0.006f)}, 0.005f, 0.003f, 4, 3);
            // The pin hangs 0.008 below the row-1 point of the outermost column.
            Vector3 clv = MP(1, 4, sg) + new Vector3(0, -0.008f, 0);
            RamaB(k, new[]{clv, clv+new Vector3(sg*0.014f, 0f, -0.002f), clv+new Vector3(sg*0.016f, -0.012f, -0.004f)}, 0.0025f, 0.0025f, 0, 4);
            // abrazadera de la tapa
            RamaB(k, new[]{MD+new Vector3(sg*0.030f, -0.052f, 0.074f), MD+new Vector3(sg*0.050f, -0.075f, 0.058f), MD+new Vector3(sg*0.056f, -0.098f, 0.050f), MD+new Vector3(sg*0.050f, -0.110f, 0.052f)}, 0.006f, 0.003f, 4, 3);
            RamaB(k, new[]{MD+new Vector3(sg*0.055f, -0.048f, 0.058f), MD+new Vector3(sg*0.070f, -0.070f, 0.036f), MD+new Vector3(sg*0.074f, -0.095f, 0.026f)}, 0.005f, 0.002f, 4, 3);
            RamaB(k, new[]{MD+new Vector3(sg*0.030f, -0.036f, 0.074f), MD+new Vector3(sg*0.052f, -0.044f, 0.060f), MD+new Vector3(sg*0.072f, -0.036f, 0.034f)}, 0.005f, 0.003f, 4, 3);
        }
        // asidero de la base: lazo con lazada y cuatro flecos trabados
        Vector3 t0 = MD + new Vector3(0f, -0.124f, MZB[0] + 0.012f);
        Caja(k, t0, new Vector3(0.012f, 0.010f, 0.010f), 4);
        Caja(k, t0 + new Vector3(0f, -0.005f, 0f), new Vector3(0.007f, 0.002f, 0.006f), 3);
        // Half-width of the strap, which spans x from −0.036 to 0.036.
        float W = 0.036f;
        // Per-column panel depth, averaged between grid rows 2 and 3.
        float[] zb = new float[5]; for (int c = 0; c < 5; c++) zb[c] = MZB[c] + 0.5f * (MFZ[2][c] + MFZ[3][c]);
        // Z interpolates zb over |x| with MXS as knots, so the strap follows the panel
        // symmetrically, and MXS must be ascending. YT and YB rise toward the ends, by 0.003 and
        // 0.005 at |x| = W.
        Func<float,float> Z = x => MD.z + Interp(Mathf.Abs(x), MXS, zb), YT = x => MD.y - 0.080f + 0.003f * Mathf.Abs(x)/W, YB = x => MD.y - 0.108f + 0.005f * Mathf.Abs(x)/W;
        for (int i = 0; i < 24; i++)
        { float x0 = -W + 2*W*i/24, x1 = -W + 2*W*(i+1)/24;
          // Twenty-four strips run 0.0035 in front of the panel so they do not coincide with it.
          Quad2(k, new Vector3(x0, YB(x0), Z(x0)+0.0035f), new Vector3(x1, YB(x1), Z(x1)+0.0035f), new Vector3(x1, YT(x1), Z(x1)+0.0035f), new Vector3(x0, YT(x0), Z(x0)+0.0035f), 6, Vector3.forward); }
        for (int b = 0; b < 2; b++)
        { Func<float,float> F = b == 0 ? YT : YB; float dy = b == 0 ? -0.0075f : 0.0075f;
          for (int i = 0; i < 12; i++)
          { float x0 = -W + 2*W*i/12 + 0.0004f, x1 = -W + 2*W*(i+1)/12 - 0.0004f;
            // Each tab tilts 0.002 back toward the panel across its 0.0075 height.
            Quad2(k, new Vector3(x0, F(x0), Z(x0)+0.0045f), new Vector3(x1, F(x1), Z(x1)+0.0045f), new Vector3(x1, F(x1)+dy, Z(x1)+0.0045f-0.002f), new Vector3(x0, F(x0)+dy, Z(x0)+0.0045f-0.002f), 5, Vector3.forward); }
          Vector3[] tr = new Vector3[9];
          // The cord overshoots each strap end by 0.004 and runs 0.0035 outside the edge and 0.006
          // in front of the panel.
          for (int i = 0; i < 9; i++) { float x = -W - 0.004f + (2*W+0.008f)*i/8; tr[i] = new Vector3(x, F(x) + (b==0?0.0035f:-0.0035f), Z(x)+0.006f); }
          RamaB(k, tr, 0.0035f, 0.0035f, 4, 3); }
        // lazada del asidero
        for (int fl = 0; fl < 3; fl++)
        {
            // Three layers, each spanning ±1.15 rad around the −z-shifted centre with z stretched
            // by 1.15, stepping 0.026 lower and 0.008 wider.
            float y0 = -0.14f - fl*0.026f, y1 = y0 - 0.034f, r0 = 0.07f + fl*0.008f, r1 = r0 + 0.012f;
            Vector3 P(float u, float v) { float th = -1.15f + 2.3f*u, r = r0 + (r1-r0)*v; return new Vector3(r*Mathf.Sin(th), y0 + (y1-y0)*v, -0.015f + r*Mathf.Cos(th)*1.15f); }
            Placa2(k, P, 20, 2, 0, Plano);
            for (int m = 0; m < 10; m++) { float u = (m+0.5f)/10; Placa2(k, (s, v) => { Vector3 q = P(u-0.012f+0.024f*s, v*0.85f+0.08f); return q + Plano(q).normalized*0.002f; }, 1, 2, 2, Plano); }
            Placa2(k, (u, v) => { Vector3 q = P(u, 0.95f + 0.05f*v); return q + Plano(q).normalized*0.0025f; }, 20, 1, 1, Plano);
        }
        // Applies to every vertex added so far, so it must stay after the last part and before
        // Facetar.
        for (int i = 0; i < k.v.Count; i++) k.v[i] += new Vector3(0f, KSubir, 0f);   // subida final
        return Terminar(Facetar(k), "kabuto", 7);
    }

    // ---------------------------------------------------------------------
    // Adornos que cuelgan del techo: incensario de cubierta y de pared.
    // ---------------------------------------------------------------------

    // Cadena entre dos puntos: eslabones alternados.
    static void Cadena(Constructor k, Vector3 a, Vector3 b, int sub)
    {
        Vector3 dv = b - a; float lg = dv.magnitude; Vector3 eje = dv / lg;
        // Link count is floor(lg/0.012). For lg = 0.05 that gives 4 links covering 0.048 of the
        // span.
        int n = (int)(lg / 0.012f);
        for (int i = 0; i < n; i++)
        {
            Vector3 cen = a + eje * (i + 0.5f) * 0.012f;
            // The reference axis switches to right when the chain runs nearly along z, keeping the
            // cross product away from zero.
            Vector3 p = Vector3.Cross(eje, Mathf.Abs(eje.z) < 0.9f ? Vector3.forward : Vector3.right).normalized;
            // Odd links are turned 90° about the chain axis so consecutive links interlock.
            if (i % 2 == 1) p = Vector3.Cross(eje, p);
            Vector3 q = Vector3.Cross(eje, p);
            int S = 8, S2 = 4; int[,] at = new int[S, S2];
            for (int m = 0; m < S; m++)
            {
                float th = 2f*Mathf.PI*m/S; Vector3 od = eje*Mathf.Cos(th) + p*Mathf.Sin(th);
                // Each link is an oval with semi-axes 0.00585 along the chain and 0.0036 across,
                // with a tube radius of 0.0011.
                Vector3 c2 = cen + eje*Mathf.Cos(th)*0.0045f*1.3f + p*Mathf.Sin(th)*0.0045f*0.8f;
                for (int y = 0; y < S2; y++) at[m, y] = k.Punto(c2 + (Mathf.Cos(2f*Mathf.PI*y/S2)*od + Mathf.Sin(2f*Mathf.PI*y/S2)*q) * 0.0011f, Vector2.zero);
            }
            for (int m = 0; m < S; m++) for (int y = 0; y < S2; y++)
            {
                int m2 = (m+1) % S, y2 = (y+1) % S2;
                // The normal points from the link centre to the face's diagonal midpoint, which is
                // outward for the outer half of the tube.
                Vector3 f = (k.v[at[m,y]] + k.v[at[m2,y2]]) / 2f - cen;
                k.Tri(sub, at[m,y], at[m2,y], at[m2,y2], f); k.Tri(sub, at[m,y], at[m2,y2], at[m,y2], f);
            }
        }
    }

    // Torno desplazado a en.
    static void TornoEn(Constructor k, Vector3 en, float[,] perfil, int sub, int lados = 20, bool abajo = true, bool arriba = true)
    {
        // Recording the count first limits the shift to vertices Torno appends, leaving earlier
        // parts in place.
        int a = k.v.Count; Torno(k, perfil, sub, lados, abajo, arriba);
        for (int i = a; i < k.v.Count; i++) k.v[i] = k.v[i] + en;
    }

    // Cuerpo articulado común a los dos incensarios, colgado por cadenas sobre en.
    // Devuelve el punto de arriba del aro.
    static Vector3 IncensarioConCadenas(Constructor k, Vector3 en)
    {
        // Pairs are (radius, height), forming the bowl up to y 0.068.
        TornoEn(k, en, new[,]{{0,0},{0.018f,0},{0.020f,0.006f},{0.012f,0.012f},{0.030f,0.020f},{0.050f,0.035f},{0.056f,0.050f},{0.054f,0.060f},{0.058f,0.064f},{0.058f,0.068f}}, 0);
        // The lid profile starts where the bowl ends and passes false for abajo.
        TornoEn(k, en, new[,]{{0.056f,0.068f},{0.054f,0.080f},{0.046f,0.095f},{0.032f,0.107f},{0.016f,0.114f},{0,0.116f}}, 0, 20, false, true);
        // Rows are height, ring radius, count and box size. The count is a float, and the loop
        // compares against it directly.
        var cs = new[,]{{0.081f,0.0545f,12,0.009f},{0.097f,0.044f,10,0.007f}};
        for (int g = 0; g < 2; g++) for (int m = 0; m < cs[g,2]; m++)
        { float th = 2f*Mathf.PI*(m + 0.5f*g)/cs[g,2]; float cd = cs[g,3];
          Caja(k, en + new Vector3(cs[g,1]*Mathf.Cos(th), cs[g,0], cs[g,1]*Mathf.Sin(th)), new Vector3(cd, cd*1.2f, cd), 1); }
        TornoEn(k, en, new[,]{{0,0.114f},{0.008f,0.115f},{0.006f,0.124f},{0.009f,0.130f},{0f,0.136f}}, 0, 10);
        ToroTumbado(k, en + new Vector3(0, 0.064f, 0), 0.058f, 0.003f, 0, 24, 5);
        Vector3 cab = en + new Vector3(0f, 0.33f, 0f);            // aro del techo
        for (int g = 0; g < 3; g++)
        { float th = 2f*Mathf.PI*g/3f + 0.5f; Vector3 of = en + new Vector3(0.060f*Mathf.Cos(th), 0.066f, 0.060f*Mathf.Sin(th));
          // Each chain stops 0.006 below the top ring and 0.004 inward from its axis.
          ToroTumbado(k, of, 0.006f, 0.0018f, 0, 10, 4); Cadena(k, of + new Vector3(0, 0.004f, 0), cab - new Vector3(0.004f*Mathf.Cos(th), 0.006f, 0.004f*Mathf.Sin(th)), 0); }
        ToroDePie(k, cab + new Vector3(0f, 0.004f, 0f), 0.012f, 0.0025f, 0, 14, 5);
        // Callers hang their hook or wick from this point, 0.016 above the ring centre.
        return cab + new Vector3(0f, 0.016f, 0f);
    }

    // Origen del humo de los incensarios colgantes, ya escalado.
    public static Vector3 HumoColgante(bool pared) => (pared ? new Vector3(0f, -0.24000001f, -0.252f) : new Vector3(0f, 0.12f, 0f)) * EscalaColgante;

    // Incensario colgante: de cubierta (colgado del centro, con cadenas de tres
    // pasos y anilla del techo) o de pared (con placa y brazo).
    static Mesh HacerIncensarioColgante(bool pared)
    {
        var k = new Constructor();
        if (!pared)
        {
            // Suspendido del centro.
            Vector3 cab0 = IncensarioConCadenas(k, Vector3.zero);
            RamaB(k, new[]{cab0, cab0 + new Vector3(0, 0.020f, 0), cab0 + new Vector3(0.012f, 0.036f, 0), cab0 + new Vector3(0, 0.05f, 0), cab0 + new Vector3(-0.014f, 0.040f, 0)}, 0.0025f, 0.0022f, 0, 6);
        }
        else
        {
            // Colgante de pared: el cuerpo cuelga del brazo, separado de la placa.
            float ZC = 0.240f;
            // The body hangs 0.36 below the plate and ZC out from it along z.
            Vector3 cab = IncensarioConCadenas(k, new Vector3(0f, -0.36f, ZC));
            Caja(k, new Vector3(0f, 0f, -0.006f), new Vector3(0.07f, 0.160f, 0.012f), 2);   // placa cuelgaquemadores
            foreach (float yt in new float[]{-0.06f, 0.06f}) Elipsoide(k, new Vector3(0f, yt, 0.001f), new Vector3(0.006f, 0.006f, 0.004f), 2, 8, 4);   // tornillos de la placa
            RamaB(k, new[]{new Vector3(0, 0.040f, 0), new Vector3(0, 0.045f, ZC*0.5f), new Vector3(0, 0.040f, ZC), new Vector3(0, 0.060f, ZC+0.020f), new Vector3(0, 0.075f, ZC), new Vector3(0, 0.062f, ZC-0.012f)}, 0.009f, 0.006f, 2, 6);
            RamaB(k, new[]{new Vector3(0, -0.060f, 0), new Vector3(0, -0.030f, ZC*YH), new Vector3(0, 0.010f, ZC*0.65f), new Vector3(0, 0.038f, ZC*0.85f)}, 0.007f, 0.005f, 2, 6);
            // anillas del brazo
            foreach (Vector3 an in new[]{new Vector3(ZC*0.35f, 0f, 0.022f), new Vector3(ZC*YARRIBA, 0.02f, 0.016f)})
                AnillaX(k, new Vector3(0, an.y, an.x), an.z, 0.003f, 2);
            // The wick descends from the arm tip at y 0.040 to just above the returned hook point.
            RamaB(k, new[]{new Vector3(0, 0.040f, ZC), new Vector3(0, 0.02f, ZC), new Vector3(0, cab.y + 0.004f, ZC)}, 0.003f, 0.003f, 2, 6);   // mecha: del brazo al cuerpo
            for (int i = 0; i < k.v.Count; i++)
            {
                // Negating x and z turns the mesh 180° about y. The body centre moves from z 0.24
                // to −0.252 and its smoke point to y −0.24, the pre-scale pared offset
                // HumoColgante uses.
                k.v[i] = new Vector3(-k.v[i].x, k.v[i].y, -k.v[i].z - 0.012f); }   // giro de 180° y -0.012 en z
        }

        // Runs after the wall rotation, so the −0.012 shift is scaled as well.
        for (int i = 0; i < k.v.Count; i++) k.v[i] = k.v[i] * EscalaColgante;   // agrandado del 40%
        return Terminar(Facetar(k), pared ? "incensario de pared" : "incensario colgante", 3);
    }
}
}
