// Stand-in for Unity Purchasing, the billing service, which cannot be had here: a store that sells the
// products it is given, priced in the machine's own currency, and answers every purchase unpaid.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Purchasing {
    public enum ProductType { NonConsumable }
    public enum PurchaseProcessingResult { Complete }
    public enum PurchaseFailureReason { PaymentDeclined }
    public enum InitializationFailureReason { PurchasingUnavailable }

    public interface IExtensionProvider { }

    public interface IStoreController {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreListener {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product item, PurchaseFailureReason reason);
    }

    public class ProductDefinition {
        public string id;
    }

    public class ProductMetadata {
        public string isoCurrencyCode;
    }

    public class Product {
        public ProductDefinition definition = new ProductDefinition();
        public ProductMetadata metadata = new ProductMetadata();
        public bool availableToPurchase;
        public string receipt;
    }

    public class ProductCollection {
        internal readonly Dictionary<string, Product> m_Products = new Dictionary<string, Product>();

        public Product WithID(string id) {
            return m_Products.GetValueOrDefault(id);
        }
    }

    public class PurchaseEventArgs {
        public readonly Product purchasedProduct;

        internal PurchaseEventArgs(Product product) {
            purchasedProduct = product;
        }
    }

    public class StandardPurchasingModule {
        public static StandardPurchasingModule Instance() {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder {
        internal readonly List<string> m_Ids = new List<string>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) {
            // The module argument is ignored here, while the real builder takes its stores from
            // that module.
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type) {
            m_Ids.Add(id);
            return this;
        }
    }

    public static class UnityPurchasing {
        // The store takes payment only while a test's own call sets this.
        public static bool acceptPayment;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) {
            StoreController controller = new StoreController(listener);
            string currency = RegionInfo.CurrentRegion.ISOCurrencySymbol;
            foreach (string id in builder.m_Ids) {
                Product product = new Product { availableToPurchase = true };
                product.definition.id = id;
                product.metadata.isoCurrencyCode = currency;
                controller.products.m_Products[id] = product;
            }
            // The listener gets OnInitialized before Initialize returns, whereas real Unity
            // Purchasing reports back asynchronously once the store answers.
            listener.OnInitialized(controller, controller);
        }

        class StoreController : IStoreController, IExtensionProvider {
            readonly IStoreListener m_Listener;
            public ProductCollection products { get; } = new ProductCollection();

            public StoreController(IStoreListener listener) {
                m_Listener = listener;
            }

            public void InitiatePurchase(Product product) {
                if (!acceptPayment) {
                    m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.receipt = product.definition.id + ":" + Guid.NewGuid().ToString("N");
                // The PurchaseProcessingResult returned by the listener is ignored, while the real
                // store keeps a Pending purchase open until it is confirmed.
                m_Listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
        }
    }
}
