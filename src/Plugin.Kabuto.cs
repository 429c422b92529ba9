/*
 * Builds procedural meshes for a lacquered helmet and two hanging incense burners, plus the
 * profile extrusion and rounding helpers they share. Every builder creates one Constructor, keeps
 * adding geometry to it through helpers that append vertices to k.v and triangles through k.Tri,
 * may then move vertices in place, and finally passes it through Facetar and Terminar. Because the
 * later steps run over the whole k.v list, they move everything added before them; translations
 * and scalings must come after all geometry has been built. The sub argument each helper receives
 * is passed straight through to k.Tri.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace AdornosMod
{
    public partial class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Assembles the whole helmet in one Constructor, part by part, from the dome down to the
        /// throat guard. At the end it lifts every vertex by KSubir, so each coordinate written
        /// here is relative to the unlifted rim.
        /// </summary>
        static Mesh HacerKabuto()
        {
            var k = new Constructor();
            int lados = 64;
            var anillos = new List<List<Vector3>>();
            // Twelve rings of 64 points each, sampled from KCupula with the height parameter
            // running evenly from 0 to 0.97; the lowest ring is the rim that the bottom cap is
            // closed against.
            for (int i = 0; i < 12; i++)
            {
                float alto = 0.97f * i / 11f;
                var anillo = new List<Vector3>();
                for (int j = 0; j < lados; j++) anillo.Add(KCupula(2f * Mathf.PI * j / lados, alto, 0f));
                anillos.Add(anillo);
            }
            Loft(k, anillos, 0, false, true);
            // The bottom is closed with a fan of triangles from a centre point 0.003 above the rim
            // plane to fresh copies of the rim points, all facing down; the modulo joins point 63
            // back to point 0.
            int centro = k.Punto(new Vector3(0f, 0.003f, 0f), Vector2.zero);
            var borde = new List<int>();
            foreach (var pt in anillos[0]) borde.Add(k.Punto(pt, Vector2.zero));
            for (int j = 0; j < lados; j++) k.Tri(3, centro, borde[j], borde[(j + 1) % lados], Vector3.down);
            // Even j only over 32 steps gives 16 columns of rivets, each placed at three heights,
            // 48 rivets in all.
            for (int j = 0; j < 32; j += 2)
                foreach (float alto in new float[] { 0.25f, 0.5f, 0.72f })
                    Elipsoide(k, KCupula(2f * Mathf.PI * j / 32f, alto, 0.002f), new Vector3(0.003f, 0.003f, 0.003f), 1, 6, 4);
            ToroTumbado(k, new Vector3(0f, 0.13495f, 0f), 0.016f, 0.004f, 1, 16, 6);
            ToroTumbado(k, new Vector3(0f, 0.004f, 0f), KR, 0.004f, 1, 48, 5);
            Placa2(k, (u, v) =>
            {
                // The peak covers angles from -0.85 to 0.85 around the front, since z grows with
                // cos(ang); it juts out at most 0.035 at the centre and narrows toward both ends.
                float ang = -0.85f + 1.7f * u;
                float r = KR + 0.035f * Mathf.Cos(ang * 1.2f) * v;
                return new Vector3(r * Mathf.Sin(ang), 0.012f + 0.025f * v * Mathf.Cos(ang * 0.9f), r * Mathf.Cos(ang) * KFZ);
            }, 24, 2, 0, m => Vector3.up);

            // Four neck-guard rows, each one 0.03 lower than the row above it but 0.04 tall, so
            // neighbouring rows overlap by 0.01; each row also sits 0.013 further out so it hangs
            // over the row below.
            for (int fila = 0; fila < 4; fila++)
            {
                float y0 = -0.004f - fila * 0.03f, y1 = y0 - 0.04f;
                float r0 = 0.11845f + fila * 0.013f, r1 = r0 + 0.018f;
                Func<float, float, Vector3> lam = (u, v) =>
                {
                    // The angle runs from 0.95 to 2π − 0.95 ≈ 5.333, so the
                    // guard wraps around the back and leaves a 1.9 rad gap centred on the face.
                    float ang = 0.95f + (2f * Mathf.PI - 1.9f) * u;
                    float r = r0 + (r1 - r0) * v;
                    return new Vector3(r * Mathf.Sin(ang), y0 + (y1 - y0) * v, r * Mathf.Cos(ang) * KFZ);
                };
                Placa2(k, lam, 40, 2, 0, Plano);
                for (int j = 0; j < 26; j++)
                {
                    // 26 lacing strips per row, centred at (j + 0.5) / 26 along the row and 0.012
                    // wide in u, lifted 0.002 off the plate along Plano so they don't z-fight with
                    // it.
                    float pos = (j + 0.5f) / 26f;
                    Placa2(k, (s, v) =>
                    {
                        var q = lam(pos - 0.006f + 0.012f * s, v * 0.85f + 0.08f);
                        return q + Plano(q).normalized * 0.002f;
                    }, 1, 2, 2, Plano);
                }
                // A trim band covers the last 5% of each row's height, from v = 0.95 to 1, lifted
                // 0.0025 so it sits above the lacing.
                Placa2(k, (u, v) =>
                {
                    var q = lam(u, 0.95f + 0.05f * v);
                    return q + Plano(q).normalized * 0.0025f;
                }, 40, 1, 1, Plano);
            }

            for (int lado = -1; lado <= 1; lado += 2)
            {
                // Each wing starts on the rim at the same 0.95 rad where the neck guard begins, on
                // the side chosen by lado.
                var baseAla = new Vector3(lado * KR * Mathf.Sin(0.95f), 0f, KR * Mathf.Cos(0.95f) * KFZ);
                var dir = new Vector3(lado * Mathf.Cos(0.95f), 0f, -Mathf.Sin(0.95f)).normalized;
                // The rim tangent is blended with an outward-forward direction, so the wing flares
                // forward rather than lying along the rim.
                dir = (dir * 0.55f + new Vector3(lado * 0.6f, 0f, 0.55f)).normalized;
                Func<float, float, Vector3> ala = (u, v) => baseAla + dir * (0.05f * u) + new Vector3(0f, -0.05f * v + 0.004f + 0.01f * u * u, 0f);
                Placa2(k, ala, 6, 4, 0, m => Vector3.forward);
                Elipsoide(k, ala(0.55f, 0.45f) + new Vector3(0f, 0f, 0.004f), new Vector3(0.011f, 0.011f, 0.004f), 1, 12, 5);
            }

            Elipsoide(k, new Vector3(0f, 0.05f, 0.126705f), new Vector3(0.022f, 0.02f, 0.008f), 1, 12, 6);
            for (int lado = -1; lado <= 1; lado += 2)
            {
                // Each crest horn follows three straight segments between four control points,
                // sweeping up, out and slightly back.
                var ctrl = new Vector3[]
                {
                    new Vector3(lado * 0.012f, 0.055f, 0.13270502f),
                    new Vector3(lado * 0.035f, 0.11f, 0.15270501f),
                    new Vector3(lado * 0.075f, 0.18f, 0.15638001f),
                    new Vector3(lado * 0.13f, 0.24f, 0.137525f)
                };
                var secciones = new List<List<Vector3>>();
                for (int j = 0; j < 25; j++)
                {
                    float t = j / 24f;
                    // Min(..., 2) keeps t = 1 in the last segment with local parameter 1; without
                    // it, seg would be 3 and ctrl[seg + 1] would be out of range.
                    int seg = Mathf.Min((int)(t * 3f), 2);
                    var c = Vector3.Lerp(ctrl[seg], ctrl[seg + 1], t * 3f - seg);
                    // The half width narrows from 0.013 at the base to 0.013 × 0.25 = 0.00325 at
                    // the tip, while the depth stays fixed at 2 × 0.0025.
                    float ancho = 0.013f * (1f - 0.75f * t);
                    float grosor = 0.0025f;
                    var fw = Vector3.forward;
                    var lat = Vector3.right * lado;
                    secciones.Add(new List<Vector3> { c + fw * grosor + lat * ancho, c + fw * grosor - lat * ancho, c - fw * grosor - lat * ancho, c - fw * grosor + lat * ancho });
                }
                Loft(k, secciones, 1, true, true);
            }

            for (int lado = -1; lado <= 1; lado += 2)
            {
                // The mask face is a 5 × 4 grid of quads between the points MP gives, repeated for
                // each side through lado.
                for (int j = 0; j < 5; j++)
                    for (int q = 0; q < 4; q++)
                        Quad2(k, MP(j, q, lado), MP(j, q + 1, lado), MP(j + 1, q + 1, lado), MP(j + 1, q, lado), 4, new Vector3(lado * MXS[q] * 0.3f, 0f, 1f));
                var nariz0 = MD + new Vector3(0f, -0.004f, 0.08f);
                var nariz1 = MD + new Vector3(0f, -0.05f, 0.098f);
                var aleta = MD + new Vector3(lado * 0.026f, -0.052f, 0.08f);
                var mejilla = MD + new Vector3(lado * 0.012f, -0.012f, 0.076f);
                var punta = MD + new Vector3(0f, -0.058f, 0.085f);
                Quad2(k, nariz0, nariz1, aleta, mejilla, 4, new Vector3(lado, 0.3f, 1f));
                // punta is passed twice, so this quad is really a triangle that closes the
                // underside of the nose.
                Quad2(k, nariz1, punta, punta, aleta, 4, new Vector3(0f, -1f, 0.3f));
                Elipsoide(k, MD + new Vector3(lado * 0.011f, -0.055f, 0.088f), new Vector3(0.005f, 0.0025f, 0.003f), 3, 6, 3);
                RamaB(k, new Vector3[] { MD + new Vector3(lado * 0.02f, -0.022f, 0.076f), MD + new Vector3(lado * 0.045f, -0.034f, 0.062f), MD + new Vector3(lado * 0.066f, -0.03f, 0.036f), MD + new Vector3(lado * 0.08f, -0.01f, 0.006f) }, 0.005f, 0.003f, 4, 3);
                var ceja = MP(1, 4, lado) + new Vector3(0f, -0.008f, 0f);
                RamaB(k, new Vector3[] { ceja, ceja + new Vector3(lado * 0.014f, 0f, -0.002f), ceja + new Vector3(lado * 0.016f, -0.012f, -0.004f) }, 0.0025f, 0.0025f, 0, 4);
                RamaB(k, new Vector3[] { MD + new Vector3(lado * 0.03f, -0.052f, 0.074f), MD + new Vector3(lado * 0.05f, -0.075f, 0.058f), MD + new Vector3(lado * 0.056f, -0.098f, 0.05f), MD + new Vector3(lado * 0.05f, -0.11f, 0.052f) }, 0.006f, 0.003f, 4, 3);
                RamaB(k, new Vector3[] { MD + new Vector3(lado * 0.055f, -0.048f, 0.058f), MD + new Vector3(lado * 0.07f, -0.07f, 0.036f), MD + new Vector3(lado * 0.074f, -0.095f, 0.026f) }, 0.005f, 0.002f, 4, 3);
                RamaB(k, new Vector3[] { MD + new Vector3(lado * 0.03f, -0.036f, 0.074f), MD + new Vector3(lado * 0.052f, -0.044f, 0.06f), MD + new Vector3(lado * 0.072f, -0.036f, 0.034f) }, 0.005f, 0.003f, 4, 3);
            }

            var barba = MD + new Vector3(0f, -0.124f, MZB[0] + 0.012f);
            Caja(k, barba, new Vector3(0.012f, 0.01f, 0.01f), 4);
            Caja(k, barba + new Vector3(0f, -0.005f, 0f), new Vector3(0.007f, 0.002f, 0.006f), 3);
            // W is half the mouth width; zb sets the mouth depth at each MXS column by adding to
            // MZB the average of the MFZ rows 2 and 3.
            float W = 0.036f;
            var zb = new float[5];
            for (int j = 0; j < 5; j++) zb[j] = MZB[j] + 0.5f * (MFZ[2][j] + MFZ[3][j]);
            Func<float, float> zBoca = x => MD.z + Interp(Mathf.Abs(x), MXS, zb);
            Func<float, float> yArriba = x => MD.y - 0.08f + 0.003f * Mathf.Abs(x) / W;
            Func<float, float> yAbajo = x => MD.y - 0.108f + 0.005f * Mathf.Abs(x) / W;
            // The dark mouth opening is 24 strips between the upper and lower lip curves, 0.0035
            // in front of the mask surface. Both curves drop slightly toward the corners, because
            // they grow with |x| / W.
            for (int j = 0; j < 24; j++)
            {
                float xa = -W + 2f * W * j / 24f;
                float xb = -W + 2f * W * (j + 1) / 24f;
                var abajoA = new Vector3(xa, yAbajo(xa), zBoca(xa) + 0.0035f);
                var arribaA = new Vector3(xa, yArriba(xa), zBoca(xa) + 0.0035f);
                var abajoB = new Vector3(xb, yAbajo(xb), zBoca(xb) + 0.0035f);
                var arribaB = new Vector3(xb, yArriba(xb), zBoca(xb) + 0.0035f);
                Quad2(k, abajoA, abajoB, arribaB, arribaA, 6, Vector3.forward);
            }
            for (int labio = 0; labio < 2; labio++)
            {
                var yLabio = labio == 0 ? yArriba : yAbajo;
                float dy = labio == 0 ? -0.0075f : 0.0075f;
                // Each lip is 12 segments, each shortened by 0.0004 at both ends so small gaps
                // appear between them. dy gives them 0.0075 of thickness, downward for the upper
                // lip and upward for the lower one, angled 0.002 back toward the face.
                for (int j = 0; j < 12; j++)
                {
                    float xa = -W + 2f * W * j / 12f + 0.0004f;
                    float xb = -W + 2f * W * (j + 1) / 12f - 0.0004f;
                    var pa = new Vector3(xa, yLabio(xa), zBoca(xa) + 0.0045f);
                    var pb = new Vector3(xb, yLabio(xb), zBoca(xb) + 0.0045f);
                    Quad2(k, pa, pb, pb + new Vector3(0f, dy, -0.002f), pa + new Vector3(0f, dy, -0.002f), 5, Vector3.forward);
                }
                var cordon = new Vector3[9];
                for (int j = 0; j < 9; j++)
                {
                    // The cord runs 0.004 past the mouth at each side and sits 0.0035 outside the
                    // lip.
                    float xc = -W - 0.004f + (2f * W + 0.008f) * j / 8f;
                    cordon[j] = new Vector3(xc, yLabio(xc) + (labio == 0 ? 0.0035f : -0.0035f), zBoca(xc) + 0.006f);
                }
                RamaB(k, cordon, 0.0035f, 0.0035f, 4, 3);
            }

            // Three throat-guard rows, built like the neck guard but spanning -1.15 to 1.15 around
            // the front, centred 0.015 back and stretched 1.15 times in z.
            for (int fila = 0; fila < 3; fila++)
            {
                float y0 = -0.14f - fila * 0.026f, y1 = y0 - 0.034f;
                float r0 = 0.07f + fila * 0.008f, r1 = r0 + 0.012f;
                Func<float, float, Vector3> lam = (u, v) =>
                {
                    float ang = -1.15f + 2.3f * u;
                    float r = r0 + (r1 - r0) * v;
                    return new Vector3(r * Mathf.Sin(ang), y0 + (y1 - y0) * v, -0.015f + r * Mathf.Cos(ang) * 1.15f);
                };
                Placa2(k, lam, 20, 2, 0, Plano);
                for (int j = 0; j < 10; j++)
                {
                    float pos = (j + 0.5f) / 10f;
                    Placa2(k, (s, v) =>
                    {
                        var q = lam(pos - 0.012f + 0.024f * s, v * 0.85f + 0.08f);
                        return q + Plano(q).normalized * 0.002f;
                    }, 1, 2, 2, Plano);
                }
                Placa2(k, (u, v) =>
                {
                    var q = lam(u, 0.95f + 0.05f * v);
                    return q + Plano(q).normalized * 0.0025f;
                }, 20, 1, 1, Plano);
            }

            for (int j = 0; j < k.v.Count; j++) k.v[j] += new Vector3(0f, KSubir, 0f);
            return Terminar(Facetar(k), "kabuto", 7);
        }

        /// <summary>
        /// Lays oval links 0.012 apart along the straight line from a to b. The link count is
        /// truncated, so the chain can stop up to one link short of b: for a length of 0.25 this
        /// gives 20 links, and the last one is centred at 0.234. A and b must differ, since the
        /// direction is found by dividing by the length.
        /// </summary>
        static void Cadena(Constructor k, Vector3 a, Vector3 b, int sub)
        {
            var dif = b - a;
            float largo = dif.magnitude;
            var dir = dif / largo;
            int eslabones = (int)(largo / 0.012f);
            for (int i = 0; i < eslabones; i++)
            {
                var centro = a + dir * (i + 0.5f) * 0.012f;
                // The reference axis switches to right when dir is nearly along z, so the cross
                // product never vanishes. Every odd link is turned 90° about dir, so the links
                // interlock.
                var lat = Vector3.Cross(dir, Mathf.Abs(dir.z) < 0.9f ? Vector3.forward : Vector3.right).normalized;
                if (i % 2 == 1) lat = Vector3.Cross(dir, lat);
                var perp = Vector3.Cross(dir, lat);
                int n = 8, p = 4;
                var idx = new int[n, p];
                for (int s = 0; s < n; s++)
                {
                    float t = 2f * Mathf.PI * s / n;
                    var radial = dir * Mathf.Cos(t) + lat * Mathf.Sin(t);
                    // The link's centre line is an ellipse with radius 0.00585 along the chain and
                    // 0.0036 across it. Around it runs a 4-sided tube of radius 0.0011.
                    var pos = centro + dir * Mathf.Cos(t) * 0.0045f * 1.3f + lat * Mathf.Sin(t) * 0.0045f * 0.8f;
                    for (int w = 0; w < p; w++)
                        idx[s, w] = k.Punto(pos + (Mathf.Cos(2f * Mathf.PI * w / p) * radial + Mathf.Sin(2f * Mathf.PI * w / p) * perp) * 0.0011f, Vector2.zero);
                }
                for (int x = 0; x < n; x++)
                {
                    for (int y = 0; y < p; y++)
                    {
                        int x2 = (x + 1) % n;
                        int y2 = (y + 1) % p;
                        // The normal points from the link centre to the middle of the quad's
                        // diagonal, which roughly faces out from the ring.
                        var nrm = (k.v[idx[x, y]] + k.v[idx[x2, y2]]) / 2f - centro;
                        k.Tri(sub, idx[x, y], idx[x2, y], idx[x2, y2], nrm);
                        k.Tri(sub, idx[x, y], idx[x2, y2], idx[x, y2], nrm);
                    }
                }
            }
        }

        static void TornoEn(Constructor k, Vector3 en, float[,] perfil, int sub, int lados = 20, bool abajo = true, bool arriba = true)
        {
            // Every vertex from inicio onward is taken to come from this Torno call, so moving
            // that range shifts only the new lathe by en.
            int inicio = k.v.Count;
            Torno(k, perfil, sub, lados, abajo, arriba);
            for (int i = inicio; i < k.v.Count; i++) k.v[i] += en;
        }

        /// <summary>
        /// Builds one burner at bx, hangs it from three chains that meet at a hook 0.33 above it,
        /// and returns a point 0.016 above the hook for the caller's finial.
        /// </summary>
        static Vector3 IncensarioConCadenas(Constructor k, Vector3 bx)
        {
            TornoEn(k, bx, new float[,] { { 0f, 0f }, { 0.018f, 0f }, { 0.02f, 0.006f }, { 0.012f, 0.012f }, { 0.03f, 0.02f }, { 0.05f, 0.035f }, { 0.056f, 0.05f }, { 0.054f, 0.06f }, { 0.058f, 0.064f }, { 0.058f, 0.068f } }, 0, 20, true, true);
            TornoEn(k, bx, new float[,] { { 0.056f, 0.068f }, { 0.054f, 0.08f }, { 0.046f, 0.095f }, { 0.032f, 0.107f }, { 0.016f, 0.114f }, { 0f, 0.116f } }, 0, 20, false, true);
            // Each row holds a height, a radius, a box count and a box size: 12 boxes at height
            // 0.081, then 10 at 0.097. The 0.5 × c term shifts the second ring by half a step.
            float[,] adornos = { { 0.081f, 0.0545f, 12f, 0.009f }, { 0.097f, 0.044f, 10f, 0.007f } };
            for (int c = 0; c < 2; c++)
            {
                for (int d = 0; d < (int)adornos[c, 2]; d++)
                {
                    float ang = 2f * Mathf.PI * (d + 0.5f * c) / adornos[c, 2];
                    float tam = adornos[c, 3];
                    Caja(k, bx + new Vector3(adornos[c, 1] * Mathf.Cos(ang), adornos[c, 0], adornos[c, 1] * Mathf.Sin(ang)), new Vector3(tam, tam * 1.2f, tam), 1);
                }
            }
            TornoEn(k, bx, new float[,] { { 0f, 0.114f }, { 0.008f, 0.115f }, { 0.006f, 0.124f }, { 0.009f, 0.13f }, { 0f, 0.136f } }, 0, 10, true, true);
            ToroTumbado(k, bx + new Vector3(0f, 0.064f, 0f), 0.058f, 0.003f, 0, 24, 5);
            var gancho = bx + new Vector3(0f, 0.33f, 0f);
            for (int h = 0; h < 3; h++)
            {
                // The three chain rings are 120° apart and turned by 0.5 rad, at radius 0.06 on
                // the rim. Each chain ends 0.004 inside the hook and 0.006 below it, so the chains
                // meet.
                float ang = 2f * Mathf.PI * h / 3f + 0.5f;
                var anilla = bx + new Vector3(0.06f * Mathf.Cos(ang), 0.066f, 0.06f * Mathf.Sin(ang));
                ToroTumbado(k, anilla, 0.006f, 0.0018f, 0, 10, 4);
                Cadena(k, anilla + new Vector3(0f, 0.004f, 0f), gancho - new Vector3(0.004f * Mathf.Cos(ang), 0.006f, 0.004f * Mathf.Sin(ang)), 0);
            }
            ToroDePie(k, gancho + new Vector3(0f, 0.004f, 0f), 0.012f, 0.0025f, 0, 14, 5);
            return gancho + new Vector3(0f, 0.016f, 0f);
        }

        /// <summary>
        /// In both cases the smoke point is 0.12 above the burner base. The wall burner's base at
        /// (0, -0.36, 0.24) becomes z = -0.24 - 0.012 = -0.252 after that mesh is flipped. The same
        /// EscalaColgante factor scales the point and the mesh alike.
        /// </summary>
        public static Vector3 HumoColgante(bool pared)
        {
            return (pared ? new Vector3(0f, -0.24000001f, -0.252f) : new Vector3(0f, 0.12f, 0f)) * EscalaColgante;
        }

        static Mesh HacerIncensarioColgante(bool pared)
        {
            var k = new Constructor();
            if (!pared)
            {
                // The free-hanging burner sits at the origin and gets a small curled hook on top
                // of its returned point.
                var arriba = IncensarioConCadenas(k, Vector3.zero);
                RamaB(k, new Vector3[] { arriba, arriba + new Vector3(0f, 0.02f, 0f), arriba + new Vector3(0.012f, 0.036f, 0f), arriba + new Vector3(0f, 0.05f, 0f), arriba + new Vector3(-0.014f, 0.04f, 0f) }, 0.0025f, 0.0022f, 0, 6);
            }
            else
            {
                // sal is how far the bracket reaches out from the wall plate. The burner hangs
                // 0.36 below the bracket.
                float sal = 0.24f;
                var arriba = IncensarioConCadenas(k, new Vector3(0f, -0.36f, sal));
                Caja(k, new Vector3(0f, 0f, -0.006f), new Vector3(0.07f, 0.16f, 0.012f), 2);
                foreach (float y in new float[] { -0.06f, 0.06f })
                    Elipsoide(k, new Vector3(0f, y, 0.001f), new Vector3(0.006f, 0.006f, 0.004f), 2, 8, 4);
                // The upper arm runs out to sal and then curls up past its end. The lower arm
                // braces it diagonally from lower on the plate.
                RamaB(k, new Vector3[] { new Vector3(0f, 0.04f, 0f), new Vector3(0f, 0.045f, sal * 0.5f), new Vector3(0f, 0.04f, sal), new Vector3(0f, 0.06f, sal + 0.02f), new Vector3(0f, 0.075f, sal), new Vector3(0f, 0.062f, sal - 0.012f) }, 0.009f, 0.006f, 2, 6);
                RamaB(k, new Vector3[] { new Vector3(0f, -0.06f, 0f), new Vector3(0f, -0.03f, sal * 0.3f), new Vector3(0f, 0.01f, sal * 0.65f), new Vector3(0f, 0.038f, sal * 0.85f) }, 0.007f, 0.005f, 2, 6);
                foreach (var an in new Vector3[] { new Vector3(sal * 0.35f, 0f, 0.022f), new Vector3(sal * 0.62f, 0.02f, 0.016f) })
                    AnillaX(k, new Vector3(0f, an.y, an.x), an.z, 0.003f, 2);
                // The drop rod runs from the arm down to 0.004 above the burner's top point.
                RamaB(k, new Vector3[] { new Vector3(0f, 0.04f, sal), new Vector3(0f, 0.02f, sal), new Vector3(0f, arriba.y + 0.004f, sal) }, 0.003f, 0.003f, 2, 6);
                // Negating both x and z turns the whole bracket 180° about the vertical axis,
                // which keeps triangle handedness. The -0.012 shift puts the plate's back face at
                // z = 0.
                for (int i = 0; i < k.v.Count; i++) k.v[i] = new Vector3(-k.v[i].x, k.v[i].y, -k.v[i].z - 0.012f);
            }
            // Scaling comes last, so it covers every part, including the mirrored wall case.
            for (int i = 0; i < k.v.Count; i++) k.v[i] *= EscalaColgante;
            return Terminar(Facetar(k), pared ? "incensario de pared" : "incensario colgante", 3);
        }

        /// <summary>
        /// Sweeps a closed 2D outline pf from t0 to t1 through map, adding side walls and both end
        /// caps.
        /// </summary>
        static void Extruir(Constructor k, List<Vector2> pf, Func<Vector2, float, Vector3> map, float t0, float t1, int sub)
        {
            int n = pf.Count;
            // The shoelace sum is positive for a counter-clockwise outline. signo flips the edge
            // normals so they point outward whatever the winding.
            float area = 0f;
            for (int i = 0; i < n; i++)
            {
                var p1 = pf[i];
                var p2 = pf[(i + 1) % n];
                area += p1.x * p2.y - p2.x * p1.y;
            }
            float signo = area > 0f ? 1f : -1f;
            float tm = (t0 + t1) / 2f;
            var eje = map(pf[0], t1) - map(pf[0], t0);
            for (int i = 0; i < n; i++)
            {
                var p1 = pf[i];
                var p2 = pf[(i + 1) % n];
                // Zero-length edges are skipped, because their normal would normalize to zero.
                if ((p2 - p1).sqrMagnitude < 1e-12f) continue;
                var medio = (p1 + p2) / 2f;
                var normal2 = new Vector2(p2.y - p1.y, p1.x - p2.x).normalized * signo;
                // The normal is found by pushing the edge midpoint 0.01 outward, mapping both
                // points at mid-sweep and scaling the difference by 100, so it follows whatever
                // the map does to the profile.
                var nrm = (map(medio + normal2 * 0.01f, tm) - map(medio, tm)) * 100f;
                int a = k.Punto(map(p1, t0), Vector2.zero);
                int b = k.Punto(map(p2, t0), Vector2.zero);
                int c = k.Punto(map(p2, t1), Vector2.zero);
                int d = k.Punto(map(p1, t1), Vector2.zero);
                k.Tri(sub, a, b, c, nrm);
                k.Tri(sub, a, c, d, nrm);
            }
            // The end caps are filled by bands: each distinct vertex height (rounded to 1e-5) is a
            // band border, so no vertex lies strictly inside a band and each crossing edge is
            // straight across it.
            var niveles = new List<float>();
            foreach (var q in pf)
            {
                float y = Mathf.Round(q.y * 100000f) / 100000f;
                if (!niveles.Contains(y)) niveles.Add(y);
            }
            niveles.Sort();
            for (int i = 0; i < niveles.Count - 1; i++)
            {
                float ya = niveles[i];
                float yb = niveles[i + 1];
                float ym = (ya + yb) / 2f;
                var cortes = new List<Vector3>();
                for (int j = 0; j < n; j++)
                {
                    var p1 = pf[j];
                    var p2 = pf[(j + 1) % n];
                    // The strict sign test keeps only edges that cross the band's mid line;
                    // horizontal edges never pass.
                    if ((p1.y - ym) * (p2.y - ym) >= 0f) continue;
                    Func<float, float> xEn = yy => p1.x + (p2.x - p1.x) * (yy - p1.y) / (p2.y - p1.y);
                    cortes.Add(new Vector3(xEn(ya), xEn(yb), xEn(ym)));
                }
                // The crossings are sorted by x at mid height and paired first with second, third
                // with fourth and so on, which fills inside spans only. For a unit square there is
                // one band with two crossings, which fill the whole square.
                cortes.Sort((u, w) => u.z.CompareTo(w.z));
                for (int j = 0; j + 1 < cortes.Count; j += 2)
                {
                    var c1 = cortes[j];
                    var c2 = cortes[j + 1];
                    foreach (float t in new float[] { t0, t1 })
                    {
                        int a = k.Punto(map(new Vector2(c1.x, ya), t), Vector2.zero);
                        int b = k.Punto(map(new Vector2(c2.x, ya), t), Vector2.zero);
                        int c = k.Punto(map(new Vector2(c2.y, yb), t), Vector2.zero);
                        int d = k.Punto(map(new Vector2(c1.y, yb), t), Vector2.zero);
                        // Both caps use the sweep direction taken at pf[0]; the start cap faces
                        // backward and the end cap forward.
                        var nrm = t == t0 ? -eje : eje;
                        k.Tri(sub, a, b, c, nrm);
                        k.Tri(sub, a, c, d, nrm);
                    }
                }
            }
        }

        /// <summary>
        /// Cuts corners veces times: each free point becomes two points, a quarter of the way
        /// toward its previous and next neighbours, while fixed points stay as one point. A square
        /// with no fixed points goes from 4 to 8 points after one round. Every new point is free,
        /// so only the original fixed points keep their corners sharp, and fija must be as long as
        /// pf.
        /// </summary>
        static List<Vector2> Redondear(List<Vector2> pf, List<bool> fija, int veces)
        {
            for (int r = 0; r < veces; r++)
            {
                var nuevo = new List<Vector2>();
                var nuevaFija = new List<bool>();
                int n = pf.Count;
                for (int i = 0; i < n; i++)
                {
                    var prev = pf[(i + n - 1) % n];
                    var cur = pf[i];
                    var sig = pf[(i + 1) % n];
                    if (fija[i])
                    {
                        nuevo.Add(cur);
                        nuevaFija.Add(true);
                    }
                    else
                    {
                        nuevo.Add(Vector2.Lerp(cur, prev, 0.25f));
                        nuevaFija.Add(false);
                        nuevo.Add(Vector2.Lerp(cur, sig, 0.25f));
                        nuevaFija.Add(false);
                    }
                }
                pf = nuevo;
                fija = nuevaFija;
            }
            return pf;
        }

        /// <summary>
        /// The profile's x becomes world z and its y stays y, and the sweep runs along world x from
        /// x0 to x1.
        /// </summary>
        static void ExtruirPerfil(Constructor k, List<Vector2> pf, float x0, float x1, int sub)
        {
            Extruir(k, pf, (q, t) => new Vector3(t, q.y, q.x), x0, x1, sub);
        }
    }
}
