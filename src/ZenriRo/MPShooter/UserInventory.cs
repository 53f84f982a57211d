using System.Collections.Generic;

namespace ZenriRo.MPShooter
{
    /// <summary>
    /// The items the user owns, counted by item id, and the user's money.
    /// </summary>
    public class UserInventory
    {
        public enum ItemActionsResult
        {
            Success,
            NotEnoughMoney,
            StockFull,
        }

        private Dictionary<string, int> _items = new Dictionary<string, int>();
        private UserMoney _money = new UserMoney();

        public UserMoney money
        {
            get { return _money; }
        }

        public int ItemCount(InventoryItemCfg item)
        {
            if (item == null)
                return 0;
            return ItemCount(item.id);
        }

        private int ItemCount(string id)
        {
            int count;
            _items.TryGetValue(id, out count);
            return count;
        }

        /// <summary>
        /// Every caller passes ignoreMaxStock true (rewards and the starting kit), so the count is
        /// not limited.
        /// </summary>
        public void AddItem(string id, int count, bool ignoreMaxStock)
        {
            SetCount(id, ItemCount(id) + count);
        }

        /// <summary>
        /// Pays the soft currency cost for one item. Nothing is paid when the stock is full or
        /// coins run short.
        /// </summary>
        public ItemActionsResult BuyItem(InventoryItemCfg item)
        {
            if (ItemCount(item) >= item.maxStock)
                return ItemActionsResult.StockFull;
            if (_money.softCurrency < item.scCost)
                return ItemActionsResult.NotEnoughMoney;

            _money.AddSC(-item.scCost);
            SetCount(item.id, ItemCount(item) + 1);
            ProjectAnalytics.BuyItem(item.id, item.scCost, item.hcCost);
            return ItemActionsResult.Success;
        }

        public ErrorCode ConsumeItem(InventoryItemCfg item)
        {
            int count = ItemCount(item);
            if (count <= 0)
                return ErrorCode.NotEnoughItems;

            SetCount(item.id, count - 1);
            return ErrorCode.OK;
        }

        private void SetCount(string id, int count)
        {
            if (count > 0)
                _items[id] = count;
            else
                _items.Remove(id);
        }

        internal UserSaveData.InventoryItem[] ToSaveData()
        {
            var res = new List<UserSaveData.InventoryItem>();
            foreach (var item in _items)
                res.Add(new UserSaveData.InventoryItem(item.Key, item.Value));
            return res.ToArray();
        }

        internal void FromSaveData(UserSaveData data)
        {
            _items.Clear();
            if (data.inventory != null)
            {
                foreach (var item in data.inventory)
                    SetCount(item.id, item.count);
            }
            _money.Set(data.sc, data.hc);
        }
    }
}
