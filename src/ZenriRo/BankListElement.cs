/*
 * SetValues copies one purchase's amount, bonus and price texts, hit flag and icon name into the
 * row's DFGUI controls. It does not touch itemId.
 */
using UnityEngine;

namespace ZenriRo
{
    /// <summary>
    /// Bank row: one in-app purchase. Every control is optional and is skipped when unassigned.
    /// </summary>
    public class BankListElement : BaseListElement
    {
        public dfLabel amountLabel;
        public dfLabel bonusLabel;
        public dfLabel priceLabel;
        public dfControl hitMark;
        public dfSprite iconSprite;

        public string itemId;

        public void SetValues(string amountText, string bonusText, string localizedPrice, bool isHit, string spriteName)
        {
            if (amountLabel != null)
            {
                amountLabel.Text = amountText;
            }
            if (bonusLabel != null)
            {
                bonusLabel.Text = bonusText;
                // The bonus label hides for null or empty text: "" hides it, and "+10%" shows it.
                bonusLabel.IsVisible = !string.IsNullOrEmpty(bonusText);
            }
            if (priceLabel != null)
            {
                priceLabel.Text = localizedPrice;
            }
            if (hitMark != null)
            {
                // The hit mark follows isHit on every call, so passing false hides a mark that an
                // earlier call showed.
                hitMark.IsVisible = isHit;
            }
            if (iconSprite != null)
            {
                iconSprite.SpriteName = spriteName;
            }
        }
    }
}
