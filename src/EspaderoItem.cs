using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace AdornosMod
{
    // Espadero: un soporte con cuatro huecos para espadas; cabe cualquier
    // combinación de las que sirven.
    public class EspaderoItem : AdornoItem
    {
        /// <summary>
        /// OnEnable and OnDisable keep this list up to date, and De scans it.
        /// </summary>
        public static readonly List<EspaderoItem> todos = new List<EspaderoItem>();
        // ítems que sirven
        public static bool EsEspada(string n)
        {
            // The name must match exactly, including case.
            return n == "viking sword" || n == "zweihander" || n == "katana" || n == "scimitar";
        }

        /// <summary>
        /// Slots indexed 0 to 3, with null meaning empty; the index is the slot number passed to
        /// Pose.
        /// </summary>
        private readonly ShipItem[] puestas = new ShipItem[4];
        /// <summary>
        /// Time.time when each slot was filled, read by the 0.4 s grace check.
        /// </summary>
        private readonly float[] desde = new float[4];
        /// <summary>
        /// Earliest time the next snap scan may run, which limits scans to one every 0.1 s.
        /// </summary>
        private float proxima;

        private void OnEnable() { if (!todos.Contains(this)) todos.Add(this); }
        private void OnDisable() { todos.Remove(this); }
        /// <summary>
        /// Clears the attached flag on every sword it holds; Sujetar skips empty slots.
        /// </summary>
        protected override void OnDestroy() { foreach (var s in puestas) Sujetar(s, false); base.OnDestroy(); }

        /// <summary>
        /// Linear scan of all racks; returns null for a null sword or when no rack holds it.
        /// </summary>
        public static EspaderoItem De(ShipItem espada)
        {
            if (espada == null) return null;
            foreach (var e in todos)
                if (e != null && Array.IndexOf(e.puestas, espada) >= 0) return e;
            return null;
        }
        /// <summary>
        /// Returns the rack itself, or else the rack holding the pointed item, or else null.
        /// </summary>
        public static EspaderoItem Apuntado(GoPointerButton b)
        {
            EspaderoItem e = b as EspaderoItem;
            if (e != null) return e;
            return De(b as ShipItem);
        }

        // posición y giro del ítem en el hueco h, para cada espada
        private static void Pose(string n, int h, out Vector3 pos, out Quaternion giro)
        {
            // h must be a valid index into Plugin.EspHuecos.
            float y = Plugin.EspHuecos[h];
            if (n == "katana")
            {
                giro = Quaternion.identity;
                pos = new Vector3(-0.12f, y + 0.008f, -0.067f);
            }
            else if (n == "scimitar")
            {
                giro = Quaternion.Euler(0f, 0f, 98.5f);
                pos = new Vector3(-0.3f, y + 0.012f, -0.067f);
            }
            else
            {
                giro = Quaternion.Euler(0f, 0f, 90f);
                // Example: a zweihander at slot height y gets position (-0.33, y + 0.036, -0.067),
                // turned 90 degrees about z.
                float x = n == "zweihander" ? -0.33f : -0.30f;
                pos = new Vector3(x, y + 0.008f + 0.028f, -0.067f);
            }
        }

        /// <summary>
        /// Returns the first empty slot, or -1 when all four are full.
        /// </summary>
        private int Libre()
        {
            for (int i = 0; i < 4; i++) if (puestas[i] == null) return i;
            return -1;
        }

        public bool Admite(ShipItem s)
        {
            // Rejects the sword if the rack is unsold or full, if the item is not a sword, or if
            // the sword is already on this rack.
            return s != null && sold && EsEspada(s.name) && Libre() >= 0 && Array.IndexOf(puestas, s) < 0;
        }

        public override bool OnItemClick(PickupableItem heldItem)
        {
            ShipItem s = heldItem as ShipItem;
            if (s == null || !Admite(s)) return base.OnItemClick(heldItem);
            int libre = Libre();
            puestas[libre] = s;
            desde[libre] = Time.time;
            return true;
        }

        // fija/suelta el ítem para que lo puedan mover a mano
        private static FieldInfo campoAtt;
        private static void Sujetar(ShipItem s, bool si)
        {
            if (s == null || s.itemRigidbodyC == null) return;
            if (campoAtt == null)
                campoAtt = s.itemRigidbodyC.GetType().GetField("attached",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (campoAtt != null) campoAtt.SetValue(s.itemRigidbodyC, si);
            Rigidbody rb = s.itemRigidbodyC.GetComponent<Rigidbody>();
            // Velocities are cleared only when pinning, so that physics doesn't drift the sword
            // away.
            if (rb != null) { if (si) { rb.velocity = Vector3.zero; rb.angularVelocity = Vector3.zero; } }
        }

        private float empezo = -1f;
        public override void ExtraLateUpdate()
        {
            base.ExtraLateUpdate();
            if (!sold || itemRigidbodyC == null) return;
            // Starts the six-second snap window.
            if (empezo < 0f) empezo = Time.time;
            Transform t = itemRigidbodyC.transform;

            if (held != null) // el espadero se va a mano: suelta las espadas
            {
                for (int i = 0; i < 4; i++)
                    if (puestas[i] != null) { Sujetar(puestas[i], false); puestas[i] = null; }
                return;
            }
            for (int i = 0; i < 4; i++)
            {
                ShipItem s = puestas[i];
                if (s == null) continue;
                if (s.held != null) // se fue a mano: la suelta
                {
                    // A sword picked up within 0.4 s of being placed keeps its slot; after that it
                    // is freed.
                    if (Time.time - desde[i] > 0.4f) { Sujetar(s, false); puestas[i] = null; }
                    continue;
                }
                Sujetar(s, true);
                Pose(s.name, i, out Vector3 pos, out Quaternion giro);
                // TransformPoint applies the rack's position, rotation and scale to the local
                // pose.
                s.itemRigidbodyC.transform.position = t.TransformPoint(pos);
                s.itemRigidbodyC.transform.rotation = t.rotation * giro;
            }
            // solo en los primeros 6 s: una espada que quedó cerca de un hueco
            // vacío se engancha sola en el más cercano.
            if (Time.time - empezo < 6f && Time.time >= proxima)
            {
                proxima = Time.time + 0.1f;
                foreach (ShipItem s in UnityEngine.Object.FindObjectsOfType<ShipItem>())
                {
                    if (s == null || !s.sold || s.held != null || !EsEspada(s.name) || s.itemRigidbodyC == null)
                        continue;
                    if (Array.IndexOf(puestas, s) >= 0) continue;
                    // Only a free slot closer than 0.09 qualifies, and the nearest one wins.
                    int mejor = -1; float mejorD = 0.09f;
                    for (int i = 0; i < 4; i++)
                    {
                        if (puestas[i] != null) continue;
                        Pose(s.name, i, out Vector3 pos, out _);
                        float d = Vector3.Distance(s.itemRigidbodyC.transform.position, t.TransformPoint(pos));
                        if (d < mejorD) { mejorD = d; mejor = i; }
                    }
                    // The next update's loop pins the sword in place.
                    if (mejor >= 0) { puestas[mejor] = s; desde[mejor] = Time.time; }
                }
            }
        }
    }
}
