/*
 * Tracks the soft and hard currency balances. Every change, whether an add or a restore from a
 * save, raises onUserMoneyChanged.
 */
using System;

namespace ZenriRo.MPShooter
{
    /// <summary>
    /// The user's soft currency (coins) and hard currency.
    /// </summary>
    public class UserMoney
    {
        public event Action onUserMoneyChanged;

        public int softCurrency { get; private set; }
        public int hardCurrency { get; private set; }

        /// <summary>
        /// A negative amount spends coins.
        /// </summary>
        public void AddSC(int amount)
        {
            // No lower bound is kept, so callers check the balance first, as BuyItem does before
            // spending.
            softCurrency += amount;
            NotifyChanged();
        }

        public void AddHC(int amount)
        {
            hardCurrency += amount;
            NotifyChanged();
        }

        /// <summary>
        /// Used on load; it replaces both balances and notifies once rather than once per currency.
        /// </summary>
        internal void Set(int sc, int hc)
        {
            softCurrency = sc;
            hardCurrency = hc;
            NotifyChanged();
        }

        private void NotifyChanged()
        {
            if (onUserMoneyChanged != null)
                onUserMoneyChanged();
        }
    }
}
