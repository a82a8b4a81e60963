/*
 * Carries the plugin's options as one ISettings object that ISettingService loads and saves as a
 * whole; Install in ClearSalePlugin writes the first values and Uninstall deletes them.
 */
using Nop.Core.Configuration;

namespace Nop.Plugin.Orders.ClearSale
{
    /// <summary>
    /// Represents the settings of the ClearSale plugin
    /// </summary>
    public class ClearSaleSettings : ISettings
    {
        public string ApiKey { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        /// <summary>
        /// Holds a Domain.EnvironmentType value as a number; Install stores SANDBOX.
        /// </summary>
        public int Environment { get; set; }
        public string AnalysisLocation { get; set; }
        /// <summary>
        /// These three hold OrderStatus numbers; on install they are Processing, Cancelled and
        /// Cancelled.
        /// </summary>
        public int ApprovedClearSale { get; set; }
        public int ReprovedClearSale { get; set; }
        public int CancelledClearSale { get; set; }
        public int EnableTransactionLog { get; set; }
        public string PaymentMethod { get; set; }
        public int ListId { get; set; }
        public string SmtpKey { get; set; }
        public int SenderId { get; set; }
        public bool UseSmtp { get; set; }
        public int EmailAccountId { get; set; }
        public bool UseSmsNotifications { get; set; }
        public string SmsSenderName { get; set; }
        public string StoreOwnerPhoneNumber { get; set; }
        public bool UseMarketingAutomation { get; set; }
        public string MarketingAutomationKey { get; set; }
        /// <summary>
        /// Script text in which the ClearSaleDefaults placeholders {TRACKING_ID} and
        /// {CUSTOMER_EMAIL} get replaced before the page shows it.
        /// </summary>
        public string TrackingScript { get; set; }
    }
}
