/*
 * The order summary that CommerceHelper.FromPurchaseOrder builds from a placed purchase order.
 */
using System.Collections.Generic;

namespace Wellenix.Models.Order
{
    public class ValderenOrder
    {
        public int OrderID { get; set; }
        public string OrderNumber { get; set; }
        public string Store { get; set; }
        public string Currency { get; set; }
        public string Note { get; set; }
        public ValderenAddress ShippingAddress { get; set; }
        public int ShippingMethodID { get; set; }
        public string ShippingMethod { get; set; }
        public decimal ShippingFee { get; set; }
        /// <summary>
        /// Shipping and payment fees each come as a pair, without and with tax, as in
        /// ValderenDiscount. Nothing here derives one from the other, so both must be set.
        /// </summary>
        public decimal ShippingFeeWithTax { get; set; }
        public string PaymentMethod { get; set; }
        public string PaymentMethodProvider { get; set; }
        public int PaymentMethodID { get; set; }
        public decimal PaymentFee { get; set; }
        public decimal PaymentFeeWithTax { get; set; }
        public decimal SubTotal { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal TaxPercent { get; set; }
        /// <summary>
        /// Lines and AppliedDiscounts have no initializer, so they are null rather than empty on a
        /// new instance. Code that fills or reads an order must assign them or check them before
        /// iterating.
        /// </summary>
        public List<ValderenOrderLine> Lines { get; set; }
        public List<ValderenDiscount> AppliedDiscounts { get; set; }
        public decimal OrderTotal { get; set; }
    }
}
