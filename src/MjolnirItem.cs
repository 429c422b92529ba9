using UnityEngine;
using HarmonyLib;
using BepInEx;
using BepInEx.Configuration;

namespace AdornosMod
{
    public class MjolnirItem : AdornoItem
    {
        // Ajustes
        public static ConfigEntry<bool> tormentaActiva;
        public static ConfigEntry<float> distancia;
        public static ConfigEntry<float> espera;

        // El boton de usar tiene que soltarse antes de volver a usarlo (por ejemplo, tras la compra)
        private bool botonLiberado = true;

        // --- Elevacion ---
        public static ConfigEntry<float> segundos;

        private const float altoArriba = 0.55f;     // mas alto que la prenda
        private const float distanciaArriba = 0.75f; // mas cerca que la prenda
        private const float velocidad = 5f;

        private float distanciaInicial;
        private float alturaInicial;
        private float tiempoArriba;
        private bool usando;
        private bool pulsadoEsteFotograma;
        private bool yaLlamada;
        private bool eraGrande;
        private bool avisado;

        // Momento a partir del cual se puede volver a llamar a la tormenta
        private static float proximoUso = -1f;

        // El juego no tiene un altavoz al que pertenezcan los truenos; se usa uno propio
        private static AudioSource altavoz;

        public override void OnLoad()
        {
            distanciaInicial = holdDistance;
            alturaInicial = holdHeight;
            UpdateLookText();
        }

        public override void UpdateLookText()
        {
            base.UpdateLookText();
            if (sold && tormentaActiva != null && tormentaActiva.Value)
            {
                description = "mjolnir\nhold (R) to call the storm";
            }
        }

        public override void OnDrop()
        {
            base.OnDrop();
            if (eraGrande)
            {
                big = true;
                eraGrande = false;
            }
        }

        public override void OnBuy()
        {
            botonLiberado = false;
            UpdateLookText();
        }

        public override void OnAltHeld()
        {
            pulsadoEsteFotograma = true;

            // El GameObject pudo estar desactivado al cargar la partida; reintentamos con un valor razonable
            // en vez de congelar la elevacion
            if (distanciaInicial == 0f)
            {
                // A zero start distance means the load-time values were not captured; 1.5 is used
                // if holdDistance is also zero.
                distanciaInicial = holdDistance > 0 ? holdDistance : 1.5f;
                alturaInicial = holdHeight;
            }

            // Para saber si la pulsacion del boton llega al mod
            if (!avisado)
            {
                avisado = true;
                Debug.Log($"Mjolnir: boton de usar pulsado (comprado={sold}, boton suelto antes={botonLiberado}, " +
                          $"tormenta={(tormentaActiva != null && tormentaActiva.Value)})");
            }

            // The same press that bought the hammer must not raise it: OnBuy clears botonLiberado,
            // and it only comes back after a frame with no press.
            if (!sold || !botonLiberado || tormentaActiva == null || !tormentaActiva.Value)
            {
                return;
            }

            // Un martillo gigante no se puede sostener delante de los ojos
            if (big)
            {
                // big is cleared only while raised. OnDrop restores it through eraGrande.
                big = false;
                eraGrande = true;
            }

            usando = true;
            // This closes a fixed share of the remaining gap each frame. At 60 fps that is about
            // 8%, so the value approaches the target without ever reaching it exactly.
            holdDistance = Mathf.Lerp(holdDistance, distanciaArriba, Time.deltaTime * velocidad);
            holdHeight = Mathf.Lerp(holdHeight, altoArriba, Time.deltaTime * velocidad);

            tiempoArriba += Time.deltaTime;
            if (!yaLlamada && tiempoArriba >= segundos.Value)
            {
                yaLlamada = true;
                // yaLlamada is already set, so a hold that lands during the cooldown never
                // retries; the player has to release and hold again. Minutes are rounded up, so 61
                // s left shows 2 min.
                if (Time.time < proximoUso)
                {
                    // Thor aun descansa
                    Debug.Log($"Mjolnir: Thor aun descansa ({Mathf.CeilToInt((proximoUso - Time.time) / 60f)} min)");
                    return;
                }
                if (LlamarTormenta())
                {
                    // The cooldown starts only when a storm was actually moved. espera is in
                    // minutes, so 5 gives 300 s.
                    proximoUso = Time.time + espera.Value * 60f;
                }
            }
        }

        public override void ExtraLateUpdate()
        {
            base.ExtraLateUpdate();

            // Si este fotograma no se pulso, el boton ya esta suelto
            if (!pulsadoEsteFotograma)
            {
                botonLiberado = true;
            }
            // A frame without OnAltHeld marks the button as released. The flag is cleared every
            // frame so it reflects only the current one.
            pulsadoEsteFotograma = false;

            // Sin valores iniciales no hay a donde volver
            if (distanciaInicial == 0f)
            {
                return;
            }

            if (held == null)
            {
                avisado = false;
            }

            // Sin usar o sin sostener, el martillo vuelve a su sitio
            if (held == null || !usando)
            {
                holdDistance = Mathf.Lerp(holdDistance, distanciaInicial, Time.deltaTime * velocidad);
                holdHeight = Mathf.Lerp(holdHeight, alturaInicial, Time.deltaTime * velocidad);
                // When dropped, the hammer snaps to its stored values instead of gliding, and the
                // hold starts over next time.
                if (held == null)
                {
                    holdDistance = distanciaInicial;
                    holdHeight = alturaInicial;
                }
                tiempoArriba = 0f;
                yaLlamada = false;
            }
            // usando must be set again by OnAltHeld every frame. Otherwise the hammer drifts back
            // and the hold timer and call flag reset.
            usando = false;
        }

        /// <summary>
        /// Returns true only when a storm was moved, and only then may the caller start the
        /// cooldown.
        /// </summary>
        private static bool LlamarTormenta()
        {
            try
            {
                Camera yo = Camera.main;
                if (yo == null)
                {
                    return false;
                }
                Vector3 pos = yo.transform.position;

                // Busco la tormenta mas cercana, midiendo solo en horizontal
                WanderingStorm tormenta = null;
                float menor = float.MaxValue;
                foreach (WanderingStorm t in Object.FindObjectsOfType<WanderingStorm>())
                {
                    Vector3 d = t.transform.position - pos;
                    d.y = 0;
                    // On equal distances the first storm found is kept.
                    if (d.magnitude < menor)
                    {
                        menor = d.magnitude;
                        tormenta = t;
                    }
                }
                if (tormenta == null)
                {
                    Debug.Log("Mjolnir: no hay tormentas en el mundo");
                    return false;
                }

                // Direccion horizontal del viento; sin viento, hacia donde mira la camara
                Vector3 viento = Wind.currentWind;
                viento.y = 0;
                // Below 0.1 in horizontal speed, the wind counts as absent.
                Vector3 direccion = viento.sqrMagnitude > 0.01f ? viento.normalized : yo.transform.forward;
                direccion.y = 0;
                direccion.Normalize();

                // Viene de donde sopla y se detiene a cierta distancia del martillo
                Vector3 nueva = pos - direccion * (tormenta.GetRadius() + Mathf.Max(0, distancia.Value));
                // The storm keeps its own height.
                nueva.y = tormenta.transform.position.y;
                tormenta.transform.position = nueva;

                tormenta.active = true;
                Debug.Log($"Mjolnir: tormenta llamada, a {Mathf.RoundToInt(Mathf.Max(0, distancia.Value))} m de su borde");
                Rayo(tormenta, pos);
                return true;
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("Mjolnir: no he podido llamar a la tormenta: " + e.Message);
                return false;
            }
        }

        private static void Rayo(WanderingStorm tormenta, Vector3 yo)
        {
            WanderingStormLightning chispa = tormenta.GetComponentInChildren<WanderingStormLightning>(true);
            if (chispa == null)
            {
                return;
            }
            System.Reflection.BindingFlags flags =
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            System.Type t = typeof(WanderingStormLightning);

            // El rayo cae lejos, en un punto al azar alrededor del jugador y en lo alto
            float angulo = Random.Range(0f, Mathf.PI * 2f);
            // The strike lands 120–200 m away horizontally and 250 m up. At most that is about 320
            // m from the player, well inside a 600 m light range.
            float elRadio = Random.Range(120f, 200f);
            chispa.gameObject.SetActive(true);
            chispa.transform.position = yo + new Vector3(
                Mathf.Cos(angulo) * elRadio, 250f, Mathf.Sin(angulo) * elRadio);

            Light luz = chispa.GetComponent<Light>();
            if (luz != null)
            {
                luz.enabled = true;
                // If the field is absent, the light keeps its current intensity.
                object intensidad = t.GetField("lightIntensity", flags)?.GetValue(chispa);
                if (intensidad != null)
                {
                    luz.intensity = (float)intensidad;
                }
                if (luz.range < 600f)
                {
                    luz.range = 600f;
                }
            }
            // Reinicia el tiempo de la luz del rayo
            t.GetField("lightTimer", flags)?.SetValue(chispa, 0f);
            ParticleSystem hm = chispa.GetComponent<ParticleSystem>();
            if (hm != null)
            {
                hm.Play();
            }

            Trueno(chispa);
        }

        public static void Trueno(WanderingStormLightning rayo = null)
        {
            try
            {
                if (rayo == null)
                {
                    rayo = Object.FindObjectOfType<WanderingStormLightning>();
                }
                if (rayo == null)
                {
                    return;
                }
                System.Reflection.BindingFlags flags =
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
                System.Type t = typeof(WanderingStormLightning);

                // Close thunders are preferred; far ones are used only when there are none.
                AudioClip[] sonidos = rayo.closeThunders != null && rayo.closeThunders.Length > 0
                    ? rayo.closeThunders : rayo.farThunders;
                if (sonidos == null || sonidos.Length == 0)
                {
                    return;
                }
                Camera yo = Camera.main;
                if (yo == null)
                {
                    return;
                }

                // El juego no tiene un altavoz suyo; se crea uno propio que suena donde esta la camara
                if (altavoz == null)
                {
                    // The speaker is created once and kept across scene loads. With spatialBlend 0
                    // it plays as 2D, so distance does not change its volume.
                    GameObject go = new GameObject("Mjolnir trueno");
                    Object.DontDestroyOnLoad(go);
                    altavoz = go.AddComponent<AudioSource>();
                    altavoz.spatialBlend = 0;
                    altavoz.playOnAwake = false;
                    // Usa el mismo mezclador que el sonido del rayo
                    if (t.GetField("audio1", flags)?.GetValue(rayo) is AudioSource tipo)
                    {
                        altavoz.outputAudioMixerGroup = tipo.outputAudioMixerGroup;
                    }
                }
                altavoz.transform.position = yo.transform.position;
                // The integer Random.Range excludes its upper bound, so every index is valid.
                altavoz.PlayOneShot(sonidos[Random.Range(0, sonidos.Length)]);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("Mjolnir: no he podido tocar el trueno: " + e.Message);
            }
        }
    }
}
