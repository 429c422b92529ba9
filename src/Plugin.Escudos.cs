/*
 * Builds the shop shields and the mesh, texture and material helpers they use. CargarEscudos reads
 * the settings for the round shields and for the kite, plain kite and knight shapes into one
 * TipoEscudo per shape. It picks each shape's image folder and, when the shape is active, passes a
 * mesh built from its Contorno outline to CargarFormaEscudo. That method turns each recognised PNG
 * into an Adorno with its own shop row, slot and prefab under almacen, and appends it to adornos.
 * colorEscudoMadera and colorEscudoMetal must be set first, because the prefab materials read
 * them. The other helpers turn the bytes Recurso returns into meshes and textures, shrink textures
 * through their mips, set up Standard-shader materials, join a tree with its pot, and pull an
 * outline inward.
 */
using BepInEx;
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;

namespace AdornosMod
{
    public partial class Plugin : BaseUnityPlugin
    {
        // Lee una malla guardada dentro de la DLL: cabecera de 4 bytes, número de submallas y,
        // por cada una, sus vértices (posición, normal, uv) y sus índices.
        private static Mesh LeerMalla(string nombre)
        {
            // A missing resource throws here, unlike TexturaDll, which returns null, so every mesh
            // name asked for must exist.
            byte[] datos = Recurso(nombre);
            if (datos == null)
                throw new Exception("no encuentro " + nombre + " dentro de la DLL");

            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> normales = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<int[]> submallas = new List<int[]>();
            using (BinaryReader lector = new BinaryReader(new MemoryStream(datos)))
            {
                // The first four bytes are skipped unread. Each submesh block then holds a vertex
                // count, eight floats per vertex, an index count and the indices.
                lector.ReadBytes(4);
                int numSubmallas = lector.ReadInt32();
                for (int s = 0; s < numSubmallas; s++)
                {
                    // Indices in the data count from their own submesh's first vertex, but all
                    // vertices go into one shared list, so primero shifts them. If the first
                    // submesh has 100 vertices, index 0 of the second becomes 100.
                    int primero = vertices.Count;
                    int numVertices = lector.ReadInt32();
                    for (int v = 0; v < numVertices; v++)
                    {
                        vertices.Add(new Vector3(lector.ReadSingle(), lector.ReadSingle(), lector.ReadSingle()));
                        normales.Add(new Vector3(lector.ReadSingle(), lector.ReadSingle(), lector.ReadSingle()));
                        uvs.Add(new Vector2(lector.ReadSingle(), lector.ReadSingle()));
                    }
                    int numIndices = lector.ReadInt32();
                    int[] indices = new int[numIndices];
                    for (int j = 0; j < numIndices; j++)
                        indices[j] = lector.ReadInt32() + primero;
                    submallas.Add(indices);
                }
            }

            Mesh malla = new Mesh();
            malla.name = nombre;
            // Unity's default 16-bit index format cannot reach vertices past 65535, so larger
            // meshes switch to 32-bit indices before the vertices are set.
            if (vertices.Count > 65000)
                malla.indexFormat = IndexFormat.UInt32;
            malla.SetVertices(vertices);
            malla.SetNormals(normales);
            malla.SetUVs(0, uvs);
            // Submesh s keeps its place from the data, and that place decides which renderer
            // material draws it.
            malla.subMeshCount = submallas.Count;
            for (int s = 0; s < submallas.Count; s++)
                malla.SetTriangles(submallas[s], s);
            // Bounds and tangents are computed only after all vertices and triangles are in;
            // normal maps need the tangents.
            malla.RecalculateBounds();
            malla.RecalculateTangents();
            return malla;
        }

        // Se queda con el primer mipmap que no pase de tam píxeles de ancho.
        private static Texture2D Reducir(Texture2D t, int tam, bool lineal)
        {
            // The texture comes back unchanged, and is not destroyed, when it is already narrow
            // enough or has no smaller mips to take.
            if (t.width <= tam || t.mipmapCount <= 1)
                return t;
            int nivel = 0;
            int ancho = t.width;
            // Each halving steps one mip level down, stopping at the last level. For a width of
            // 1024 and tam 128 the loop runs three times, giving level 3, 128 pixels wide and
            // height >> 3 tall.
            while (ancho > tam && nivel < t.mipmapCount - 1)
            {
                ancho /= 2;
                nivel++;
            }
            int alto = Mathf.Max(1, t.height >> nivel);
            // The copy gets its own mip chain, rebuilt by Apply from the chosen level. The source
            // is then destroyed, so callers must use only the returned texture.
            Texture2D reducida = new Texture2D(ancho, alto, TextureFormat.RGBA32, true, lineal);
            reducida.SetPixels32(t.GetPixels32(nivel));
            reducida.Apply(true, false);
            reducida.name = t.name;
            UnityEngine.Object.Destroy(t);
            return reducida;
        }

        // Textura guardada dentro de la DLL; con maximo > 0 se reduce a ese ancho. Las normales
        // no se comprimen.
        private static Texture2D TexturaDll(string nombre, bool lineal, int maximo = 0)
        {
            byte[] datos = Recurso(nombre);
            if (datos == null)
                return null;
            // The 2x2 size is a placeholder that LoadImage replaces with the decoded image size.
            Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, true, lineal);
            if (!tex.LoadImage(datos))
                return null;
            if (maximo > 0)
            {
                // Mips are built and the pixels kept readable before Reducir, which reads a lower
                // mip level.
                tex.Apply(true, false);
                tex = Reducir(tex, maximo, lineal);
            }
            tex.name = nombre;
            tex.wrapMode = TextureWrapMode.Repeat;
            tex.anisoLevel = 4;
            // Names containing _normal skip compression. Apply(true, true) still builds mips and
            // then drops the CPU copy, so the texture can no longer be read or changed.
            if (nombre.Contains("_normal"))
            {
                tex.Apply(true, true);
                return tex;
            }
            try
            {
                // Compression works on the CPU copy, and the next Apply uploads it without
                // rebuilding mips and makes it unreadable. A failure only logs a warning, and the
                // uncompressed texture is returned.
                tex.Compress(true);
                tex.Apply(false, true);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Sailor's Keepsakes: could not compress " + nombre + ": " + e.Message);
            }
            return tex;
        }

        // Color, normales y metal de un material, por su nombre. Con texturas simples solo el
        // color, y más pequeño.
        private static void Texturizar(Material m, string nombre)
        {
            // Metal and gloss start at zero, with highlights and reflections on, before any metal
            // map is added.
            Metalizar(m, 0f, 0f);
            // maximo 0 means no reduction, so textures stay full size unless texturasSimples is
            // set. When it is, names starting with poste_madera are capped at 32 pixels wide and
            // all others at 128.
            int maximo = !texturasSimples ? 0 : nombre.StartsWith("poste_madera") ? 32 : 128;
            // A JPG is tried first, then a PNG of the same base name. With neither, the material
            // keeps its current main texture.
            Texture2D color = TexturaDll(nombre + "_color.jpg", false, maximo);
            if (color == null)
                color = TexturaDll(nombre + "_color.png", false, maximo);
            if (color != null)
                m.mainTexture = color;
            if (texturasSimples)
                return;

            // Normal and metal maps are read as linear data at full size. Each is wired only if
            // found, together with the keyword that makes the Standard shader sample it.
            Texture2D normal = TexturaDll(nombre + "_normal.png", true, 0);
            if (normal != null)
            {
                m.SetTexture("_BumpMap", normal);
                m.SetFloat("_BumpScale", 1f);
                m.EnableKeyword("_NORMALMAP");
            }
            Texture2D metal = TexturaDll(nombre + "_metal.png", true, 0);
            if (metal != null)
            {
                m.SetTexture("_MetallicGlossMap", metal);
                m.SetFloat("_GlossMapScale", 0.8f);
                m.EnableKeyword("_METALLICGLOSSMAP");
            }
        }

        // El árbol de la DLL junto con una maceta hecha a medida, en una sola malla.
        private static Mesh ArbolEnMaceta(string malla, float largo, float ancho)
        {
            // Maceta fills the Constructor with a pot sized by largo and ancho, and submeshes 0
            // and 1 of the result from Terminar are used below.
            Mesh arbol = LeerMalla(malla);
            Plugin.Constructor constructor = new Plugin.Constructor();
            Maceta(constructor, largo, ancho, 0.045f, 0, 1, false);
            Mesh maceta = Terminar(Facetar(constructor), "maceta", 2);

            // With mergeSubMeshes false, each entry becomes its own submesh, so the joined mesh
            // has three: the tree's submesh 0, then the pot's 0 and 1. Its renderer needs
            // materials in that order, and tree submeshes past 0 are not copied.
            CombineInstance[] partes = new CombineInstance[3];
            partes[0].mesh = arbol;
            partes[0].subMeshIndex = 0;
            partes[0].transform = Matrix4x4.identity;
            partes[1].mesh = maceta;
            partes[1].subMeshIndex = 0;
            partes[1].transform = Matrix4x4.identity;
            partes[2].mesh = maceta;
            partes[2].subMeshIndex = 1;
            partes[2].transform = Matrix4x4.identity;

            Mesh junta = new Mesh();
            junta.name = malla;
            // 32-bit indices are set whatever the combined vertex count.
            junta.indexFormat = IndexFormat.UInt32;
            junta.CombineMeshes(partes, false, true);
            junta.RecalculateBounds();
            junta.RecalculateTangents();
            return junta;
        }

        // Material recortado por alfa (hojas, rejas...).
        private static void Recortar(Material m, float corte)
        {
            // These are the Standard shader's cutout settings: blend One/Zero, depth writing on,
            // the alpha-test keyword on and both blend keywords off. Pixels with alpha below corte
            // are discarded.
            m.SetFloat("_Mode", 1f);
            m.SetFloat("_Cutoff", corte);
            m.SetInt("_SrcBlend", 1);
            m.SetInt("_DstBlend", 0);
            m.SetInt("_ZWrite", 1);
            m.EnableKeyword("_ALPHATEST_ON");
            m.DisableKeyword("_ALPHABLEND_ON");
            m.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            // 2450 is Unity's alpha-test render queue, drawn after opaque geometry.
            m.renderQueue = 2450;
        }

        /// <summary>
        /// Sets metal and smoothness and turns specular highlights and glossy reflections back on,
        /// undoing what HacerMaterial turns off.
        /// </summary>
        private static void Metalizar(Material m, float metal, float brillo)
        {
            m.SetFloat("_Metallic", metal);
            m.SetFloat("_Glossiness", brillo);
            m.SetFloat("_SpecularHighlights", 1f);
            m.DisableKeyword("_SPECULARHIGHLIGHTS_OFF");
            m.SetFloat("_GlossyReflections", 1f);
            m.DisableKeyword("_GLOSSYREFLECTIONS_OFF");
        }

        // Material mate de un color, sin brillos ni reflejos.
        private static Material HacerMaterial(Color c)
        {
            // If Standard is not found, Legacy Shaders/Diffuse is used. The settings and keywords
            // below only have an effect on the Standard shader.
            Shader shader = Shader.Find("Standard");
            if (shader == null)
                shader = Shader.Find("Legacy Shaders/Diffuse");
            Material mat = new Material(shader) { color = c };
            mat.SetFloat("_Glossiness", 0f);
            mat.SetFloat("_Metallic", 0f);
            mat.SetFloat("_SpecularHighlights", 0f);
            mat.EnableKeyword("_SPECULARHIGHLIGHTS_OFF");
            mat.SetFloat("_GlossyReflections", 0f);
            mat.EnableKeyword("_GLOSSYREFLECTIONS_OFF");
            return mat;
        }

        /// <summary>
        /// carpeta is expected to hold one subfolder per shape. Types go into tiposEscudo in the
        /// order round, kite, plain kite, knight.
        /// </summary>
        private void CargarEscudos(string carpeta)
        {
            string a = "Escudos";
            // The two colours are read before any shape loads, because CargarFormaEscudo builds
            // every prefab's second and third materials from them.
            colorEscudoMadera = B(a, "Color madera y cuero", new Color(0.36f, 0.24f, 0.15f),
                "Color of the back, rim and handle (all shapes). Needs a game restart").Value;
            colorEscudoMetal = B(a, "Color metal", new Color(0.42f, 0.42f, 0.44f),
                "Color of the boss (the metal center of the round shields). Needs a game restart").Value;

            // Escudos redondos: el tipo guarda su forma, su isla y sus filas de tienda.
            ConfigEntry<bool> redondosTodos3 = B(a, "Activos", true,
                "Sell the round shields (folder Shields/Round). Needs a game restart");
            ConfigEntry<float> redondosAncho = B(a, "Diametro", 1f,
                "Shield diameter in meters (a real viking one: about 0.85). Needs a game restart");
            TipoEscudo redondos = new TipoEscudo();
            redondos.nombre = "Escudos";
            redondos.forma = "redondo";
            Plugin.Adorno comunR = new Plugin.Adorno();
            comunR.precio = B(a, "Precio", 300,
                "Price of each shield. Needs a game restart");
            comunR.clavar = B(a, "Clavar con martillo", "floor",
                new ConfigDescription("wall / floor / no: how the game hammer fixes it. Needs a game restart",
                new AcceptableValueList<string>("wall", "floor", "no")));
            comunR.colgarPos = B(a, "Colgar posicion", new Vector3(0f, 0f, -0.1f),
                "Position relative to the hook (HooksHangMore). Updates at once if already hanging");
            comunR.colgarGiro = B(a, "Colgar giro", new Vector3(0f, 180f, 0f),
                "Rotation relative to the hook. Updates at once if already hanging");
            redondos.isla = B(a, "Tienda isla", raizTienda, "Island where they are sold");
            ConfigEntry<Vector3> redondosSitio1 = B(a, "Tienda sitio", new Vector3(-413.79f, 2.62f, 281.59f),
                "Where the first shield of row 1 goes (relative to the island)");
            // Row 1's position and rotation use keys without a row number. Rows 2 and 3 get Fila n
            // keys below, and their rotation defaults to row 1's current value.
            ConfigEntry<Vector3> redondosGiro1 = B(a, "Tienda giro", new Vector3(1f, 10f, 0f),
                "Rotation of the row 1 shields, in degrees");
            redondos.separacion = B(a, "Tienda separacion", 0.95f,
                "Distance between one shield and the next in the shop, in meters");

            // The defaults 8 and 4 cover the twelve round designs listed in CargarFormaEscudo,
            // which leaves row 3 empty.
            int[] cuantosR = {8, 4, 0};
            for (int f = 1; f <= 3; f++)
            {
                redondos.cuantos.Add(B(a, "Fila " + f + " cuantos", cuantosR[f - 1],
                    "How many shields fit in row " + f + ". The rest go to the next row. Needs a game restart"));
                if (f == 1)
                {
                    redondos.sitio.Add(redondosSitio1);
                    redondos.giro.Add(redondosGiro1);
                }
                else
                {
                    Vector3 sio = f == 2 ? new Vector3(-409.9321f, 3.7405f, 280.7356f)
                                         : new Vector3(-413.74f, 2.62f, 279.07f);
                    redondos.sitio.Add(B(a, "Fila " + f + " sitio", sio,
                        "Where the first shield of row " + f + " goes (relative to the island)"));
                    redondos.giro.Add(B(a, "Fila " + f + " giro", redondosGiro1.Value,
                        "Rotation of the row " + f + " shields"));
                }
            }
            // The type is added even when the round shields are turned off and none of them get
            // loaded.
            tiposEscudo.Add(redondos);

            // Carpeta "Round"; si no existe, "Redondos"; si tampoco, la raíz de Escudos.
            string carpetaR = Path.Combine(carpeta, "Round");
            if (!Directory.Exists(carpetaR)) carpetaR = Path.Combine(carpeta, "Redondos");
            if (!Directory.Exists(carpetaR)) carpetaR = carpeta;
            // Half the diameter is passed along with the unit-radius round outline. The mesh is
            // only built when the shape is active.
            if (redondosTodos3.Value)
                CargarFormaEscudo(redondos, carpetaR, 20440, "escudo ",
                    HacerMallaEscudo(Contorno("redondo"), redondosAncho.Value / 2f, true, 1.4f, 0f, 0.2f,false),
                    comunR);

            string[] formas = {"cometa", "cometa sin umbo", "caballero"};
            string[] etiquetaTipo = {"Cometa", "Cometa sin umbo", "Caballero"};
            string[] carpetasIngles = {"Kite", "Plain kite", "Knight"};
            string[] carpetas = {"Cometa", "Cometa sin umbo", "Caballero"};
            // Every per-shape array here is indexed by z in the order of formas.
            float[] alto = {1.6f, 1.6f, 0.95f};
            // Cuánto se acercan, en sentido horizontal.
            float[] dens = {0.8f, 0.8f, 0.9f};
            // La isla en que se venden.
            string[] islas = {raizTienda, "island 34 M (monastery)|_scenery", "island 19 M (Eastwind) scenery"};
            // Dónde va el primer escudo de cada fila.
            Vector3[][] primerCasilla =
            {
                new Vector3[] { new Vector3(-424.03f, 3.91f, 298.69f), new Vector3(-424.03f, 5.81f, 298.69f), new Vector3(-424.03f, 7.71f, 298.69f) },
                new Vector3[] { new Vector3(416.73f, 4.19f, 392.02f), new Vector3(416.1f, 4.15f, 389.73f), new Vector3(418.19f, 4.03f, 387.83f) },
                new Vector3[] { new Vector3(296.89f, 2.76f, -104.65f), new Vector3(296.89f, 4.01f, -104.65f), new Vector3(296.89f, 5.26f, -104.65f) }
            };
            // Cuántos caben en cada fila.
            int[][] cuantos = {
                new int[] {6, 0, 0},
                new int[] {3, 2, 1},
                new int[] {6, 0, 0}
            };
            // Giro de cada fila, en grados.
            float[][] dar =
            {
                new float[] {-45f, -45f, -45f},
                new float[] {130f, 43f, 43f},
                new float[] {87f, 87f, 87f}
            };
            // Primer índice de cada forma.
            int[] baseImage = {20470, 20510, 20490};
            for (int z = 0; z < 3; z++)
            {
                string b = "Escudos " + formas[z];
                ConfigEntry<bool> activo = B(b, "Activos", true,
                    "Sell the shields of the folder Shields/" + carpetasIngles[z]
                    + (z == 1 ? " (if missing, the Shields/Kite images are used)" : "")
                    + ". Needs a game restart");
                // The setting is a height but is kept in ancho. Half of it is passed with the
                // outline, which spans from about y = 1 down to y = -1.
                ConfigEntry<float> ancho = B(b, "Alto", alto[z],
                    "Shield height in meters (top to tip). Needs a game restart");

                // El tipo recoge lo que no depende de cada escudo; cada escudo, lo suyo.
                TipoEscudo t = new TipoEscudo();
                t.nombre = etiquetaTipo[z];
                // Both kite variants share the cometa outline and the kite design names, which is
                // what lets the plain kite reuse the Kite images.
                t.forma = formas[z] == "caballero" ? "caballero" : "cometa";
                Plugin.Adorno comun = new Plugin.Adorno();
                comun.precio = B(b, "Precio", 300,
                    "Price of each shield. Needs a game restart");
                comun.clavar = B(b, "Clavar con martillo", "floor",
                    new ConfigDescription("wall / floor / no: how the game hammer fixes it. Needs a game restart",
                    new AcceptableValueList<string>("wall", "floor", "no")));
                comun.colgarPos = B(b, "Colgar posicion", new Vector3(0f, 0f, -0.18f),
                    "Position relative to the hook (HooksHangMore). Updates at once if already hanging");
                comun.colgarGiro = B(b, "Colgar giro", new Vector3(0f, 180f, 0f),
                    "Rotation relative to the hook. Updates at once if already hanging");
                t.isla = B(b, "Tienda isla", islas[z], "Island where they are sold");
                t.separacion = B(b, "Tienda separacion", dens[z],
                    "Distance between one shield and the next in the shop, in meters");
                for (int f = 1; f <= 3; f++)
                {
                    t.cuantos.Add(B(b, "Fila " + f + " cuantos", cuantos[z][f - 1],
                        "How many shields fit in row " + f + ". The rest go to the next row. Needs a game restart"));
                    t.sitio.Add(B(b, "Fila " + f + " sitio", primerCasilla[z][f - 1],
                        "Where the first shield of row " + f + " goes (relative to the island)"));
                    t.giro.Add(B(b, "Fila " + f + " giro", new Vector3(1f, dar[z][f - 1], 0f),
                        "Rotation of the row " + f + " shields"));
                }
                tiposEscudo.Add(t);
                // Carpeta en inglés; si no, en español. El cometa sin umbo usa las del cometa si
                // no tiene las suyas.
                string carpetaForma = Path.Combine(carpeta, carpetasIngles[z]);
                if (!Directory.Exists(carpetaForma)) carpetaForma = Path.Combine(carpeta, carpetas[z]);
                if (z == 1 && !Directory.Exists(carpetaForma)) carpetaForma = Path.Combine(carpeta, "Kite");
                if (z == 1 && !Directory.Exists(carpetaForma)) carpetaForma = Path.Combine(carpeta, "Cometa");

                // abajo is true only for the first shape, cometa. The last mesh argument is true
                // only for the knight.
                bool abajo = z == 0;
                if (activo.Value)
                    CargarFormaEscudo(t, carpetaForma, baseImage[z], "escudo " + formas[z] + " ",
                        HacerMallaEscudo(Contorno(t.forma), ancho.Value / 2f, abajo, 1.1f,
                        0.45f, 0.13f, t.forma == "caballero"), comun);
            }
        }

        // Nombre en inglés del objeto a partir del prefijo en español.
        private static string PrefijoIngles(string p)
        {
            // Any prefix not listed is returned unchanged.
            switch (p)
            {
                case "escudo ": return "round shield ";
                case "escudo cometa ": return "kite shield ";
                case "escudo cometa sin umbo ": return "plain kite shield ";
                case "escudo caballero ": return "knight shield ";
                default: return p;
            }
        }

        // Una forma con sus imágenes: un adorno por cada imagen conocida de la carpeta. Lee los
        // valores comunes de comun.
        private void CargarFormaEscudo(TipoEscudo t,string carpeta, int indiceBase, string prefijo,
            Mesh malla, Plugin.Adorno comun)
        {
            // Without the folder, no Adorno is made for the shape and only an info line is logged.
            if (!Directory.Exists(carpeta))
            {
                Logger.LogInfo("ESCUDOS: no hay carpeta " + carpeta);
                return;
            }
            string[] imagenes = Directory.GetFiles(carpeta, "*.png");
            // Sorting by name, ignoring case, fixes the load order no matter what order the file
            // system returns.
            Array.Sort(imagenes, StringComparer.OrdinalIgnoreCase);

            Dictionary<string, int> posiciones = new Dictionary<string, int>();
            // A design's place in its list fixes both its index and its shop slot. The file name
            // without .png must match a label exactly, case included, because the dictionary uses
            // the default comparer.
            string[] etiquetas = t.forma == "redondo"
                ? new string[] {"rings", "cross", "quarters", "plain_wood", "rays", "whirl",
                    "red_white", "saltire", "diagonals", "spiral", "half_sun", "three_colors"}
                : t.forma == "caballero" ? new string[] { "bend", "chevron", "red_cross", "quartered", "bars", "per_pale" }
                : new string[] { "ring", "black_saltire", "chevrons", "norman_cross", "halves", "lozenges" };
            for (int i = 0; i < etiquetas.Length; i++)
                posiciones[etiquetas[i]] = i;
            foreach (string imagen in imagenes)
                if (!posiciones.ContainsKey(Path.GetFileNameWithoutExtension(imagen)))
                    Logger.LogWarning("SHIELDS: '" + Path.GetFileName(imagen) + "' is not one of the shop shields "
                        + "and is ignored (replace an existing image instead)");

            // Dónde encaja cada uno: cuantos[f] por fila; el resto pasa a la fila siguiente.
            int texto = t.cuantos.Count;

            for (int i = 0; i < imagenes.Length; i++)
            {
                string etiqueta = Path.GetFileNameWithoutExtension(imagenes[i]);
                if (!posiciones.ContainsKey(etiqueta)) continue;

                // Pictures get mips and Clamp wrapping, so their edges do not repeat across the
                // shield face.
                Texture2D img = new Texture2D(2, 2, TextureFormat.RGBA32, true);
                // An unreadable PNG is skipped with a warning. Its slot stays empty and the other
                // shields keep their places.
                if (!img.LoadImage(File.ReadAllBytes(imagenes[i])))
                {
                    Logger.LogWarning("ESCUDOS: no puedo leer " + imagenes[i]);
                    continue;
                }
                img.wrapMode = TextureWrapMode.Clamp;
                Plugin.Adorno ad = new Plugin.Adorno();
                ad.tipo = t;
                ad.isla = t.isla;
                ad.nombre = prefijo + etiqueta;
                // The object name lower-cases the label and turns underscores into spaces, so the
                // kite prefix and black_saltire give kite shield black saltire.
                ad.nombreObjeto = PrefijoIngles(prefijo) + etiqueta.ToLowerInvariant().Replace('_', ' ');
                ad.indice = indiceBase + posiciones[etiqueta];
                ad.precio = comun.precio;
                ad.clavar = comun.clavar;
                ad.colgarPos = comun.colgarPos;
                ad.colgarGiro = comun.colgarGiro;

                // The slot walks through the rows, subtracting each row's count, with negative
                // counts treated as 0. With the round defaults 8, 4, 0, spiral at place 9 passes
                // row 1, leaves 1, and lands in row 2 at slot 1.
                int pos = posiciones[etiqueta];
                int f = 0;
                while (f < texto && pos >= Mathf.Max(0, t.cuantos[f].Value))
                {
                    pos -= Mathf.Max(0, t.cuantos[f].Value);
                    f++;
                }
                ad.separacion = t.separacion;
                // fila gets the slot within the row, not the row number; the row is carried by the
                // sitio and giro entries chosen below.
                ad.fila = pos;
                if (f < texto)
                {
                    ad.tiendaPos = t.sitio[f];
                    ad.tiendaGiro = t.giro[f];
                }
                else
                {
                    // A design past all rows gets a null shop position and rotation.
                    ad.tiendaPos = null;
                    ad.tiendaGiro = null;
                }

                // All shields of a shape share one mesh, but each prefab gets new materials. Unity
                // matches materials to submeshes by index, so the mesh's submeshes must be
                // picture, then wood and leather, then metal.
                GameObject modelo = new GameObject(ad.nombreObjeto);
                modelo.transform.SetParent(almacen.transform, false);
                modelo.AddComponent<MeshFilter>().sharedMesh = malla;
                Material mcolor = HacerMaterial(Color.white);
                mcolor.mainTexture = img;
                MeshRenderer rend = modelo.AddComponent<MeshRenderer>();
                rend.sharedMaterials = new Material[]
                {
                    mcolor,
                    HacerMaterial(colorEscudoMadera),
                    HacerMaterial(colorEscudoMetal)
                };
                // The collider is sized from the mesh bounds in local space, so it fits the prefab
                // at its own scale.
                BoxCollider caja = modelo.AddComponent<BoxCollider>();
                caja.center = malla.bounds.center;
                caja.size = malla.bounds.size;
                ad.prefab = modelo;
                this.adornos.Add(ad);
                Logger.LogInfo("ESCUDOS: '" + ad.nombreObjeto + "' listo (posicion " + ad.indice + ")");
            }
        }

        // Perfil de cada forma: el redondo es un círculo de radio 1; la cometa y el caballero
        // van de arriba (y cerca de 1) a la punta (y = -1).
        private static List<Vector2> Contorno(string forma)
        {
            List<Vector2> puntos = new List<Vector2>();
            if (forma == "cometa")
            {
                // The top is a half circle of radius 0.42 centred 0.42 below y = 1, so its highest
                // point is exactly y = 1.
                float radioX = 0.42f;
                float radioY = 0.42f;
                float centro = 1f - radioY;
                // Arco de arriba.
                for (int i = 0; i < 24; i++)
                {
                    // Angles from 0 to just under PI run from the right end over the top to the
                    // left, so the points go counterclockwise, which Encoger relies on.
                    float ang = Mathf.PI * i / 24f;
                    puntos.Add(new Vector2(radioX * Mathf.Cos(ang), centro + radioY * Mathf.Sin(ang)));
                }
                // Lado izquierdo, hasta la punta.
                for (int i = 0; i < 24; i++)
                {
                    float u = i / 24f;
                    // As u goes from 0 toward 1, y falls from centro toward -1 and x shrinks
                    // toward 0. The tip at u = 1 is not reached here; the right-side loop adds it.
                    puntos.Add(new Vector2(-radioX * Mathf.Pow(1f - Mathf.Pow(u, 1.4f), 0.5f), centro - u * (centro + 1f)));
                }
                // Lado derecho, desde la punta.
                for (int i = 0; i < 24; i++)
                {
                    // Starting at u = 1 adds the tip (0, -1) first and only once, then the side
                    // climbs back to just below the arc's right end.
                    float u = 1f - i / 24f;
                    puntos.Add(new Vector2(radioX * Mathf.Pow(1f - Mathf.Pow(u, 1.4f), 0.5f), centro - u * (centro + 1f)));
                }
            }
            else if (forma == "caballero")
            {
                float mitad = 0.85f;
                float arriba = 0.985f;
                // Each arc centre sits mitad across and mitad*sqrt(3) above the tip, which puts it
                // 2*mitad away, equal to the radius, so both arcs meet exactly at (0, -1).
                float yCentros = -1f + mitad * Mathf.Sqrt(3f);
                puntos.Add(new Vector2(mitad, arriba));
                puntos.Add(new Vector2(-mitad, arriba));
                // Lado izquierdo: arco con centro a la derecha, hasta la punta.
                Vector2 centroDer = new Vector2(mitad, yCentros);
                // Seen from the right centre, the tip lies at -120 degrees; adding 2*PI gives 240.
                // The sweep then rises from PI, directly below the top-left corner, and its 14
                // steps stop just short of the tip.
                float finIzq = Mathf.Atan2(-1f - yCentros, -mitad) + Mathf.PI * 2f;
                for (int i = 0; i < 14; i++)
                {
                    float ang = Mathf.PI + (finIzq - Mathf.PI) * i / 14f;
                    puntos.Add(centroDer + 2f * mitad * new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)));
                }
                // Lado derecho: arco con centro a la izquierda, desde la punta.
                Vector2 centroIzq = new Vector2(-mitad, yCentros);
                // inicioDer is -60 degrees, the tip as seen from the left centre. Going up to 0
                // inclusive ends directly below the top-right corner, which closes the outline
                // back to the first point.
                float inicioDer = Mathf.Atan2(-1f - yCentros, mitad);
                for (int i = 0; i <= 14; i++)
                {
                    float ang = inicioDer - inicioDer * i / 14f;
                    puntos.Add(centroIzq + 2f * mitad * new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)));
                }
            }
            else
            {
                // 48 points on the unit circle, counterclockwise from (1, 0).
                for (int i = 0; i < 48; i++)
                {
                    float ang = i * Mathf.PI * 2f / 48f;
                    puntos.Add(new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)));
                }
            }
            return puntos;
        }

        // El contorno metido hacia dentro una distancia d; en las esquinas cerradas el
        // desplazamiento se limita con 0.3 para que no se dispare.
        private static List<Vector2> Encoger(List<Vector2> contorno, float d)
        {
            int n = contorno.Count;
            List<Vector2> resultado = new List<Vector2>(n);
            for (int i = 0; i < n; i++)
            {
                Vector2 punto = contorno[i];
                Vector2 anterior = contorno[(i + n - 1) % n];
                Vector2 siguiente = contorno[(i + 1) % n];
                Vector2 dirAnterior = (punto - anterior).normalized;
                Vector2 dirSiguiente = (siguiente - punto).normalized;
                // (y, -x) is each edge's right-hand normal, which points outward on a
                // counterclockwise outline, so subtracting moves the point inward.
                Vector2 normalAnterior = new Vector2(dirAnterior.y, -dirAnterior.x);
                Vector2 normalSiguiente = new Vector2(dirSiguiente.y, -dirSiguiente.x);
                Vector2 bisectriz = (normalAnterior + normalSiguiente).normalized;
                // Dividing d by the cosine between the bisector and an edge normal moves both
                // neighbouring edges exactly d inward. A straight run gives cosine 1 and a move of
                // d; a square corner gives about 0.707 and a move of about 1.41*d. At sharp
                // corners the cosine nears 0, so the divisor is never below 0.3.
                resultado.Add(punto - bisectriz * (d / Mathf.Max(0.3f, Vector2.Dot(bisectriz, normalSiguiente))));
            }
            return resultado;
        }
    }
}
