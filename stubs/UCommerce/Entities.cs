// Stand-in for uCommerce's catalog, market and marketing entities (host e-commerce platform).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using UCommerce.EntitiesV2.Definitions;

namespace UCommerce.EntitiesV2
{
    public class Currency : Entity<Currency>
    {
        public string ISOCode { get; set; }
        public string Name { get; set; }
    }

    public class PriceGroup : Entity<PriceGroup>
    {
        public string Name { get; set; }
        public int CurrencyId { get; set; }
        public decimal VATRate { get; set; }
        public Currency Currency { get { return Currency.Get(CurrencyId); } }
    }

    public class Country : Entity<Country>
    {
        public int CountryId { get { return Id; } }
        public string Name { get; set; }
        public string TwoLetterISORegionName { get; set; }
    }

    public class ProductCatalogGroup : Entity<ProductCatalogGroup>
    {
        public string Name { get; set; }
        public ICollection<ProductCatalog> ProductCatalogs { get { return ProductCatalog.Find(x => x.ProductCatalogGroupId == Id); } }
    }

    public class ProductCatalog : Entity<ProductCatalog>
    {
        public string Name { get; set; }
        public int ProductCatalogGroupId { get; set; }
        public int PriceGroupId { get; set; }
        public PriceGroup PriceGroup { get { return PriceGroup.Get(PriceGroupId); } }
    }

    public class Category : Entity<Category>
    {
        public int CategoryId { get { return Id; } }
        public string Name { get; set; }
        public List<int> ProductIds { get; set; }
    }

    public class DataType : Entity<DataType>
    {
        public string DefinitionName { get; set; }
        public List<DataTypeEnum> DataTypeEnums { get; set; }
    }

    public class DataTypeEnum
    {
        public string Value { get; set; }
        /// <summary>Display names by culture.</summary>
        public Dictionary<string, string> Names { get; set; }

        public DataTypeEnumDescription GetDescription(string cultureCode)
        {
            var name = Names.FirstOrDefault(x => string.Equals(x.Key, cultureCode, StringComparison.OrdinalIgnoreCase)).Value;
            return new DataTypeEnumDescription { DisplayName = name ?? Value };
        }
    }

    public class DataTypeEnumDescription
    {
        public string DisplayName { get; set; }
    }

    public class ProductDefinitionField : Entity<ProductDefinitionField>, IDefinitionField
    {
        public string Name { get; set; }
        public bool DisplayOnSite { get; set; }
    }

    public class ProductProperty : IProperty
    {
        public ProductDefinitionField ProductDefinitionField { get; set; }
        public string Value { get; set; }
        public object GetValue() { return Value; }
        public IDefinitionField GetDefinitionField() { return ProductDefinitionField; }
    }

    public class ProductDescription
    {
        public string CultureCode { get; set; }
        public string DisplayName { get; set; }
        public string ShortDescription { get; set; } = "";
        public string LongDescription { get; set; } = "";
        /// <summary>The product's multilingual properties in this culture, by field name.</summary>
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    public class Product : Entity<Product>
    {
        public int ProductId { get { return Id; } }
        /// <summary>Set on a variant: the product it varies.</summary>
        public int? ParentProductId { get; set; }
        public string Sku { get; set; }
        public string VariantSku { get; set; }
        public string Name { get; set; }
        public bool DisplayOnSite { get; set; }
        public bool AllowOrdering { get; set; }
        public string PrimaryImageMediaId { get; set; }
        public DateTime CreatedOn { get; set; }
        /// <summary>The values of the fields that are not multilingual, by field name.</summary>
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
        public List<ProductDescription> ProductDescriptions { get; set; } = new List<ProductDescription>();
        /// <summary>Unit prices without VAT, by price group id. A variant without one has its product's.</summary>
        public Dictionary<int, decimal> Prices { get; set; } = new Dictionary<int, decimal>();
        [JsonIgnore]
        public ICollection<ProductReview> ProductReviews { get; } = new List<ProductReview>();

        public ICollection<ProductProperty> ProductProperties
        {
            get { return Properties.Select(x => Property(x.Key, x.Value)).ToList(); }
        }

        public ICollection<Product> Variants
        {
            get { return Find(x => x.ParentProductId == Id); }
        }

        public decimal? PriceIn(PriceGroup priceGroup)
        {
            decimal price;
            if (Prices.TryGetValue(priceGroup.Id, out price)) return price;
            return ParentProductId.HasValue ? Get(ParentProductId.Value).PriceIn(priceGroup) : (decimal?)null;
        }

        /// <summary>The description in that culture; the product's name when it has none.</summary>
        public ProductDescription GetDescription(string cultureCode)
        {
            return ProductDescriptions.FirstOrDefault(x => string.Equals(x.CultureCode, cultureCode, StringComparison.OrdinalIgnoreCase))
                ?? new ProductDescription { CultureCode = cultureCode, DisplayName = Name };
        }

        /// <summary>A field that is not multilingual, else the field in the current culture.</summary>
        public IProperty GetProperty(string name)
        {
            string value;
            if (Properties.TryGetValue(name, out value)) return Property(name, value);
            return GetProperties(Thread.CurrentThread.CurrentCulture.Name).FirstOrDefault(x => x.GetDefinitionField().Name == name);
        }

        public IEnumerable<IProperty> GetProperties(string cultureCode)
        {
            return GetDescription(cultureCode).Properties.Select(x => (IProperty)Property(x.Key, x.Value));
        }

        public void AddProductReview(ProductReview review)
        {
            ProductReviews.Add(review);
        }

        private static ProductProperty Property(string name, string value)
        {
            var field = ProductDefinitionField.FirstOrDefault(x => x.Name == name) ?? new ProductDefinitionField { Name = name };
            return new ProductProperty { ProductDefinitionField = field, Value = value };
        }
    }

    public class ProductReviewStatus : Entity<ProductReviewStatus>
    {
        public string Name { get; set; }
    }

    public class ProductReview : Entity<ProductReview>
    {
        public ProductCatalogGroup ProductCatalogGroup { get; set; }
        public ProductReviewStatus ProductReviewStatus { get; set; }
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public Product Product { get; set; }
        public Customer Customer { get; set; }
        public int? Rating { get; set; }
        public string ReviewHeadline { get; set; }
        public string ReviewText { get; set; }
        public string Ip { get; set; }
    }

    public class Customer : Entity<Customer>
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
    }

    public class ShippingMethod : Entity<ShippingMethod>
    {
        public string Name { get; set; }
        /// <summary>Two-letter codes of the countries it ships to.</summary>
        public List<string> Countries { get; set; }
        /// <summary>Prices without VAT, by currency ISO code.</summary>
        public Dictionary<string, decimal> Prices { get; set; }
        /// <summary>Descriptions by culture.</summary>
        public Dictionary<string, string> Descriptions { get; set; }

        public ShippingMethodPrice GetPriceForCurrency(Currency currency)
        {
            decimal price;
            return Prices.TryGetValue(currency.ISOCode, out price) ? new ShippingMethodPrice { Price = price } : null;
        }

        public ShippingMethodDescription GetDescription(string cultureCode)
        {
            return new ShippingMethodDescription { Description = Describe(Descriptions, cultureCode) };
        }

        internal static string Describe(Dictionary<string, string> descriptions, string cultureCode)
        {
            return descriptions.FirstOrDefault(x => string.Equals(x.Key, cultureCode, StringComparison.OrdinalIgnoreCase)).Value;
        }
    }

    public class ShippingMethodPrice
    {
        public decimal Price { get; set; }
    }

    public class ShippingMethodDescription
    {
        public string Description { get; set; }
    }

    public class PaymentMethod : Entity<PaymentMethod>
    {
        public string Name { get; set; }
        public string DefinitionName { get; set; }
        public List<string> Countries { get; set; }
        /// <summary>Fees without VAT, by currency ISO code.</summary>
        public Dictionary<string, decimal> Fees { get; set; }
        public Dictionary<string, string> Descriptions { get; set; }
        public int? ImageMediaId { get; set; }
        /// <summary>The payment provider's settings, read through DynamicProperty.</summary>
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();

        public Definition Definition { get { return new Definition { Name = DefinitionName }; } }

        public PaymentMethodFee GetFeeForCurrency(Currency currency)
        {
            decimal fee;
            return new PaymentMethodFee { Fee = Fees != null && Fees.TryGetValue(currency.ISOCode, out fee) ? fee : 0 };
        }

        public PaymentMethodDescription GetDescription(string cultureCode)
        {
            return new PaymentMethodDescription { Description = ShippingMethod.Describe(Descriptions, cultureCode) };
        }
    }

    public class Definition
    {
        public string Name { get; set; }
    }

    public class PaymentMethodFee
    {
        public decimal Fee { get; set; }
    }

    public class PaymentMethodDescription
    {
        public string Description { get; set; }
    }

    public class PaymentStatus : Entity<PaymentStatus>
    {
        public int PaymentStatusId { get { return Id; } }
        public string Name { get; set; }
    }

    /// <summary>A campaign item: an amount off the order for a voucher code, or a percent off one product.</summary>
    public class Campaign : Entity<Campaign>
    {
        public string Name { get; set; }
        public string Voucher { get; set; }
        public decimal AmountOff { get; set; }
        public string Sku { get; set; }
        public decimal PercentOff { get; set; }

        /// <summary>The campaign that takes a percent off the product, if any.</summary>
        internal static Campaign OnProduct(string sku)
        {
            return FirstOrDefault(x => x.Sku == sku && x.PercentOff > 0);
        }

        internal decimal UnitDiscount(decimal price)
        {
            return Math.Round(price * PercentOff / 100, 2);
        }
    }
}

namespace UCommerce.EntitiesV2.Definitions
{
    public interface IDefinitionField
    {
        string Name { get; }
    }

    public interface IProperty
    {
        object GetValue();
        IDefinitionField GetDefinitionField();
    }
}
