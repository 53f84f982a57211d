// Stand-in for Unibill (the billing plug-in): a catalogue of the game's coin and energy packs with prices.
// A purchase answers unpaid (onPurchaseFailed) unless a test set Unibiller.testPays; then it completes with
// the receipt "receipt:<id>", the form the game server stand-in accepts.
using System;
using System.Linq;

namespace Unibill
{
    public enum UnibillState { SUCCESS, SUCCESS_WITH_ERRORS, CRITICAL_ERROR }

    public class PurchasableItem
    {
        public string Id, LocalId, localizedPriceString, isoCurrencySymbol;
        public decimal priceInLocalCurrency;

        public PurchasableItem(string id, decimal price)
        {
            Id = LocalId = id;
            priceInLocalCurrency = price;
            isoCurrencySymbol = "USD";
            localizedPriceString = "$" + price.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class PurchaseEvent
    {
        public PurchasableItem PurchasedItem;
        public string Receipt;
    }

    public static class Unibiller
    {
        public static event Action<UnibillState> onBillerReady;
        public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
        public static event Action<PurchasableItem> onPurchaseFailed;
        public static event Action<PurchasableItem> onPurchaseCancelled;
        public static string[] Errors = new string[0];
        /// <summary>Set by a test's own call only: purchases complete (paid) instead of failing.</summary>
        public static bool testPays;
        /// <summary>Set by a test's own call only: the store never answers Initialise.</summary>
        public static bool testSilent;

        static readonly PurchasableItem[] catalogue =
        {
            new PurchasableItem("coins_pack_1", 0.99m), new PurchasableItem("coins_pack_2", 4.99m),
            new PurchasableItem("energy_pack_1", 0.99m), new PurchasableItem("energy_pack_2", 2.99m),
        };

        public static void Initialise()
        {
            if (onBillerReady != null && !testSilent)
                onBillerReady(UnibillState.SUCCESS);
        }

        public static PurchasableItem GetPurchasableItemById(string id)
        {
            return catalogue.FirstOrDefault(item => item.Id == id);
        }

        public static void initiatePurchase(string id, string payload)
        {
            var item = GetPurchasableItemById(id);
            if (item == null)
            {
                Errors = Errors.Append("Unknown item " + id).ToArray();
                if (onPurchaseCancelled != null)
                    onPurchaseCancelled(new PurchasableItem(id, 0));
            }
            else if (!testPays)
            {
                if (onPurchaseFailed != null)
                    onPurchaseFailed(item);
            }
            else if (onPurchaseCompleteEvent != null)
                onPurchaseCompleteEvent(new PurchaseEvent { PurchasedItem = item, Receipt = "receipt:" + id });
        }
    }
}
