/*
 * Runs an equipment shop screen. After the prefab loads and its controls are bound, it shows the
 * player's currency and level and fills a scrollable list with item configs for the current tab.
 * It also spawns a 3D character preview wearing the current selection. Picking a list element
 * updates the info panel and the buy and equip buttons. Buying or equipping changes the local
 * user's inventory and saves locally, then refreshes the affected list elements, the info panel
 * and the model. Show must run before any handler because the fields are bound there, and Close
 * undoes the preview and the event subscriptions that Started added.
 */
using System;
using ZenriRo.MPShooter;
using UnityEngine;
using SmartBinder;
using SmartBinder.Unity;
using SmartBinder.Unity.DFGUI;
namespace ZenriRo
{
    public class EquipUIViewController : UIViewController
    {
        [BindGetComponent(typeof(dfButton), "EquipButton")]
        private dfButton _equipButton;

        [BindGetComponent(typeof(dfButton), "BuyButton")]
        private dfButton _buyButton;

        [BindGetComponent(typeof(dfLabel), "ItemAmountLabel")]
        private dfLabel _infoAmountLabel;

        [BindGetComponent(typeof(dfLabel), "ItemPriceLabel")]
        private dfLabel _infoPriceLabel;

        [BindGetComponent(typeof(dfRichTextLabel), "ItemInfoRichTextLabel")]
        private dfRichTextLabel _infoInfoLabel;
        [BindGetComponent(typeof(BasicListController), "ShopScrollPanel")]
        private BasicListController _shopListController;

        [BindGetComponent(typeof(dfLabel), "SCLabel")]
        private dfLabel _playerSCLabel;
        [BindGetComponent(typeof(dfLabel), "LevelValLabel")]
        private dfLabel _playerLevelLabel;

        [BindGetComponent(typeof(dfTabstrip), "ShopTabstrip")]
        private dfTabstrip _shopTabStrip;
        
        /// <summary>
        /// The enum values match the tab strip indices, since OnTabStripIndexChanged casts the
        /// index straight to this type and Started casts it back.
        /// </summary>
        public enum ShopTabs
        {
            Abilities = 0,
            Weapons = 1,
            Hats = 2
        }

        /// <summary>
        /// This is not reset on Close, so reopening the screen returns to the last tab; on first
        /// use it defaults to Abilities.
        /// </summary>
        private ShopTabs _selectedTab;
        /// <summary>
        /// This is set only in OnElementSelected. While it is null, the buy and equip handlers and
        /// UpdateSelectedItemInfo do nothing.
        /// </summary>
        private EquipListElement _selectedInventoryElement;
        private Transform _modelSpawnTransform;
        private GameObject _charModelGO;

        public override string GetViewObjectName() { return "NewScene_UIRoot"; }

        public override void Show(Action onUIShowed)
        {
            LoadUIPrefab("GameUI/EquipCharacterUI");
            // If the prefab did not load, nothing is bound, Started is skipped and the callback is
            // never invoked.
            if (_uiInstance != null) {
                MakeUIVisible(true);
                // Binding must come before Started, which reads the bound labels, tab strip and
                // list controller.
                BindTo(_uiInstance);
                Started();
                if (onUIShowed != null) onUIShowed();
            }
        }

        private void Started()
        {
            PopUps.CloseLastWaitingPopup();

            _shopTabStrip.SelectedIndex = (int)_selectedTab;

            SubscribeEvents();

            UpdatePlayerInfo();

            FillShopList();
            
            // The preview spawn point is looked up by name in the scene. If it is missing, the
            // transform stays null and Update3DModel spawns nothing.
            GameObject spawnTransObj = GameObject.Find("playerModelPos");
            _modelSpawnTransform = spawnTransObj != null ? spawnTransObj.transform : null;
            Update3DModel();
        }

        private void SubscribeEvents()
        {
            // Both events refresh the same labels. They must be removed again in
            // UnSubscribeEvents, or the handlers stay attached to the user after the screen
            // closes.
            Env.localUser.onUserDataChaged += UpdatePlayerInfo;
            Env.localUser.inventory.money.onUserMoneyChanged += UpdatePlayerInfo;
        }

        public override void Close()
        {
            // The preview is destroyed and the subscriptions are dropped before base.Close runs.
            Remove3DModel();

            UnSubscribeEvents();
            
            base.Close();
        }

        private void UnSubscribeEvents()
        {
            Env.localUser.onUserDataChaged -= UpdatePlayerInfo;
            Env.localUser.inventory.money.onUserMoneyChanged -= UpdatePlayerInfo;
        }

        [BindToControlMouseDown("EquipButton")]
        private void EquipButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            ProjectAnalytics.UsedButton("Equip", "EquipButton");

            if (_selectedInventoryElement != null) {
                var selectedItem = _selectedInventoryElement.itemCfg;
                // EquipItem returns some other item whose list element also needs refreshing. A
                // null result is ignored by UpdateEquipListElement.
                var itemActionedByEquip = Env.localUser.EquipItem(selectedItem);
                Env.localUser.LocalSave();
                
                UpdateEquipListElement(itemActionedByEquip);

                // The selected element is refreshed separately so that its own equipped state and
                // count are redrawn.
                FillEquipListElement(_selectedInventoryElement, selectedItem);

                UpdateSelectedItemInfo();
                Update3DModel();
            }
        }

        [BindToControlMouseDown("BuyButton")]
        private void BuyButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            ProjectAnalytics.UsedButton("Equip", "BuyButton");

            if (_selectedInventoryElement != null) {
                var item = _selectedInventoryElement.itemCfg;
                // Only NotEnoughMoney and Success get special handling. Any other result just
                // falls through to the refresh below.
                var buyResult = Env.localUser.inventory.BuyItem(item);
                switch (buyResult) {
                    case UserInventory.ItemActionsResult.NotEnoughMoney:
                        PopUps.ShowYesNoPopup(
                            dfLanguageManager.Localize("Buy_coins_promt"),
                            delegate() {
                                Env.gui.CloseAllUIWindows();
                                Env.gui.bankUI.Show();
                            },
                            null);
                        break;
                    case UserInventory.ItemActionsResult.Success:
                        Env.localUser.LocalSave();
                        break;
                }
                // This runs whatever the buy result was, so the element and the panel always show
                // the current count.
                FillEquipListElement(_selectedInventoryElement, item);
                UpdateSelectedItemInfo();
            }
        }

        private void ShowInfoForSelectedItem(string name, int price, int level, int amount, int maxAmount,
            string infoKey, bool isEquipped)
        {
            // A single-stock item shows a localized bought label once owned, or blank otherwise. A
            // stackable item shows a count such as 3/5 for amount 3 and maxStock 5.
            if(maxAmount <= 1) {
                _infoAmountLabel.Text = amount > 0 ? dfLanguageManager.Localize("BOUGHT") : string.Empty;
            }else {
                _infoAmountLabel.Text = string.Format("{0}/{1}", amount, maxAmount);
            }
            
            // Equip is enabled only for an item that is owned, not already equipped and not above
            // the user's level. For example, a level 4 item with a user at level 3 stays disabled
            // even if owned.
            _equipButton.IsEnabled = !isEquipped && amount > 0 && level <= Env.localUser.level;
            // Buy is hidden once the amount reaches maxStock or while the item is level-locked.
            // For example, with maxStock 1 and amount 1 it is hidden.
            _buyButton.IsVisible = !(amount >= maxAmount || level > Env.localUser.level);
            _infoInfoLabel.Text = dfLanguageManager.Localize(name)+"\n"+dfLanguageManager.Localize(infoKey);
            _infoPriceLabel.Text = UIUtils.GetFormatedStringForBigValues(price);
        }
        
        [BindToComponentEvent("onElementSelected", typeof(BasicListController), "ShopScrollPanel")]
        private void OnElementSelected(int index, BaseListElement element)
        {
            // An element of any other type casts to null. This leaves the info panel showing
            // whatever it showed before.
            _selectedInventoryElement = element as EquipListElement;
            UpdateSelectedItemInfo();
        }

        private void FillShopList()
        {
            // Each tab loads every config of one type, then preselects the element whose id
            // matches the user's current choice of that type, if there is one.
            switch(_selectedTab){
                case ShopTabs.Abilities:
                    FillShopList(Env.configs.GetAllConfigs<ConsumeableAbilityCfg>());

                    if(Env.localUser.selectedConsumeable != null){
                    _shopListController.SelectFoundElement(
                            delegate(EquipListElement e) {return (e.itemCfg.id == Env.localUser.selectedConsumeable.id);});
                    }
                    break;
                case ShopTabs.Hats:
                    FillShopList(Env.configs.GetAllConfigs<CustomEquipmentCfg>());
                    if(Env.localUser.selectedHat != null){
                    _shopListController.SelectFoundElement(
                            delegate(EquipListElement e) {return (e.itemCfg.id == Env.localUser.selectedHat.id);});
                    }
                    break;
                case ShopTabs.Weapons:
                    FillShopList(Env.configs.GetAllConfigs<WeaponCfg>());
                    if(Env.localUser.selectedWeapon != null){
                    _shopListController.SelectFoundElement(
                            delegate(EquipListElement e) {return (e.itemCfg.id == Env.localUser.selectedWeapon.id);});
                    }
                    break;
            }
        }

        /// <summary>
        /// Existing elements are cleared first, so switching tabs replaces the list rather than
        /// appending to it.
        /// </summary>
        private void FillShopList<T>(T[] items) where T: InventoryItemCfg
        {
            _shopListController.ClearList();
            foreach(var item in items){
                // Each element is made from a resource prefab. If the element is not an
                // EquipListElement, the cast yields null and FillEquipListElement skips it.
                EquipListElement element = _shopListController.AddElementToListFromResources("ListElements/EquipListElement") as EquipListElement;
                FillEquipListElement(element, item);
            }
            // The list returns to its first page after every refill.
            _shopListController.SwitchToStartPage();
        }

        private void FillEquipListElement(EquipListElement element, InventoryItemCfg item)
        {
            if(element != null && item != null){
                int itemCount = Env.localUser.inventory.ItemCount(item);
                element.SetValues(item, itemCount, Env.localUser.level, Env.localUser.IsItemSelected(item));
            }
        }
        
        /// <summary>
        /// This is a linear scan that refreshes only the first element matching the item through
        /// IsEqueal.
        /// </summary>
        private void UpdateEquipListElement(InventoryItemCfg item)
        {
            if(item == null) return;
            foreach (var element in _shopListController.elements) {
                var castedElement = element as EquipListElement;
                if (item.IsEqueal(castedElement.itemCfg)) {
                    FillEquipListElement(castedElement, item);
                    break;
                }
            }
        }
        
        private void SelectElementInList(int index)
        {
            _shopListController.SelectElement(index);
        }

        private void UpdateSelectedItemInfo()
        {
            if(_selectedInventoryElement != null) {
                var itemCfg = _selectedInventoryElement.itemCfg;
                ShowInfoForSelectedItem(itemCfg.name, itemCfg.scCost, itemCfg.lockLevel, 
                                        Env.localUser.inventory.ItemCount(itemCfg), itemCfg.maxStock,
                                        itemCfg.desc, Env.localUser.IsItemSelected(itemCfg));
            }
        }

        private void UpdatePlayerInfo()
        {
            _playerSCLabel.Text = UIUtils.GetFormatedStringForBigValues(Env.localUser.inventory.money.softCurrency);
            _playerLevelLabel.Text = Env.localUser.level.ToString();
        }

        [BindToComponentEvent("SelectedIndexChanged", typeof(dfTabstrip), "ShopTabstrip")]
        private void OnTabStripIndexChanged(dfControl control, int index)
        {
            // The index is cast without a range check, so any tab beyond the three enum values
            // fills nothing in FillShopList.
            _selectedTab = (ShopTabs)index;
            FillShopList();
        }

        [BindToControlMouseDown("BackButton")]
        private void BackButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            ProjectAnalytics.UsedButton("Equip", "BackButton");

            // The screen closes and the main menu opens before the user data is sent to the
            // server.
            Env.gui.CloseAllUIWindows();
            Env.gui.mainUI.Show();
            Env.localUser.ServerSave();
        }
        
        private void Remove3DModel()
        {
            if (_charModelGO != null) {
                GameObject.Destroy(_charModelGO);
                _charModelGO = null;
            }
        }

        /// <summary>
        /// Each call destroys the previous preview first, so only one model exists at a time.
        /// </summary>
        private void Update3DModel()
        {
            Remove3DModel();
            
            if (_modelSpawnTransform != null) {
                // The model is always spawned as the blue team with the fixed generic_male body,
                // wearing the user's current character, weapon, consumable and hat.
                _charModelGO = PlayerSpawner.SpawnPlayerLocal(
                    PlayerSpawner.SpawnContext.Shop,
                    _modelSpawnTransform,
                    GameTeamInfo.Teams.Blue,
                    "generic_male",
                    Env.localUser.selectedChar,
                    Env.localUser.selectedWeapon,
                    Env.localUser.selectedConsumeable,
                    Env.localUser.selectedHat
                );

                // Movement is disabled so the spawned player does not run its movement controller
                // inside the shop preview.
                _charModelGO.GetComponentInChildren<PlayerMovementController>().enabled = false;
            }
        }
    }
}
