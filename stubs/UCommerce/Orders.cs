// Stand-in for uCommerce's order entities (host e-commerce platform). A basket is a purchase
// order whose status is "Basket"; the "Checkout" pipeline turns it into an order.
using System;
using System.Collections.Generic;

namespace UCommerce.EntitiesV2
{
    public class PurchaseOrder : Entity<PurchaseOrder>
    {
        public int OrderId { get { return Id; } }
        public Guid BasketId { get; set; }
        public string OrderStatus { get; set; }
        public string OrderNumber { get; set; }
        public DateTime? CompletedDate { get; set; }
        public Currency BillingCurrency { get; set; }
        public ProductCatalogGroup ProductCatalogGroup { get; set; }
        public string Note { get; set; }
        public Customer Customer { get; set; }
        public OrderAddress BillingAddress { get; set; }
        public bool HasBillingAddress { get { return BillingAddress != null; } }
        public ICollection<OrderAddress> OrderAddresses { get; } = new List<OrderAddress>();
        public ICollection<OrderLine> OrderLines { get; } = new List<OrderLine>();
        public ICollection<Shipment> Shipments { get; } = new List<Shipment>();
        public ICollection<Payment> Payments { get; } = new List<Payment>();
        public ICollection<Discount> Discounts { get; } = new List<Discount>();
        /// <summary>The voucher codes the shopper has entered.</summary>
        public ICollection<string> Vouchers { get; } = new List<string>();
        public decimal? SubTotal { get; set; }
        public decimal? TaxTotal { get; set; }
        public decimal? DiscountTotal { get; set; }
        public decimal? ShippingTotal { get; set; }
        public decimal? PaymentTotal { get; set; }
        public decimal? OrderTotal { get; set; }
    }

    public class OrderLine
    {
        public int OrderLineId { get; set; }
        public string Sku { get; set; }
        public string VariantSku { get; set; }
        public string ProductName { get; set; }
        public int Quantity { get; set; }
        /// <summary>Unit price without VAT.</summary>
        public decimal Price { get; set; }
        /// <summary>VAT of one unit, after its discount.</summary>
        public decimal VAT { get; set; }
        public decimal VATRate { get; set; }
        public decimal? UnitDiscount { get; set; }
        /// <summary>The discount of the whole line.</summary>
        public decimal Discount { get; set; }
        public decimal? Total { get; set; }
        public ICollection<OrderProperty> OrderProperties { get; } = new List<OrderProperty>();
    }

    public class OrderProperty
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class OrderAddress
    {
        public string AddressName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNumber { get; set; }
        public string MobilePhoneNumber { get; set; }
        public string CompanyName { get; set; }
        public string Line1 { get; set; }
        public string Line2 { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Attention { get; set; }
        public Country Country { get; set; }
        public PurchaseOrder PurchaseOrder { get; set; }
    }

    public class Shipment
    {
        public string ShipmentName { get; set; }
        public ShippingMethod ShippingMethod { get; set; }
        public OrderAddress ShipmentAddress { get; set; }
        /// <summary>Price without VAT.</summary>
        public decimal ShipmentPrice { get; set; }
        public decimal TaxRate { get; set; }
        public decimal Tax { get; set; }
        public decimal ShipmentTotal { get; set; }
        public ICollection<Discount> Discounts { get; } = new List<Discount>();
    }

    public class Payment : Entity<Payment>
    {
        public string PaymentMethodName { get; set; }
        public PaymentMethod PaymentMethod { get; set; }
        public PaymentStatus PaymentStatus { get; set; }
        public string ReferenceId { get; set; }
        public decimal Amount { get; set; }
        /// <summary>Fee without VAT.</summary>
        public decimal Fee { get; set; }
        public decimal FeeTotal { get; set; }
    }

    public class Discount
    {
        public string CampaignItemName { get; set; }
        /// <summary>The amount off, without VAT.</summary>
        public decimal AmountOffTotal { get; set; }
        /// <summary>The lines it applies to; none for a discount on the order.</summary>
        public ICollection<OrderLine> OrderLines { get; } = new List<OrderLine>();
    }
}
