using UnityEngine;
namespace ZenriRo.MPShooter
{
	/// <summary>
	/// Base config for an inventory item. Items are identified by id.
	/// </summary>
	public class InventoryItemCfg: IValidateCfg
	{
		public string id;				 // Идентификатор предмета
		public int scCost;				 // Цена предмета в soft валюте
		public int hcCost;				 // Цена предмета в hard валюте
		public int lockLevel;			 // Лок уровень предмета
		public string iconName;			 // Иконка предмета

        public string name;
        public string desc;
        public int maxStock;            //максимальное кол-во предметов, которые может иметь в наличии игрок

		public virtual bool isValid   {
			get {
                // An item with no id is invalid, whatever its other fields hold.
                return !string.IsNullOrEmpty(id);
			}
		}
		
		/// <summary>
		/// Items are equal only if they have the same concrete type and the same id. Other fields
		/// are ignored.
		/// </summary>
		public virtual bool IsEqueal(InventoryItemCfg other)
		{
			if(other == null || other.GetType() != GetType()) return false;
			if(id != other.id) return false;
			return true;
		}
	}
}
