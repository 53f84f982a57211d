/*
 * Sells in-game currency through Unibill and grants it only after the game server validates the
 * store receipt. Init hooks up the Unibill and ad-reward events, LoadIAPValues fetches the offer
 * list from the server and keeps the offers Unibill knows, and BuyItem starts a purchase for one
 * of them. A completed purchase is first written to PlayerPrefs in one of 32 slots, tracked by a
 * bit mask, and then sent for validation. Receipts that were not sent or failed stay on disk,
 * where SendPendingResponses or the periodic resend coroutine can pick them up. Results go out
 * through the static buy-success and buy-fail events.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using ZenriRo.MPShooter.Server;
using Unibill;
using ZenriRo.UnityExtentions;

namespace ZenriRo.MPShooter
{
    /// <summary>
    /// One purchasable offer as shown in the shop, built by LoadIAPValues from server values plus
    /// the store's localized price.
    /// </summary>
    public class IAPEntry
    {
        public enum CurrencyType
        {
            Coins,
            Energy
        }

        /// <summary>
        /// Holds both the server bundle id and the Unibill item id; GetItem, BuyItem and the saved
        /// pending records all look items up by it.
        /// </summary>
        public string iapID;
        public CurrencyType currencyType;
        public int ingameCurrencyValue;
        public int bonus;
        public string currencyNameKey;
        public string localizedPrice;
        public bool isHit;

        /// <summary>
        /// The amount granted including the bonus: ingameCurrencyValue 100 and bonus 20 give 120.
        /// </summary>
        public int totalCurrencyValue
        {
            get
            {
                return ingameCurrencyValue + bonus;
            }
        }

    }

    public class IAPController
    {
        /// <summary>
        /// The loaded offer list. Each successful server load empties and refills it, and GetItem
        /// searches it, so lookups return null before the first load.
        /// </summary>
        private static List<IAPEntry> _iapsList = new List<IAPEntry>();
        /// <summary>
        /// The callback given to Init. Whichever of OnUnibillReady or the timeout runs first calls
        /// it and then clears it, so it fires at most once per Init.
        /// </summary>
        private static System.Action<bool> _onInitComplete;
        /// <summary>
        /// Set only when Unibill reports SUCCESS.
        /// </summary>
        private static bool _isInited = false;
        private static bool _isIAPsLoaded = false;
        public static event Action<IAPEntry, string, int> onItemBuySuccess;
        public static event Action<IAPEntry, string> onItemBuyFail;
        public static event Action<IAPEntry.CurrencyType, int> onAdsCurrencyAddSuccess;
        /// <summary>
        /// PlayerPrefs key of an int bit mask of occupied pending-purchase slots, where bit i set
        /// means slot i holds a saved receipt. The format keys below take the slot number, so slot
        /// 3 keeps its receipt under "pendingIap.3.reciept".
        /// </summary>
        private static string _pendingIAPArrayIdsString = "pendingIAPArrayIds";
        private static string _pendingIapIdStr = "pendingIap.{0}.id";
        private static string _pendingIapReciept = "pendingIap.{0}.reciept";
        private static string _pendingIapCurrency = "pendingIap.{0}.currency";
        private static string _pendingIapCost = "pendingIap.{0}.cost";

        /// <summary>
        /// Must run before any purchase, because it subscribes the purchase handlers and starts
        /// Unibill. With a timeout above zero, the callback gets a result after that many seconds
        /// even if Unibill never answers. With zero, only OnUnibillReady reports it.
        /// </summary>
        public static void Init(Action<bool> onInitComplete, float timeout = 0f)
        {
            Debug.Log("Trying init Unibill...");
            _onInitComplete = onInitComplete;
            Unibiller.onBillerReady += OnUnibillReady;
            Unibiller.onPurchaseCompleteEvent += OnPurchaseComplete;
            Unibiller.onPurchaseFailed += OnPurchaseFailed;
            Unibiller.onPurchaseCancelled += OnPurchaseCancelled;
            Unibiller.Initialise();
            AdsController.onAdsReward += OnAdsReward;
            if (timeout > 0)
            {
                ExternalCoroutine.Start(TimeoutCoroutine(timeout));
            }
        }

        private static System.Collections.IEnumerator TimeoutCoroutine(float timeout)
        {
            yield return new WaitForSeconds(timeout);
            if (!_isInited)
                Debug.LogError("IAPController Init timeout reached");
            // Does nothing if OnUnibillReady has already delivered and cleared the callback.
            if (_onInitComplete != null)
            {
                _onInitComplete(_isInited);
                _onInitComplete = null;
            }
        }

        private static void OnUnibillReady(UnibillState state)
        {
            // Only SUCCESS marks the controller as initialised. SUCCESS_WITH_ERRORS and
            // CRITICAL_ERROR both log every Unibill error and report false.
            switch (state)
            {
                case UnibillState.SUCCESS_WITH_ERRORS:
                    PrintUnibillerErrors("Unibill init SUCCESS_WITH_ERRORS", false);
                    break;
                case UnibillState.SUCCESS:
                    Debug.Log("Unibill init success");
                    _isInited = true;
                    break;
                case UnibillState.CRITICAL_ERROR:
                    PrintUnibillerErrors("Unibill init error", false);
                    break;
            }
            if (_onInitComplete != null)
            {
                _onInitComplete(_isInited);
                _onInitComplete = null;
            }
        }

        /// <summary>
        /// The receipt is saved before it is sent, so a crash or a network error leaves it in
        /// PlayerPrefs for a later resend. Currency is granted only after server validation,
        /// through onItemBuySuccess.
        /// </summary>
        private static void OnPurchaseComplete(PurchaseEvent eventParams)
        {
            PurchasableItem response = eventParams.PurchasedItem;
            var saveIdx = SaveResponse(response, eventParams.Receipt);
            SendSavedResponse(saveIdx);
            ProjectAnalytics.LocalIAPBought(eventParams.PurchasedItem.Id);
        }

        private static void OnPurchaseCancelled(PurchasableItem item)
        {
            // GetItem returns null when the offer list lacks the item, so subscribers can receive
            // a null entry.
            if (onItemBuyFail != null)
                onItemBuyFail(GetItem(item.LocalId), "Cancelled");
        }

        private static void OnPurchaseFailed(PurchasableItem item)
        {
            if (onItemBuyFail != null)
                onItemBuyFail(GetItem(item.LocalId), "Failed");
        }



        /// <summary>
        /// Errors are printed newest first: with three errors the loop prints index 2, then 1, then
        /// 0. With onlyLast set, only the newest is printed.
        /// </summary>
        private static void PrintUnibillerErrors(string errorText, bool onlyLast)
        {
            string errors = string.Empty;
            if (Unibiller.Errors != null && Unibiller.Errors.Length > 0)
            {
                if (onlyLast)
                {
                    errors = Unibiller.Errors[Unibiller.Errors.Length - 1].ToString();
                }
                else
                {
                    for (int i = 0; i < Unibiller.Errors.Length; i++)
                    {
                        errors += Unibiller.Errors[Unibiller.Errors.Length - i - 1].ToString() + "\n";
                    }
                }
            }
            Debug.LogError(errorText + " Unibiller errors(reversed):" + errors);
        }

        /// <summary>
        /// Returns only Energy offers, loading the offer list from the server first if needed.
        /// onError is passed straight to the server call, and the filter runs only when onLoaded is
        /// set.
        /// </summary>
        public static void GetEnergyIAPs(Action<List<IAPEntry>> onLoaded, Action<string> onError)
        {
            Action onIapLoaded = () =>
            {
                if (onLoaded != null)
                {
                    var filteredList = _iapsList.FindAll(iap => iap.currencyType == IAPEntry.CurrencyType.Energy);
                    onLoaded(filteredList);
                }
            };

            if (_isIAPsLoaded)
                onIapLoaded();
            else
                LoadIAPValues(onIapLoaded, onError);
        }

        /// <summary>
        /// Works like GetEnergyIAPs, but for Coins offers.
        /// </summary>
        public static void GetCoinsIAPs(Action<List<IAPEntry>> onLoaded, Action<string> onError)
        {
            Action onIapLoaded = () =>
            {
                if (onLoaded != null)
                {
                    var filteredList = _iapsList.FindAll(iap => iap.currencyType == IAPEntry.CurrencyType.Coins);
                    onLoaded(filteredList);
                }
            };

            if (_isIAPsLoaded)
                onIapLoaded();
            else
                LoadIAPValues(onIapLoaded, onError);
        }


        /// <summary>
        /// Returns true once the store purchase has started, not when it succeeds; the outcome
        /// arrives later through OnPurchaseComplete, OnPurchaseFailed or OnPurchaseCancelled. Items
        /// missing from the loaded offer list return false, so LoadIAPValues must have finished
        /// first.
        /// </summary>
        public static bool BuyItem(string itemId)
        {
            if (_iapsList == null)
                return false;
            IAPEntry buyedItem = GetItem(itemId);
            if (buyedItem == null)
                return false;
            Unibiller.initiatePurchase(buyedItem.iapID, string.Empty);
            return true;
        }

        public static bool ShowVideoAd()
        {
            return AdsController.ShowVideoAd();
        }

        /// <summary>
        /// Analytics receives the reported network, item and amount, while subscribers receive
        /// Energy with an amount of 1.
        /// </summary>
        private static void OnAdsReward(string network, string itemId, int amount)
        {
            ProjectAnalytics.RewardedAdView(network, itemId, amount);
            if (onAdsCurrencyAddSuccess != null)
                onAdsCurrencyAddSuccess.Invoke(IAPEntry.CurrencyType.Energy, 1);
        }

        /// <summary>
        /// Fetches the offer list from the server once; after the first success, later calls only
        /// invoke onLoaded. A server error goes to onError and leaves the loaded flag unset, so the
        /// next call tries again.
        /// </summary>
        public static void LoadIAPValues(Action onLoaded, Action<string> onError)
        {
            Action<ServerResponseIAPValues> onLoadGood = (iapValues) =>
            {
                _iapsList.Clear();
                foreach (var iapEntry in iapValues.iapEntries)
                {
                    // Server entries whose bundle id Unibill does not know are logged and skipped,
                    // since the localized price is read from the store entry.
                    var unibillerEntry = Unibiller.GetPurchasableItemById(iapEntry.bundleId);
                    if (unibillerEntry == null)
                    {
                        Debug.LogError("Get unknown IAP from server id=" + iapEntry.bundleId);
                        continue;
                    }
                    IAPEntry newIAP = new IAPEntry { iapID = iapEntry.bundleId, ingameCurrencyValue = iapEntry.amount, bonus = iapEntry.bonus, isHit = iapEntry.isHit, localizedPrice = unibillerEntry.localizedPriceString };
                    // A currency string other than "coins" or "energy" leaves currencyType at its
                    // default, Coins, and leaves currencyNameKey null.
                    switch (iapEntry.currency)
                    {
                        case "coins":
                            newIAP.currencyType = IAPEntry.CurrencyType.Coins;
                            newIAP.currencyNameKey = "COINS";
                            break;
                        case "energy":
                            newIAP.currencyType = IAPEntry.CurrencyType.Energy;
                            newIAP.currencyNameKey = "ENERGY";
                            break;
                    }
                    _iapsList.Add(newIAP);
                }
                _isIAPsLoaded = true;
                if (onLoaded != null)
                    onLoaded();
            };

            if (_isIAPsLoaded)
            {
                if (onLoaded != null)
                    onLoaded();
            }
            else
                GameServer.GetIAPValues(onLoadGood, onError);
        }

        public static IAPEntry GetItem(string itemId)
        {
            return _iapsList.Find((iap) => iap.iapID == itemId);
        }

        public static bool hasPendingPurchases
        {
            get
            {
                // PlayerPrefs.GetInt returns 0 for a missing key, so a fresh install has no
                // pending purchases.
                var indexMask = PlayerPrefs.GetInt(_pendingIAPArrayIdsString);
                return !(indexMask == 0);
            }
        }

        /// <summary>
        /// Tries all 32 slots. SendSavedResponse itself skips slots that are empty and slots
        /// already waiting for a server reply.
        /// </summary>
        public static void SendPendingResponses()
        {
            if (!hasPendingPurchases)
                return;
            for (int i = 0; i < 32; i++)
            {
                SendSavedResponse(i);
            }
        }

        /// <summary>
        /// Picks the lowest free bit: with mask 11 (binary 1011), slot 2 is chosen and the mask
        /// becomes 15. An empty mask gives slot 0. All values are flushed with PlayerPrefs.Save, so
        /// the receipt survives the app closing before validation.
        /// </summary>
        private static int SaveResponse(PurchasableItem response, string reciept)
        {
            Debug.Log("SaveResponse");

            int indexMask = PlayerPrefs.GetInt(_pendingIAPArrayIdsString);
            int newIndex = 0;
            if (indexMask != 0)
            {
                for (int i = 0; i < 32; i++)
                {
                    if ((indexMask & (1 << i)) == 0)
                    {
                        newIndex = i;
                        break;
                    }
                }
            }

            indexMask |= 1 << (newIndex & 31);
            PlayerPrefs.SetInt(_pendingIAPArrayIdsString, indexMask);
            PlayerPrefs.SetString(string.Format(_pendingIapIdStr, newIndex), response.LocalId);
            PlayerPrefs.SetString(string.Format(_pendingIapReciept, newIndex), reciept);
            PlayerPrefs.SetString(string.Format(_pendingIapCurrency, newIndex), response.isoCurrencySymbol);
            PlayerPrefs.SetFloat(string.Format(_pendingIapCost, newIndex), (float)response.priceInLocalCurrency);
            PlayerPrefs.Save();

            Debug.Log("SaveResponse idx=" + newIndex);
            return newIndex;
        }

        /// <summary>
        /// Clears the slot's bit both on disk and in _processingIds and blanks its stored values. A
        /// slot that is not marked pending is ignored.
        /// </summary>
        private static void RemoveSavedResponse(int idx)
        {
            Debug.Log("RemoveSavedResponse idx=" + idx);

            if (idx < 0 || idx > 32)
                return;

            int indexMask = PlayerPrefs.GetInt(_pendingIAPArrayIdsString);
            int checkMask = 1 << idx;
            if ((indexMask & checkMask) == 0)
                return;

            indexMask &= ~checkMask;
            _processingIds &= ~checkMask;
            PlayerPrefs.SetInt(_pendingIAPArrayIdsString, indexMask);
            PlayerPrefs.SetString(string.Format(_pendingIapIdStr, idx), string.Empty);
            PlayerPrefs.SetString(string.Format(_pendingIapReciept, idx), string.Empty);
            PlayerPrefs.SetString(string.Format(_pendingIapCurrency, idx), string.Empty);
            PlayerPrefs.SetFloat(string.Format(_pendingIapCost, idx), 0);
            PlayerPrefs.Save();

            Debug.Log("RemoveSavedResponse finished idx=" + idx);
        }

        /// <summary>
        /// In-memory mask of slots with a validation request in flight, using the same bit layout
        /// as the disk mask. It stops a receipt from being sent twice while a reply is awaited, and
        /// it starts at zero on each launch.
        /// </summary>
        private static int _processingIds = 0;
        /// <summary>
        /// Reads slot idx back from PlayerPrefs and asks the server to validate it. It returns
        /// without sending when the slot is empty or already in flight, so calling it repeatedly
        /// for one slot sends it only once at a time.
        /// </summary>
        public static void SendSavedResponse(int idx)
        {
            if (idx < 0 || idx > 32)
                return;

            Debug.Log("SendSavedResponse idx=" + idx);

            int indexBit = 1 << idx;

            int indexMask = PlayerPrefs.GetInt(_pendingIAPArrayIdsString);
            if ((indexMask & indexBit) == 0 || (_processingIds & indexBit) != 0)
            {
                Debug.Log("SendSavedResponse break=" + idx + " saveIndexes=" + indexMask + " _processingIds=" + _processingIds);
                return;
            }
            _processingIds |= indexBit;

            string iapId = PlayerPrefs.GetString(string.Format(_pendingIapIdStr, idx), string.Empty);
            string reciept = PlayerPrefs.GetString(string.Format(_pendingIapReciept, idx), string.Empty);
            string currencyCode = PlayerPrefs.GetString(string.Format(_pendingIapCurrency, idx), string.Empty);
            float iapCost = PlayerPrefs.GetFloat(string.Format(_pendingIapCost, idx), 0);
            // Debug builds send the receipt for the sandbox environment, and other builds for
            // production.
            string iosEnv = Debug.isDebugBuild ? "SANDBOX" : "PRODUCTION";

            GameServer.ValidateIAP(iapId, iosEnv, reciept, (validationResponse) =>
            {
                // The saved slot is removed and the result handled only while the offer list is
                // loaded; otherwise the reply is dropped and the slot stays on disk.
                if (_isIAPsLoaded)
                {
                    RemoveSavedResponse(idx);
                    PopUps.CloseLastWaitingPopup();

                    // An invalid receipt has already been removed from storage at this point, so
                    // it is not resent; the player sees a localized info popup.
                    if (validationResponse.iap.isValid)
                    {
                        ProjectAnalytics.IAPBought(iapId, currencyCode, iapCost);
                        if (onItemBuySuccess != null)
                        {
                            onItemBuySuccess(GetItem(iapId), validationResponse.iap.currency, validationResponse.iap.amount);
                            if (validationResponse.iap.currency == "coins")
                                ProjectAnalytics.SCIncome("IAP", validationResponse.iap.amount);
                            if (validationResponse.iap.currency == "energy")
                                ProjectAnalytics.EnergyIncome("IAP", validationResponse.iap.amount);
                        }
                    }
                    else
                    {
                        PopUps.ShowInfoPopup(dfLanguageManager.Localize("IAP Validation failed"));
                    }
                }
            }, (errStr) =>
            {
                // On a server error the in-flight bit is cleared but the slot is kept, so a later
                // resend can try the receipt again.
                _processingIds &= ~indexBit;
                if (onItemBuyFail != null)
                    onItemBuyFail(GetItem(iapId), "Validation server error");
            });
        }

        private static float _validationResendTimeoutInSeconds = 120f;
        private static StopableCoroutine _sendCoroutine = null;
        /// <summary>
        /// Runs until stopped. Every 120 seconds it resends only the lowest pending slot, so
        /// several pending receipts are retried one per period unless SendPendingResponses is
        /// called.
        /// </summary>
        static System.Collections.IEnumerator PeriodicalIAPSend()
        {
            YieldInstruction period = new WaitForSeconds(_validationResendTimeoutInSeconds);
            while (true)
            {
                yield return period;
                if (hasPendingPurchases)
                    SendSavedResponse(GetFirstPendingIndex());
            }
        }

        /// <summary>
        /// Scans from bit 0 upward, so mask 12 (binary 1100) returns 2. Returns -1 when nothing is
        /// pending.
        /// </summary>
        public static int GetFirstPendingIndex()
        {
            var indexMask = PlayerPrefs.GetInt(_pendingIAPArrayIdsString);
            if (indexMask != 0)
            {
                for (int i = 0; i < 32; i++)
                {
                    if ((indexMask & 1) != 0)
                        return i;
                    indexMask = indexMask >> 1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Each call starts a new coroutine and keeps only the latest handle, which is the only one
        /// StopIAPsValidation stops.
        /// </summary>
        public static void StartIAPsValidation()
        {
            _sendCoroutine = ExternalCoroutine.Start(PeriodicalIAPSend());
        }

        public static void StopIAPsValidation()
        {
            if (_sendCoroutine != null)
            {
                _sendCoroutine.Stop();
            }
        }
    }
}
