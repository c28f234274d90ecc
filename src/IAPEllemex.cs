/*
 * Sells and restores floor unlocks through Unity Purchasing and shows the locked or unlocked scene
 * objects to match. Start stores the component in the static instance and, if no controller exists
 * yet, registers four non-consumable products. OnInitialized then caches the controller and
 * extension provider in static fields and refreshes the floor objects. Ownership is read from
 * PlayerPrefs flags and from a JSON PurchaseInfo file in persistent storage, which is loaded once
 * per component; saveReceip writes both. ProcessPurchase itself records nothing: it forwards the
 * product and receipt to onPurchaseResult subscribers and reports the purchase as complete.
 */
using UnityEngine;
using System;
using System.IO;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class IAPEllemex : MonoBehaviour, IStoreListener {

    /// <summary>
    /// Serialized with JsonUtility; each field is 1 when unlocked and 0 otherwise, and a dotted IAP
    /// id and its older underscore id share the same field.
    /// </summary>
    [System.Serializable]
    private class PurchaseInfo {
        public int UnlockedFloor1;
        public int UnlockedFloor2;
        public int UnlockedFloor3;
        public int UnlockedFloor4;
        public int UnlockedFloorAll;

        /// <summary>
        /// Unknown ids fall through every branch and change nothing; a flag is only ever set to 1,
        /// never cleared.
        /// </summary>
        public void SetUnlocked(string id) {
            if (id == "unlock.all.floors" || id == "unlock_all") {
                UnlockedFloorAll = 1;
            } else if (id == "unlock.floor.1" || id == "unlock_foor1") {
                UnlockedFloor1 = 1;
            } else if (id == "unlock.floor.2" || id == "unlock_foor2") {
                UnlockedFloor2 = 1;
            } else if (id == "unlock.floor.3" || id == "unlock_foor3") {
                UnlockedFloor3 = 1;
            } else if (id == "unlock.floor.4" || id == "unlock_foor4") {
                UnlockedFloor4 = 1;
            }
        }

        /// <summary>
        /// Any id not listed returns false, so an unrecognised name never counts as unlocked here.
        /// </summary>
        public bool IsUnlocked(string id) {
            if (id == "unlock.all.floors" || id == "unlock_all") {
                return UnlockedFloorAll == 1;
            }
            if (id == "unlock.floor.1" || id == "unlock_foor1") {
                return UnlockedFloor1 == 1;
            }
            if (id == "unlock.floor.2" || id == "unlock_foor2") {
                return UnlockedFloor2 == 1;
            }
            if (id == "unlock.floor.3" || id == "unlock_foor3") {
                return UnlockedFloor3 == 1;
            }
            if (id == "unlock.floor.4" || id == "unlock_foor4") {
                return UnlockedFloor4 == 1;
            }
            return false;
        }
    }

    /// <summary>
    /// Overwritten by each Start, so it refers to the most recently started component.
    /// </summary>
    public static IAPEllemex instance;

    /// <summary>
    /// Static so the connection outlives this component; Start skips InitializePurchasing while it
    /// is set.
    /// </summary>
    private static IStoreController m_StoreController = null;
    private static IExtensionProvider m_StoreExtensionProvider = null;

    private Selectable m_InteractableSelectable;    
        
    /// <summary>
    /// Parallel with m_Unlocked: slot 0 is floor 1, slot 1 floor 3, slot 2 floor 4. Both arrays
    /// need at least three entries, since slots 0 to 2 are indexed directly.
    /// </summary>
    public GameObject[] m_Locked;
    public GameObject[] m_Unlocked;
    /// <summary>
    /// When true on an iPhone player, ReactivateLockObjects returns before touching any floor
    /// object.
    /// </summary>
    public bool m_IOSLite = false;

    public delegate void IAPEvent(Product product, string result);
    /// <summary>
    /// Raised from ProcessPurchase with the product and its receipt; onPurchaseFailed receives the
    /// failure reason as text.
    /// </summary>
    public event IAPEvent onPurchaseResult;
    public event IAPEvent onPurchaseFailed;

    private PurchaseInfo m_PurchaseInfo;
    /// <summary>
    /// Set on the first Load call so later calls reuse m_PurchaseInfo without rereading the file.
    /// </summary>
    private bool m_Loaded;
    /// <summary>
    /// Scenes without a "world" object are ignored. All three slots of an array are re-found by
    /// path only when its slot 0 is null, and then the floor objects are refreshed.
    /// </summary>
    private void OnLevelWasLoaded() {
        GameObject world = GameObject.Find("world");
        if (world == null) return;

        if (m_Locked[0] == null) {
            m_Locked[0] = world.transform.Find("Hose/flor1/Locked1").gameObject;
            m_Locked[1] = world.transform.Find("Hose/flor3/Locked3").gameObject;
            m_Locked[2] = world.transform.Find("Hose/flor4/Locked4").gameObject;
        }

        if (m_Unlocked[0] == null) {
            m_Unlocked[0] = world.transform.Find("Hose/flor1/Unlocked1").gameObject;
            m_Unlocked[1] = world.transform.Find("Hose/flor3/Unlocked3").gameObject;
            m_Unlocked[2] = world.transform.Find("Hose/flor4/Unlocked4").gameObject;
        }

        ReactivateLockObjects();
    }

    void Start() {
        instance = this;
        // If we have no store controller yet
        if (m_StoreController == null) {
            // Begin to configure our connection to Unity Purchasing
            this.InitializePurchasing();
        }
    }

    /// <summary>
    /// Both values are set together in OnInitialized, so this stays false until the store reports
    /// success, and it stays false after OnInitializeFailed.
    /// </summary>
    public bool IsInitialized() {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    public void InitializePurchasing() {
        // If we have already connected to the store
        if (IsInitialized()) {
            // ... we are done here
            return;
        }

        // The ids registered here must match the ids checked in ReactivateLockObjects for a
        // purchase to show on a floor.
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        // Add a product to sell / restore by way of its identifier, associating the 
        // general identifier with its store-specific identifiers.
        builder.AddProduct ("unlock.all.floors", ProductType.NonConsumable);
        builder.AddProduct ("unlock.floor.1", ProductType.NonConsumable);
        builder.AddProduct ("unlock.floor.3", ProductType.NonConsumable);
		builder.AddProduct ("unlock.floor.4", ProductType.NonConsumable);

        // Asynchronous: the outcome arrives later through OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize (this, builder);
    }

    /// <summary>
    /// Returns null before initialization; the log line is written either way.
    /// </summary>
    public Product GetProduct(string productId) {
        Debug.Log("searching product " + productId);
        if (!IsInitialized()) {
            return null;
        }
        return m_StoreController.products.WithID(productId);
    }
    public string GetCurrency() {
        return GetCurrency("unlock.all.floors");
    }
    /// <summary>
    /// Each missing step returns an empty string instead of throwing, so callers get empty text
    /// until the store is ready and the product exists.
    /// </summary>
    public string GetCurrency(string id) {
        if (m_StoreController == null) {
            return string.Empty;
        }
        if (m_StoreController.products == null) {
            return string.Empty;
        }
        if (m_StoreController.products.WithID(id) == null) {
            return string.Empty;
        }
        return m_StoreController.products.WithID(id).metadata.isoCurrencyCode;
    }
    /// <summary>
    /// Does nothing if the store isn't ready or the product is missing or unavailable; otherwise
    /// the outcome comes back through ProcessPurchase or OnPurchaseFailed.
    /// </summary>
    public void InitiatePurchase(string productId) {
        // Make sure the store has been connected to our app store, through Unity Purchasing.
        if (IsInitialized ()) {
            // Get product from store
            Product product = m_StoreController.products.WithID(productId);
            if (product != null && product.availableToPurchase) {
                // Purchase
                m_StoreController.InitiatePurchase(product);
            }
        }
    }

    /// <summary>
    /// Records ownership twice, as a PlayerPrefs int and in the JSON file. Load runs first so that
    /// flags already in the file are kept rather than replaced by a fresh PurchaseInfo.
    /// </summary>
    public void saveReceip(string name) {
        PlayerPrefs.SetInt(name, 1);
        Load();
        m_PurchaseInfo.SetUnlocked(name);
        Save();
    }

    /// <summary>
    /// True if either store marks the name as owned; for example, a PlayerPrefs value of 1 with no
    /// file still returns true. Names PurchaseInfo doesn't know are decided by PlayerPrefs alone.
    /// </summary>
    public bool hasReceip(string name) {
        Load();
        return m_PurchaseInfo.IsUnlocked(name) || PlayerPrefs.GetInt(name) == 1;
    }

    /// <summary>
    /// Implementation of IStoreListener.OnInitialized
    /// Called from Unity Purchasing when OnInitialized completes.
    /// </summary>
    /// <param name="controller"> The Unity Purchasing store controller.</param>
    /// <param name="extensions"> The Unity Purchasing extensions provider</param>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("Initialized purchasing");
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
        Debug.Log("reactivate on initialize");
        ReactivateLockObjects();
    }

    /// <summary>
    /// Implementation of IStoreListener.ProcessPurchase
    /// Called from Unity Purchasing when ProcessPurchase completes.
    /// </summary>
    /// <param name="e"> The event argument params.</param>
    public PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs e) {
        // Returning Complete tells Unity Purchasing the transaction is finished, so it is not
        // delivered again; since nothing is stored here, a purchase with no subscriber leaves no
        // record in this class.
        if (onPurchaseResult != null) onPurchaseResult(e.purchasedProduct, e.purchasedProduct.receipt);
        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Implementation of IStoreListener.OnPurchaseFailed
    /// Called from Unity Purchasing when OnPurchaseFailed completes.
    /// </summary>
    /// <param name="item"> The item purchase result.</param>
    public void OnPurchaseFailed (Product item, PurchaseFailureReason reason) {
        Debug.Log("failed purchase " + reason.ToString());
        // The enum name is passed as the result string, so handlers receive the reason as text.
        if (onPurchaseFailed != null) onPurchaseFailed(item, reason.ToString());
    }

    public void OnInitializeFailed(InitializationFailureReason error) {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }
    /// <summary>
    /// Order matters: the all-floors check, which the ad window also satisfies, enables all three
    /// slots and returns early, so per-floor ids are read only when it fails. Each id is tried
    /// under its current name and under its old name from GetOldID.
    /// </summary>
    void ReactivateLockObjects() {
        // lite version always ignore unlock
        if (Application.platform == RuntimePlatform.IPhonePlayer && m_IOSLite) return;

        string id = "unlock.all.floors";

        if (hasReceip(id) || IsUnlockedWithAds() || hasReceip(GetOldID(id))) {
            // Ultimate block
            EnableFloor(true, 0);
            EnableFloor(true, 1);
            EnableFloor(true, 2);
            return;
        }

        id = "unlock.floor.1";
        if (hasReceip(id) || hasReceip(GetOldID(id))) {
            EnableFloor(true, 0);
        } else {
            EnableFloor(false, 0);
        }

        id = "unlock.floor.3";
        if (hasReceip(id) || hasReceip(GetOldID(id))) {
            EnableFloor(true, 1);
        } else {
            EnableFloor(false, 1);
        }

        id = "unlock.floor.4";
        if (hasReceip(id) || hasReceip(GetOldID(id))) {
            EnableFloor(true, 2);
        } else {
            EnableFloor(false, 2);
        }
    }

    /// <summary>
    /// Shows the unlocked object and hides the locked one, or the reverse; null slots are skipped.
    /// </summary>
    void EnableFloor(bool value, int index) {
        if (m_Locked[index] != null) m_Locked[index].SetActive(!value);
        if (m_Unlocked[index] != null) m_Unlocked[index].SetActive(value);
    }

    /// <summary>
    /// With no AdsTimer key, a far-past value is returned, so the ad window counts as closed.
    /// </summary>
    DateTime LoadTimer() {
        if (PlayerPrefs.HasKey("AdsTimer")) {
            return DateTime.Parse(PlayerPrefs.GetString("AdsTimer"));
        } else {
            return new DateTime(2000, 1, 1);
        }
    }

    /// <summary>
    /// True while less than 20 minutes have passed since the stored time. For example, stored 12:00
    /// and now 12:19 gives 19 minutes, unlocked, while 12:20 gives 20, locked. A stored time in the
    /// future gives a negative span and also counts as unlocked.
    /// </summary>
    public bool IsUnlockedWithAds() {
        DateTime now = DateTime.Now;
        DateTime prev = LoadTimer();

        return (now - prev).TotalMinutes < 20;
    }

    // Maps the product ids saved in prefs by older versions to the IAP ids.
    string GetOldID(string name) {
        if (name == "unlock.all.floors") {
            return "unlock_all";
        } else if (name == "unlock.floor.1") {
            return "unlock_foor1";
        } else if (name == "unlock.floor.3") {
            return "unlock_foor3";
        } else if (name == "unlock.floor.4") {
            return "unlock_foor4";
        }
        return name;
    }

    /// <summary>
    /// Replaces the whole file with the current flags; m_PurchaseInfo is assigned only by Load, so
    /// a Load must come first, as saveReceip does.
    /// </summary>
    public void Save() {
        string json = JsonUtility.ToJson(m_PurchaseInfo);
        File.WriteAllText(Application.persistentDataPath + "/playerInfo.dat", json);
    }

    /// <summary>
    /// A file that fails to parse with ArgumentException, or that parses to null, is replaced in
    /// memory by a fresh PurchaseInfo with every floor locked.
    /// </summary>
    public void Load() {
        if (m_Loaded) return;
        m_Loaded = true;
        if (File.Exists(Application.persistentDataPath + "/playerInfo.dat")) {
            try {
                m_PurchaseInfo = JsonUtility.FromJson<PurchaseInfo>(File.ReadAllText(Application.persistentDataPath + "/playerInfo.dat"));
            } catch (ArgumentException) {
                m_PurchaseInfo = null;
            }
            if (m_PurchaseInfo == null) {
                m_PurchaseInfo = new PurchaseInfo();
            }
        } else {
            m_PurchaseInfo = new PurchaseInfo();
        }
    }
}
