// Stand-in for uCommerce's API (host e-commerce platform): the basket per visitor (cookie),
// catalog prices, vouchers, search, the site context and the pipelines.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using UCommerce.Catalog;
using UCommerce.EntitiesV2;
using UCommerce.Pipelines;
using UCommerce.Runtime;
using UCommerce.Search.Facets;

namespace UCommerce
{
    public class Money
    {
        public Money(decimal value, Currency currency)
        {
            Value = value;
            Currency = currency;
        }

        public decimal Value { get; private set; }
        public Currency Currency { get; private set; }

        /// <summary>The amount in the current culture's number format, then the currency code.</summary>
        public override string ToString()
        {
            return Value.ToString("N2", CultureInfo.CurrentCulture) + " " + Currency.ISOCode;
        }
    }
}

namespace UCommerce.Api
{
    public class Basket
    {
        internal Basket(PurchaseOrder purchaseOrder) { PurchaseOrder = purchaseOrder; }
        public PurchaseOrder PurchaseOrder { get; private set; }
    }

    public static class TransactionLibrary
    {
        private const string BasketCookie = "basket";
        private static int _lastOrderLineId;

        /// <summary>The visitor's basket, kept by a cookie; without one, create makes it, else this throws.</summary>
        public static Basket GetBasket(bool create = false)
        {
            var order = Current(create);
            if (order == null) throw new InvalidOperationException("The visitor has no basket.");
            return new Basket(order);
        }

        public static bool HasBasket()
        {
            return Current(false) != null;
        }

        private static PurchaseOrder Current(bool create)
        {
            var http = HttpContext.Current;
            var cookie = http.Request.Cookies[BasketCookie];
            var id = http.Items[BasketCookie] as string ?? (cookie != null ? cookie.Value : null);
            var order = id == null ? null : PurchaseOrder.FirstOrDefault(x => x.OrderStatus == "Basket" && x.BasketId.ToString() == id);
            if (order != null || !create) return order;
            var catalogContext = SiteContext.Current.CatalogContext;
            order = new PurchaseOrder
            {
                BasketId = Guid.NewGuid(),
                OrderStatus = "Basket",
                BillingCurrency = catalogContext.CurrentPriceGroup.Currency,
                ProductCatalogGroup = catalogContext.CurrentCatalogGroup
            };
            order.Save();
            http.Items[BasketCookie] = order.BasketId.ToString();
            http.Response.SetCookie(new HttpCookie(BasketCookie, order.BasketId.ToString()) { Expires = DateTime.Now.AddDays(30) });
            return order;
        }

        public static void AddToBasket(int quantity, string sku, string variantSku = null, bool addToExistingLine = true, bool executeBasketPipeline = true)
        {
            variantSku = string.IsNullOrEmpty(variantSku) ? null : variantSku;
            var order = Current(true);
            var line = addToExistingLine ? order.OrderLines.FirstOrDefault(x => x.Sku == sku && x.VariantSku == variantSku) : null;
            if (line != null)
                line.Quantity += quantity;
            else
            {
                var product = Product.FirstOrDefault(x => x.Sku == sku && x.VariantSku == variantSku);
                if (product == null) throw new ArgumentException("No product has the sku " + sku + " " + variantSku);
                order.OrderLines.Add(new OrderLine
                {
                    OrderLineId = Interlocked.Increment(ref _lastOrderLineId),
                    Sku = sku,
                    VariantSku = variantSku,
                    ProductName = product.Name,
                    Quantity = quantity
                });
            }
            if (executeBasketPipeline) ExecuteBasketPipeline();
        }

        /// <summary>Sets the line's quantity; 0 takes the line away.</summary>
        public static void UpdateLineItem(int orderLineId, int newQuantity)
        {
            var order = GetBasket(false).PurchaseOrder;
            var line = order.OrderLines.FirstOrDefault(x => x.OrderLineId == orderLineId);
            if (line == null) return;
            if (newQuantity == 0) order.OrderLines.Remove(line);
            else line.Quantity = newQuantity;
        }

        public static void ExecuteBasketPipeline()
        {
            PipelineFactory.Create<PurchaseOrder>("Basket").Execute(GetBasket(false).PurchaseOrder);
        }

        public static void EditBillingInformation(string firstName, string lastName, string emailAddress, string phoneNumber, string mobilePhoneNumber,
            string company, string line1, string line2, string postalCode, string city, string state, string attention, int countryId)
        {
            var order = Current(true);
            order.BillingAddress = Fill(order.BillingAddress ?? new OrderAddress { AddressName = "Billing", PurchaseOrder = order },
                firstName, lastName, emailAddress, phoneNumber, mobilePhoneNumber, company, line1, line2, postalCode, city, state, attention, countryId);
        }

        public static void EditShippingInformation(string firstName, string lastName, string emailAddress, string phoneNumber, string mobilePhoneNumber,
            string company, string line1, string line2, string postalCode, string city, string state, string attention, int countryId)
        {
            var order = Current(true);
            var address = order.OrderAddresses.FirstOrDefault(x => x.AddressName == "Shipment");
            if (address == null)
                order.OrderAddresses.Add(address = new OrderAddress { AddressName = "Shipment", PurchaseOrder = order });
            Fill(address, firstName, lastName, emailAddress, phoneNumber, mobilePhoneNumber, company, line1, line2, postalCode, city, state, attention, countryId);
        }

        /// <summary>The basket's shipping address; an empty one when none is set.</summary>
        public static OrderAddress GetShippingInformation()
        {
            var order = Current(true);
            return order.OrderAddresses.FirstOrDefault(x => x.AddressName == "Shipment") ?? new OrderAddress();
        }

        private static OrderAddress Fill(OrderAddress address, string firstName, string lastName, string emailAddress, string phoneNumber, string mobilePhoneNumber,
            string company, string line1, string line2, string postalCode, string city, string state, string attention, int countryId)
        {
            address.FirstName = firstName;
            address.LastName = lastName;
            address.EmailAddress = emailAddress;
            address.PhoneNumber = phoneNumber;
            address.MobilePhoneNumber = mobilePhoneNumber;
            address.CompanyName = company;
            address.Line1 = line1;
            address.Line2 = line2;
            address.PostalCode = postalCode;
            address.City = city;
            address.State = state;
            address.Attention = attention;
            address.Country = Country.Get(countryId);
            return address;
        }

        public static void CreatePayment(int paymentMethodId, decimal amount = -1, bool requestPayment = true, bool overwriteExisting = true)
        {
            var order = Current(true);
            var method = PaymentMethod.Get(paymentMethodId);
            if (overwriteExisting) order.Payments.Clear();
            // requestPayment is ignored here: no request reaches a payment provider, and the
            // payment keeps the fixed status set below. uCommerce sends the payment request to the
            // method's provider when requestPayment is true.
            var payment = new Payment
            {
                PaymentMethod = method,
                PaymentMethodName = method.Name,
                PaymentStatus = PaymentStatus.Get(10000001),
                Amount = amount < 0 ? order.OrderTotal.GetValueOrDefault() : amount
            };
            payment.Save();
            order.Payments.Add(payment);
        }

        public static void CreateShipment(int shippingMethodId, string addressName = "Shipment", bool overwriteExisting = true)
        {
            var order = Current(true);
            var method = ShippingMethod.Get(shippingMethodId);
            if (overwriteExisting) order.Shipments.Clear();
            order.Shipments.Add(new Shipment { ShippingMethod = method, ShipmentName = method.Name, ShipmentAddress = GetShippingInformation() });
        }

        public static ICollection<ShippingMethod> GetShippingMethods(Country country)
        {
            return ShippingMethod.Find(x => country != null && x.Countries.Contains(country.TwoLetterISORegionName));
        }

        public static ICollection<PaymentMethod> GetPaymentMethods(Country country)
        {
            return PaymentMethod.Find(x => country != null && x.Countries.Contains(country.TwoLetterISORegionName));
        }

        /// <summary>The payment methods of the basket's billing country.</summary>
        public static ICollection<PaymentMethod> GetPaymentMethods()
        {
            var order = Current(false);
            return GetPaymentMethods(order != null && order.BillingAddress != null ? order.BillingAddress.Country : null);
        }
    }

    public static class CatalogLibrary
    {
        /// <summary>The list price of the catalog's price group (the current one without a catalog),
        /// and your price after a campaign's percent off the product.</summary>
        public static PriceCalculation CalculatePrice(Product product, ProductCatalog catalog = null)
        {
            var priceGroup = catalog != null ? catalog.PriceGroup : SiteContext.Current.CatalogContext.CurrentPriceGroup;
            var price = product.PriceIn(priceGroup);
            if (price == null) return new PriceCalculation();
            var campaign = Campaign.OnProduct(product.Sku);
            var yourPrice = campaign == null ? price.Value : price.Value - campaign.UnitDiscount(price.Value);
            return new PriceCalculation { ListPrice = new PriceCalculation.Price(price.Value, priceGroup), YourPrice = new PriceCalculation.Price(yourPrice, priceGroup) };
        }

        public static Product GetProduct(string sku)
        {
            return Product.FirstOrDefault(x => x.Sku == sku && x.VariantSku == null);
        }

        public static Product GetProduct(int productId)
        {
            return Product.Get(productId);
        }

        public static Category GetCategory(int categoryId)
        {
            return Category.Get(categoryId);
        }

        public static ICollection<Product> GetProducts(Category category)
        {
            return category.ProductIds.Select(id => Product.Get(id)).Where(x => x != null).ToList();
        }

        /// <summary>Makes the price group the visitor's, for this request and, by a cookie, the next.</summary>
        public static void ChangePriceGroup(PriceGroup priceGroup, bool setCookie = true)
        {
            var http = HttpContext.Current;
            http.Items[CatalogContext.PriceGroupKey] = priceGroup.Id.ToString();
            if (setCookie) http.Response.SetCookie(new HttpCookie(CatalogContext.PriceGroupKey, priceGroup.Id.ToString()));
        }
    }

    public static class MarketingLibrary
    {
        public static void AddVoucher(string voucherCode)
        {
            var order = TransactionLibrary.GetBasket(true).PurchaseOrder;
            if (!order.Vouchers.Contains(voucherCode)) order.Vouchers.Add(voucherCode);
        }
    }

    public static class SearchLibrary
    {
        private static readonly Dictionary<int, Documents.Product> Documents = new Dictionary<int, Documents.Product>();

        /// <summary>The products of the category (all without one) shown on site whose facet
        /// properties hold one of the facet's values; a multi-value property is pipe-separated.</summary>
        public static IList<Documents.Product> GetProductsFor(Category category, IList<Facet> facets)
        {
            var products = category != null ? CatalogLibrary.GetProducts(category) : Product.Find(x => x.VariantSku == null);
            return products
                .Where(p => p.DisplayOnSite && facets.All(f => HasFacet(p, f)))
                .Select(Document).ToList();
        }

        private static bool HasFacet(Product product, Facet facet)
        {
            var property = product.GetProperty(facet.Name);
            var values = property == null ? new string[0] : ((string)property.GetValue()).Split('|');
            return facet.FacetValues.Count == 0 || facet.FacetValues.Any(v => values.Contains(v.Value));
        }

        /// <summary>The product's search document; the same one each time.</summary>
        internal static Documents.Product Document(Product product)
        {
            lock (Documents)
            {
                Documents.Product document;
                if (!Documents.TryGetValue(product.Id, out document))
                    Documents[product.Id] = document = new Documents.Product { Id = product.Id, Name = product.Name, Sku = product.Sku, CreatedOn = product.CreatedOn };
                return document;
            }
        }
    }
}

namespace UCommerce.Catalog
{
    public class PriceCalculation
    {
        public Price ListPrice { get; set; }
        public Price YourPrice { get; set; }

        public class Price
        {
            internal Price(decimal amount, PriceGroup priceGroup)
            {
                Amount = new Money(amount, priceGroup.Currency);
                AmountInclTax = new Money(Math.Round(amount * (1 + priceGroup.VATRate), 2), priceGroup.Currency);
            }

            public Money Amount { get; private set; }
            public Money AmountInclTax { get; private set; }
        }
    }

    public interface IUrlService
    {
        string GetUrl(ProductCatalog catalog, Category category, Product product);
    }

    /// <summary>Catalog, category and product names as lower-cased, hyphenated path segments.</summary>
    internal class UrlService : IUrlService
    {
        public string GetUrl(ProductCatalog catalog, Category category, Product product)
        {
            var names = new[] { catalog != null ? catalog.Name : null, category != null ? category.Name : null, product.Name };
            return "/" + string.Join("/", names.Where(x => x != null).Select(x => Regex.Replace(x.ToLowerInvariant(), "\\s+", "-")));
        }
    }
}

namespace UCommerce.Documents
{
    /// <summary>A product as the search index holds it.</summary>
    public class Product
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Sku { get; set; }
        public DateTime CreatedOn { get; set; }
    }
}

namespace UCommerce.Search.Facets
{
    public class Facet
    {
        public string Name { get; set; }
        public IList<FacetValue> FacetValues { get; set; }
    }

    public class FacetValue
    {
        public string Value { get; set; }
    }
}

namespace UCommerce.Runtime
{
    public class SiteContext
    {
        public static SiteContext Current { get; } = new SiteContext();
        public OrderContext OrderContext { get; } = new OrderContext();
        public CatalogContext CatalogContext { get; } = new CatalogContext();
    }

    public class OrderContext
    {
        public Api.Basket GetBasket()
        {
            return Api.TransactionLibrary.GetBasket(true);
        }
    }

    public class CatalogContext
    {
        internal const string PriceGroupKey = "priceGroup";

        /// <summary>
        /// This always takes the first catalog group, whatever the site, whereas uCommerce resolves
        /// the current store from the site being served.
        /// </summary>
        public ProductCatalogGroup CurrentCatalogGroup { get { return ProductCatalogGroup.All().First(); } }
        public ProductCatalog CurrentCatalog { get { return CurrentCatalogGroup.ProductCatalogs.First(); } }

        /// <summary>The visitor's price group, else the current catalog's.</summary>
        public PriceGroup CurrentPriceGroup
        {
            get
            {
                var http = HttpContext.Current;
                var cookie = http != null ? http.Request.Cookies[PriceGroupKey] : null;
                var id = http != null ? http.Items[PriceGroupKey] ?? (cookie != null ? cookie.Value : null) : null;
                return (id != null ? PriceGroup.Get(id) : null) ?? CurrentCatalog.PriceGroup;
            }
        }
    }
}

namespace UCommerce.Pipelines
{
    public interface IPipeline<T>
    {
        void Execute(T subject);
    }

    public static class PipelineFactory
    {
        private class Pipeline<T> : IPipeline<T>
        {
            private readonly Action<T> _run;
            public Pipeline(Action<T> run) { _run = run; }
            public void Execute(T subject) { _run(subject); }
        }

        /// <summary>"Basket", "Checkout" or "ProductReview"; null for a name that has no pipeline.</summary>
        public static IPipeline<T> Create<T>(string name)
        {
            Delegate run;
            switch (name)
            {
                case "Basket": run = (Action<PurchaseOrder>)BasketPipeline.Run; break;
                case "Checkout": run = (Action<PurchaseOrder>)Checkout; break;
                case "ProductReview": run = (Action<ProductReview>)(review => review.Save()); break;
                default: return null;
            }
            return new Pipeline<T>((Action<T>)run);
        }

        private static void Checkout(PurchaseOrder order)
        {
            order.OrderStatus = "NewOrder";
            order.CompletedDate = DateTime.Now;
            if (string.IsNullOrEmpty(order.OrderNumber)) order.OrderNumber = "WX-" + (1000 + order.Id);
        }
    }

    /// <summary>Computes the basket's lines, discounts, shipping, payment, VAT and totals.</summary>
    internal static class BasketPipeline
    {
        internal static void Run(PurchaseOrder order)
        {
            var priceGroup = SiteContext.Current.CatalogContext.CurrentPriceGroup;
            var vat = priceGroup.VATRate;
            var currency = order.BillingCurrency = priceGroup.Currency;
            order.Discounts.Clear();
            foreach (var line in order.OrderLines)
            {
                var product = Product.FirstOrDefault(x => x.Sku == line.Sku && x.VariantSku == line.VariantSku);
                var campaign = Campaign.OnProduct(line.Sku);
                line.Price = product.PriceIn(priceGroup).GetValueOrDefault();
                line.VATRate = vat;
                line.UnitDiscount = campaign == null ? 0 : campaign.UnitDiscount(line.Price);
                line.Discount = line.UnitDiscount.Value * line.Quantity;
                line.VAT = Math.Round((line.Price - line.UnitDiscount.Value) * vat, 2);
                line.Total = (line.Price - line.UnitDiscount.Value + line.VAT) * line.Quantity;
                if (campaign == null) continue;
                var discount = new Discount { CampaignItemName = campaign.Name, AmountOffTotal = line.Discount };
                discount.OrderLines.Add(line);
                order.Discounts.Add(discount);
            }
            foreach (var campaign in order.Vouchers.Select(code => Campaign.FirstOrDefault(x => x.Voucher == code)).Where(x => x != null))
                order.Discounts.Add(new Discount { CampaignItemName = campaign.Name, AmountOffTotal = campaign.AmountOff });
            foreach (var shipment in order.Shipments)
            {
                var price = shipment.ShippingMethod.GetPriceForCurrency(currency);
                shipment.ShipmentPrice = price != null ? price.Price : 0;
                shipment.TaxRate = vat;
                shipment.Tax = Math.Round(shipment.ShipmentPrice * vat, 2);
                shipment.ShipmentTotal = shipment.ShipmentPrice + shipment.Tax;
            }
            foreach (var payment in order.Payments)
            {
                payment.Fee = payment.PaymentMethod.GetFeeForCurrency(currency).Fee;
                payment.FeeTotal = payment.Fee + Math.Round(payment.Fee * vat, 2);
            }
            var orderDiscount = order.Discounts.Where(x => x.OrderLines.Count == 0).Sum(x => x.AmountOffTotal);
            var orderDiscountTax = Math.Round(orderDiscount * vat, 2);
            order.SubTotal = order.OrderLines.Sum(x => x.Total.Value);
            order.DiscountTotal = order.Discounts.Sum(x => x.AmountOffTotal);
            order.ShippingTotal = order.Shipments.Sum(x => x.ShipmentTotal);
            order.PaymentTotal = order.Payments.Sum(x => x.FeeTotal);
            order.TaxTotal = order.OrderLines.Sum(x => x.VAT * x.Quantity) + order.Shipments.Sum(x => x.Tax)
                + order.Payments.Sum(x => x.FeeTotal - x.Fee) - orderDiscountTax;
            order.OrderTotal = order.SubTotal + order.ShippingTotal + order.PaymentTotal - orderDiscount - orderDiscountTax;
        }
    }
}

namespace UCommerce.Extensions
{
    public static class PaymentMethodExtensions
    {
        /// <summary>The payment method's provider settings as dynamic members.</summary>
        public static dynamic DynamicProperty<T>(this PaymentMethod paymentMethod)
        {
            IDictionary<string, object> properties = new ExpandoObject();
            foreach (var property in paymentMethod.Properties)
                properties[property.Key] = property.Value;
            return properties;
        }
    }
}
