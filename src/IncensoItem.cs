using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace AdornosMod
{
    // Incienso: echa humo encendido y se apaga solo pasados los minutos
    // configurados.
    //
    // Se enciende y se apaga con alt mirándolo, sin interruptor; en la mano
    // no se enciende.
    public class IncensoItem : AdornoItem
    {
        private ParticleSystem humo;
        /// <summary>
        /// This is the Time.time after which Vigilar puts the incense out.
        /// </summary>
        private float apagarEn;

        public bool humoPropio; // usa tamHumo y puntoHumo propios
        public Vector3 puntoHumo; // de dónde sale el humo
        public float tamHumo = 1f;
        private static float ES { get { return Plugin.escalaIncensario; } }
        /// <summary>
        /// The smoke size factor is the item's own tamHumo when humoPropio is set, otherwise the
        /// burner scale.
        /// </summary>
        private float EH { get { return humoPropio ? tamHumo : ES; } }
        /// <summary>
        /// This is static, so it applies to every incense at once.
        /// </summary>
        public static float minutos = 10f; // 0 o menos: no se apaga solo
        public static readonly List<IncensoItem> encendidos = new List<IncensoItem>();

        private static FieldInfo campoColgado;
        private static Material materialHumo;

        // Colgante: se cuelga por la punta del gancho (en coordenadas locales).
        public bool colgante = false;
        public Vector3 puntaGancho = Vector3.zero;

        // Mientras esté colgado se queda derecho. Si el valor de attached no
        // se puede leer, el mantenimiento no hace nada.
        public override void ExtraLateUpdate()
        {
            base.ExtraLateUpdate();
            // Only hanging incense is straightened, and only while it is sold and not held.
            if (!colgante || !sold || held != null || itemRigidbodyC == null) return;
            if (campoColgado == null)
                campoColgado = itemRigidbodyC.GetType().GetField("attached",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // If the incense is not attached, it is left to physics.
            if (campoColgado == null || !(bool)campoColgado.GetValue(itemRigidbodyC)) return;
            Transform t = itemRigidbodyC.transform;
            // endereza el ítem girándolo alrededor de la punta del gancho
            Vector3 ls = Vector3.Scale(puntaGancho, t.lossyScale);
            Vector3 puntaW = t.position + t.rotation * ls;
            Vector3 fwd = Vector3.ProjectOnPlane(t.forward, Vector3.up);
            // These fallbacks handle an item that points nearly straight up or down. Without them,
            // LookRotation would get a zero vector.
            if (fwd.sqrMagnitude < 0.01f) fwd = Vector3.ProjectOnPlane(t.up, Vector3.up);
            if (fwd.sqrMagnitude < 0.01f) fwd = Vector3.forward;
            Quaternion derecho = Quaternion.LookRotation(fwd, Vector3.up);
            // Below 0.05 degrees the transform is not rewritten.
            if (Quaternion.Angle(t.rotation, derecho) < 0.05f) return;
            t.rotation = derecho;
            // For example, with the tip offset (0, 0.1, 0) and the item tilted, the origin moves
            // so the tip stays at puntaW.
            t.position = puntaW - derecho * ls; // la punta se queda donde estaba
        }

        public bool Encendido { get { return humo != null && humo.isEmitting; } }
        public bool EnLaMano { get { return held != null; } }
        public bool Vendido { get { return sold; } }

        // Sin textos una vez vendido
        public override void UpdateLookText()
        {
            base.UpdateLookText();
            // Once sold, the hover text and description are cleared.
            if (sold) { lookText = ""; description = ""; }
        }

        // Interactuar (alt) mirándolo: enciende o apaga sin interruptor.
        public override void OnAltActivate()
        {
            // en la mano no se enciende
            if (!sold || held != null) return;
            Alternar();
        }

        // ¿el transform es de este incienso o de su rigidbody?
        public bool EsMio(Transform t)
        {
            if (t == null) return false;
            if (t.IsChildOf(transform)) return true;
            return itemRigidbodyC != null && t.IsChildOf(itemRigidbodyC.transform);
        }

        // Como mucho un cambio por frame; sin este guardia el humo se
        // prendería y se apagaría en el mismo frame.
        private int ultimoCambio = -1;
        public void Alternar()
        {
            if (ultimoCambio == Time.frameCount) return;
            ultimoCambio = Time.frameCount;
            // The smoke is created on the first toggle. If creation fails, toggling does nothing
            // and the incense never counts as lit.
            if (humo == null) humo = CrearHumo();
            if (humo == null) return;
            if (humo.isEmitting)
            {
                humo.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                encendidos.Remove(this);
            }
            else
            {
                humo.Play(true);
                // The deadline resets on every lighting. For example, 10 minutes gives 600 s. With
                // minutos at 0 or below, Vigilar ignores the deadline.
                apagarEn = Time.time + minutos * 60f;
                if (!encendidos.Contains(this)) encendidos.Add(this);
            }
            UpdateLookText();
        }

        // apaga los que pasaron su tiempo
        public static void Vigilar()
        {
            // The loop runs backwards so RemoveAt does not skip an entry.
            for (int i = encendidos.Count - 1; i >= 0; i--)
            {
                IncensoItem b = encendidos[i];
                // Destroyed incense, or incense without smoke, is dropped from the list.
                if (b == null || b.humo == null) { encendidos.RemoveAt(i); continue; }
                // Incense stays lit, and stays listed, while minutos is 0 or below.
                if (minutos <= 0f) continue;
                if (Time.time > b.apagarEn)
                {
                    b.humo.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                    encendidos.RemoveAt(i);
                    b.UpdateLookText();
                }
            }
        }

        private ParticleSystem CrearHumo()
        {
            try
            {
                // The material and texture are built once and shared by all incense.
                if (materialHumo == null)
                {
                    Shader sh = null;
                    // An alpha particle shader already loaded in the game is preferred, then the
                    // named fallbacks in order.
                    foreach (var m in Resources.FindObjectsOfTypeAll<Material>())
                        if (m != null && m.shader != null && m.shader.name.Contains("Particles") && m.shader.name.Contains("Alpha"))
                        { sh = m.shader; break; }
                    if (sh == null) sh = Shader.Find("Legacy Shaders/Particles/Alpha Blended");
                    if (sh == null) sh = Shader.Find("Particles/Standard Unlit");
                    if (sh == null) sh = Shader.Find("Sprites/Default");
                    materialHumo = new Material(sh);
                    Texture2D tex = new Texture2D(32, 32, TextureFormat.RGBA32, false);
                    for (int y = 0; y < 32; y++)
                        for (int x = 0; x < 32; x++)
                        {
                            // This makes a radial falloff. d is 1 at the centre and 0 at 15.5 px
                            // out, and alpha is d². For example, 8 px out gives d ≈ 0.48 and alpha
                            // ≈ 0.23.
                            float d = Mathf.Clamp01(1f - Vector2.Distance(new Vector2(x, y), new Vector2(15.5f, 15.5f)) / 15.5f);
                            tex.SetPixel(x, y, new Color(1f, 1f, 1f, d * d));
                        }
                    tex.Apply();
                    materialHumo.mainTexture = tex;
                    if (materialHumo.HasProperty("_TintColor"))
                        materialHumo.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f));
                }

                GameObject go = new GameObject("humo de incienso");
                // The emitter moves with the incense, but its particles are simulated in world
                // space.
                go.transform.SetParent(transform, false);
                // el punto propio del ítem, o el de por defecto a la escala del incensario
                go.transform.localPosition = humoPropio ? puntoHumo : new Vector3(0f, 0.115f * ES, 0f);
                // Turning -90° about X points the cone's +Z axis up.
                go.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f); // emite hacia arriba
                ParticleSystem ps = go.AddComponent<ParticleSystem>();

                // no emite hasta que lo enciendan
                ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

                var main = ps.main;
                main.loop = true;
                main.startLifetime = 5.0f;
                main.startSpeed = 0.06f * EH;
                main.startSize = new ParticleSystem.MinMaxCurve(0.015f * EH, 0.03f * EH);
                main.startColor = new Color(0.85f, 0.85f, 0.83f, 0.35f);
                main.gravityModifier = -0.004f; // flota muy despacio
                main.simulationSpace = ParticleSystemSimulationSpace.World; // al moverlo el humo se queda atrás
                // At 10 per second for 5 s, about 50 particles are alive, under the cap of 80.
                main.maxParticles = 80;
                var emission = ps.emission;
                emission.rateOverTime = 10f;
                var shape = ps.shape;
                shape.shapeType = ParticleSystemShapeType.Cone;
                shape.angle = 4f;
                shape.radius = 0.004f * EH;
                var size = ps.sizeOverLifetime;
                size.enabled = true;
                // Each particle grows from 0.6x to 3.5x its start size over its life.
                size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 3.5f));
                var col = ps.colorOverLifetime;
                col.enabled = true;
                Gradient g = new Gradient();
                g.SetKeys(
                    new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                    new GradientAlphaKey[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.15f), new GradientAlphaKey(0.5f, 0.6f), new GradientAlphaKey(0f, 1f) });
                col.color = g;
                var noise = ps.noise;
                noise.enabled = true;
                noise.strength = 0.03f;
                noise.frequency = 0.6f;

                ps.GetComponent<ParticleSystemRenderer>().material = materialHumo;
                return ps;
            }
            catch (Exception e)
            {
                // The failure is logged and null is returned, so Alternar leaves the incense
                // unlit.
                Debug.LogWarning("AdornosMod: no pude crear el humo del incienso: " + e.Message);
                return null;
            }
        }
    }
}
