/*
 * Holders that keep other ship items in place. SoporteItem stands hold one katana or helmet at an
 * offset from a name table. SoporteLamparaItem hangs one lantern or hanging incense item from a
 * tip point, and a post can also stretch its mesh and colliders to a height chosen with keys.
 * EspaderoItem racks hold up to four swords in numbered slots. All three claim an item when it is
 * clicked onto them, or through a scan that runs every 0.1 s during the first six seconds after
 * the holder is sold. Each ExtraLateUpdate then pins the item by setting the wrapper's "attached"
 * field through reflection, zeroing its velocity and writing its pose. The claim ends when the
 * holder is carried, or when the item is picked up more than 0.4 s after being claimed.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AdornosMod
{
    public class SoporteItem : AdornoItem
    {
        public const float bolaArriba = 0.395f;

        /// <summary>
        /// Local offset on a katana stand used for all three katana names. It is static, so
        /// changing it moves katanas on every stand.
        /// </summary>
        public static Vector3 poseKatana = new Vector3(-0.055f, 0.115f, 0f);

        /// <summary>
        /// Kept current by OnEnable and OnDisable. Apuntado searches it to find which stand holds a
        /// given item.
        /// </summary>
        public static readonly List<SoporteItem> soportes = new List<SoporteItem>();

        /// <summary>
        /// The single item on this stand, or null when the stand is empty.
        /// </summary>
        private ShipItem puesto;

        /// <summary>
        /// Claim time. A clicked item is still in the player's hand when it is claimed, so for the
        /// first 0.4 s being held does not count as removal.
        /// </summary>
        private float desdeS;

        /// <summary>
        /// Earliest time of the next proximity scan.
        /// </summary>
        private float proximaS;

        /// <summary>
        /// Resolved once from the first item's wrapper type and reused for every later item.
        /// </summary>
        private static System.Reflection.FieldInfo campoAttS;

        /// <summary>
        /// Matches exact object names and returns false for null or unlisted pairs. Admite and the
        /// scan use that false to reject items. giro is always identity here. Example: a viking
        /// helmet on a helmet stand sits 0.115 above the stand's origin.
        /// </summary>
        public static bool Pose(string soporte, string item, out Vector3 pos, out Quaternion giro)
        {
            pos = Vector3.zero;
            giro = Quaternion.identity;
            if (soporte == null || item == null)
            {
                return false;
            }
            if (soporte == "katana stand")
            {
                if (item == "katana" || item == "sheathed katana" || item == "ornate katana")
                {
                    pos = poseKatana;
                    return true;
                }
            }
            else if (soporte == "helmet stand")
            {
                if (item == "crusader helm")
                {
                    pos = new Vector3(0f, 0.065f, 0f);
                    return true;
                }
                if (item == "black crusader helm")
                {
                    pos = new Vector3(0f, 0.095f, 0f);
                    return true;
                }
                if (item == "viking helmet")
                {
                    pos = new Vector3(0f, 0.11500001f, 0f);
                    return true;
                }
                if (item == "kabuto")
                {
                    pos = new Vector3(0f, 0.034999996f, 0f);
                    return true;
                }
                if (item == "spartan helmet")
                {
                    pos = new Vector3(0f, 0.08500001f, 0f);
                    return true;
                }
            }
            return false;
        }

        void OnEnable()
        {
            // The Contains check stops a re-enabled stand from being listed twice.
            if (!soportes.Contains(this))
            {
                soportes.Add(this);
            }
        }

        void OnDisable()
        {
            soportes.Remove(this);
        }

        // A stand that is destroyed lets go of its item, so the item is not left pinned.
        protected override void OnDestroy()
        {
            Fijar(puesto, false);
            base.OnDestroy();
        }

        public bool Admite(ShipItem s)
        {
            Vector3 pos;
            Quaternion giro;
            // Requires a sold, empty stand, an item other than the stand itself, and a name pair
            // with a pose.
            return s != null && sold && puesto == null && s != this && Pose(name, s.name, out pos, out giro);
        }

        public static SoporteItem Apuntado(GoPointerButton b)
        {
            // A direct hit on a stand returns that stand. Otherwise every stand is searched for
            // one whose placed item is the button, and null is returned if there is none.
            SoporteItem s = b as SoporteItem;
            if (s != null)
            {
                return s;
            }
            ShipItem item = b as ShipItem;
            if (item == null)
            {
                return null;
            }
            foreach (SoporteItem s2 in soportes)
            {
                if (s2 != null && s2.puesto == item)
                {
                    return s2;
                }
            }
            return null;
        }

        public override bool OnItemClick(PickupableItem heldItem)
        {
            ShipItem item = heldItem as ShipItem;
            // A claim only records the item and the time. Pinning happens in ExtraLateUpdate,
            // which needs itemRigidbodyC.
            if (item != null && Admite(item) && item.itemRigidbodyC != null)
            {
                puesto = item;
                desdeS = Time.time;
                return true;
            }
            return base.OnItemClick(heldItem);
        }

        /// <summary>
        /// Releasing only clears "attached". Velocity is zeroed only when attaching, so a pinned
        /// item has no leftover motion.
        /// </summary>
        protected static void Fijar(ShipItem s, bool si)
        {
            if (s == null || s.itemRigidbodyC == null)
            {
                return;
            }
            if (campoAttS == null)
            {
                campoAttS = s.itemRigidbodyC.GetType().GetField("attached",
                    System.Reflection.BindingFlags.Instance
                    | System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic);
            }
            if (campoAttS != null)
            {
                campoAttS.SetValue(s.itemRigidbodyC, si);
            }
            if (si)
            {
                Rigidbody rb = s.itemRigidbodyC.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    rb.velocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                }
            }
        }

        private float empezoS = -1f;

        public override void ExtraLateUpdate()
        {
            base.ExtraLateUpdate();
            if (!sold || itemRigidbodyC == null)
            {
                return;
            }
            // Marks the start of the six-second scan window the first time the stand is sold and
            // has a wrapper.
            if (empezoS < 0f)
            {
                empezoS = Time.time;
            }
            Transform tr = itemRigidbodyC.transform;
            // Picking up the stand lets go of its item.
            if (held != null)
            {
                if (puesto != null)
                {
                    Fijar(puesto, false);
                    puesto = null;
                }
                return;
            }
            if (puesto != null)
            {
                // Still held after the grace period means the player took the item off the stand.
                if (puesto.held != null && Time.time - desdeS > 0.4f)
                {
                    Fijar(puesto, false);
                    puesto = null;
                    return;
                }
                // Inside the grace period the item is left alone until it is dropped or the period
                // ends.
                if (puesto.held != null)
                {
                    return;
                }
                Vector3 p;
                Quaternion g;
                if (!Pose(name, puesto.name, out p, out g))
                {
                    Fijar(puesto, false);
                    puesto = null;
                    return;
                }
                // The item is re-pinned every frame. Its local offset goes through the stand's
                // transform and its rotation is composed with the stand's, so it follows the ship.
                Fijar(puesto, true);
                puesto.itemRigidbodyC.transform.position = tr.TransformPoint(p);
                puesto.itemRigidbodyC.transform.rotation = tr.rotation * g;
                return;
            }
            // Example: a stand first sold at t=10 scans every 0.1 s until t=16. Each scan claims
            // at most one item and then stops.
            if (Time.time - empezoS < 6f && Time.time >= proximaS)
            {
                proximaS = Time.time + 0.1f;
                foreach (ShipItem s in UnityEngine.Object.FindObjectsOfType<ShipItem>())
                {
                    if (s == null || s == this || !s.sold || s.held != null || s.itemRigidbodyC == null)
                    {
                        continue;
                    }
                    Vector3 p2;
                    Quaternion g2;
                    if (!Pose(name, s.name, out p2, out g2))
                    {
                        continue;
                    }
                    // Skips items already placed on any stand.
                    if (Apuntado(s) != null)
                    {
                        continue;
                    }
                    // The item must be within 0.3 m of the world point where its pose would put
                    // it.
                    if (Vector3.Distance(s.itemRigidbodyC.transform.position, tr.TransformPoint(p2)) > 0.3f)
                    {
                        continue;
                    }
                    puesto = s;
                    desdeS = Time.time;
                    break;
                }
            }
        }
    }

    public class SoporteLamparaItem : SoporteItem
    {
        /// <summary>
        /// When set, puntaPropia replaces Plugin.PuntaLampara() as the local hanging point.
        /// </summary>
        public bool usaPunta;

        public Vector3 puntaPropia;

        /// <summary>
        /// Turns on height changes, the height look text and the mesh stretching.
        /// </summary>
        public bool esPoste;

        /// <summary>
        /// The height the unchanged mesh stands for. delta is measured from it.
        /// </summary>
        public float altoBase;

        /// <summary>
        /// Only vertices with local y above this value are moved by a height change.
        /// </summary>
        public float corte;

        public static KeyCode teclaSubir = KeyCode.PageUp;

        public static KeyCode teclaBajar = KeyCode.PageDown;

        public float altoMin;

        public float altoMax;

        /// <summary>
        /// Collider height at altoBase. The applied height becomes altoChoque + delta.
        /// </summary>
        public float altoChoque;

        /// <summary>
        /// A copy of the shared mesh, made at the first real change so the change does not alter
        /// the shared mesh.
        /// </summary>
        private Mesh mallaPropia;

        /// <summary>
        /// Vertices of the copy before any shift. Each apply starts from these, so shifts never add
        /// up.
        /// </summary>
        private Vector3[] original;

        public bool usaCentro;

        public Vector3 centroMasa;

        /// <summary>
        /// Last height applied after clamping. It starts at -1, so the first comparison differs.
        /// </summary>
        private float aplicado = -1f;

        private Rigidbody cuerpo;

        private ShipItem lampara;

        /// <summary>
        /// The lamp's local hook point. It is zero for non-incense lamps, which hang by their
        /// origin.
        /// </summary>
        private Vector3 asa;

        private float desde;

        private float proxima;

        private float empezo = -1f;

        private static System.Reflection.FieldInfo campoAtt;

        private float Alto()
        {
            // amount holds the chosen height. Values at or below 0.01 count as unset and give
            // altoBase.
            return amount > 0.01f ? amount : altoBase;
        }

        private void AplicarAlto()
        {
            // Example: altoBase 2 and amount 2.5, within range, give delta 0.5. Vertices above
            // corte rise 0.5 and the colliders grow 0.5 taller.
            float nuevo = Mathf.Clamp(Alto(), altoMin, altoMax);
            float delta = nuevo - altoBase;
            MeshFilter filtro = GetComponent<MeshFilter>();
            if (filtro == null)
            {
                return;
            }
            if (mallaPropia == null)
            {
                // No change is needed, so the shared mesh is not copied.
                if (Mathf.Abs(delta) < 0.001f)
                {
                    aplicado = nuevo;
                    return;
                }
                mallaPropia = UnityEngine.Object.Instantiate(filtro.sharedMesh);
                original = mallaPropia.vertices;
                filtro.sharedMesh = mallaPropia;
            }
            Vector3[] v = new Vector3[original.Length];
            for (int i = 0; i < v.Length; i++)
            {
                v[i] = original[i];
                if (v[i].y > corte)
                {
                    v[i].y += delta;
                }
            }
            mallaPropia.vertices = v;
            mallaPropia.RecalculateBounds();
            // The box centre is placed at half height so the bottom stays at local y 0. Example:
            // altoChoque 2 and delta 0.5 give size.y 2.5 and center.y 1.25.
            float centroY = altoChoque + delta;
            BoxCollider cajas = GetComponent<BoxCollider>();
            BoxCollider cajasFisica = itemRigidbodyC != null
                ? itemRigidbodyC.GetComponent<BoxCollider>() : null;
            foreach (BoxCollider q in new BoxCollider[] { cajas, cajasFisica })
            {
                if (q != null)
                {
                    q.center = new Vector3(0f, centroY / 2f, 0f);
                    q.size = new Vector3(q.size.x, centroY, q.size.z);
                }
            }
            aplicado = nuevo;
        }

        private static string Tecla(KeyCode k)
        {
            if (k == KeyCode.PageDown) return "PgDn";
            if (k == KeyCode.PageUp) return "PgUp";
            return k.ToString();
        }

        private string Teclas()
        {
            return Tecla(teclaSubir) + "/" + Tecla(teclaBajar) + " change height";
        }

        private string TextoMano()
        {
            // Invariant culture keeps a dot as the decimal separator. Example: 2.5 shows as "2.5
            // m" followed by the key hint on the next line.
            return Mathf.Clamp(Alto(), altoMin, altoMax)
                .ToString("0.0", System.Globalization.CultureInfo.InvariantCulture)
                + " m\n" + Teclas();
        }

        public override void UpdateLookText()
        {
            base.UpdateLookText();
            // Only sold posts change the text. They show height and keys while carried and nothing
            // otherwise.
            if (!esPoste || !sold)
            {
                return;
            }
            if (held != null)
            {
                lookText = TextoMano();
                return;
            }
            lookText = "";
        }

        private static bool EsLampara(Component c)
        {
            if (c == null)
            {
                return false;
            }
            // Matches by component type name. Incense items count only when colgante is set.
            if (c.GetComponent("HangableItem") != null)
            {
                return true;
            }
            IncensoItem inc = c.GetComponent<IncensoItem>();
            return inc != null && inc.colgante;
        }

        private static Vector3 Asa(ShipItem s)
        {
            IncensoItem inc = s.GetComponent<IncensoItem>();
            // Hanging incense hangs by puntaGancho. Other lamps hang by their origin.
            return inc != null && inc.colgante ? inc.puntaGancho : Vector3.zero;
        }

        private static void Sujetar(ShipItem s, bool si)
        {
            if (s == null || s.itemRigidbodyC == null)
            {
                return;
            }
            if (campoAtt == null)
            {
                campoAtt = s.itemRigidbodyC.GetType().GetField("attached",
                    System.Reflection.BindingFlags.Instance
                    | System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic);
            }
            if (campoAtt != null)
            {
                campoAtt.SetValue(s.itemRigidbodyC, si);
            }
            if (si)
            {
                Rigidbody rb = s.itemRigidbodyC.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    rb.velocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                }
            }
        }

        // A bracket or post that is destroyed lets go of its lamp.
        protected override void OnDestroy()
        {
            Sujetar(lampara, false);
            base.OnDestroy();
        }

        public override bool OnItemClick(PickupableItem heldItem)
        {
            ShipItem item = heldItem as ShipItem;
            // Holds one lamp at a time. Like the stand, this only records the claim.
            if (item != null && sold && lampara == null && EsLampara(item)
                && item.itemRigidbodyC != null)
            {
                lampara = item;
                asa = Asa(item);
                desde = Time.time;
                Debug.Log("SOPORTE LAMPARA: cuelgo " + item.name + " por " + asa.ToString("F3"));
                return true;
            }
            return base.OnItemClick(heldItem);
        }

        public override void ExtraLateUpdate()
        {
            base.ExtraLateUpdate();
            // Kept at centroMasa every frame, before the sold check, whenever the body differs.
            if (usaCentro && itemRigidbodyC != null)
            {
                if (cuerpo == null)
                {
                    cuerpo = itemRigidbodyC.GetComponent<Rigidbody>();
                }
                if (cuerpo != null && cuerpo.centerOfMass != centroMasa)
                {
                    cuerpo.centerOfMass = centroMasa;
                }
            }
            if (!sold || itemRigidbodyC == null)
            {
                return;
            }
            if (empezo < 0f)
            {
                empezo = Time.time;
            }
            Transform tr = itemRigidbodyC.transform;
            if (esPoste)
            {
                if (held != null && sold)
                {
                    // Keys are read only while the post is carried.
                    float paso = Input.GetKeyDown(teclaSubir) ? 0.1f
                        : (Input.GetKeyDown(teclaBajar) ? -0.1f : 0f);
                    if (paso != 0f)
                    {
                        // Snaps to 0.1 steps before clamping. Example: 2.34 + 0.1 = 2.44 becomes
                        // Round(24.4)/10 = 2.4.
                        amount = Mathf.Clamp(Mathf.Round((Alto() + paso) * 10f) / 10f,
                            altoMin, altoMax);
                    }
                    lookText = TextoMano();
                }
                else if (!string.IsNullOrEmpty(lookText))
                {
                    lookText = "";
                }
                // Reapplies when the target height differs from the applied height. It also
                // reapplies when the physics box height no longer equals altoChoque + aplicado -
                // altoBase.
                if (Mathf.Abs(Mathf.Clamp(Alto(), altoMin, altoMax) - aplicado) > 0.001f
                    || (aplicado != altoBase && itemRigidbodyC != null
                        && itemRigidbodyC.GetComponent<BoxCollider>() != null
                        && Mathf.Abs(itemRigidbodyC.GetComponent<BoxCollider>().size.y
                            - (altoChoque + aplicado - altoBase)) > 0.001f))
                {
                    AplicarAlto();
                }
            }
            // World hanging point, raised on posts by the applied height change so the lamp
            // follows the stretched top.
            Vector3 punta = tr.TransformPoint(
                (usaPunta ? puntaPropia : Plugin.PuntaLampara())
                + (esPoste ? Vector3.up * (aplicado - altoBase) : Vector3.zero));
            // Carrying the holder drops its lamp.
            if (held != null)
            {
                if (lampara != null)
                {
                    Sujetar(lampara, false);
                    lampara = null;
                }
                return;
            }
            if (lampara != null)
            {
                if (lampara.held != null && Time.time - desde > 0.4f)
                {
                    Sujetar(lampara, false);
                    lampara = null;
                    return;
                }
                if (lampara.held != null)
                {
                    return;
                }
                Transform ltr = lampara.itemRigidbodyC.transform;
                // The lamp faces the holder's forward direction flattened onto the horizontal, so
                // it hangs upright however the holder tilts. If forward is nearly vertical, the
                // flattened up vector is used, and world forward is the last fallback.
                Vector3 frente = Vector3.ProjectOnPlane(tr.forward, Vector3.up);
                if (frente.sqrMagnitude < 0.01f)
                {
                    frente = Vector3.ProjectOnPlane(tr.up, Vector3.up);
                }
                if (frente.sqrMagnitude < 0.0001f)
                {
                    frente = Vector3.forward;
                }
                Quaternion giro = Quaternion.LookRotation(frente, Vector3.up);
                Sujetar(lampara, true);
                ltr.rotation = giro;
                // The hook point is scaled by the lamp's world scale, rotated and subtracted from
                // the tip, so the hook lands exactly on the tip.
                ltr.position = punta - giro * Vector3.Scale(asa, ltr.lossyScale);
                return;
            }
            // Same six-second, 0.1 s scan as the stand. Here distance is measured from the lamp's
            // hook point to the tip, under 0.3 m.
            if (Time.time - empezo < 6f && Time.time >= proxima)
            {
                proxima = Time.time + 0.1f;
                foreach (ShipItem s in UnityEngine.Object.FindObjectsOfType<ShipItem>())
                {
                    if (s == null || !s.sold || s.held != null || s.itemRigidbodyC == null
                        || !EsLampara(s))
                    {
                        continue;
                    }
                    Vector3 a = Asa(s);
                    if (Vector3.Distance(s.itemRigidbodyC.transform.TransformPoint(a), punta)
                        < 0.3f)
                    {
                        lampara = s;
                        asa = a;
                        desde = Time.time;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Nullable option fields for the BepInEx configuration manager. null leaves that option at its
    /// default.
    /// </summary>
    internal sealed class ConfigurationManagerAttributes
    {
        public bool? IsAdvanced;

        public bool? Browsable;

        public int? Order;
    }

    public class EspaderoItem : AdornoItem
    {
        /// <summary>
        /// Enabled racks, kept current by OnEnable and OnDisable. De searches it.
        /// </summary>
        public static readonly List<EspaderoItem> todos = new List<EspaderoItem>();

        /// <summary>
        /// Four slots whose index is the slot passed to Pose. null marks a free slot.
        /// </summary>
        private readonly ShipItem[] puestas = new ShipItem[4];

        /// <summary>
        /// Claim time per slot, used for the same 0.4 s grace period as the stands.
        /// </summary>
        private readonly float[] desde = new float[4];

        private float proxima;

        private static System.Reflection.FieldInfo campoAtt;

        public static bool EsEspada(string n)
        {
            return n == "viking sword" || n == "zweihander" || n == "katana"
                || n == "sheathed katana" || n == "ornate katana" || n == "scimitar";
        }

        /// <summary>
        /// Slot height comes from Plugin.EspHuecos[h]. Katanas stay unrotated, while scimitars and
        /// other swords turn 90 degrees about z. Example: a zweihander goes to x -0.33 and y top +
        /// 0.036.
        /// </summary>
        private static void Pose(string n, int h, out Vector3 pos, out Quaternion giro)
        {
            float top = Plugin.EspHuecos[h];
            if (n == "katana" || n == "sheathed katana" || n == "ornate katana")
            {
                giro = Quaternion.identity;
                pos = new Vector3(-0.12f, top + 0.008f, Plugin.EspFondo);
                return;
            }
            if (n == "scimitar")
            {
                giro = Quaternion.Euler(0f, 0f, 90f);
                pos = new Vector3(-0.30f, top + 0.032f, Plugin.EspFondo);
                return;
            }
            giro = Quaternion.Euler(0f, 0f, 90f);
            float x = n == "zweihander" ? -0.33f : -0.30f;
            pos = new Vector3(x, top + 0.008f + 0.028f, Plugin.EspFondo);
        }

        /// <summary>
        /// Lowest free slot, or -1 when all four are taken.
        /// </summary>
        private int Libre()
        {
            for (int i = 0; i < 4; i++)
            {
                if (puestas[i] == null) return i;
            }
            return -1;
        }

        void OnEnable()
        {
            if (!todos.Contains(this))
            {
                todos.Add(this);
            }
        }

        void OnDisable()
        {
            todos.Remove(this);
        }

        // A rack that is destroyed lets go of its swords.
        protected override void OnDestroy()
        {
            foreach (ShipItem s in puestas)
            {
                Sujetar(s, false);
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Returns the rack holding this sword, or null for null or an unmounted item.
        /// </summary>
        public static EspaderoItem De(ShipItem espada)
        {
            if (espada == null)
            {
                return null;
            }
            foreach (EspaderoItem e in todos)
            {
                if (e != null && Array.IndexOf(e.puestas, espada) >= 0)
                {
                    return e;
                }
            }
            return null;
        }

        public static EspaderoItem Apuntado(GoPointerButton b)
        {
            EspaderoItem e = b as EspaderoItem;
            if (e != null)
            {
                return e;
            }
            return De(b as ShipItem);
        }

        public bool Admite(ShipItem s)
        {
            // Requires a sold rack, a known sword name, a free slot, and a sword not already in
            // this rack.
            return s != null && sold && EsEspada(s.name) && Libre() >= 0 && Array.IndexOf(puestas, s) < 0;
        }

        public override bool OnItemClick(PickupableItem heldItem)
        {
            ShipItem item = heldItem as ShipItem;
            if (item != null && Admite(item))
            {
                // Admite has already confirmed a free slot, so h is a valid index.
                int h = Libre();
                puestas[h] = item;
                desde[h] = Time.time;
                return true;
            }
            return base.OnItemClick(heldItem);
        }

        private static void Sujetar(ShipItem s, bool si)
        {
            if (s == null || s.itemRigidbodyC == null)
            {
                return;
            }
            if (campoAtt == null)
            {
                campoAtt = s.itemRigidbodyC.GetType().GetField("attached",
                    System.Reflection.BindingFlags.Instance
                    | System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic);
            }
            if (campoAtt != null)
            {
                campoAtt.SetValue(s.itemRigidbodyC, si);
            }
            Rigidbody rb = s.itemRigidbodyC.GetComponent<Rigidbody>();
            if (rb != null && si)
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }
        }

        private float empezo = -1f;

        public override void ExtraLateUpdate()
        {
            base.ExtraLateUpdate();
            if (!sold || itemRigidbodyC == null)
            {
                return;
            }
            if (empezo < 0f)
            {
                empezo = Time.time;
            }
            Transform tr = itemRigidbodyC.transform;
            // Carrying the rack releases all four swords.
            if (held != null)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (puestas[i] != null)
                    {
                        Sujetar(puestas[i], false);
                        puestas[i] = null;
                    }
                }
                return;
            }
            for (int i = 0; i < 4; i++)
            {
                ShipItem e = puestas[i];
                if (e == null)
                {
                    continue;
                }
                // Same grace rule as the stands, applied per slot.
                if (e.held != null && Time.time - desde[i] > 0.4f)
                {
                    Sujetar(e, false);
                    puestas[i] = null;
                    continue;
                }
                if (e.held != null)
                {
                    continue;
                }
                Vector3 p;
                Quaternion g;
                Pose(e.name, i, out p, out g);
                Sujetar(e, true);
                e.itemRigidbodyC.transform.position = tr.TransformPoint(p);
                e.itemRigidbodyC.transform.rotation = tr.rotation * g;
            }
            // Each candidate sword goes to the nearest free slot closer than 0.09 m, and one scan
            // can fill several slots. Example: 0.05 m from slot 1 and 0.07 m from slot 2 picks
            // slot 1.
            if (Time.time - empezo < 6f && Time.time >= proxima)
            {
                proxima = Time.time + 0.1f;
                foreach (ShipItem s in UnityEngine.Object.FindObjectsOfType<ShipItem>())
                {
                    if (s == null || !s.sold || s.held != null || !EsEspada(s.name) || s.itemRigidbodyC == null || Array.IndexOf(puestas, s) >= 0)
                    {
                        continue;
                    }
                    int mejor = -1;
                    float mejorD = 0.09f;
                    for (int h = 0; h < 4; h++)
                    {
                        if (puestas[h] != null)
                        {
                            continue;
                        }
                        Vector3 p;
                        Quaternion g;
                        Pose(s.name, h, out p, out g);
                        float d = Vector3.Distance(s.itemRigidbodyC.transform.position, tr.TransformPoint(p));
                        if (d < mejorD)
                        {
                            mejorD = d;
                            mejor = h;
                        }
                    }
                    if (mejor >= 0)
                    {
                        puestas[mejor] = s;
                        desde[mejor] = Time.time;
                    }
                }
            }
        }
    }
}
