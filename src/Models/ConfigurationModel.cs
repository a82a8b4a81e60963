/*
 * Carries the admin configuration form in both directions: its value fields mirror
 * ClearSaleSettings, and the SelectListItem lists fill the page's drop-downs from which those
 * values are picked.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Nop.Plugin.Orders.ClearSale.Models
{
    public class ConfigurationModel
    {
        public int ActiveStoreScopeConfiguration { get; set; }
        public string ApiKey { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        /// <summary>
        /// EnvironmentType number picked from EnvLists; the page lists 1 as SANDBOX and 2 as
        /// PRODUCTION.
        /// </summary>
        public int Environment { get; set; }
        public string AnalysisLocation { get; set; }
        /// <summary>
        /// Order status numbers picked from OrderStatusLists, where 30 shows as Complete and 20 as
        /// Processing; an empty posted value for any of these ints makes the form invalid, and then
        /// nothing is saved.
        /// </summary>
        public int ApprovedClearSale { get; set; }
        public int ReprovedClearSale { get; set; }
        public int CancelledClearSale { get; set; }
        /// <summary>
        /// Picked from ConfirmLists, where 1 shows as Yes.
        /// </summary>
        public int EnableTransactionLog { get; set; }
        /// <summary>
        /// Unlike the single string in ClearSaleSettings, this holds every selected method, each as
        /// the system name without dots, a dash and the friendly name, e.g. "PaymentsManual -
        /// Credit Card"; posting none leaves an empty string in the settings.
        /// </summary>
        public IList<string> PaymentMethod { get; set; } = new List<string>();

        public IList<SelectListItem> EnvLists { get; set; } = new List<SelectListItem>();
        public IList<SelectListItem> CountryList { get; set; } = new List<SelectListItem>();
        public IList<SelectListItem> ConfirmLists { get; set; } = new List<SelectListItem>();
        public IList<SelectListItem> OrderStatusLists { get; set; } = new List<SelectListItem>();
        public IList<SelectListItem> PaymentMethodLists { get; set; } = new List<SelectListItem>();

        public int ListId { get; set; }
        public bool ListId_OverrideForStore { get; set; }
        public string SmtpKey { get; set; }
        public int SenderId { get; set; }
        public bool SenderId_OverrideForStore { get; set; }
        public bool UseSmtp { get; set; }
        public bool UseSmtp_OverrideForStore { get; set; }
        public bool UseSmsNotifications { get; set; }
        public bool UseSmsNotifications_OverrideForStore { get; set; }
        public string SmsSenderName { get; set; }
        public bool SmsSenderName_OverrideForStore { get; set; }
        public string StoreOwnerPhoneNumber { get; set; }
        public bool UseMarketingAutomation { get; set; }
        public bool UseMarketingAutomation_OverrideForStore { get; set; }
        public string TrackingScript { get; set; }
        public bool HideGeneralBlock { get; set; }
        public string AllowedTokens { get; set; }
    }
}
