using System;
using UnityEngine;
using ZenriRo.MPShooter.Server;

namespace ZenriRo.MPShooter
{
    /// <summary>
    /// The local player's profile. It is made before configs load, so items and levels are looked
    /// up in the configs only when asked for.
    /// </summary>
    public class LocalUserData
    {
        public event Action onUserDataChaged;
        public event Action onEnergyChanged;

        public string name = string.Empty;
        public int level = 1;
        public int xp;
        public int energy;
        public int maxEnergy = 5; // until the server tells

        private UserInventory _inventory = new UserInventory();
        private string _selectedWeaponId = string.Empty;
        private string _selectedAbilityId = string.Empty;
        private string _selectedHatId = string.Empty;
        private long _dataVersion;
        private long _saveTimestamp;
        private int _energyConsumeTimestamp;
        private float _nextEnergyUpdateTime;

        public UserInventory inventory
        {
            get { return _inventory; }
        }

        #region Equipment

        /// <summary>
        /// The save holds no character, so this is the one configured character.
        /// </summary>
        public PlayerCharCfg selectedChar
        {
            get
            {
                var chars = Env.configs.GetAllConfigs<PlayerCharCfg>();
                return chars != null && chars.Length > 0 ? chars[0] : null;
            }
        }

        public WeaponCfg selectedWeapon
        {
            get { return Env.configs.GetConfig<WeaponCfg>(_selectedWeaponId); }
        }

        public ConsumeableAbilityCfg selectedConsumeable
        {
            get { return Env.configs.GetConfig<ConsumeableAbilityCfg>(_selectedAbilityId); }
        }

        public CustomEquipmentCfg selectedHat
        {
            get { return Env.configs.GetConfig<CustomEquipmentCfg>(_selectedHatId); }
        }

        public InventoryItemCfg EquipItem(string id)
        {
            return EquipItem(Env.configs.GetConfig<InventoryItemCfg>(id));
        }

        /// <summary>
        /// Returns the item that was replaced in the item's slot, or null. An item the user has
        /// none of, or that is already equipped, changes nothing.
        /// </summary>
        public InventoryItemCfg EquipItem(InventoryItemCfg item)
        {
            if (item == null || _inventory.ItemCount(item) <= 0 || IsItemSelected(item))
                return null;

            InventoryItemCfg replaced = null;
            if (item is WeaponCfg)
            {
                replaced = selectedWeapon;
                _selectedWeaponId = item.id;
            }
            else if (item is ConsumeableAbilityCfg)
            {
                replaced = selectedConsumeable;
                _selectedAbilityId = item.id;
            }
            else if (item is CustomEquipmentCfg)
            {
                replaced = selectedHat;
                _selectedHatId = item.id;
            }
            else
            {
                return null;
            }

            NotifyUserDataChanged();
            return replaced;
        }

        public bool IsItemSelected(InventoryItemCfg item)
        {
            if (item == null)
                return false;
            if (item is WeaponCfg)
                return item.id == _selectedWeaponId;
            if (item is ConsumeableAbilityCfg)
                return item.id == _selectedAbilityId;
            if (item is CustomEquipmentCfg)
                return item.id == _selectedHatId;
            return false;
        }

        #endregion

        #region XP

        /// <summary>
        /// The absolute xp of the next level, or 0 at the last level.
        /// </summary>
        public int xpForNextLevel
        {
            get
            {
                int levelStartXP;
                int levelEndXP;
                GetLevelByXP(xp, out levelStartXP, out levelEndXP);
                return levelEndXP > levelStartXP ? levelEndXP : 0;
            }
        }

        public void AddXP(int amount)
        {
            int levelStartXP;
            int levelEndXP;
            xp += amount;
            level = GetLevelByXP(xp, out levelStartXP, out levelEndXP);
            NotifyUserDataChanged();
        }

        /// <summary>
        /// The level reached with the given xp, from UserLevelCfg, and the xp where that level
        /// starts and ends. At the last level both bounds are its start.
        /// </summary>
        public int GetLevelByXP(int xp, out int levelStartXP, out int levelEndXP)
        {
            int res = 1;
            levelStartXP = 0;
            levelEndXP = 0;

            var levels = Env.configs.GetAllConfigs<UserLevelCfg>();
            if (levels == null)
                return res;
            Array.Sort(levels, (a, b) => a.xp.CompareTo(b.xp));

            foreach (var levelCfg in levels)
            {
                if (levelCfg.xp > xp)
                {
                    levelEndXP = levelCfg.xp;
                    break;
                }
                res = levelCfg.level;
                levelStartXP = levelCfg.xp;
                levelEndXP = levelCfg.xp;
            }
            return res;
        }

        public void AddReward(int xp, int sc, int hc)
        {
            AddXP(xp);
            _inventory.money.AddSC(sc);
            _inventory.money.AddHC(hc);
        }

        #endregion

        #region Energy

        /// <summary>
        /// Seconds to the next energy refill, as the server last told.
        /// </summary>
        public float updateEnergyRemainSec
        {
            get { return Mathf.Max(0f, _nextEnergyUpdateTime - Time.time); }
        }

        public void SetEnergy(int value)
        {
            energy = value;
            NotifyEnergyChanged();
        }

        public void AddEnergy(int amount)
        {
            SetEnergy(energy + amount);
        }

        public bool IsEnoughEnergy(int amount)
        {
            return energy >= amount;
        }

        public void UpdateEnergy()
        {
            GameServer.UpdateEnergy(0, response => ApplyServerEnergy(response.energy), null);
        }

        /// <summary>
        /// Spends energy on the server. done is called with the result either way.
        /// </summary>
        public void ConsumeEnergy(int amount, Action<bool> done = null)
        {
            GameServer.UpdateEnergy(amount, response =>
            {
                _energyConsumeTimestamp = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                ProjectAnalytics.EnergyConsume(amount);
                ApplyServerEnergy(response.energy);
                if (done != null)
                    done(true);
            }, error =>
            {
                if (done != null)
                    done(false);
            });
        }

        private void ApplyServerEnergy(EnergyInfo info)
        {
            maxEnergy = info.maxEnergy;
            _nextEnergyUpdateTime = Time.time + info.secondsToNext;
            SetEnergy(info.energyAmount);
        }

        #endregion

        #region Purchases

        public void ApplyIAP(IAPEntry iap, string currency, int amount)
        {
            ApplyCurrency(currency == "energy" ? IAPEntry.CurrencyType.Energy : IAPEntry.CurrencyType.Coins, amount);
        }

        public void ApplyAdReward(IAPEntry.CurrencyType currency, int amount)
        {
            ApplyCurrency(currency, amount);
        }

        private void ApplyCurrency(IAPEntry.CurrencyType currency, int amount)
        {
            if (currency == IAPEntry.CurrencyType.Energy)
                AddEnergy(amount);
            else
                _inventory.money.AddSC(amount);
            LocalSave();
        }

        #endregion

        #region Save

        /// <summary>
        /// Returns false when there is no save or its signature does not match.
        /// </summary>
        public bool LocalLoad()
        {
            var data = SaveManager.LoadUserData(null);
            if (data == null)
                return false;
            ApplySaveData(data);
            return true;
        }

        public void LocalSave()
        {
            Save();
        }

        public void ServerSave()
        {
            GameServer.SubmitSave(Save(), null, null);
        }

        /// <summary>
        /// Takes the server's copy when it is newer than the local one and saves it locally.
        /// onComplete is always called; false on any error.
        /// </summary>
        public void ServerLoad(Action<bool> onComplete)
        {
            GameServer.GetSave(response =>
            {
                UserSaveData data = null;
                try
                {
                    if (response.savedData != null)
                        data = SaveManager.ParseDataString(response.savedData.save_string);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                if (data == null)
                {
                    onComplete(false);
                    return;
                }
                if (data.saveTimestamp > _saveTimestamp)
                {
                    ApplySaveData(data);
                    SaveManager.SaveDataString(response.savedData.save_string);
                }
                onComplete(true);
            }, error => onComplete(false));
        }

        private string Save()
        {
            var data = new UserSaveData();
            data.dataVersion = _dataVersion;
            data.saveTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            data.name = name;
            data.level = level;
            data.xp = xp;
            data.sc = _inventory.money.softCurrency;
            data.hc = _inventory.money.hardCurrency;
            data.energy = energy;
            data.energyConsumeTimestamp = _energyConsumeTimestamp;
            data.inventory = _inventory.ToSaveData();
            data.selectedWeaponId = _selectedWeaponId;
            data.selectedAbilityId = _selectedAbilityId;
            data.selectedHatId = _selectedHatId;

            var res = SaveManager.SaveUserData(data);
            _dataVersion = data.dataVersion;
            _saveTimestamp = data.saveTimestamp;
            return res;
        }

        private void ApplySaveData(UserSaveData data)
        {
            _dataVersion = data.dataVersion;
            _saveTimestamp = data.saveTimestamp;
            name = data.name;
            level = data.level;
            xp = data.xp;
            energy = data.energy;
            _energyConsumeTimestamp = data.energyConsumeTimestamp;
            _selectedWeaponId = data.selectedWeaponId ?? string.Empty;
            _selectedAbilityId = data.selectedAbilityId ?? string.Empty;
            _selectedHatId = data.selectedHatId ?? string.Empty;
            _inventory.FromSaveData(data);

            NotifyUserDataChanged();
            NotifyEnergyChanged();
        }

        #endregion

        private void NotifyUserDataChanged()
        {
            if (onUserDataChaged != null)
                onUserDataChaged();
        }

        private void NotifyEnergyChanged()
        {
            if (onEnergyChanged != null)
                onEnergyChanged();
        }
    }
}
