/*
 * Applies a voucher code to the current basket over a POST call. The code is added through
 * MarketingLibrary, the basket order is saved, and the basket pipeline is rerun so totals reflect
 * the voucher. The response carries no data.
 */
using System.Web;
using System.Web.Http;
using UCommerce.Api;
using UCommerce.EntitiesV2;
using Umbraco.Web;
using Umbraco.Web.WebApi;

namespace Wellenix.Services
{
    public class VoucherController : UmbracoApiController
    {
        [HttpPost]
        public SetVoucherResponse Set(SetVoucherRequest request)
        { 
            var basket = TransactionLibrary.GetBasket(false).PurchaseOrder;
            MarketingLibrary.AddVoucher(request.VoucherCode);
            basket.Save();
            TransactionLibrary.ExecuteBasketPipeline();
            return new SetVoucherResponse();
        }
    }

    public class SetVoucherResponse
    {
        public SetVoucherResponse()
        {

        }
    }
    
    public class SetVoucherRequest
    {
        public string VoucherCode { get; set; }
    }
}
