/*
 * Config data for a wearable item: its slot, its prefab and the affect it applies.
 */
using UnityEngine;

namespace ZenriRo.MPShooter
{
    public class CustomEquipmentCfg : InventoryItemCfg
    {
        public enum Slots
        {
            Hat,
        }
        public Slots slot;
        public string prefabName;
        public ComplexWeaponAffectCfg affect;
    }
}
