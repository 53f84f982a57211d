/*
 * Config data for a consumable ability, adding to the inventory item fields whether it drops an
 * item or acts as a special ability, plus its prefab, cooldown, affect with a multiplier, effect
 * names, radius and ally targeting.
 */
using UnityEngine;
namespace ZenriRo.MPShooter
{
    public class ConsumeableAbilityCfg : InventoryItemCfg
    {
        public enum AbilityType
        {
            DropItem,
            SpecialAbility
        }

        public AbilityType abilityType;
        public string prefabName;
        public float cooldownTime;
        public ComplexWeaponAffectCfg abilityAffect;
        public float affectMult;
        public string abilityUseFX;
        public string abilityHitFX;
        public float abilityRadius;                     //радиус примениения способности
        public bool friendlyAbility;                    //true - если способность применяется к своим
    }
}
