using System.Reflection;
using UnityEngine;

namespace AdornosMod
{
    // El soporte de lámparas: si le das clic con lámpara en mano, la cuelga
    // de la punta del soporte por la punta del gancho. Si se la llevan a mano,
    // el soporte la suelta.
    public class SoporteLamparaItem : SoporteItem
    {
        private ShipItem lampara;
        /// <summary>
        /// This is in unscaled local coordinates. It is multiplied by lossyScale when the lamp is
        /// placed.
        /// </summary>
        private Vector3 asa; // punta del gancho de la lámpara colgada
        private float desde;
        private float proxima;

        private static FieldInfo campoAtt;

        /// <summary>
        /// This accepts the game's hangable items, found by component name, or incense marked as
        /// colgante.
        /// </summary>
        private static bool EsLampara(Component c)
        {
            if (c == null) return false;
            if (c.GetComponent("HangableItem") != null) return true;
            IncensoItem i = c.GetComponent<IncensoItem>();
            return i != null && i.colgante;
        }

        private static Vector3 Asa(ShipItem s)
        {
            IncensoItem i = s.GetComponent<IncensoItem>();
            // Anything other than hanging incense hangs by its own origin.
            return (i != null && i.colgante) ? i.puntaGancho : Vector3.zero;
        }

        // libera/recupera el objeto para que lo puedan mover a mano
        private static void Sujetar(ShipItem s, bool si)
        {
            if (s == null || s.itemRigidbodyC == null) return;
            if (campoAtt == null)
                campoAtt = s.itemRigidbodyC.GetType().GetField("attached",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (campoAtt != null) campoAtt.SetValue(s.itemRigidbodyC, si);
            if (si)
            {
                Rigidbody rb = s.itemRigidbodyC.GetComponent<Rigidbody>();
                if (rb != null) { rb.velocity = Vector3.zero; rb.angularVelocity = Vector3.zero; }
            }
        }

        protected override void OnDestroy() { Sujetar(lampara, false); base.OnDestroy(); }

        public override bool OnItemClick(PickupableItem heldItem)
        {
            ShipItem s = heldItem as ShipItem;
            // Unlike the other stands, a rejected item returns false instead of the base click.
            if (s == null || !sold || lampara != null || !EsLampara(s) || s.itemRigidbodyC == null)
                return false;
            lampara = s;
            asa = Asa(s);
            desde = Time.time;
            Debug.Log("SOPORTE LAMPARA: cuelgo " + s.name + " por " + asa.ToString("F3"));
            return true;
        }

        private float empezo = -1f;
        public override void ExtraLateUpdate()
        {
            base.ExtraLateUpdate();
            if (!sold || itemRigidbodyC == null) return;
            if (empezo < 0f) empezo = Time.time;
            Transform t = itemRigidbodyC.transform;
            Vector3 punta = t.TransformPoint(Plugin.PuntaLampara());

            if (held != null) // al agarrar el soporte, suéltala
            {
                if (lampara != null) { Sujetar(lampara, false); lampara = null; }
                return;
            }
            if (lampara != null)
            {
                // The lamp is still in hand right after the click. The 0.4 s wait keeps it from
                // being released at once.
                if (lampara.held != null) // me la llevé a mano: suéltala
                { if (Time.time - desde > 0.4f) { Sujetar(lampara, false); lampara = null; } return; }
                Transform lt = lampara.itemRigidbodyC.transform;
                // mira hacia donde mira el soporte (sin inclinarse)
                Vector3 fwd = Vector3.ProjectOnPlane(t.forward, Vector3.up);
                // If the stand is close to vertical, its up axis is used instead. If that also
                // fails, world forward is used.
                if (fwd.sqrMagnitude < 0.01f) fwd = Vector3.ProjectOnPlane(t.up, Vector3.up);
                if (fwd.sqrMagnitude < 1e-4f) fwd = Vector3.forward;
                Quaternion r = Quaternion.LookRotation(fwd, Vector3.up);
                Sujetar(lampara, true);
                lt.rotation = r;
                // This places the lamp so its hook tip lands on the stand tip. For example, with
                // asa (0, 0.2, 0), scale 1 and no turn, the lamp's origin ends up 0.2 below the
                // tip.
                lt.position = punta - r * Vector3.Scale(asa, lt.lossyScale);
                return;
            }
            // vacío: solo en los primeros 6 s engancha la primera lámpara
            // quieta cuyo gancho quedó cerca de la punta.
            if (Time.time - empezo < 6f && Time.time >= proxima)
            {
                proxima = Time.time + 0.1f;
                foreach (ShipItem s in Object.FindObjectsOfType<ShipItem>())
                {
                    // Lamps are checked in scan order, and the first one within 0.3 is hooked.
                    if (s == null || !s.sold || s.held != null || s.itemRigidbodyC == null || !EsLampara(s)) continue;
                    Vector3 a = Asa(s);
                    if (Vector3.Distance(s.itemRigidbodyC.transform.TransformPoint(a), punta) < 0.3f)
                    {
                        lampara = s;
                        asa = a;
                        desde = Time.time;
                        return;
                    }
                }
            }
        }
    }
}
