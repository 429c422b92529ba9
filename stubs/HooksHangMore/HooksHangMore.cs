// Stand-in for the HooksHangMore plug-in (not its code): the offsets it keeps by item name, and the
// component it puts on an item that hangs from a holder. The keepsakes plug-in reaches these only by
// reflection, and only when a host has loaded this assembly ("installed" it).
using System.Collections.Generic;
using UnityEngine;

namespace HooksHangMore
{
    public static class HHM_Plugin
    {
        static readonly Dictionary<string, Offsets> offsets = new Dictionary<string, Offsets>();

        // How each item hangs, by its name.
        public static Dictionary<string, Offsets> GetAttachedOffsets { get { return offsets; } }

        public static bool AddAttachedOffset(string itemName, Vector3 position, Vector3 rotation)
        {
            offsets[itemName] = new Offsets(position, rotation, true, true, false);
            return true;
        }
    }

    public class Offsets
    {
        public readonly Vector3 PositionOffset;
        public readonly Vector3 RotationOffset;

        // The plug-in passes true, true, false; what they switch is HooksHangMore's own business.
        public Offsets(Vector3 position, Vector3 rotation, bool flag1, bool flag2, bool flag3)
        {
            PositionOffset = position;
            RotationOffset = rotation;
        }
    }

    public class AttachableItem : MonoBehaviour
    {
        public Vector3 PositionOffset { get; set; }
        public Vector3 RotationOffset { get; set; }
        public Component Holder { get; set; }
    }
}
