// Stand-in for Unity IAP (UnityEngine.Purchasing): initializes with the products asked for; a purchase answers unpaid unless a test asked for paid.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum InitializationFailureReason
	{
		PurchasingUnavailable
	}

	public enum PurchaseFailureReason
	{
		PaymentDeclined
	}

	public enum PurchaseProcessingResult
	{
		Complete
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		public PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreExtension
	{
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IPurchasingModule
	{
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		/// <summary>
		/// Test hook, set only by a test's own call: the next InitiatePurchase answers paid (through
		/// ProcessPurchase) instead of unpaid, then the flag clears itself.
		/// </summary>
		public static bool TestAnswerPaidOnce;

		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<Product> products = new List<Product>();

		/// <summary>
		/// Ignores the modules, which in Unity IAP configure the stores.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			string store = Application.platform == RuntimePlatform.IPhonePlayer ? AppleAppStore.Name : GooglePlay.Name;
			string storeId = storeIDs == null ? null : storeIDs.ForStore(store);
			products.Add(new Product(new ProductDefinition(id, storeId ?? id, type)));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Debug.Log("[UnityIAP] Initialize " + builder.products.Count + " products");
			StoreController controller = new StoreController(listener, builder.products);
			// Succeeds at once, within this call, and OnInitializeFailed is never called, whereas
			// Unity IAP answers later after asking the store.
			listener.OnInitialized(controller, controller);
		}
	}

	internal class StoreController : IStoreController, IExtensionProvider, IAppleExtensions
	{
		private static int transactions;
		private readonly IStoreListener listener;

		public ProductCollection products { get; private set; }

		public StoreController(IStoreListener listener, List<Product> products)
		{
			this.listener = listener;
			this.products = new ProductCollection(products);
		}

		public void InitiatePurchase(Product product)
		{
			Debug.Log("[UnityIAP] InitiatePurchase " + product.definition.storeSpecificId);
			if (StandardPurchasingModule.TestAnswerPaidOnce)
			{
				StandardPurchasingModule.TestAnswerPaidOnce = false;
				// The static counter runs on across controllers: test-transaction-1, then
				// test-transaction-2.
				product.transactionID = "test-transaction-" + (++transactions);
				// The returned result is ignored; Unity IAP uses it to decide whether to finish
				// the transaction.
				listener.ProcessPurchase(new PurchaseEventArgs(product));
			}
			else
			{
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
			}
		}

		public T GetExtension<T>() where T : IStoreExtension
		{
			return this is T extension ? extension : default(T);
		}

		public void RestoreTransactions(Action<bool> callback)
		{
			// Nothing was bought through a store, so there is nothing to restore.
			Debug.Log("[UnityIAP] RestoreTransactions");
			callback(true);
		}
	}
}
