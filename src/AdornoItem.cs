/*
 * Extends the game's ShipItem so a decoration can go on rack and stand items, switches its
 * rigidbody to continuous collision once that body exists, and, when flagged as treasure, becomes
 * a normal saved item the first time it is held. ExtraLateUpdate and OnDrop share the descongelar
 * flag: the first pickup of a treasure sets it, and the next drop clears it and makes the body
 * non-kinematic.
 */
using HarmonyLib;
using System;
using UnityEngine;

namespace AdornosMod
{
    public class AdornoItem : ShipItem
    {
        /// <summary>
        /// Invoked on a treasure's first pickup, after it has been registered to save.
        /// </summary>
        public static Action<AdornoItem> alCoger;
        public bool esTesoro = false;
        protected bool descongelar = false;
        bool choqueContinuo = false;
        public override bool AllowOnItemClick(GoPointerButton apuntado)
        {
            // The rack is checked before the stand, and either one accepting this item allows the
            // click before the base rule is asked.
            EspaderoItem esp = EspaderoItem.Apuntado(apuntado);
            if (esp != null && esp.Admite(this)) return true;
            SoporteItem sop = SoporteItem.Apuntado(apuntado);
            if (sop != null && sop.Admite(this)) return true;
            return base.AllowOnItemClick(apuntado);
        }
        public override bool OnItemClick(PickupableItem heldItem)
        {
            EspaderoItem esp = EspaderoItem.De(this);
            ShipItem si = heldItem as ShipItem;
            if (esp != null && si != null && esp.Admite(si)) return esp.OnItemClick(heldItem);
            return base.OnItemClick(heldItem);
        }
        public override void ExtraLateUpdate()
        {
            if (!choqueContinuo && itemRigidbodyC != null)
            {
                var rb = itemRigidbodyC.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                    choqueContinuo = true;
                }
            }
            if (esTesoro && held != null)
            {
                esTesoro = false;
                var save = GetComponent<SaveablePrefab>();
                if (save != null) save.RegisterToSave();
                descongelar = true;
                if (alCoger != null) alCoger(this);
            }
        }
        public override void OnDrop()
        {
            base.OnDrop();
            if (descongelar && itemRigidbodyC != null)
            {
                descongelar = false;
                var rb = itemRigidbodyC.GetComponent<Rigidbody>();
                if (rb != null) rb.isKinematic = false;
            }
        }
    }
}
