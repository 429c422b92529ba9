/*
 * Builds procedural meshes for decorative items and registers each one as a keepsake that can be
 * sold or hidden. Geometry goes through a Constructor k: helpers add vertices with Punto and
 * triangles with Tri into one of three submeshes, then the caller copies k.v, k.uv and k.sub into
 * a Unity Mesh that uses one material per submesh. CargarMjolnir and CrearObjeto read every
 * setting through B and stop early when Activo is off. They then build a template GameObject under
 * almacen with a collider sized to the mesh and append an Adorno to adornos. Triangular and
 * DentroTriangulo cut the hammer head's outline into triangles, Normal, Uni and RuidoV draw from
 * the shared azar, and Loft joins cross-sections into a tube.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AdornosMod
{
    public partial class Plugin : BaseUnityPlugin
    {
        // Escudo: tabla plana con borde (de madera o de metal con remaches), umbo opcional y manilla detras
        private static Mesh HacerMallaEscudo(List<Vector2> contorno, float escala, bool umbo, float manilla, float umboY = 0f, float umboR = 0.2f, bool bordeMetal = false)
        {
            // Builds the shield with contorno in roughly -1..1 and scaled by escala; the front UV
            // maps x = -1 to u = 0 and x = 1 to u = 1. The board is 0.012 thick and centred on z =
            // 0. Submesh 0 is the textured front. Submesh 1 holds the back, a wooden rim and the
            // handle. Submesh 2 holds a metal rim, the rivets and the boss, so the renderer needs
            // three materials.
            int n = contorno.Count;
            const float grueso = 0.012f;
            float zDelante = grueso / 2f;
            float zDetras = -grueso / 2f;
            Constructor k = new Constructor();
            List<Vector2> fuera = contorno;
            // The rim's inner edge and the board edge are both taken through Encoger: 0.05 for a
            // wooden rim or 0.075 for a metal one, and 0.03 for the board.
            List<Vector2> dentro = Encoger(contorno, bordeMetal ? 0.075f : 0.05f);
            List<Vector2> tabla = Encoger(contorno, 0.03f);
            int subBorde = bordeMetal ? 2 : 1;
            Func<Vector2, float, Vector3> P = (p, z) => new Vector3(p.x * escala, p.y * escala, z);
            // The board faces are fans around the origin, so every point of the board outline must
            // be visible from (0,0). The centre UV (0.5,0.5) matches the mapping used for the
            // outline points, and back vertices get zero UVs.
            int centroDelante = k.Punto(new Vector3(0f, 0f, zDelante), new Vector2(0.5f, 0.5f));
            int centroDetras = k.Punto(new Vector3(0f, 0f, zDetras), Vector2.zero);
            int[] vDelante = new int[n];
            int[] vDetras = new int[n];
            for (int i = 0; i < n; i++)
            {
                vDelante[i] = k.Punto(P(tabla[i], zDelante), new Vector2(0.5f + tabla[i].x / 2f, 0.5f + tabla[i].y / 2f));
                vDetras[i] = k.Punto(P(tabla[i], zDetras), Vector2.zero);
            }
            for (int i = 0; i < n; i++)
            {
                // j wraps to 0 on the last pass, which closes the outline.
                int j = (i + 1) % n;
                k.Tri(0, centroDelante, vDelante[i], vDelante[j], Vector3.forward);
                k.Tri(1, centroDetras, vDetras[i], vDetras[j], Vector3.back);
            }
            // The rim stands 0.006 in front of the front face and 0.004 behind the back face, so
            // it sits proud of the board on both sides.
            float zBorde = zDelante + 0.006f;
            float zBordeDetras = zDetras - 0.004f;
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                Vector2 e = fuera[j] - fuera[i];
                // This is the edge's perpendicular in the outline plane, and it points outward
                // when the outline runs counterclockwise; for example, edge (0,2) on the right
                // side of a square gives (2,0).
                Vector3 normal = new Vector3(e.y, -e.x, 0f).normalized;
                // Each edge gets four quads: the rim's front face, its inner wall dropping to the
                // board face and facing inward, its outer wall spanning the full rim depth, and
                // its back face.
                Anilla(k, P(dentro[i], zBorde), P(dentro[j], zBorde), P(fuera[j], zBorde), P(fuera[i], zBorde), Vector3.forward, subBorde);
                Anilla(k, P(dentro[i], zDelante), P(dentro[j], zDelante), P(dentro[j], zBorde), P(dentro[i], zBorde), -normal, subBorde);
                Anilla(k, P(fuera[i], zBordeDetras), P(fuera[j], zBordeDetras), P(fuera[j], zBorde), P(fuera[i], zBorde), normal, subBorde);
                Anilla(k, P(dentro[i], zBordeDetras), P(dentro[j], zBordeDetras), P(fuera[j], zBordeDetras), P(fuera[i], zBordeDetras), Vector3.back, subBorde);
            }
            if (bordeMetal)
            {
                // recorrido is the distance along the current edge to the next rivet, and
                // subtracting each edge's length carries the 0.08 spacing (in scaled units) across
                // corners. For an edge 0.2 long, rivets fall at 0, 0.08 and 0.16; recorrido ends
                // at 0.24, so the next edge starts at 0.04.
                float recorrido = 0f;
                const float paso = 0.08f;
                for (int i = 0; i < n; i++)
                {
                    int j = (i + 1) % n;
                    Vector3 desde = P((dentro[i] + fuera[i]) / 2f, zBorde);
                    Vector3 hasta = P((dentro[j] + fuera[j]) / 2f, zBorde);
                    float largo = Vector3.Distance(desde, hasta);
                    // The largo > 0 test skips zero-length edges from repeated outline points,
                    // which would otherwise divide by zero in the Lerp.
                    while (recorrido <= largo && largo > 0f)
                    {
                        Elipsoide(k, Vector3.Lerp(desde, hasta, recorrido / largo), new Vector3(0.0055f, 0.0055f, 0.0055f), 2, 8, 5);
                        recorrido += paso;
                    }
                    recorrido -= largo;
                }
            }
            if (umbo)
            {
                // The boss is centred umboY·escala up the shield, with a dome of radius rb and a
                // flat flange 1.3 times wider. With escala 0.5 and umboR 0.2, rb = 0.1 and rAla =
                // 0.13, and the dome peaks 0.1 above the flange.
                Vector3 centro = new Vector3(0f, umboY * escala, 0f);
                Func<float, float, Vector3> Circulo = (r, ang) => centro + new Vector3(r * Mathf.Cos(ang), r * Mathf.Sin(ang), 0f);
                float rb = escala * umboR;
                float rAla = escala * umboR * 1.3f;
                for (int s = 0; s < 48; s++)
                {
                    int s2 = (s + 1) % 48;
                    float a0 = s * Mathf.PI * 2f / 48f;
                    float a1 = s2 * Mathf.PI * 2f / 48f;
                    // zp lifts the flange 0.003 off the board face. The second quad is the
                    // flange's outer wall, and it takes the unit radial direction at mid-angle as
                    // its outward side.
                    float zp = zDelante + 0.003f;
                    Anilla(k, Circulo(rb, a0) + Vector3.forward * zp, Circulo(rb, a1) + Vector3.forward * zp, Circulo(rAla, a1) + Vector3.forward * zp, Circulo(rAla, a0) + Vector3.forward * zp, Vector3.forward, 2);
                    Anilla(k, Circulo(rAla, a0) + Vector3.forward * zDelante, Circulo(rAla, a1) + Vector3.forward * zDelante, Circulo(rAla, a1) + Vector3.forward * zp, Circulo(rAla, a0) + Vector3.forward * zp, Circulo(1f, (a0 + a1) / 2f) - centro, 2);
                    // Cupula sweeps a quarter circle from the dome's base ring (alto 0) to its top
                    // (alto π/2), giving a hemisphere of radius rb standing on zp.
                    Func<float, float, Vector3> Cupula = (ang, alto) => Circulo(rb * Mathf.Cos(alto), ang) + Vector3.forward * (zp + rb * Mathf.Sin(alto));
                    for (int h = 0; h < 8; h++)
                    {
                        float e0 = h * Mathf.PI / 2f / 8f;
                        float e1 = (h + 1) * Mathf.PI / 2f / 8f;
                        Vector3 p00 = Cupula(a0, e0);
                        Vector3 p10 = Cupula(a1, e0);
                        Vector3 p11 = Cupula(a1, e1);
                        Vector3 p01 = Cupula(a0, e1);
                        // The outward side runs from the dome's centre (0, umboY·escala, zp) to
                        // the middle of the cell.
                        Vector3 normal = (p00 + p11) / 2f - centro - new Vector3(0f, 0f, zp);
                        // In the top band both upper corners land on the apex, because cos(π/2)
                        // makes the radius about zero there, so a single triangle replaces the
                        // quad.
                        if (h == 7)
                            k.Tri(2, k.Punto(p00, Vector2.zero), k.Punto(p10, Vector2.zero), k.Punto(p11, Vector2.zero), normal);
                        else
                            Anilla(k, p00, p10, p11, p01, normal, 2);
                    }
                }
            }
            // The handle is a box 0.05 wide, 0.03 deep and escala·manilla tall. It is centred 0.02
            // behind the back face and goes in submesh 1.
            Caja(k, new Vector3(0f, 0f, zDetras - 0.02f), new Vector3(0.05f, escala * manilla, 0.03f), 1);
            Mesh m = new Mesh();
            m.name = "escudo";
            m.SetVertices(k.v);
            m.SetUVs(0, k.uv);
            // Each submesh takes its triangle list from k.sub by index, and normals are recomputed
            // from the geometry after the triangles are set.
            m.subMeshCount = 3;
            for (int g = 0; g < 3; g++) m.SetTriangles(k.sub[g], g);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Adds quad a-b-c-d as triangles a-b-c and a-c-d, using four new Punto calls with zero
        /// UVs. The corners go in order around the quad, and callers pass the face's outward
        /// direction as fuera.
        /// </summary>
        private static void Anilla(Constructor k, Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 fuera, int sub = 1)
        {
            int ia = k.Punto(a, Vector2.zero);
            int ib = k.Punto(b, Vector2.zero);
            int ic = k.Punto(c, Vector2.zero);
            int id = k.Punto(d, Vector2.zero);
            k.Tri(sub, ia, ib, ic, fuera);
            k.Tri(sub, ia, ic, id, fuera);
        }

        /// <summary>
        /// Builds an axis-aligned box from six Anilla quads. For each face direction d, u is up
        /// unless d is vertical (then right), w = d×u is the third axis, and du and dw are those
        /// axes scaled by half the size. For d = forward, the face centre is centro + (0,0,tam.z/2)
        /// and the face spans tam.x by tam.y.
        /// </summary>
        private static void Caja(Constructor k, Vector3 centro, Vector3 tam, int sub)
        {
            Vector3 mitad = tam / 2f;
            foreach (Vector3 d in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
            {
                Vector3 u = Mathf.Abs(d.y) > 0.5f ? Vector3.right : Vector3.up;
                Vector3 w = Vector3.Cross(d, u);
                Vector3 cara = centro + Vector3.Scale(d, mitad);
                Vector3 du = Vector3.Scale(u, mitad);
                Vector3 dw = Vector3.Scale(w, mitad);
                Anilla(k, cara - du - dw, cara + du - dw, cara + du + dw, cara - du + dw, d, sub);
            }
        }

        /// <summary>
        /// Registers the hammer from the Mjolnir settings section, and stops before any object is
        /// made when Activo is off. The storm settings go into MjolnirItem's static fields, and the
        /// treasure settings go into this plugin's tesoro fields.
        /// </summary>
        private void CargarMjolnir(string carpeta)
        {
            const string sec = "Mjolnir";
            if (!B(sec, "Activo", true, "Enables the Mjolnir. Needs a game restart").Value) return;
            ConfigEntry<Color> cHierro = B(sec, "Color hierro", new Color(0.42f, 0.42f, 0.44f), "Color of the iron (head, rings and loop). Needs a game restart");
            ConfigEntry<Color> cMadera = B(sec, "Color madera", new Color(0.42f, 0.27f, 0.16f), "Color of the handle. Needs a game restart");
            Adorno a = new Adorno();
            a.nombre = "Mjolnir";
            a.nombreObjeto = "mjolnir";
            a.indice = indiceMjolnir;
            a.precio = B(sec, "Precio", 400, "Price in the shop. Needs a game restart");
            // The setting asks whether to sell, so its value is inverted: the default false leaves
            // noVender true, and the hammer then exists only as a treasure.
            a.noVender = !B(sec, "Vender en la tienda", false,
                "Also sell the Mjolnir in the tavern. If not, it can only be found as a treasure. Needs a game restart").Value;
            a.peso = B(sec, "Peso", 1250f, "Weight in kg. It is the hammer of a god: your boat will feel it (a normal item weighs about 3). Updates at once");
            a.clavar = B(sec, "Clavar con martillo", "wall", new ConfigDescription("wall / floor / no: how the game hammer fixes it. Needs a game restart", new AcceptableValueList<string>("wall", "floor", "no")));
            a.colgarPos = B(sec, "Colgar posicion", new Vector3(0f, 0.05f, -0.13f), "Position relative to the hook (HooksHangMore). Updates at once if already hanging");
            a.colgarGiro = B(sec, "Colgar giro", new Vector3(180f, 0f, 180f), "Rotation relative to the hook, in degrees. Updates at once if already hanging");
            a.tiendaPos = B(sec, "Tienda sitio", new Vector3(-412.89f, 3.29f, 284.72f), "Where it is sold in the tavern (relative to the island)");
            a.tiendaGiro = B(sec, "Tienda giro", new Vector3(90f, 0f, 0f), "Rotation in the shop, in degrees (90,0,0 = lying with the carvings up)");
            MjolnirItem.tormentaActiva = B(sec, "Tormenta", true, "With the Mjolnir in hand, holding the use button raises it to the sky: lightning strikes and a storm comes to you");
            MjolnirItem.distancia = B(sec, "Tormenta distancia", 1500f, "Meters from the storm edge to you, upwind (the wind brings it at about 12 m/s: 1500 = a couple of minutes)");
            MjolnirItem.espera = B(sec, "Tormenta espera (minutos)", 10f, "Real minutes to wait between one storm and the next");
            MjolnirItem.segundos = B(sec, "Segundos levantando", 1.2f, "How long the hammer must be held up to call the storm");
            tesoroActivo = B(sec, "Tesoro", true, "The Mjolnir is hidden somewhere in the world (at the end of the runestone trail): free to take, once per save");
            tesoroRaiz = B(sec, "Tesoro isla", escenaTienda, "Island where it is hidden");
            tesoroSitio = B(sec, "Tesoro sitio", new Vector3(21.905f, 293.485f, 67.958f), "Treasure position relative to the island");
            tesoroGiro = B(sec, "Tesoro giro", new Vector3(180f, 0f, 0f), "Rotation of the hidden Mjolnir, in degrees (180,0,0 = head down, handle up; 90,0,0 = lying). Updates at once");
            teclaTesoro = B(sec, "Tecla tesoro", KeyCode.F9, "Only for the author (debug build): hides the chosen treasure where you look");
            tesoroEncontrado = B(sec, "Tesoro encontrado en partidas", "", "Saves (slot number) where you already took it. Delete a number to make it appear again in that save");
            // The head texture comes from the embedded Mjolnir.png, and LoadImage replaces the 2×2
            // size. A missing resource or a failed load leaves tex null, so the head falls back to
            // the plain iron colour.
            Texture2D tex = null;
            byte[] pngMjo = Recurso("Mjolnir.png");
            if (pngMjo != null)
            {
                tex = new Texture2D(2, 2, TextureFormat.RGBA32, true);
                if (!tex.LoadImage(pngMjo)) tex = null;
                else tex.wrapMode = TextureWrapMode.Clamp;
            }
            if (tex == null) Logger.LogWarning("MJOLNIR: no encuentro la imagen dentro de la DLL, la cabeza va lisa");
            Mesh malla = HacerMallaMjolnir();
            GameObject go = new GameObject(a.nombreObjeto);
            go.transform.SetParent(almacen.transform, false);
            go.AddComponent<MeshFilter>().sharedMesh = malla;
            // Material order follows the mesh's submeshes. Submesh 0 is the head faces, white when
            // a texture is used. Submesh 1 is the wooden handle. Submesh 2 is the head sides and
            // all iron fittings.
            Material mHierro = HacerMaterial(tex != null ? Color.white : cHierro.Value);
            if (tex != null) mHierro.mainTexture = tex;
            MeshRenderer rend = go.AddComponent<MeshRenderer>();
            rend.sharedMaterials = new[] { mHierro, HacerMaterial(cMadera.Value), HacerMaterial(cHierro.Value) };
            // The collider is a box matching the mesh bounds, so it includes the handle and ring.
            BoxCollider col = go.AddComponent<BoxCollider>();
            col.center = malla.bounds.center;
            col.size = malla.bounds.size;
            a.prefab = go;
            adornos.Add(a);
            Logger.LogInfo("MJOLNIR: listo (posicion " + a.indice + "), mide " + malla.bounds.size.ToString("F2") + " m");
        }

        /// <summary>
        /// Models the hammer with the handle running down along -Y below the head. The head is an
        /// outline in XY extruded through z, with flat textured faces at ±0.0425 (submesh 0) and
        /// bevelled and straight side bands (submesh 2). The handle is submesh 1; the collar,
        /// bands, end cap and ring are submesh 2.
        /// </summary>
        private static Mesh HacerMallaMjolnir()
        {
            Constructor k = new Constructor();
            // The outline runs clockwise with y up. It has a top edge arching from 0.128 at the
            // ends to 0.163 in the middle, two corner points down the right, and a bottom edge
            // from x 0.15 to -0.15 rising to 0.040 at its centre. Two more corner points go up the
            // left, giving 41 + 2 + 41 + 2 = 86 points.
            List<Vector2> contorno = new List<Vector2>();
            int nb = 40;
            for (int i = 0; i <= nb; i++)
            {
                float t = (float)i / nb;
                float x = -0.180f + t * 0.36f;
                contorno.Add(new Vector2(x, 0.128f + 0.035f * Mathf.Sin(Mathf.PI * t)));
            }
            contorno.Add(new Vector2(0.192f, 0.016f));
            contorno.Add(new Vector2(0.176f, -0.012f));
            for (int i = 0; i <= nb; i++)
            {
                float t = (float)i / nb;
                float x = 0.150f - t * 0.300f;
                contorno.Add(new Vector2(x, 0.012f + 0.028f * Mathf.Pow(1f - Mathf.Abs(2f * t - 1f), 1.3f)));
            }
            contorno.Add(new Vector2(-0.176f, -0.012f));
            contorno.Add(new Vector2(-0.192f, 0.016f));
            int n = contorno.Count;
            // am is twice the signed area, which is negative for this clockwise outline, and its
            // sign later turns the side normals outward. c is the point the faces are shrunk
            // toward.
            Vector2 c = new Vector2(0f, 0.088f);
            float am = 0f;
            for (int i = 0; i < n; i++)
            {
                Vector2 p = contorno[i], q = contorno[(i + 1) % n];
                am += p.x * q.y - q.x * p.y;
            }
            // zm and sl are the y values mapped to v = 0 and v = 1; sl equals the top edge's peak,
            // 0.128 + 0.035.
            const float zm = 0.005f, sl = 0.163f;
            for (int cara = 0; cara < 2; cara++)
            {
                float z = cara == 0 ? 0.0425f : -0.0425f;
                Vector3 fuera = cara == 0 ? Vector3.forward : Vector3.back;
                int[] v = new int[n];
                for (int i = 0; i < n; i++)
                {
                    // Face points are the outline pulled 7% toward c, which leaves room for the
                    // bevel. Pulling toward one point keeps the shape, so the triangulation of the
                    // unscaled outline still fits. For example, the top peak (0, 0.163) becomes
                    // (0, 0.15775), giving v = (0.15775 − 0.005) / 0.158 ≈ 0.967.
                    Vector2 a = c + (contorno[i] - c) * 0.93f;
                    float u = (a.x + 0.180f) / 0.36f;
                    // The back face mirrors u, so the image reads the same way round when seen
                    // from behind.
                    if (cara == 1) u = 1f - u;
                    v[i] = k.Punto(new Vector3(a.x, a.y, z), new Vector2(u, (a.y - zm) / (sl - zm)));
                }
                // Triangular returns indices into contorno, which match the positions in v. Both
                // faces reuse the same triangles, and fuera tells each face which side it looks
                // toward.
                List<int> tri = Triangular(contorno);
                for (int i = 0; i < tri.Count; i += 3) k.Tri(0, v[tri[i]], v[tri[i + 1]], v[tri[i + 2]], fuera);
            }
            // Four rings of the outline form the sides: 93% size at the front face, full size
            // 0.012 further in, full size on the far side, and 93% at the back. The three bands
            // between them are the front bevel, the straight side and the back bevel.
            float[] zSec = { 0.0425f, 0.0305f, -0.0305f, -0.0425f };
            float[] esc = { 0.93f, 1f, 1f, 0.93f };
            int[][] secInv = new int[4][];
            for (int g = 0; g < 4; g++)
            {
                secInv[g] = new int[n];
                for (int i = 0; i < n; i++)
                {
                    Vector2 a = c + (contorno[i] - c) * esc[g];
                    secInv[g][i] = k.Punto(new Vector3(a.x, a.y, zSec[g]), Vector2.zero);
                }
            }
            for (int g = 0; g < 3; g++)
            {
                for (int i = 0; i < n; i++)
                {
                    int j = (i + 1) % n;
                    Vector2 e = contorno[j] - contorno[i];
                    // This is the edge's perpendicular, flipped by the sign of am so that it
                    // points outward for either winding.
                    Vector3 fuera = am > 0f ? new Vector3(e.y, -e.x, 0f) : new Vector3(-e.y, e.x, 0f);
                    k.Tri(2, secInv[g][i], secInv[g + 1][i], secInv[g + 1][j], fuera);
                    k.Tri(2, secInv[g][i], secInv[g + 1][j], secInv[g][j], fuera);
                }
            }
            // The handle is a capped tube tapering from y 0.030 (r 0.024) down to −0.34 (r 0.020).
            // The collar above it, r 0.034 to 0.030 over y 0 to 0.045, is left open.
            Cilindro(k, 0.030f, -0.34f, 0.024f, 0.020f, 1, true);
            Cilindro(k, 0.045f, 0f, 0.034f, 0.030f, 2, false);
            // Zunchos de hierro en el mango y anilla de la punta
            Cilindro(k, -0.092f, -0.108f, 0.0255f, 0.0245f, 2, true);
            Cilindro(k, -0.212f, -0.228f, 0.0255f, 0.0245f, 2, true);
            Cilindro(k, -0.336f, -0.370f, 0.026f, 0.022f, 2, true);
            // The ring's centre line reaches up to −0.392 + 0.022 = −0.370, the lower end of the
            // end cap, so the ring hangs from it.
            Toro(k, -0.392f, 0.022f, 0.006f, 2);
            Mesh m = new Mesh();
            m.name = "mjolnir";
            m.SetVertices(k.v);
            m.SetUVs(0, k.uv);
            m.subMeshCount = 3;
            for (int g = 0; g < 3; g++) m.SetTriangles(k.sub[g], g);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        // Triangulacion por oidos del contorno de la cabeza (anverso y reverso)
        private static List<int> Triangular(List<Vector2> poly)
        {
            // Ear clipping: rest holds the outline indices not yet cut off. Each pass looks for a
            // convex corner whose triangle contains no other remaining point, emits that triangle
            // and drops the corner, until three points remain.
            List<int> ind = new List<int>();
            List<int> rest = new List<int>();
            for (int i = 0; i < poly.Count; i++) rest.Add(i);
            float area = 0f;
            for (int i = 0; i < poly.Count; i++)
            {
                Vector2 a = poly[i], b = poly[(i + 1) % poly.Count];
                area += a.x * b.y - b.x * a.y;
            }
            // signo is the winding taken from twice the signed area, so convexity is tested the
            // same way for either direction. Each emitted triangle keeps the outline's winding.
            float signo = area > 0f ? 1f : -1f;
            int guardia = 0;
            // guardia caps the loop at 10000 passes. An outline with fewer than three points never
            // enters the loop and returns an empty list.
            while (rest.Count > 3 && guardia++ < 10000)
            {
                bool recorte = false;
                for (int i = 0; i < rest.Count; i++)
                {
                    int ip = rest[(i + rest.Count - 1) % rest.Count], ic = rest[i], iq = rest[(i + 1) % rest.Count];
                    Vector2 a = poly[ip], b = poly[ic], c = poly[iq];
                    float cruz = (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
                    // Skips reflex corners and near-straight ones, where the cross product has the
                    // wrong sign or lies within 1e-9 of zero.
                    if (cruz * signo <= 1e-9f) continue;
                    bool vacio = true;
                    foreach (int j in rest)
                    {
                        if (j == ip || j == ic || j == iq) continue;
                        if (DentroTriangulo(poly[j], a, b, c)) { vacio = false; break; }
                    }
                    if (vacio)
                    {
                        ind.Add(ip); ind.Add(ic); ind.Add(iq);
                        rest.RemoveAt(i);
                        recorte = true;
                        break;
                    }
                }
                // When a whole pass finds no ear, the loop ends and the list holds only the
                // triangles cut so far.
                if (!recorte) break;
            }
            if (rest.Count == 3) { ind.Add(rest[0]); ind.Add(rest[1]); ind.Add(rest[2]); }
            return ind;
        }

        /// <summary>
        /// Tests p against each edge with a cross product, and p counts as inside when no two signs
        /// differ. Points on an edge or corner therefore count as inside, which makes the ear test
        /// reject triangles that touch another remaining point.
        /// </summary>
        private static bool DentroTriangulo(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            float d1 = (p.x - b.x) * (a.y - b.y) - (a.x - b.x) * (p.y - b.y);
            float d2 = (p.x - c.x) * (b.y - c.y) - (b.x - c.x) * (p.y - c.y);
            float d3 = (p.x - a.x) * (c.y - a.y) - (c.x - a.x) * (p.y - a.y);
            bool neg = d1 < 0f || d2 < 0f || d3 < 0f, pos = d1 > 0f || d2 > 0f || d3 > 0f;
            return !(neg && pos);
        }

        // Tronco de cono vertical de 20 lados, con tapas opcionales
        private static void Cilindro(Constructor k, float y0, float y1, float r0, float r1, int sub, bool tapas)
        {
            // Builds a tube along Y with 20 sides, radius r0 at y0 and radius r1 at y1. Side
            // normals use the horizontal direction at each face's mid-angle and ignore the taper.
            const int lados = 20;
            int[] abajo = new int[lados];
            int[] arriba = new int[lados];
            for (int i = 0; i < lados; i++)
            {
                float ang = Mathf.PI * 2f * i / lados;
                abajo[i] = k.Punto(new Vector3(r0 * Mathf.Cos(ang), y0, r0 * Mathf.Sin(ang)), Vector2.zero);
                arriba[i] = k.Punto(new Vector3(r1 * Mathf.Cos(ang), y1, r1 * Mathf.Sin(ang)), Vector2.zero);
            }
            for (int i = 0; i < lados; i++)
            {
                int j = (i + 1) % lados;
                float ang = Mathf.PI * 2f * (i + 0.5f) / lados;
                Vector3 fuera = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                k.Tri(sub, abajo[i], arriba[i], arriba[j], fuera);
                k.Tri(sub, abajo[i], arriba[j], abajo[j], fuera);
            }
            if (!tapas) return;
            for (int tapa = 0; tapa < 2; tapa++)
            {
                int[] anillo = tapa == 0 ? abajo : arriba;
                float y = tapa == 0 ? y0 : y1;
                // Each cap faces up if it is the higher end and down otherwise. With y0 = 0.030
                // and y1 = −0.34, the ring named abajo is the top one and gets +Y.
                Vector3 hacia = new Vector3(0f, y == Mathf.Max(y0, y1) ? 1f : -1f, 0f);
                int centro = k.Punto(new Vector3(0f, y, 0f), Vector2.zero);
                for (int i = 0; i < lados; i++) k.Tri(sub, centro, anillo[i], anillo[(i + 1) % lados], hacia);
            }
        }

        // Aro en el plano XY centrado en (0, cy)
        private static void Toro(Constructor k, float cy, float R, float r, int sub)
        {
            // Uses 24 steps around the ring and 10 around the tube. radio = R + r·cos w moves the
            // point toward or away from the ring's centre, and r·sin w lifts it along z, so the
            // tube's cross-section is a circle of radius r.
            int[,] v = new int[24, 10];
            for (int i = 0; i < 24; i++)
            {
                for (int j = 0; j < 10; j++)
                {
                    float u = Mathf.PI * 2f * i / 24f;
                    float w = Mathf.PI * 2f * j / 10f;
                    float radio = R + r * Mathf.Cos(w);
                    v[i, j] = k.Punto(new Vector3(radio * Mathf.Cos(u), cy + radio * Mathf.Sin(u), r * Mathf.Sin(w)), Vector2.zero);
                }
            }
            for (int i = 0; i < 24; i++)
            {
                for (int j = 0; j < 10; j++)
                {
                    int i2 = (i + 1) % 24;
                    int j2 = (j + 1) % 10;
                    float u = Mathf.PI * 2f * (i + 0.5f) / 24f;
                    float w = Mathf.PI * 2f * (j + 0.5f) / 10f;
                    // The outward side is the tube's normal at the middle of the cell.
                    Vector3 fuera = new Vector3(Mathf.Cos(w) * Mathf.Cos(u), Mathf.Cos(w) * Mathf.Sin(u), Mathf.Sin(w));
                    k.Tri(sub, v[i, j], v[i2, j], v[i2, j2], fuera);
                    k.Tri(sub, v[i, j], v[i2, j2], v[i, j2], fuera);
                }
            }
        }

        /// <summary>
        /// Registers an item without storm or treasure settings, with every setting kept in section
        /// sec. Each name in nombresColor gets one colour setting, and material i is used for
        /// submesh i of malla. When islaSerie is null, a.isla stays unset.
        /// </summary>
        private void CrearObjeto(string sec, string nombreObjeto, int indice, Mesh malla, string[] nombresColor, Color[] coloresSerie, int precioSerie, float pesoSerie, Vector3 sitioSerie, Vector3 giroSerie, Vector3 colgarPosSerie, Vector3 colgarGiroSerie, string clavarSerie = "floor", string islaSerie = null)
        {
            if (!B(sec, "Activo", true, "Sell this item in the tavern. Needs a game restart").Value) return;
            Material[] mats = new Material[nombresColor.Length];
            for (int i = 0; i < nombresColor.Length; i++)
                mats[i] = HacerMaterial(B(sec, nombresColor[i], coloresSerie[i], "Needs a game restart").Value);
            Adorno a = new Adorno();
            a.nombre = sec;
            a.nombreObjeto = nombreObjeto;
            a.indice = indice;
            a.precio = B(sec, "Precio", precioSerie, "Price in the shop. Needs a game restart");
            a.peso = B(sec, "Peso", pesoSerie, "Weight in kg. Updates at once");
            a.clavar = B(sec, "Clavar con martillo", clavarSerie, new ConfigDescription("wall / floor / no: how the game hammer fixes it. Needs a game restart", new AcceptableValueList<string>("wall", "floor", "no")));
            if (islaSerie != null)
                a.isla = B(sec, "Tienda isla", islaSerie, "Island where it is sold");
            a.colgarPos = B(sec, "Colgar posicion", colgarPosSerie, "Position relative to the hook (HooksHangMore). Updates at once if already hanging");
            a.colgarGiro = B(sec, "Colgar giro", colgarGiroSerie, "Rotation relative to the hook, in degrees. Updates at once if already hanging");
            a.tiendaPos = B(sec, "Tienda sitio", sitioSerie, "Where it is sold in the tavern (relative to the island)");
            // Una posicion antigua del poste farol se cambia por la de ahora
            if (sec == "Poste farol" && Vector3.Distance(a.tiendaPos.Value, new Vector3(-78.15f, 2.1f, 44.85f)) < 0.01f)
                a.tiendaPos.Value = sitioSerie;
            a.tiendaGiro = B(sec, "Tienda giro", giroSerie, "Rotation in the shop, in degrees");
            GameObject go = new GameObject(nombreObjeto);
            go.transform.SetParent(almacen.transform, false);
            go.AddComponent<MeshFilter>().sharedMesh = malla;
            go.AddComponent<MeshRenderer>().sharedMaterials = mats;
            BoxCollider col = go.AddComponent<BoxCollider>();
            col.center = malla.bounds.center;
            col.size = malla.bounds.size;
            a.prefab = go;
            adornos.Add(a);
            Logger.LogInfo(sec.ToUpperInvariant() + ": listo (posicion " + indice + "), mide " + malla.bounds.size.ToString("F2") + " m");
        }

        // Numero al azar con distribucion normal (Box-Muller)
        private static float Normal()
        {
            // Box-Muller turns two uniform draws into one value with mean 0 and standard deviation
            // 1. u1 is 1 − NextDouble, which lies in (0, 1], so the logarithm never gets zero.
            double u1 = 1d - azar.NextDouble();
            double u2 = azar.NextDouble();
            return (float)(Math.Sqrt(-2d * Math.Log(u1)) * Math.Cos(2d * Math.PI * u2));
        }

        /// <summary>
        /// Returns a uniform value from a up to, but not including, b, since NextDouble stays below
        /// 1.
        /// </summary>
        private static float Uni(float a, float b)
        {
            return a + (float)azar.NextDouble() * (b - a);
        }

        /// <summary>
        /// Makes three independent normal draws scaled by s, so s is the standard deviation on each
        /// axis.
        /// </summary>
        private static Vector3 RuidoV(float s)
        {
            return new Vector3(Normal(), Normal(), Normal()) * s;
        }

        /// <summary>
        /// Returns the centroid of the points; an empty list divides the zero sum by zero and gives
        /// NaN components.
        /// </summary>
        private static Vector3 Media(List<Vector3> l)
        {
            Vector3 suma = Vector3.zero;
            foreach (Vector3 p in l) suma += p;
            return suma / l.Count;
        }

        // Une secciones sucesivas con caras y, si se pide, tapa los extremos
        private static void Loft(Constructor k, List<List<Vector3>> secs, int sub, bool cerrarIni, bool cerrarFin)
        {
            // Every section needs as many points as the first, in matching order, because point i
            // of one section is joined to point i of the next with two triangles.
            int n = secs[0].Count;
            int[][] v = new int[secs.Count][];
            for (int s = 0; s < secs.Count; s++)
            {
                v[s] = new int[n];
                for (int i = 0; i < n; i++) v[s][i] = k.Punto(secs[s][i], Vector2.zero);
            }
            for (int s = 0; s < secs.Count - 1; s++)
            {
                // ce is the band's centre, midway between the two sections' centroids. Each quad's
                // outward side points from ce to the midpoint of the quad's diagonal.
                Vector3 ce = (Media(secs[s]) + Media(secs[s + 1])) / 2f;
                for (int i = 0; i < n; i++)
                {
                    int j = (i + 1) % n;
                    Vector3 dentro = (secs[s][i] + secs[s + 1][j]) / 2f - ce;
                    k.Tri(sub, v[s][i], v[s + 1][i], v[s + 1][j], dentro);
                    k.Tri(sub, v[s][i], v[s + 1][j], v[s][j], dentro);
                }
            }
            for (int tapa = 0; tapa < 2; tapa++)
            {
                if (tapa == 0 ? !cerrarIni : !cerrarFin) continue;
                int extremo = tapa == 0 ? 0 : secs.Count - 1;
                // End caps are fans from the section's centroid, facing along the axis from the
                // first centroid to the last, and reversed for the starting cap. With only one
                // section, that axis is zero.
                Vector3 hacia = (Media(secs[secs.Count - 1]) - Media(secs[0])) * (tapa == 0 ? -1f : 1f);
                int centro = k.Punto(Media(secs[extremo]), Vector2.zero);
                for (int i = 0; i < n; i++) k.Tri(sub, centro, v[extremo][i], v[extremo][(i + 1) % n], hacia);
            }
        }
    }
}
