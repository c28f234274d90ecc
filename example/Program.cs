// Does the engine's part: builds the scene that IAPEllemex looks for, starts the component on it,
// and asks the store to buy each product id given on the command line.
using System;
using UnityEngine;

public class Program {
    static readonly string[] s_Floors = { "1", "3", "4" };

    // "world" with the Locked and Unlocked object of each floor, as the game's scene has them.
    public static GameObject BuildWorld() {
        GameObject world = new GameObject("world");
        Transform hose = new GameObject("Hose").transform;
        hose.SetParent(world.transform);
        foreach (string floor in s_Floors) {
            Transform flor = new GameObject("flor" + floor).transform;
            flor.SetParent(hose);
            new GameObject("Locked" + floor).transform.SetParent(flor);
            new GameObject("Unlocked" + floor).transform.SetParent(flor);
        }
        return world;
    }

    static void Main(string[] args) {
        BuildWorld();
        IAPEllemex iap = new IAPEllemex { m_Locked = new GameObject[3], m_Unlocked = new GameObject[3] };
        iap.onPurchaseResult += (product, receipt) => Console.WriteLine(product.definition.id + " bought, receipt " + receipt);
        iap.onPurchaseFailed += (product, reason) => Console.WriteLine(product.definition.id + " not bought: " + reason);
        iap.SendMessage("Start");
        iap.SendMessage("OnLevelWasLoaded");

        Console.WriteLine("currency: " + iap.GetCurrency());
        foreach (string id in args) {
            iap.InitiatePurchase(id);
        }
        for (int i = 0; i < s_Floors.Length; i++) {
            GameObject shown = iap.m_Unlocked[i].activeSelf ? iap.m_Unlocked[i] : iap.m_Locked[i];
            Console.WriteLine("flor" + s_Floors[i] + ": " + shown.name + " shown");
        }
    }
}
