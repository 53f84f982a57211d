/*
 * Shop row for one inventory item. SetValues stores the config and fills name, price, stock, level
 * lock, icon and equipped mark, and each setter skips its control if that field is unassigned. The
 * background depends on two flags, the inherited selection flag and _isEquiped. It is recomputed
 * whenever either flag changes: by SetEquiped, and by the Select and UnSelect overrides.
 */
using UnityEngine;
using ZenriRo;
using ZenriRo.MPShooter;

namespace ZenriRo
{
    public class EquipListElement : BaseListElement
    {
        public dfPanel rootPanel;

        public dfLabel priceLabel;
        public dfLabel amountLabel;
        public dfLabel nameLabel;
        public dfLabel levelLabel;
        public dfLabel equipedLabel;

        public dfTextureSprite iconSprite;

        public InventoryItemCfg itemCfg;
        /// <summary>
        /// Kept so UpdateBackColor can redo the background after a selection change without another
        /// SetEquiped call.
        /// </summary>
        private bool _isEquiped;

        #region Colors
        public Color selectedColor = Color.yellow;
        public Color unselectedColor = Color.grey;
        public Color equipedColor = Color.cyan;
        public Color equipedCaptionColor = Color.yellow;
        public Color notEnoughColor = Color.red;
        #endregion

        public void SetValues(InventoryItemCfg itemCfg, int amount, int userLevel, bool isEquipped)
        {
            this.itemCfg = itemCfg;

            SetName(dfLanguageManager.Localize(itemCfg.name));
            SetPrice(itemCfg.scCost);
			SetAmount(amount, itemCfg.maxStock);
			SetLevel(itemCfg.lockLevel, userLevel);
            
			SetIcon(GetItemTexture(itemCfg.iconName));
            SetEquiped(isEquipped);
        }

        public void SetEquiped(bool isEquiped)
        {
            _isEquiped = isEquiped;

            if (equipedLabel != null)
            {
                equipedLabel.IsVisible = isEquiped;
            }

            if (nameLabel != null)
            {
                // Equipped items get the caption color and all others are reset to white, so a
                // reused row loses an earlier highlight.
                nameLabel.Color = _isEquiped ? equipedCaptionColor : Color.white;
            }
            
            UpdateBackColor();
        }

        private void UpdateBackColor()
        {
            // если выбран - желтый
            // если одет - голубой
            // если обычный - серый

            if (_isSelected)
            {
                rootPanel.BackgroundColor = selectedColor;
            }
            else
            {
                rootPanel.BackgroundColor = unselectedColor;
            }

            // Selection wins. The equipped color replaces grey only when the row is not selected,
            // so a selected equipped row keeps selectedColor.
            if (_isEquiped && !_isSelected)
            {
                rootPanel.BackgroundColor = equipedColor;
            }
        }

        private Texture2D GetItemTexture(string name)
        {
            // A null or empty name gives a null texture without touching Resources, and a missing
            // file under Resources/ItemsIcons also loads as null. SetIcon then assigns that null
            // to the sprite.
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            string rootPath = "ItemsIcons";
            string path = string.Format("{0}/{1}", rootPath, name);

            return Resources.Load<Texture2D>(path);
        }

        public void SetLevel(int level, int userLevel)
        {
            if (levelLabel == null)
            {
                return;
            }
            
            var levelText = dfLanguageManager.Localize("REQUIRE LEVEL");

            // The label is hidden once the player has reached the lock level. For example, lock 10
            // and player level 7 shows the localized REQUIRE LEVEL text followed by 10.
            if (level <= userLevel)
            {
                levelLabel.IsVisible = false;
            }
            else
            {
                levelLabel.IsVisible = true;
                levelLabel.Text = levelText + " " + level;
            }
        }

        public void SetAmount(int amount, int maxAmount)
        {
            if (amountLabel == null)
            {
                return;
            }

            amountLabel.IsVisible = true;

            amountLabel.Text = "";
            amountLabel.Color = Color.white;
            // Single-stock items show the localized BOUGHT when owned and nothing otherwise.
            // Stackable items show a count such as 2/5.
            if (maxAmount <= 1)
            {
                if (amount > 0)
                {
                    amountLabel.Text = dfLanguageManager.Localize("BOUGHT");
                }
                else
                {
                    amountLabel.Text = "";
                }
            }
            else
            {
                amountLabel.Text = string.Format("{0}/{1}", amount, maxAmount);
            }

            // Zero or negative stock turns the text red in both branches, for example 0/5 in
            // notEnoughColor.
            if (amount <= 0)
            {
                amountLabel.Color = notEnoughColor;
            }
            else
            {
                amountLabel.Color = Color.white;
            }
        }

        public void SetPrice(int price)
        {
            if (priceLabel == null)
            {
                return;
            }

            // Prices go through UIUtils.GetStringForBigValues rather than plain digits.
            priceLabel.Text = UIUtils.GetStringForBigValues(price);
        }

        public void SetName(string name)
        {
            if (nameLabel == null)
            {
                return;
            }

            nameLabel.Text = name;
        }

        public void SetIcon(Texture2D icon)
        {
            if (iconSprite == null)
            {
                return;
            }

            iconSprite.Texture = icon;
        }

        /// <summary>
        /// The background is redrawn after base.Select, so it reads whatever selection state the
        /// base leaves.
        /// </summary>
        public override void Select()
        {
            base.Select();
            UpdateBackColor();
        }

        public override void UnSelect()
        {
            base.UnSelect();
            UpdateBackColor();
        }
    }
}
