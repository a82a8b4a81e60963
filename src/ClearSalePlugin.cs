using System.Collections.Generic;
using Nop.Core.Domain.Orders;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Plugins;

namespace Nop.Plugin.Orders.ClearSale
{
    /// <summary>
    /// Represents the ClearSale plugin
    /// </summary>
    public class ClearSalePlugin : BasePlugin, IWidgetPlugin
    {
        #region Fields

        private readonly ISettingService _settingService;

        #endregion

        #region Ctor

        public ClearSalePlugin(ISettingService settingService)
        {
            this._settingService = settingService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets a configuration page URL
        /// </summary>
        public override string GetConfigurationPageUrl()
        {
            return "/Admin/ClearSale/Configure";
        }

        /// <summary>
        /// Gets widget zones where this widget should be rendered
        /// </summary>
        public IList<string> GetWidgetZones()
        {
            return new List<string> { "head_html_tag" };
        }

        /// <summary>
        /// Gets a name of a view component for displaying widget
        /// </summary>
        public string GetWidgetViewComponentName(string widgetZone)
        {
            return "WidgetsClearSale";
        }

        /// <summary>
        /// Install the plugin
        /// </summary>
        public override void Install()
        {
            _settingService.SaveSetting(new ClearSaleSettings
            {
                Environment = (int)Domain.EnvironmentType.SANDBOX,
                AnalysisLocation = "USA",
                ApprovedClearSale = (int)OrderStatus.Processing,
                ReprovedClearSale = (int)OrderStatus.Cancelled,
                CancelledClearSale = (int)OrderStatus.Cancelled,
                PaymentMethod = string.Empty,
                TrackingScript = string.Empty
            });
        }

        /// <summary>
        /// Uninstall the plugin
        /// </summary>
        public override void Uninstall()
        {
            _settingService.DeleteSetting<ClearSaleSettings>();
        }

        #endregion
    }
}
