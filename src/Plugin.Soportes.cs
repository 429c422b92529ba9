/*
 * Builds four decorative meshes entirely in code: a two-sided rack with a notch per entry of
 * EspHuecos, a wall bracket with a hanging hook, a helmet built around an analytic surface, and a
 * footed burner with handles. Each Hacer method fills a fresh Constructor with helper shapes,
 * adjusts its vertices (mirroring or scaling), and then passes the result through Facetar and
 * Terminar. The helmet helpers share one surface function, YBase, which YSup offsets along its
 * normal and YAngX inverts. Terminar turns the vertex and triangle lists into a Unity Mesh,
 * replacing any normal that comes out NaN or too short.
 */
using BepInEx;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace AdornosMod
{
    public partial class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Builds the rack: two profiles extruded as side walls, a top plate, a wavy lower strip
        /// and two rivets, all turned 180° about Y at the end.
        /// </summary>
        private static Mesh HacerEspadero()
        {
            var k = new Constructor();
            // Perfil de cada costado, con un hueco por espada. (z, y).
            var perfilEsp = new List<Vector2> { new Vector2(0, 0), new Vector2(0.020f, 0.0f) };
            // arcoEsp keeps one flag per profile point and is passed to Redondear together with
            // the points, so every Add to perfilEsp must be matched by an Add here.
            var arcoEsp = new List<bool> { true, false };
            foreach (float s in EspHuecos)
            {
                // The notch outline as (z, y) offsets from s: y runs from s - 0.060 up to s +
                // 0.050, and z reaches out to 0.092.
                var base_ = new float[,] { { 0.030f, -0.060f }, { 0.032f, -0.030f }, { 0.045f, -0.012f },
                    { 0.070f, -0.006f }, { 0.088f, 0.010f }, { 0.092f, 0.035f }, { 0.080f, 0.050f },
                    { 0.070f, 0.035f }, { 0.066f, 0.018f }, { 0.055f, 0.008f }, { 0.040f, 0.012f }, { 0.032f, 0.030f } };
                for (int i = 0; i < base_.GetLength(0); i++) { perfilEsp.Add(new Vector2(base_[i, 0], s + base_[i, 1])); arcoEsp.Add(false); }
            }
            // Closes the profile at the top: it climbs to y = 0.78 and comes back to z = 0, so the
            // only flags set to true are on the two points where z = 0.
            perfilEsp.Add(new Vector2(0.030f, 0.72f)); perfilEsp.Add(new Vector2(0.045f, 0.76f));
            perfilEsp.Add(new Vector2(0.040f, EspAlto)); perfilEsp.Add(new Vector2(0.000f, EspAlto));
            arcoEsp.Add(false); arcoEsp.Add(false); arcoEsp.Add(false); arcoEsp.Add(true);
            perfilEsp = Redondear(perfilEsp, arcoEsp, 3);
            foreach (int lado in new[] { -1, 1 })
            {
                // Side -1 spans x from -0.262 to -0.238 and side 1 spans 0.238 to 0.262, giving
                // walls 0.024 thick whose centres are 0.5 apart.
                ExtruirPerfil(k, perfilEsp, lado * 0.25f - 0.012f, lado * 0.25f + 0.012f, 0);
            }
            // Placa superior.
            Func<Vector2, float, Vector3> z = (p, t) => new Vector3(p.x, p.y, t);
            // ha is half the rack width, so the plate's x range of -0.25 to 0.25 lines up with the
            // centres of the two walls.
            float ha = EspAncho / 2f;
            var placa = new List<Vector2> { new Vector2(-ha, 0.6975f), new Vector2(ha, 0.6975f), new Vector2(ha, 0.74250f), new Vector2(-ha, 0.74250f) };
            placa = Redondear(placa, new List<bool> { false, false, false, false }, 3);
            // Through the lambda z, each 2D point becomes (x, y, t), so the plate is extruded
            // along z from 0.003 to 0.021.
            Extruir(k, placa, z, 0.003f, 0.021f, 0);
            // Franja ondulada inferior.
            var runa = new List<Vector2>();
            for (int i = 0; i <= 40; i++)
            {
                // x goes from -0.25 to 0.25 in 40 equal steps.
                float t = i / 40f; float x = -ha + EspAncho * t;
                // The wave is 0.03 + 0.012·cos(4πt) + 0.008·cos(2πt): t=0 gives 0.05, t=0.25 gives
                // 0.018, t=0.5 gives 0.034, and t=1 gives 0.05 again.
                runa.Add(new Vector2(x, 0.0300f + 0.012f * Mathf.Cos(t * 4.0f * Mathf.PI) + 0.008f * Mathf.Cos(t * 2.0f * Mathf.PI)));
            }
            // Two corners at y = 0.085 close the strip above the wave, in reverse x order so the
            // outline runs round without crossing itself.
            runa.Add(new Vector2(ha, 0.085f)); runa.Add(new Vector2(-ha, 0.085f));
            var arcoR = new List<bool>();
            // Only the interior wave points (indices 1 to 39) are flagged; the two ends of the
            // wave and the two top corners stay false.
            for (int i = 0; i < runa.Count; i++) arcoR.Add(i > 0 && i < 40);
            runa = Redondear(runa, arcoR, 3);
            Extruir(k, runa, z, 0.003f, 0.021f, 0);
            // Remaches a los lados de la placa.
            foreach (int lado in new[] { -1, 1 })
            {
                Elipsoide(k, new Vector3(lado * 0.250f, 0.745f, -0.006f), new Vector3(0.012f, 0.012f, 0.006f), 1, 10, 4);
            }
            // Negating x and z turns everything 180° about Y, then moves it 0.012 along -z; a
            // vertex at z = 0.021 ends up at -0.033, while the rivets at -0.006 stay at -0.006.
            for (int i = 0; i < k.v.Count; i++) k.v[i] = new Vector3(-k.v[i].x, k.v[i].y, -k.v[i].z - 0.012f);
            // The 2 must cover every submesh index used above (0 and 1).
            return Terminar(Facetar(k), "espadero", 2);
        }

        // === Soporte colgante de la lámpara ===
        public static Vector3 PuntaLampara()
        {
            // This is a fixed value: it equals the point (0, -0.016, 0.24), 0.008 below the hook
            // ring's centre, after scaling by 1.4 and the mirror used in HacerSoporteLampara. It
            // does not follow changes to EscalaColgante or to the ring.
            return new Vector3(0f, -0.0224f, -0.348f);
        }

        /// <summary>
        /// Builds the lamp bracket along +z: a wall plate with nails, a curled arm, a brace
        /// underneath, decorative rings and a hook. Everything is then scaled and turned 180° like
        /// the rack.
        /// </summary>
        private static Mesh HacerSoporteLampara()
        {
            var k = new Constructor();
            // largo is the arm's reach along z; the brace, the rings and the hook are all placed
            // as fractions of it.
            float largo = 0.24f;
            // Placa de pared con dos clavos.
            Caja(k, new Vector3(0f, 0f, -0.006f), new Vector3(0.07f, 0.16f, 0.012f), 0);
            // The two nails sit at y = ±0.06, just in front of the plate, whose centre is at z =
            // -0.006.
            foreach (float y in new[] { -0.06f, 0.06f })
            {
                Elipsoide(k, new Vector3(0f, y, 0.001f), new Vector3(0.006f, 0.006f, 0.004f), 0, 8, 4);
            }
            // Brazo con voluta al final y tirante inferior.
            RamaB(k, new[] { new Vector3(0f, 0.04f, 0f), new Vector3(0f, 0.045f, largo * 0.5f), new Vector3(0f, 0.04f, largo),
                new Vector3(0f, 0.06f, largo + 0.02f), new Vector3(0f, 0.075f, largo), new Vector3(0f, 0.062f, largo - 0.012f) }, 0.009f, 0.006f, 0, 6);
            // The brace climbs from y = -0.06 at the wall to y = 0.038 at 85% of the arm's length,
            // meeting the arm from below.
            RamaB(k, new[] { new Vector3(0f, -0.06f, 0f), new Vector3(0f, -0.03f, largo * 0.3f), new Vector3(0f, 0.01f, largo * 0.65f),
                new Vector3(0f, 0.038f, largo * 0.85f) }, 0.007f, 0.005f, 0, 6);
            // Anillas decorativas: (posición en el brazo, altura, radio).
            foreach (Vector3 h in new[] { new Vector3(largo * 0.35f, 0f, 0.022f), new Vector3(largo * 0.62f, 0.02f, 0.016f) })
            {
                // h packs its values into x, y and z, so the ring centre is (0, h.y, h.x) and h.z
                // is handed over as the first radius.
                AnillaX(k, new Vector3(0f, h.y, h.x), h.z, 0.003f, 0);
            }
            // Varilla y gancho del que cuelga la lámpara.
            RamaB(k, new[] { new Vector3(0f, 0.04f, largo), new Vector3(0f, 0.02f, largo), new Vector3(0f, 0f, largo) }, 0.003f, 0.003f, 0, 6);
            AnillaX(k, new Vector3(0f, -0.008f, largo), 0.008f, 0.0022f, 0);
            // Scaling happens before the mirror, so the 0.012 shift along z is not scaled.
            for (int i = 0; i < k.v.Count; i++)
            {
                Vector3 p = k.v[i] * EscalaColgante;
                k.v[i] = new Vector3(-p.x, p.y, -p.z - 0.012f);
            }
            // Only submesh 0 is used, which matches the count of 1.
            return Terminar(Facetar(k), "soporte lampara", 1);
        }

        // === Yelmo ===
        private static Vector3 YBase(float ang, float y)
        {
            // Below YOJOS the section is full size; above it the scale falls linearly and reaches
            // 0.62 at YH.
            float esc = y <= YOJOS ? 1f : 1f - 0.38f * (y - YOJOS) / (YH - YOJOS);
            float cos = Mathf.Cos(ang);
            float sin = Mathf.Sin(ang);
            float x = YRX * esc * sin;
            float z = YRZ * esc * cos;
            // Only the front half (cos > 0) is flattened; the back stays elliptical.
            if (cos > 0f)
            {
                // z is capped by a bound that falls linearly with |x|, which gives a ridged front.
                // For sin = 0.5, x is half the half-width, the cap is 0.79·YRZ·esc, and the
                // ellipse's 0.866·YRZ·esc is cut down to it.
                z = Mathf.Min(z, YRZ * esc * (1f - 0.42f * Mathf.Abs(x) / (YRX * esc)));
            }
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Returns the helmet surface point moved off by distance off along its outward normal.
        /// </summary>
        private static Vector3 YSup(float ang, float y, float off)
        {
            Vector3 p = YBase(ang, y);
            // An offset of zero skips the normal estimate, so rings on the base surface cost three
            // fewer YBase calls per point.
            if (off == 0f) return p;
            // Central differences of ±0.001 in angle and height estimate the two surface tangents;
            // the factor of 1000 enlarges them before the cross product, and normalizing removes
            // the scale.
            Vector3 tangAng = YBase(ang + 0.001f, y) - YBase(ang - 0.001f, y);
            Vector3 normal = Vector3.Cross((YBase(ang, y + 0.001f) - YBase(ang, y - 0.001f)) * 1000f, tangAng * 1000f).normalized;
            // The sign of a cross product depends on the order of its operands, so the normal is
            // flipped whenever it points toward the vertical axis.
            if (Vector3.Dot(normal, new Vector3(p.x, 0f, p.z)) < 0f) normal = -normal;
            return p + normal * off;
        }

        // Ángulo cuya x sobre el yelmo a la altura y es la pedida (bisección).
        private static float YAngX(float x, float y)
        {
            // The search range is one side of the profile, where x = YRX·esc·sin(ang) only
            // increases as long as esc is positive; targets outside the reachable range come back
            // as one of the ends.
            float lo = -Mathf.PI / 2f;
            float hi = Mathf.PI / 2f;
            // 30 halvings narrow an interval of width π to about 3e-9 radians.
            for (int i = 0; i < 30; i++)
            {
                float mid = (lo + hi) / 2f;
                if (YBase(mid, y).x < x) lo = mid;
                else hi = mid;
            }
            return (lo + hi) / 2f;
        }

        /// <summary>
        /// Puts every grid point in k once, then covers each cell with four triangles: two in each
        /// winding, so the sheet can be seen from both sides.
        /// </summary>
        private static void YMalla(Constructor k, Vector3[,] P, int sub)
        {
            int filas = P.GetLength(0);
            int cols = P.GetLength(1);
            var idx = new int[filas, cols];
            for (int i = 0; i < filas; i++)
                for (int j = 0; j < cols; j++)
                    idx[i, j] = k.Punto(P[i, j], Vector2.zero);
            for (int i = 0; i < filas - 1; i++)
            {
                for (int j = 0; j < cols - 1; j++)
                {
                    // The cell diagonal's midpoint, with y set to 0, gives a horizontal direction
                    // out from the helmet axis; it is passed with one pair of triangles and
                    // negated for the other.
                    Vector3 m = (P[i, j] + P[i + 1, j + 1]) / 2f;
                    Vector3 fuera = new Vector3(m.x, 0f, m.z);
                    // Dos caras, una hacia fuera y otra hacia dentro.
                    k.Tri(sub, idx[i, j], idx[i + 1, j], idx[i + 1, j + 1], fuera);
                    k.Tri(sub, idx[i, j], idx[i + 1, j + 1], idx[i, j + 1], fuera);
                    k.Tri(sub, idx[i, j], idx[i + 1, j + 1], idx[i + 1, j], -fuera);
                    k.Tri(sub, idx[i, j], idx[i, j + 1], idx[i + 1, j + 1], -fuera);
                }
            }
        }

        /// <summary>
        /// The first grid index runs over angle (na cells) and the second over height (ny cells).
        /// Because YMalla emits both windings, a0 may be larger than a1.
        /// </summary>
        private static void YTira(Constructor k, float a0, float a1, float y0, float y1, float off, int sub, int na, int ny = 1)
        {
            var P = new Vector3[na + 1, ny + 1];
            for (int i = 0; i <= na; i++)
                for (int j = 0; j <= ny; j++)
                    P[i, j] = YSup(a0 + (a1 - a0) * i / na, y0 + (y1 - y0) * j / ny, off);
            YMalla(k, P, sub);
        }

        /// <summary>
        /// The default offset of 0.009 matches the central strip, so a rivet of radius 0.0042
        /// stands out from it.
        /// </summary>
        private static void YRemache(Constructor k, float a, float y, float off = 0.009f)
        {
            Elipsoide(k, YSup(a, y, off), new Vector3(0.0042f, 0.0042f, 0.0042f), 1, 7, 4);
        }

        /// <summary>
        /// Builds the helmet: a lofted shell of rings on the YBase surface, a dome cap, a bottom
        /// fan, bands around the eyes, a central strip, and rivets.
        /// </summary>
        private static Mesh HacerYelmo()
        {
            var k = new Constructor();
            // 56 points per ring; the bottom fan below relies on this count.
            int lados = 56;
            var alturas = new List<float>();
            // Six heights from 0 to YOJOS in fifths, then six more up to YH, for 12 rings
            // in all.
            for (int i = 0; i < 6; i++) alturas.Add(YOJOS * i / 5f);
            for (int i = 1; i < 7; i++) alturas.Add(YOJOS + (YH - YOJOS) * i / 6f);
            var anillos = new List<List<Vector3>>();
            foreach (float y in alturas)
            {
                var anillo = new List<Vector3>();
                // Angles run from -π up to, but not including, π, so the ring is not closed with a
                // repeated point.
                for (int j = 0; j < lados; j++) anillo.Add(YSup(2f * Mathf.PI * j / lados - Mathf.PI, y, 0f));
                anillos.Add(anillo);
            }
            // Cierre de la cúpula: (escala, subida sobre YH).
            var borde = anillos[anillos.Count - 1];
            // Each row is (scale of the top ring, height above YH); the rings shrink to 15% and
            // rise 0.008, so the top stays slightly open.
            var cupula = new float[,] { { 0.8f, 0.004f }, { 0.45f, 0.007f }, { 0.15f, 0.008f } };
            for (int i = 0; i < 3; i++)
            {
                var anillo = new List<Vector3>();
                foreach (Vector3 p in borde) anillo.Add(new Vector3(p.x * cupula[i, 0], YH + cupula[i, 1], p.z * cupula[i, 0]));
                anillos.Add(anillo);
            }
            Loft(k, anillos, 0, false, true);
            // Fondo.
            int centro = k.Punto(new Vector3(0f, 0.002f, 0f), Vector2.zero);
            var fondo = new List<int>();
            foreach (Vector3 p in anillos[0]) fondo.Add(k.Punto(p, Vector2.zero));
            // A fan of 56 triangles on submesh 2, from a centre at y = 0.002 to fresh copies of
            // the first ring's points.
            for (int i = 0; i < lados; i++) k.Tri(2, centro, fondo[i], fondo[(i + 1) % lados], Vector3.down);
            // Bandas alrededor de los ojos.
            YTira(k, -1.35f, 1.35f, 0.188f, 0.207f, 0.006f, 1, 40, 1);
            // Two bands cover angles ±1.35 rad, at heights 0.15–0.169 and 0.188–0.207, with the
            // slot 0.169–0.188 between them.
            YTira(k, -1.35f, 1.35f, 0.15f, 0.169f, 0.006f, 1, 40, 1);
            for (int lado = -1; lado <= 1; lado += 2)
            {
                // This fills the slot between the bands, from where the surface x is 0.024 out to
                // 1 rad, using a smaller offset (0.0035) so it sits below the bands on submesh 2.
                // That leaves a gap 0.048 wide at the centre.
                YTira(k, lado * YAngX(0.024f, 0.178f), lado * 1f, 0.169f, 0.188f, 0.0035f, 2, 14, 1);
                // Short pieces from 0.98 to 1.35 rad reach slightly past the slot (0.168–0.189)
                // and close its outer ends.
                YTira(k, lado * 0.98f, lado * 1.35f, 0.168f, 0.189f, 0.006f, 1, 10, 1);
            }
            // Franja central de abajo arriba, con su ancho por tramos.
            float[] alt = { 0.012f, 0.03f, 0.06f, 0.11f, 0.15f, 0.207f, 0.235f, 0.262f, 0.282f, 0.298f };
            // anchos[s] is the half-width at height alt[s]; the zeros at both ends taper the strip
            // to a point.
            float[] anchos = { 0f, 0.021f, 0.018f, 0.016f, 0.017f, 0.02f, 0.03f, 0.036f, 0.022f, 0f };
            var franja = new Vector3[5, 30];
            for (int j = 0; j < 30; j++)
            {
                // Thirty rows from 0.012 to 0.298 inclusive, each about 0.00986 apart.
                float y = 0.012f + 0.286f * j / 29f;
                float ancho = 0f;
                // Linear lookup in the piecewise table. At y = 0.25, t = 0.015/0.027 ≈ 0.556, so
                // the half-width is 0.03 + 0.006·0.556 ≈ 0.0333. A y that rounding pushes just
                // outside the table keeps 0, which matches the end widths.
                for (int s = 0; s < alt.Length - 1; s++)
                {
                    if (y >= alt[s] && y <= alt[s + 1])
                    {
                        ancho = Mathf.Lerp(anchos[s], anchos[s + 1], (y - alt[s]) / (alt[s + 1] - alt[s]));
                        break;
                    }
                }
                // Column i targets x = (i/2 - 1)·ancho, meaning -ancho, -ancho/2, 0, ancho/2 and
                // ancho; YAngX turns each x into an angle so the strip follows the surface.
                for (int i = 0; i < 5; i++) franja[i, j] = YSup(YAngX((i / 2f - 1f) * ancho, y), y, 0.009f);
            }
            YMalla(k, franja, 1);
            // Remaches: (x, y) sobre la franja.
            var remaches = new float[,] { { 0.011f, 0.035f }, { -0.011f, 0.035f }, { 0.02f, 0.255f }, { -0.02f, 0.255f }, { 0f, 0.282f } };
            // These rivets use offset 0.012, above the strip's 0.009, so they sit on top of it.
            for (int i = 0; i < 5; i++) YRemache(k, YAngX(remaches[i, 0], remaches[i, 1]), remaches[i, 1], 0.012f);
            for (int lado = -1; lado <= 1; lado += 2)
            {
                foreach (float ang in new[] { 0.35f, 0.7f, 1.05f })
                {
                    YRemache(k, lado * ang, 0.198f, 0.009f);
                    YRemache(k, lado * ang, 0.16f, 0.009f);
                }
                // Three rivets low on each flank at ±1.45 rad, almost flush (offset 0.003).
                foreach (float y in new[] { 0.03f, 0.07f, 0.11f }) YRemache(k, lado * 1.45f, y, 0.003f);
            }
            // 18 rivets 20° apart around the crown at y = 0.288.
            for (int i = 0; i < 18; i++) YRemache(k, -Mathf.PI + 2f * Mathf.PI * i / 18f, 0.288f, 0.003f);
            // The 3 covers submeshes 0, 1 and 2 used above.
            return Terminar(Facetar(k), "yelmo cruzado", 3);
        }

        // === Incensario ===
        // Sólido de revolución de un perfil (radio, altura).
        private static void Torno(Constructor k, float[,] perfil, int sub, int lados = 20, bool cerrarAbajo = true, bool cerrarArriba = true)
        {
            // Each profile row becomes a ring of lados points around the Y axis; a row with radius
            // 0 collapses into lados copies of the same point.
            int n = perfil.GetLength(0);
            var idx = new int[n, lados];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < lados; j++)
                {
                    float ang = 2f * Mathf.PI * j / lados;
                    idx[i, j] = k.Punto(new Vector3(perfil[i, 0] * Mathf.Cos(ang), perfil[i, 1], perfil[i, 0] * Mathf.Sin(ang)), Vector2.zero);
                }
            }
            for (int i = 0; i < n - 1; i++)
            {
                for (int j = 0; j < lados; j++)
                {
                    int sig = (j + 1) % lados;
                    float ang = 2f * Mathf.PI * (j + 0.5f) / lados;
                    float dy = perfil[i + 1, 1] - perfil[i, 1];
                    float dr = perfil[i + 1, 0] - perfil[i, 0];
                    // The direction (dr, dy) in the meridian plane is turned to (dy, -dr) and then
                    // rotated to the cell's middle angle. For the body's first segment (dr =
                    // 0.035, dy = 0.001) it points mostly down.
                    Vector3 fuera = new Vector3(Mathf.Cos(ang) * dy, -dr, Mathf.Sin(ang) * dy);
                    k.Tri(sub, idx[i, j], idx[i + 1, j], idx[i + 1, sig], fuera);
                    k.Tri(sub, idx[i, j], idx[i + 1, sig], idx[i, sig], fuera);
                }
            }
            // Caps fan from a centre at the row's height; cap 0 is the first row, and cap 1 the
            // last row.
            for (int tapa = 0; tapa < 2; tapa++)
            {
                if (!(tapa == 0 ? cerrarAbajo : cerrarArriba)) continue;
                int fila = tapa == 0 ? 0 : n - 1;
                int centro = k.Punto(new Vector3(0f, perfil[fila, 1], 0f), Vector2.zero);
                for (int j = 0; j < lados; j++)
                {
                    k.Tri(sub, centro, idx[fila, j], idx[fila, (j + 1) % lados], tapa == 0 ? Vector3.down : Vector3.up);
                }
            }
        }

        // Toro en el plano XY (de pie).
        private static void ToroDePie(Constructor k, Vector3 c, float R, float r, int sub, int seg, int sg)
        {
            // u walks around the ring in the XY plane and w around the tube, so the tube's
            // thickness lies along z.
            var idx = new int[seg, sg];
            for (int i = 0; i < seg; i++)
            {
                for (int j = 0; j < sg; j++)
                {
                    float u = 2f * Mathf.PI * i / seg;
                    float w = 2f * Mathf.PI * j / sg;
                    float rad = R + r * Mathf.Cos(w);
                    idx[i, j] = k.Punto(c + new Vector3(rad * Mathf.Cos(u), rad * Mathf.Sin(u), r * Mathf.Sin(w)), Vector2.zero);
                }
            }
            for (int i = 0; i < seg; i++)
            {
                for (int j = 0; j < sg; j++)
                {
                    int i2 = (i + 1) % seg;
                    int j2 = (j + 1) % sg;
                    float u = 2f * Mathf.PI * (i + 0.5f) / seg;
                    // eje is the point on the ring's centre circle at the cell's middle angle; the
                    // direction from it to the cell's diagonal midpoint points out of the tube.
                    Vector3 eje = c + R * new Vector3(Mathf.Cos(u), Mathf.Sin(u), 0f);
                    Vector3 fuera = (k.v[idx[i, j]] + k.v[idx[i2, j2]]) / 2f - eje;
                    k.Tri(sub, idx[i, j], idx[i2, j], idx[i2, j2], fuera);
                    k.Tri(sub, idx[i, j], idx[i2, j2], idx[i, j2], fuera);
                }
            }
        }

        /// <summary>
        /// Builds the burner around the Y axis from lathe profiles, rings, tapered branches, cubes
        /// and ellipsoids, then scales everything by escalaIncensario.
        /// </summary>
        private static Mesh HacerIncensario()
        {
            var k = new Constructor();
            // Cuerpo.
            Torno(k, new float[,] { { 0f, 0.025f }, { 0.035f, 0.026f }, { 0.052f, 0.035f }, { 0.058f, 0.05f },
                { 0.055f, 0.065f }, { 0.05f, 0.072f }, { 0.054f, 0.075f }, { 0.054f, 0.079f } }, 0);
            // The rim ring is centred on the last body row (radius 0.054, y = 0.079).
            ToroTumbado(k, new Vector3(0f, 0.079f, 0f), 0.054f, 0.0022f, 0, 24, 5);
            // Banda y almenas.
            Torno(k, new float[,] { { 0.0585f, 0.054f }, { 0.0595f, 0.056f }, { 0.0595f, 0.062f }, { 0.0585f, 0.064f } }, 2, 20, false, false);
            // Sixteen battlements on the band at radius 0.0596, each a box at the band's middle
            // height plus a smaller box moved 0.004 along the tangent and 0.0025 up.
            for (int i = 0; i < 16; i++)
            {
                float ang = 2f * Mathf.PI * i / 16f;
                Vector3 pos = new Vector3(0.0596f * Mathf.Cos(ang), 0.059f, 0.0596f * Mathf.Sin(ang));
                Vector3 tang = new Vector3(-Mathf.Sin(ang), 0f, Mathf.Cos(ang));
                Caja(k, pos, new Vector3(0.0025f, 0.006f, 0.0025f), 1);
                Caja(k, pos + tang * 0.004f + new Vector3(0f, 0.0025f, 0f), new Vector3(0.0025f, 0.0012f, 0.0025f), 1);
            }
            // Tapa con costillas y cuentas.
            Torno(k, new float[,] { { 0.052f, 0.079f }, { 0.05f, 0.088f }, { 0.042f, 0.1f }, { 0.028f, 0.109f },
                { 0.012f, 0.113f }, { 0f, 0.114f } }, 0, 20, false, true);
            // The twelve ribs follow the lid's own profile (at y = 0.094 the lid radius is 0.046,
            // the same as the rib's), so only the branch thickness stands proud.
            for (int i = 0; i < 12; i++)
            {
                float ang = 2f * Mathf.PI * i / 12f;
                Vector3 dir = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                RamaB(k, new[] { dir * 0.051f + new Vector3(0f, 0.081f, 0f), dir * 0.046f + new Vector3(0f, 0.094f, 0f),
                    dir * 0.033f + new Vector3(0f, 0.106f, 0f), dir * 0.016f + new Vector3(0f, 0.112f, 0f) }, 0.0016f, 0.0012f, 0, 4);
                // Beads sit at half-step angles, 15° from each rib, so they fall between ribs.
                float medio = 2f * Mathf.PI * (i + 0.5f) / 12f;
                Caja(k, new Vector3(0.0468f * Mathf.Cos(medio), 0.091f, 0.0468f * Mathf.Sin(medio)), Vector3.one * 0.0055f, 1);
                Caja(k, new Vector3(0.0345f * Mathf.Cos(medio), 0.1035f, 0.0345f * Mathf.Sin(medio)), Vector3.one * 0.004f, 1);
            }
            // Remate.
            Torno(k, new float[,] { { 0f, 0.112f }, { 0.012f, 0.114f }, { 0.014f, 0.117f }, { 0.011f, 0.12f }, { 0f, 0.121f } }, 0, 12);
            // Eight ellipsoids ring the finial at radius 0.012, near the top of its profile.
            for (int i = 0; i < 8; i++)
            {
                float ang = 2f * Mathf.PI * i / 8f;
                Elipsoide(k, new Vector3(0.012f * Mathf.Cos(ang), 0.119f, 0.012f * Mathf.Sin(ang)), new Vector3(0.005f, 0.004f, 0.005f), 0, 6, 3);
            }
            Elipsoide(k, new Vector3(0f, 0.127f, 0.002f), new Vector3(0.006f, 0.0065f, 0.0085f), 0, 8, 5);
            Elipsoide(k, new Vector3(0f, 0.136f, 0.007f), new Vector3(0.0055f, 0.0055f, 0.005f), 0, 8, 5);
            ToroDePie(k, new Vector3(0f, 0.134f, 0.0065f), 0.0058f, 0.0022f, 0, 12, 5);
            for (int lado = -1; lado <= 1; lado += 2)
            {
                Elipsoide(k, new Vector3(lado * 0.003f, 0.14f, 0.006f), new Vector3(0.0016f, 0.0018f, 0.0012f), 0, 5, 3);
                Elipsoide(k, new Vector3(lado * 0.002f, 0.137f, 0.0115f), new Vector3(0.0009f, 0.0009f, 0.0006f), 1, 5, 3);
                Elipsoide(k, new Vector3(lado * 0.004f, 0.1215f, 0.009f), new Vector3(0.0018f, 0.0022f, 0.0018f), 0, 5, 3);
            }
            RamaB(k, new[] { new Vector3(0f, 0.125f, -0.006f), new Vector3(0f, 0.131f, -0.011f), new Vector3(0.003f, 0.135f, -0.009f) }, 0.0015f, 0.0008f, 0, 4);
            // Tres patas.
            for (int i = 0; i < 3; i++)
            {
                // Legs are 120° apart, turned 0.5 rad; each branch slants outward from radius 0.04
                // at y = 0.032 to 0.056 at y = 0.004.
                float ang = 2f * Mathf.PI * i / 3f + 0.5f;
                Vector3 dir = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                Vector3 tang = new Vector3(-Mathf.Sin(ang), 0f, Mathf.Cos(ang));
                RamaB(k, new[] { dir * 0.04f + new Vector3(0f, 0.032f, 0f), dir * 0.052f + new Vector3(0f, 0.016f, 0f),
                    dir * 0.056f + new Vector3(0f, 0.004f, 0f) }, 0.0075f, 0.0055f, 0, 6);
                Vector3 pie = dir * 0.058f + new Vector3(0f, 0.004f, 0f);
                Elipsoide(k, pie, new Vector3(0.007f, 0.004f, 0.007f), 0, 7, 4);
                for (int u = -1; u <= 1; u++)
                {
                    // Three toes per foot, moved 0.006 outward and -0.004, 0 and 0.004 along the
                    // tangent.
                    Elipsoide(k, pie + dir * 0.006f + tang * u * 0.004f + new Vector3(0f, -0.001f, 0f), new Vector3(0.0022f, 0.0018f, 0.0022f), 0, 5, 3);
                }
            }
            // Asas laterales.
            for (int lado = -1; lado <= 1; lado += 2)
            {
                // For each side, a boss at x = ±0.0575 with two submesh-1 studs in front of it,
                // and an upright ring (plane XY) centred at x = ±0.066 that forms the handle.
                Elipsoide(k, new Vector3(lado * 0.0575f, 0.066f, 0f), new Vector3(0.004f, 0.0075f, 0.0085f), 0, 8, 5);
                for (int w = -1; w <= 1; w += 2)
                {
                    Elipsoide(k, new Vector3(lado * 0.0612f, 0.068f, w * 0.0035f), Vector3.one * 0.0012f, 1, 5, 3);
                }
                ToroDePie(k, new Vector3(lado * 0.066f, 0.058f, 0f), 0.011f, 0.0028f, 0, 14, 6);
            }
            // The scale is applied about the origin after all parts are placed, so their relative
            // layout is kept.
            for (int i = 0; i < k.v.Count; i++) k.v[i] *= escalaIncensario;
            return Terminar(Facetar(k), "incensario", 3);
        }

        // === Utilidades de malla ===
        private static Mesh Terminar(Constructor k, string nombre, int subs)
        {
            // Copies the builder's lists into a Unity Mesh and repairs bad normals; subs must not
            // exceed the number of triangle lists k holds.
            var mesh = new Mesh();
            mesh.name = nombre;
            // 16-bit indices stop at 65535, so large meshes switch to 32-bit indices.
            if (k.v.Count > 65000) mesh.indexFormat = IndexFormat.UInt32;
            mesh.SetVertices(k.v);
            mesh.SetUVs(0, k.uv);
            mesh.subMeshCount = subs;
            for (int s = 0; s < subs; s++) mesh.SetTriangles(k.sub[s], s);
            // Bounds are recalculated before the normal repair reads mesh.bounds.center.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            // Normales nulas o NaN: apuntar desde el centro de la malla.
            Vector3[] normales = mesh.normals;
            Vector3 centro = mesh.bounds.center;
            bool cambiadas = false;
            for (int i = 0; i < normales.Length; i++)
            {
                Vector3 n = normales[i];
                // A normal shorter than 0.5 (squared length under 0.25) or with a NaN component is
                // treated as broken.
                if (float.IsNaN(n.x) || float.IsNaN(n.y) || float.IsNaN(n.z) || n.sqrMagnitude < 0.25f)
                {
                    Vector3 d = k.v[i] - centro;
                    // The replacement points from the bounds centre to the vertex; a vertex
                    // exactly at the centre gets up.
                    normales[i] = d.sqrMagnitude > 0f ? d.normalized : Vector3.up;
                    cambiadas = true;
                }
            }
            // The normals array is only written back when some entry changed.
            if (cambiadas) mesh.normals = normales;
            return mesh;
        }

        /// <summary>
        /// Joins a sequence of rings that share the first ring's point count with quads, then
        /// optionally closes the first or last ring with a fan.
        /// </summary>
        private static void Tubo(Constructor k, List<Vector3[]> anillos, int sub, bool tapaIni, bool tapaFin)
        {
            int n = anillos[0].Length;
            var idx = new int[anillos.Count][];
            for (int i = 0; i < anillos.Count; i++)
            {
                idx[i] = new int[n];
                for (int j = 0; j < n; j++) idx[i][j] = k.Punto(anillos[i][j], Vector2.zero);
            }
            for (int i = 0; i < anillos.Count - 1; i++)
            {
                // The outward direction for each segment is measured from the midpoint of the two
                // ring centres.
                Vector3 medio = (Centro(anillos[i]) + Centro(anillos[i + 1])) / 2f;
                for (int j = 0; j < n; j++)
                {
                    int sig = (j + 1) % n;
                    Vector3 fuera = (anillos[i][j] + anillos[i + 1][sig]) / 2f - medio;
                    k.Tri(sub, idx[i][j], idx[i + 1][j], idx[i + 1][sig], fuera);
                    k.Tri(sub, idx[i][j], idx[i + 1][sig], idx[i][sig], fuera);
                }
            }
            // The cap at the start gets -eje and the one at the end gets eje, where eje runs from
            // the first ring's centre to the last ring's centre.
            Vector3 eje = Centro(anillos[anillos.Count - 1]) - Centro(anillos[0]);
            for (int tapa = 0; tapa < 2; tapa++)
            {
                if (!(tapa == 0 ? tapaIni : tapaFin)) continue;
                int fila = tapa == 0 ? 0 : anillos.Count - 1;
                int centro = k.Punto(Centro(anillos[fila]), Vector2.zero);
                for (int j = 0; j < n; j++)
                {
                    k.Tri(sub, centro, idx[fila][j], idx[fila][(j + 1) % n], tapa == 0 ? -eje : eje);
                }
            }
        }

        private static Vector3 Centro(Vector3[] p)
        {
            Vector3 suma = Vector3.zero;
            foreach (Vector3 q in p) suma += q;
            // Plain average; an empty array gives 0/0, so every component is NaN.
            return suma / p.Length;
        }

        /// <summary>
        /// Four corners of an axis-aligned rectangle in the plane y, in order around its edge.
        /// </summary>
        private static Vector3[] Rect(float x0, float x1, float y, float z0, float z1)
        {
            return new[] { new Vector3(x0, y, z0), new Vector3(x1, y, z0), new Vector3(x1, y, z1), new Vector3(x0, y, z1) };
        }

        private static void Elipsoide(Constructor k, Vector3 c, Vector3 r, int sub, int seg, int lat)
        {
            // Row 0 is the top pole (+y) and row lat is the bottom; both poles are seg copies of
            // one point.
            var idx = new int[lat + 1, seg];
            for (int i = 0; i <= lat; i++)
            {
                for (int j = 0; j < seg; j++)
                {
                    float polar = Mathf.PI * i / lat;
                    float azim = 2f * Mathf.PI * j / seg;
                    idx[i, j] = k.Punto(c + new Vector3(r.x * Mathf.Sin(polar) * Mathf.Cos(azim), r.y * Mathf.Cos(polar), r.z * Mathf.Sin(polar) * Mathf.Sin(azim)), Vector2.zero);
                }
            }
            for (int i = 0; i < lat; i++)
            {
                for (int j = 0; j < seg; j++)
                {
                    int sig = (j + 1) % seg;
                    // Outward is taken from the centre c to the cell's diagonal midpoint, so it
                    // stays outward even for flattened radii.
                    Vector3 fuera = (k.v[idx[i, j]] + k.v[idx[i + 1, sig]]) / 2f - c;
                    k.Tri(sub, idx[i, j], idx[i + 1, j], idx[i + 1, sig], fuera);
                    k.Tri(sub, idx[i, j], idx[i + 1, sig], idx[i, sig], fuera);
                }
            }
        }
    }
}
