/*
 * Treats two Equipment objects as the same device when their RealMAC values are equal, and hashes
 * by RealMAC so that hash-based sets and dictionaries group them consistently.
 */
using System;
using System.Collections.Generic;

namespace GarlaDor.Equipment
{
    class EquipmentEqualityComparer : IEqualityComparer<Equipment>
    {
        public bool Equals(Equipment e1, Equipment e2)
        {
            if (e2 == null && e1 == null)
                return true;

            // Compare real mac addresses
            if (e1.RealMAC.Equals(e2.RealMAC))
                return true;

            return false;
        }

        public int GetHashCode(Equipment ex)
        {
            return ex.RealMAC.GetHashCode().GetHashCode();
        }
    }

}
