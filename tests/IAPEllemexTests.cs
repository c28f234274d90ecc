/*
 * Drives IAPEllemex the way the engine would, by SendMessage on Start and OnLevelWasLoaded,
 * against the scene from Program.BuildWorld and the stubbed store. The constructor gives each test
 * fresh shared state: PlayerPrefs are cleared, a new temporary folder becomes persistentDataPath,
 * and the static store controller is set back to null, so that Start initializes the store again.
 * Dispose undoes what a test changed in statics. The tests cover purchases, receipts kept in
 * PlayerPrefs and playerInfo.dat, and which floors show as unlocked.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// PlayerPrefs, the store controller and the scene are static and shared, so all tests stay in this one class.
public class IAPEllemexTests : IDisposable {
    /// <summary>
    /// One slot per floor, in the order 1, 3, 4; OnLevelWasLoaded fills them, so index 2 ends up
    /// holding Locked4.
    /// </summary>
    readonly IAPEllemex m_Iap = new IAPEllemex { m_Locked = new GameObject[3], m_Unlocked = new GameObject[3] };
    /// <summary>
    /// Kept so that Dispose can put the platform back after a test sets IPhonePlayer.
    /// </summary>
    readonly RuntimePlatform m_Platform = Application.platform;
    GameObject m_World;

    public IAPEllemexTests() {
        PlayerPrefs.DeleteAll();
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        // Without this, a store set up by an earlier test would still be there, and the checks for
        // no product before Start would fail.
        typeof(IAPEllemex).GetField("m_StoreController", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    public void Dispose() {
        // The stub GameObject.Find searches every object ever made and takes the first active one,
        // so an earlier test's "world" has to be hidden or it would be found instead of the new
        // one.
        m_World?.SetActive(false);
        Directory.Delete(Application.persistentDataPath, true);
        Application.platform = m_Platform;
        UnityPurchasing.acceptPayment = false;
    }

    // For each floor, whether its Unlocked object is shown and its Locked one hidden, or the reverse.
    bool[] UnlockedShown() {
        bool[] shown = new bool[3];
        for (int i = 0; i < shown.Length; i++) {
            // Exactly one object of each pair is expected to be active.
            Assert.NotEqual(m_Iap.m_Locked[i].activeSelf, m_Iap.m_Unlocked[i].activeSelf);
            shown[i] = m_Iap.m_Unlocked[i].activeSelf;
        }
        return shown;
    }

    [Fact]
    public void StartInitializesTheStoreOnceAndShowsTheFloors() {
        m_World = Program.BuildWorld();
        m_Iap.SendMessage("OnLevelWasLoaded");
        // The receipt is saved after the level load, so the floor 1 unlock checked below has to
        // come from Start itself.
        m_Iap.saveReceip("unlock.floor.1");
        m_Iap.SendMessage("Start");

        Assert.Same(m_Iap, IAPEllemex.instance);
        Assert.True(m_Iap.IsInitialized());
        Assert.Equal(new[] { true, false, false }, UnlockedShown());
        foreach (string id in new[] { "unlock.all.floors", "unlock.floor.1", "unlock.floor.3", "unlock.floor.4" }) {
            Assert.True(m_Iap.GetProduct(id).availableToPurchase);
        }
        Product product = m_Iap.GetProduct("unlock.floor.4");
        // A second Start and a direct InitializePurchasing are expected to keep the first store:
        // the same Product object comes back.
        m_Iap.SendMessage("Start");
        m_Iap.InitializePurchasing();
        Assert.Same(product, m_Iap.GetProduct("unlock.floor.4"));
    }

    [Fact]
    public void InitializeFailedLogsTheReason() {
        // Debug.Log writes to Console.Out in the stub, so the log is caught by swapping the
        // console writer.
        TextWriter stdout = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        m_Iap.OnInitializeFailed(InitializationFailureReason.PurchasingUnavailable);
        Console.SetOut(stdout);
        Assert.Contains("PurchasingUnavailable", log.ToString());
    }

    [Fact]
    public void ProductsAndCurrencyComeFromTheStore() {
        // Before Start there is no store, so no product and an empty currency are expected.
        Assert.Null(m_Iap.GetProduct("unlock.floor.1"));
        Assert.Equal("", m_Iap.GetCurrency());
        m_Iap.SendMessage("Start");

        string currency = RegionInfo.CurrentRegion.ISOCurrencySymbol;
        Assert.Equal(currency, m_Iap.GetCurrency());
        Assert.Equal(currency, m_Iap.GetCurrency("unlock.floor.3"));
        // An id that was never registered gives null and an empty currency, even after Start.
        Assert.Null(m_Iap.GetProduct("unlock.floor.2"));
        Assert.Equal("", m_Iap.GetCurrency("unlock.floor.2"));
    }

    [Fact]
    public void PurchaseFailsUnpaidAndSucceedsOnlyWhenTheStoreTakesPayment() {
        List<string> outcomes = new List<string>();
        m_Iap.onPurchaseFailed += (product, reason) => outcomes.Add(product.definition.id + " failed " + reason);
        m_Iap.onPurchaseResult += (product, receipt) => outcomes.Add(product.definition.id + " bought " + receipt);
        m_Iap.SendMessage("Start");
        // Payment is off here, because Dispose resets it, so this purchase is declined; the next
        // one is taken, with a receipt of the form "id:" plus a GUID.
        m_Iap.InitiatePurchase("unlock.floor.1");
        UnityPurchasing.acceptPayment = true;
        m_Iap.InitiatePurchase("unlock.all.floors");

        Assert.Equal(2, outcomes.Count);
        Assert.Equal("unlock.floor.1 failed PaymentDeclined", outcomes[0]);
        Assert.StartsWith("unlock.all.floors bought unlock.all.floors:", outcomes[1]);
    }

    [Fact]
    public void PurchaseBeforeStartOrOfAnUnknownIdRaisesNothing() {
        int raised = 0;
        m_Iap.onPurchaseFailed += (product, reason) => raised++;
        // No store exists yet, and later the id is unknown, so neither call is expected to raise
        // onPurchaseFailed.
        m_Iap.InitiatePurchase("unlock.floor.1");
        m_Iap.SendMessage("Start");
        m_Iap.InitiatePurchase("unlock.floor.2");
        Assert.Equal(0, raised);
    }

    [Fact]
    public void ReceiptIsKeptInPrefsAndInPlayerInfo() {
        m_Iap.saveReceip("unlock.floor.3");
        Assert.Equal(1, PlayerPrefs.GetInt("unlock.floor.3"));
        Assert.True(m_Iap.hasReceip("unlock.floor.3"));
        Assert.False(m_Iap.hasReceip("unlock.floor.1"));

        PlayerPrefs.DeleteAll();
        // With PlayerPrefs cleared, a new instance still finds the receipt, so it must also be
        // kept in the file under persistentDataPath.
        Assert.True(new IAPEllemex().hasReceip("unlock.floor.3"));
    }

    [Fact]
    public void PlayerInfoThatIsNotJsonMeansNoPurchases() {
        // Unreadable JSON in playerInfo.dat is expected to count as no purchases rather than
        // throw.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "playerInfo.dat"), "not json");
        Assert.False(m_Iap.hasReceip("unlock.all.floors"));
    }

    [Fact]
    public void LevelLoadFindsTheFloorsAndShowsThePurchasedOnes() {
        m_World = Program.BuildWorld();
        m_Iap.saveReceip("unlock.floor.3");
        m_Iap.SendMessage("OnLevelWasLoaded");

        Assert.Same(m_World.transform.Find("Hose/flor4/Locked4").gameObject, m_Iap.m_Locked[2]);
        Assert.Equal(new[] { false, true, false }, UnlockedShown());
    }

    [Fact]
    public void OldIdsInPrefsOrPlayerInfoUnlockTheirFloors() {
        m_World = Program.BuildWorld();
        // The old id saved here ends up only in playerInfo.dat once PlayerPrefs are cleared, while
        // unlock_foor1 lives only in PlayerPrefs, so each store is tested on its own.
        new IAPEllemex().saveReceip("unlock_foor4");
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetInt("unlock_foor1", 1);
        m_Iap.SendMessage("OnLevelWasLoaded");
        Assert.Equal(new[] { true, false, true }, UnlockedShown());
    }

    [Fact]
    public void UnlockAllShowsEveryFloor() {
        m_World = Program.BuildWorld();
        PlayerPrefs.SetInt("unlock_all", 1);
        m_Iap.SendMessage("OnLevelWasLoaded");
        Assert.Equal(new[] { true, true, true }, UnlockedShown());
    }

    [Fact]
    public void LevelLoadWithNoWorldOrOnIOSLiteChangesNothing() {
        // No active world exists here, because earlier worlds were hidden, so the slots stay null.
        m_Iap.SendMessage("OnLevelWasLoaded");
        Assert.Null(m_Iap.m_Locked[0]);

        m_World = Program.BuildWorld();
        m_Iap.m_IOSLite = true;
        // Stub objects start active, so Unlocked1 still being active shows the level load hid
        // nothing.
        Application.platform = RuntimePlatform.IPhonePlayer;
        m_Iap.SendMessage("OnLevelWasLoaded");
        Assert.True(m_World.transform.Find("Hose/flor1/Unlocked1").gameObject.activeSelf);
    }

    [Fact]
    public void AdsUnlockEveryFloorForTwentyMinutes() {
        Assert.False(m_Iap.IsUnlockedWithAds());
        // The timer is written with the current culture's DateTime.ToString. Nineteen minutes ago
        // counts as unlocked and twenty-one does not.
        PlayerPrefs.SetString("AdsTimer", DateTime.Now.AddMinutes(-19).ToString());
        Assert.True(m_Iap.IsUnlockedWithAds());
        m_World = Program.BuildWorld();
        m_Iap.SendMessage("OnLevelWasLoaded");
        Assert.Equal(new[] { true, true, true }, UnlockedShown());

        PlayerPrefs.SetString("AdsTimer", DateTime.Now.AddMinutes(-21).ToString());
        Assert.False(m_Iap.IsUnlockedWithAds());
    }
}
