using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Components;
using Nop.Core;
using Nop.Core.Domain.Customers;

namespace Nop.Plugin.Orders.ClearSale.Components
{
    [ViewComponent(Name = "WidgetsClearSale")]
    public class WidgetsClearSaleViewComponent : NopViewComponent
    {
        private readonly IWorkContext _workContext;
        private readonly ClearSaleSettings _ClearSaleSettings;

        public WidgetsClearSaleViewComponent(IWorkContext workContext,
            ClearSaleSettings ClearSaleSettings)
        {
            this._workContext = workContext;
            this._ClearSaleSettings = ClearSaleSettings;
        }
        public IViewComponentResult Invoke(string widgetZone, object additionalData)
        {
            string output = string.Empty;
            if (!_ClearSaleSettings.UseMarketingAutomation)
                return Content(output);

            string email = !_workContext.CurrentCustomer.IsGuest() ? _workContext.CurrentCustomer.Email?.Replace("'", "\\'") : string.Empty;

            output = (_ClearSaleSettings.TrackingScript + System.Environment.NewLine)
                .Replace(ClearSaleDefaults.TrackingScriptId, _ClearSaleSettings.MarketingAutomationKey)
                .Replace(ClearSaleDefaults.TrackingScriptCustomerEmail, email);
            return View("~/Plugins/Orders.ClearSale/Views/PublicInfo.cshtml", output);
        }
    }
}
