/*
 * Holds geometry helpers nested in the plugin and the base behaviour shared by the decorative
 * items. Recta, Escalador, Arco and Toroide turn 2D profile values into 3D points by interpolation,
 * scaling, and circle and ellipsoid formulas. AdornoItem sends clicks to a sword rack or stand
 * when one is involved, and switches its body to speculative continuous collision once. The first
 * time a treasure is held, AdornoItem registers it for saving, marks it to be unfrozen on its next
 * drop and notifies alCoger. RunaBoton sends both activation overloads to the same callback.
 */
using BepInEx;
using UnityEngine;

namespace AdornosMod
{
    public partial class Plugin : BaseUnityPlugin
    {
        private sealed class Recta
        {
            internal Vector2 p1, p2;

            internal float XEnY(float y)
            {
                // Linear interpolation along the line through p1 and p2. The y fraction (y -
                // p1.y)/(p2.y - p1.y) is applied to x. Example: p1=(0,0), p2=(2,4), y=1 gives 0 +
                // 2*1/4 = 0.5.
                return p1.x + (p2.x - p1.x) * (y - p1.y) / (p2.y - p1.y);
            }
        }

        private sealed class Escalador
        {
            public float escala;

            internal Vector3 Punto(Vector2 q, float z)
            {
                // Only x and y are scaled and z passes through. With escala 2, q=(0.1,0.3) and
                // z=0.5, the result is (0.2,0.6,0.5).
                return new Vector3(q.x * escala, q.y * escala, z);
            }
        }

        private sealed class Arco
        {
            public Vector3 centro;

            public float rb;

            internal Vector3 PuntoArco(float radio, float alfa)
            {
                // Point on a circle in the XY plane around centro, with alfa in radians. alfa 0
                // lies on +x.
                return centro + new Vector3(Mathf.Cos(alfa) * radio, Mathf.Sin(alfa) * radio, 0f);
            }
        }

        private sealed class Toroide
        {
            public float zp;

            public Arco arco;

            public System.Func<float, float, Vector3> puntoArco;

            internal Vector3 PuntoToro(float beta, float gamma)
            {
                // beta turns around z and gamma is the elevation. Points lie on an ellipsoid
                // around centro with radius rb in x and y and 0.8*rb in z, shifted zp along z.
                // Example: gamma=0 gives a ring of radius rb at depth centro.z+zp.
                return arco.centro + new Vector3(
                    Mathf.Cos(beta) * Mathf.Cos(gamma) * arco.rb,
                    Mathf.Sin(beta) * Mathf.Cos(gamma) * arco.rb,
                    zp + Mathf.Sin(gamma) * arco.rb * 0.8f);
            }
        }
    }

    public class AdornoItem : ShipItem
    {
        public bool girarEnMano;

        /// <summary>
        /// Invoked once per treasure, in the first frame it is found held.
        /// </summary>
        public static System.Action<AdornoItem> alCoger;

        /// <summary>
        /// Cleared at first pickup so the save registration and callback run only once.
        /// </summary>
        public bool esTesoro;

        /// <summary>
        /// Set at a treasure's first pickup. The next OnDrop makes the body non-kinematic and
        /// clears it.
        /// </summary>
        protected bool descongelar;

        /// <summary>
        /// Stays false until a Rigidbody is found, so the collision mode is retried each frame
        /// until then and then set only once.
        /// </summary>
        private bool choqueContinuo;

        public override bool AllowOnItemClick(GoPointerButton apuntado)
        {
            // The argument counts as a rack target if it is the rack itself or a sword already
            // mounted on one. The same holds for stands, so clicking a mounted item also reaches
            // its holder.
            EspaderoItem espadero = EspaderoItem.Apuntado(apuntado);
            if (espadero != null && espadero.Admite(this))
            {
                return true;
            }
            SoporteItem soporte = SoporteItem.Apuntado(apuntado);
            if (soporte != null && soporte.Admite(this))
            {
                return true;
            }
            return base.AllowOnItemClick(apuntado);
        }

        public override bool OnItemClick(PickupableItem heldItem)
        {
            // If this item is a sword in a rack and the held item also fits that rack, the rack
            // takes the click. This lets another sword be added by clicking a mounted one.
            EspaderoItem espadero = EspaderoItem.De(this);
            ShipItem espada = heldItem as ShipItem;
            if (espadero != null && espada != null && espadero.Admite(espada))
            {
                return espadero.OnItemClick(heldItem);
            }
            return base.OnItemClick(heldItem);
        }

        public override void ExtraLateUpdate()
        {
            if (!choqueContinuo && itemRigidbodyC != null)
            {
                Rigidbody rb = itemRigidbodyC.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
                    choqueContinuo = true;
                }
            }
            // esTesoro is cleared before the work, so registration, unfreezing and the callback
            // happen once even if the item stays held.
            if (esTesoro && held != null)
            {
                esTesoro = false;
                SaveablePrefab sp = GetComponent<SaveablePrefab>();
                if (sp != null)
                {
                    sp.RegisterToSave();
                }
                descongelar = true;
                if (alCoger != null)
                {
                    alCoger(this);
                }
            }
        }

        public override void OnDrop()
        {
            base.OnDrop();
            // Runs only after a treasure pickup. The flag is cleared here, so later drops leave
            // isKinematic alone.
            if (descongelar && itemRigidbodyC != null)
            {
                descongelar = false;
                Rigidbody rb = itemRigidbodyC.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    rb.isKinematic = false;
                }
            }
        }
    }

    public class RunaBoton : GoPointerButton
    {
        public System.Action alActivar;

        /// <summary>
        /// Both overloads behave the same, so the callback runs whichever activation path is used.
        /// A null callback does nothing.
        /// </summary>
        public override void OnActivate()
        {
            if (alActivar != null)
            {
                alActivar();
            }
        }

        public override void OnActivate(GoPointer activatingPointer)
        {
            if (alActivar != null)
            {
                alActivar();
            }
        }
    }
}
