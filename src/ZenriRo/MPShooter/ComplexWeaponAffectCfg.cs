/*
 * Plain data for one timed effect: who it may target, its category, display options, duration and
 * the primitive effects it combines.
 */
namespace ZenriRo.MPShooter
{
	public class ComplexWeaponAffectCfg
	{
		public enum Targets
		{
			Owner,
			Other,
			All
		}
	
		public enum Category
		{
			None,
			Buff,
			Curse,
			Weapon,
			Potion
		}
		
		public string id;

		public Targets targets = Targets.Other;
		
		public Category category;
		public bool visible;
		
		public string iconName = string.Empty;
		public bool replacePrev;
		public float duration;
		
		public PrimitiveWeaponAffectCfg[] primitiveAffects;
	}
}
