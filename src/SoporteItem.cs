using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace AdornosMod
{
    // Un soporte: un pie de katana o un estante de yelmo que viene vacío. Tú le
    // das clic con el objeto que toque y el objeto queda fijo en su posición.
    //
    // Si se lleva el soporte o el objeto a mano, el objeto se suelta.
    public class SoporteItem : AdornoItem
    {
        /// <summary>
        /// The item held by this stand; null means the stand is empty. A stand holds only one item
        /// at a time.
        /// </summary>
        private ShipItem puesto;
        private float desdeS;
        private float proximaS;
        private static FieldInfo campoAttS;

        // altura de la bola
        public const float bolaArriba = 0.395f;

        /// <summary>
        /// Every enabled stand. Apuntado searches it to find which stand holds a given item.
        /// </summary>
        public static readonly List<SoporteItem> soportes = new List<SoporteItem>();

        public static Vector3 poseKatana = new Vector3(-0.055f, 0.115f, 0f);

        // posición (en la escala) y giro (en el soporte) de cada uno
        public static bool Pose(string soporte, string item, out Vector3 pos, out Quaternion giro)
        {
            pos = Vector3.zero;
            giro = Quaternion.identity;
            // Names are compared exactly. Any stand and item pair not listed returns false, and
            // that false is how Admite and the pickup scan reject an item.
            if (soporte == null || item == null) return false;
            if (soporte == "katana stand")
            {
                if (item == "katana") { pos = poseKatana; return true; }
            }
            else if (soporte == "helmet stand")
            {
                if (item == "crusader helm" || item == "black crusader helm")
                { pos = new Vector3(0f, 0.110000014f, 0f); return true; }
                if (item == "viking helmet")
                { pos = new Vector3(0f, 0.315f, 0f); return true; }
                if (item == "kabuto")
                { pos = new Vector3(0f, 0.060000032f, 0f); return true; }
            }
            return false;
        }

        private void OnEnable() { if (!soportes.Contains(this)) soportes.Add(this); }
        private void OnDisable() { soportes.Remove(this); }
        // un soporte que se destruye suelta lo que tenía
        protected override void OnDestroy() { Fijar(puesto, false); base.OnDestroy(); }

        public bool Admite(ShipItem s)
        {
            // The stand must be sold and empty, and must not be offered itself.
            return s != null && sold && puesto == null && s != this && Pose(name, s.name, out _, out _);
        }

        public static SoporteItem Apuntado(GoPointerButton b)
        {
            // mirando el soporte o el objeto puesto
            SoporteItem su = b as SoporteItem;
            if (su != null) return su;
            ShipItem s = b as ShipItem;
            if (s == null) return null;
            foreach (var e in soportes)
                if (e != null && e.puesto == s) return e;
            return null;
        }

        public override bool OnItemClick(PickupableItem heldItem)
        {
            ShipItem s = heldItem as ShipItem;
            // A rejected or unsuitable item falls through to the base click behaviour.
            if (s == null || !Admite(s) || s.itemRigidbodyC == null)
                return base.OnItemClick(heldItem);
            puesto = s;
            desdeS = Time.time;
            return true;
        }

        // libera/recupera el objeto para que lo puedan mover a mano
        protected static void Fijar(ShipItem s, bool si)
        {
            if (s == null || s.itemRigidbodyC == null) return;
            // The field is looked up once, from the first item's rigidbody type, and then reused
            // for every item. If it is missing, only the velocity reset happens.
            if (campoAttS == null)
                campoAttS = s.itemRigidbodyC.GetType().GetField("attached",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (campoAttS != null) campoAttS.SetValue(s.itemRigidbodyC, si);
            if (si)
            {
                Rigidbody rb = s.itemRigidbodyC.GetComponent<Rigidbody>();
                if (rb != null) { rb.velocity = Vector3.zero; rb.angularVelocity = Vector3.zero; }
            }
        }

        private float empezoS = -1f;
        public override void ExtraLateUpdate()
        {
            base.ExtraLateUpdate();
            if (!sold || itemRigidbodyC == null) return;
            // The 6 s pickup window starts at the first update after the stand is sold.
            if (empezoS < 0f) empezoS = Time.time;
            Transform t = itemRigidbodyC.transform;

            if (held != null) // el soporte se va a mano: suelta lo que tenía
            {
                if (puesto != null) { Fijar(puesto, false); puesto = null; }
                return;
            }
            if (puesto != null)
            {
                // The item is still in hand right after the click. The 0.4 s wait stops the stand
                // from dropping it before the hand lets go.
                if (puesto.held != null) // quitado a mano: suéltalo
                { if (Time.time - desdeS > 0.4f) { Fijar(puesto, false); puesto = null; } return; }
                if (!Pose(name, puesto.name, out Vector3 pos, out Quaternion giro))
                { Fijar(puesto, false); puesto = null; return; }
                // The item is re-attached and moved every frame so physics cannot drift it off its
                // pose.
                Fijar(puesto, true);
                // The pose is local to the stand. For example, a katana sits at (-0.055, 0.115, 0)
                // from the stand's origin.
                puesto.itemRigidbodyC.transform.position = t.TransformPoint(pos);
                puesto.itemRigidbodyC.transform.rotation = t.rotation * giro;
                return;
            }
            // vacío: solo en los primeros 6 s recoge el objeto que quedó
            // cerca de su sitio en el soporte.
            if (Time.time - empezoS < 6f && Time.time >= proximaS)
            {
                // FindObjectsOfType walks all loaded items, so the scan runs at most every 0.1 s.
                proximaS = Time.time + 0.1f;
                foreach (ShipItem s in Object.FindObjectsOfType<ShipItem>())
                {
                    if (s == null || s == this || !s.sold
                        || s.held != null || s.itemRigidbodyC == null) continue;
                    if (!Pose(name, s.name, out Vector3 pose, out _)) continue;
                    // This stand is empty here, so a match means another stand already holds the
                    // item.
                    if (Apuntado(s) != null) continue; // ya está en otro soporte
                    // The item is taken only if it is within 0.3 of its pose point.
                    if (Vector3.Distance(s.itemRigidbodyC.transform.position, t.TransformPoint(pose)) > 0.3f) continue;
                    puesto = s;
                    desdeS = Time.time;
                    break;
                }
            }
        }
    }
}
