// Stand-in for Unity IAP's products (UnityEngine.Purchasing.Product, ProductDefinition, ProductMetadata, ProductCollection, IDs, ProductType).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		/// <summary>
		/// Only NonConsumable is defined here; Unity IAP's ProductType also has Consumable and
		/// Subscription.
		/// </summary>
		NonConsumable
	}

	public static class AppleAppStore
	{
		public const string Name = "AppleAppStore";
	}

	public static class GooglePlay
	{
		public const string Name = "GooglePlay";
	}

	/// <summary>
	/// Store specific ids of one product: store name to id.
	/// </summary>
	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		private readonly Dictionary<string, string> ids = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (string store in stores)
			{
				ids[store] = id;
			}
		}

		internal string ForStore(string store)
		{
			string id;
			return ids.TryGetValue(store, out id) ? id : null;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return ids.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }

		public ProductDefinition(string id, string storeSpecificId, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
			this.type = type;
		}
	}

	/// <summary>
	/// There is no store to ask for prices: a product carries the price that the setting
	/// IAP_PRICE_{product id} gives, else IAP_PRICE ("amount currency", default "0.99 USD").
	/// </summary>
	public class ProductMetadata
	{
		public string localizedPriceString { get; private set; }
		public decimal localizedPrice { get; private set; }
		public string isoCurrencyCode { get; private set; }

		internal ProductMetadata(string id)
		{
			string setting = Environment.GetEnvironmentVariable("IAP_PRICE_" + id) ?? Environment.GetEnvironmentVariable("IAP_PRICE");
			string[] parts = (string.IsNullOrEmpty(setting) ? "0.99 USD" : setting).Trim().Split(' ');
			decimal price;
			decimal.TryParse(parts[0], NumberStyles.Number, CultureInfo.InvariantCulture, out price);
			localizedPrice = price;
			isoCurrencyCode = parts.Length > 1 ? parts[parts.Length - 1] : string.Empty;
			localizedPriceString = (price.ToString("0.00", CultureInfo.InvariantCulture) + " " + isoCurrencyCode).Trim();
		}

		public override string ToString()
		{
			return localizedPriceString;
		}
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		/// <summary>
		/// Always true in this stub; in Unity IAP it reflects whether the store offers the product.
		/// </summary>
		public bool availableToPurchase { get; private set; }
		public string transactionID { get; internal set; }
		/// <summary>
		/// Never set in this stub, so it stays null even after a paid answer; Unity IAP fills it
		/// for a purchased product.
		/// </summary>
		public string receipt { get; private set; }

		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
			metadata = new ProductMetadata(definition.id);
			availableToPurchase = true;
		}

		public override string ToString()
		{
			return definition.id;
		}
	}

	public class ProductCollection
	{
		private readonly List<Product> products = new List<Product>();

		internal ProductCollection(IEnumerable<Product> products)
		{
			this.products.AddRange(products);
		}

		public Product WithID(string id)
		{
			return products.Find(p => p.definition.id == id);
		}
	}
}
