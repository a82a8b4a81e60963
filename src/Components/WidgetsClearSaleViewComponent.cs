/*
 * Inserts the marketing-automation tracking script into a widget zone. If the setting is off, it
 * returns empty content. Otherwise it fills the stored script template's placeholders with the
 * configured key and the customer's email, and hands the text to the PublicInfo view.
 */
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
        private readonly ClearSaleSettings _clearSaleSettings;

        public WidgetsClearSaleViewComponent(IWorkContext workContext,
            ClearSaleSettings clearSaleSettings)
        {
            this._workContext = workContext;
            this._clearSaleSettings = clearSaleSettings;
        }
        public IViewComponentResult Invoke(string widgetZone, object additionalData)
        {
            string output = string.Empty;
            if (!_clearSaleSettings.UseMarketingAutomation)
                return Content(output);

            // Guests get an empty email. For registered customers, single quotes are
            // backslash-escaped so the address can sit inside a quoted script string.
            string email = !_workContext.CurrentCustomer.IsGuest() ? _workContext.CurrentCustomer.Email?.Replace("'", "\\'") : string.Empty;

            // A newline is appended before the placeholders are replaced.
            output = (_clearSaleSettings.TrackingScript + System.Environment.NewLine)
                .Replace(ClearSaleDefaults.TrackingScriptId, _clearSaleSettings.MarketingAutomationKey)
                .Replace(ClearSaleDefaults.TrackingScriptCustomerEmail, email);
            return View("~/Plugins/Orders.ClearSale/Views/PublicInfo.cshtml", output);
        }
    }
}
