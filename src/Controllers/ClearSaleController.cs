/*
 * Serves the plugin's admin configuration page and the endpoints that post back order decisions.
 * PrepareModel fills the select lists and the settings for the active store scope. The GET
 * Configure shows that model, and the POST Configure saves the submitted values for the scope and
 * then rebuilds the page through the GET action. ConfirmOrder checks the clearsale-apikey header
 * against the stored ApiKey, maps the reported status code to confirmed, denied or cancelled, adds
 * a private order note and sets the order status from the matching setting. LogItem writes a log
 * entry only when transaction logging is set to 1.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Rendering;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Infrastructure;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using System;
using System.Linq;
using Nop.Services.Stores;
using Nop.Plugin.Orders.ClearSale.Models;
using Nop.Core.Caching;
using Nop.Core.Domain.Logging;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Plugin.Orders.ClearSale.Controllers
{
    public class ClearSaleController : BasePluginController
    {
        #region Fields

        private readonly IEmailAccountService _emailAccountService;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly ILocalizationService _localizationService;
        private readonly ILogger _logger;
        private readonly IMessageTemplateService _messageTemplateService;
        private readonly IMessageTokenProvider _messageTokenProvider;
        private readonly INotificationService _notificationService;
        private readonly ISettingService _settingService;
        private readonly IStaticCacheManager _cacheManager;
        private readonly IStoreContext _storeContext;
        private readonly IStoreMappingService _storeMappingService;
        private readonly IStoreService _storeService;
        private readonly IWorkContext _workContext;
        private readonly MessageTemplatesSettings _messageTemplatesSettings;
        private readonly IOrderService _orderService;
        private readonly IPaymentPluginManager _paymentPluginManager;

        #endregion

        #region Ctor

        public ClearSaleController(IEmailAccountService emailAccountService,
            IGenericAttributeService genericAttributeService,
            ILocalizationService localizationService,
            ILogger logger,
            IMessageTemplateService messageTemplateService,
            IMessageTokenProvider messageTokenProvider,
            INotificationService notificationService,
            ISettingService settingService,
            IStaticCacheManager cacheManager,
            IStoreContext storeContext,
            IStoreMappingService storeMappingService,
            IStoreService storeService,
            IWorkContext workContext,
            MessageTemplatesSettings messageTemplatesSettings,
            IOrderService orderService,
            IPaymentPluginManager paymentPluginManager)
        {
            this._emailAccountService = emailAccountService;
            this._genericAttributeService = genericAttributeService;
            this._localizationService = localizationService;
            this._logger = logger;
            this._messageTemplateService = messageTemplateService;
            this._messageTokenProvider = messageTokenProvider;
            this._notificationService = notificationService;
            this._settingService = settingService;
            this._cacheManager = cacheManager;
            this._storeContext = storeContext;
            this._storeMappingService = storeMappingService;
            this._storeService = storeService;
            this._workContext = workContext;
            this._messageTemplatesSettings = messageTemplatesSettings;
            this._orderService = orderService;
            this._paymentPluginManager = paymentPluginManager;
        }

        #endregion

        #region Plugin Methods

        /// <summary>
        /// Prepare the model
        /// </summary>
        /// <param name="model">ClearSale model</param>
        private void PrepareModel(ConfigurationModel model)
        {
            //load settings for a chosen store scope
            var storeScope = _storeContext.ActiveStoreScopeConfiguration;
            // Settings come from the store scope currently chosen in the admin area, so the form
            // shows that scope's values.
            var clearSaleSettings = _settingService.LoadSetting<ClearSaleSettings>(storeScope);

            foreach (var envType in Enum.GetValues(typeof(Domain.EnvironmentType)))
            {
                // Text is the enum name and value is its number as a string, e.g. SANDBOX gives
                // ("SANDBOX", "1").
                model.EnvLists.Add(new SelectListItem(Enum.GetName(typeof(Domain.EnvironmentType), envType), ((int)envType).ToString()));
            }

            model.CountryList.Add(new SelectListItem("USA", "USA"));
            model.CountryList.Add(new SelectListItem("BRA", "BRA"));

            // The confirm choices post the strings "1" and "0" rather than booleans.
            model.ConfirmLists.Add(new SelectListItem("Yes", "1"));
            model.ConfirmLists.Add(new SelectListItem("No", "0"));

            // Each payment plugin is identified by the string "view component name - descriptor".
            // POST Configure stores the chosen strings, and the preselection below matches them
            // exactly, so this format must stay the same in both places.
            var paymentMethods = _paymentPluginManager.LoadAllPlugins().Select(x => $"{x.GetPublicViewComponentName()} - {x.PluginDescriptor}").ToList();
            // The first entry has an empty value and acts as the prompt for the order status
            // dropdowns.
            model.OrderStatusLists.Add(new SelectListItem("Please select an option", ""));
            foreach (var orderStatus in Enum.GetValues(typeof(OrderStatus)))
            {
                // Order status options carry the numeric enum value, which is what the Approved,
                // Reproved and Cancelled settings store.
                model.OrderStatusLists.Add(new SelectListItem(Enum.GetName(typeof(OrderStatus), orderStatus), ((int)orderStatus).ToString()));
            }
            // The stored list looks like "[A - d1],[B - d2]". Splitting on commas drops empty
            // pieces, and trimming brackets from both ends yields "A - d1" and "B - d2" for
            // matching.
            var selectedPaymentMethods = clearSaleSettings.PaymentMethod.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(idValue => idValue.Trim('[', ']')).ToList();
            for (int i = 0; i <= paymentMethods.Count - 1; i++)
            {
                // The match is exact string equality, so a plugin whose name or descriptor text
                // changes is no longer preselected.
                if (selectedPaymentMethods.Contains(paymentMethods[i]))
                {
                    model.PaymentMethodLists.Add(new SelectListItem(paymentMethods[i], paymentMethods[i], true));
                }
                else
                {
                    model.PaymentMethodLists.Add(new SelectListItem(paymentMethods[i], paymentMethods[i]));
                }
            }
            
            // With invalid model state, as when the POST action falls back here, only the select
            // lists are filled and the stored settings are not copied into the model.
            if (!ModelState.IsValid)
                return;

            model.ActiveStoreScopeConfiguration = storeScope;
            
            model.ApiKey = clearSaleSettings.ApiKey;
            model.ClientId = clearSaleSettings.ClientId;
            model.ClientSecret = clearSaleSettings.ClientSecret;
            model.Environment = clearSaleSettings.Environment;
            model.AnalysisLocation = clearSaleSettings.AnalysisLocation;
            model.ApprovedClearSale = clearSaleSettings.ApprovedClearSale;
            model.ReprovedClearSale = clearSaleSettings.ReprovedClearSale;
            model.CancelledClearSale = clearSaleSettings.CancelledClearSale;
            model.EnableTransactionLog = clearSaleSettings.EnableTransactionLog;
            model.ListId = clearSaleSettings.ListId;

            model.SmtpKey = clearSaleSettings.SmtpKey;
            model.SenderId = clearSaleSettings.SenderId;
            model.UseSmsNotifications = clearSaleSettings.UseSmsNotifications;
            model.SmsSenderName = clearSaleSettings.SmsSenderName;
            model.StoreOwnerPhoneNumber = clearSaleSettings.StoreOwnerPhoneNumber;
            model.UseMarketingAutomation = clearSaleSettings.UseMarketingAutomation;
            model.TrackingScript = clearSaleSettings.TrackingScript;
            // HideGeneralBlock is a per-customer generic attribute of the current admin user, not
            // a store setting.
            model.HideGeneralBlock = _genericAttributeService.GetAttribute<bool>(_workContext.CurrentCustomer, ClearSaleDefaults.HideGeneralBlock);
            // UseSmtp shows as on only if the setting is on and its email account can still be
            // loaded. Otherwise the model keeps its default.
            if (clearSaleSettings.UseSmtp && _emailAccountService.GetEmailAccountById(clearSaleSettings.EmailAccountId) != null)
                model.UseSmtp = clearSaleSettings.UseSmtp;

            // Override flags are only computed for a specific store. At scope 0 they stay at their
            // defaults.
            if (storeScope > 0)
            {
                model.ListId_OverrideForStore = _settingService.SettingExists(clearSaleSettings, settings => settings.ListId, storeScope);

                model.UseSmtp_OverrideForStore = _settingService.SettingExists(clearSaleSettings, settings => settings.UseSmtp, storeScope);
                model.SenderId_OverrideForStore = _settingService.SettingExists(clearSaleSettings, settings => settings.SenderId, storeScope);
                model.UseSmsNotifications_OverrideForStore = _settingService.SettingExists(clearSaleSettings, settings => settings.UseSmsNotifications, storeScope);
                model.SmsSenderName_OverrideForStore = _settingService.SettingExists(clearSaleSettings, settings => settings.SmsSenderName, storeScope);
                model.UseMarketingAutomation_OverrideForStore = _settingService.SettingExists(clearSaleSettings, settings => settings.UseMarketingAutomation, storeScope);
            }
            //tokens
            model.AllowedTokens = string.Join(", ", _messageTokenProvider.GetListOfAllowedTokens());
        }

        [AuthorizeAdmin]
        [Area(AreaNames.Admin)]
        public IActionResult Configure()
        {
            //prepare model
            var model = new ConfigurationModel();
            // A fresh model is built on every call, so lists never carry over between requests.
            PrepareModel(model);

            return View("~/Plugins/Orders.ClearSale/Views/Configure.cshtml", model);
        }

        [HttpPost]
        [ActionName("Configure")]
        [AuthorizeAdmin]
        [Area(AreaNames.Admin)]
        [FormValueRequired("save")]
        public IActionResult Configure(ConfigurationModel model)
        {
            // Invalid input falls back to the GET action, which rebuilds the lists and leaves the
            // stored settings unchanged.
            if (!ModelState.IsValid)
                return Configure();

            var methods = _paymentPluginManager.LoadAllPlugins().Select(x => $"{x.GetPublicViewComponentName()} - {x.PluginDescriptor}").ToList();
            //load settings for a chosen store scope
            var storeScope = _storeContext.ActiveStoreScopeConfiguration;
            // The settings are loaded for the same store scope the form was displayed for, so the
            // save below writes into that scope.
            var clearSaleSettings = _settingService.LoadSetting<ClearSaleSettings>(storeScope);

            clearSaleSettings.ApiKey = model.ApiKey;
            clearSaleSettings.ClientId = model.ClientId;
            clearSaleSettings.ClientSecret = model.ClientSecret;
            clearSaleSettings.Environment = model.Environment;
            clearSaleSettings.AnalysisLocation = model.AnalysisLocation;
            clearSaleSettings.ApprovedClearSale = model.ApprovedClearSale;
            clearSaleSettings.ReprovedClearSale = model.ReprovedClearSale;
            clearSaleSettings.CancelledClearSale = model.CancelledClearSale;
            clearSaleSettings.EnableTransactionLog = model.EnableTransactionLog;
            // Each selected method is wrapped in brackets and joined with commas, e.g. ["X - d1",
            // "Y - d2"] becomes "[X - d1],[Y - d2]", the format PrepareModel splits back apart. An
            // empty selection stores an empty string.
            clearSaleSettings.PaymentMethod = string.Join(',', model.PaymentMethod.Select(service => "[" + service + "]"));

            // Only these ten values are written by this action, each for the current scope only.
            // Fields such as SMTP, SMS, list and marketing settings are displayed but not saved
            // here.
            _settingService.SaveSetting(clearSaleSettings, settings => settings.ApiKey, clearForAllStores: false);
            _settingService.SaveSetting(clearSaleSettings, settings => settings.ClientId, clearForAllStores: false);
            _settingService.SaveSetting(clearSaleSettings, settings => settings.ClientSecret, clearForAllStores: false);
            _settingService.SaveSetting(clearSaleSettings, settings => settings.Environment, clearForAllStores: false);
            _settingService.SaveSetting(clearSaleSettings, settings => settings.AnalysisLocation, clearForAllStores: false);
            _settingService.SaveSetting(clearSaleSettings, settings => settings.PaymentMethod, clearForAllStores: false);
            _settingService.SaveSetting(clearSaleSettings, settings => settings.ApprovedClearSale, clearForAllStores: false);
            _settingService.SaveSetting(clearSaleSettings, settings => settings.ReprovedClearSale, clearForAllStores: false);
            _settingService.SaveSetting(clearSaleSettings, settings => settings.CancelledClearSale, clearForAllStores: false);
            _settingService.SaveSetting(clearSaleSettings, settings => settings.EnableTransactionLog, clearForAllStores: false);

            //now clear settings cache
            _settingService.ClearCache();

            _notificationService.SuccessNotification(_localizationService.GetResource("Admin.Plugins.Saved"));

            // Returning through the GET action reloads the page with the saved values and freshly
            // built lists.
            return Configure();
        }

        #endregion

        #region Methods

        [HttpGet]
        public IActionResult ConfirmOrderTest(int orderId)
        {
            // A missing or empty header is rejected before any comparison. Otherwise the key must
            // equal the ApiKey of the active store scope.
            string apiKey = Request.Headers["clearsale-apikey"];
            if (string.IsNullOrEmpty(apiKey) || _settingService.LoadSetting<ClearSaleSettings>(_storeContext.ActiveStoreScopeConfiguration).ApiKey != apiKey)
                return BadRequest("Missing or mismatched API key.");

            try
            {
                // Any exception while loading or updating the order is logged and answered with
                // 409 Conflict.
                var order = _orderService.GetOrderById(orderId);
                order.OrderNotes.Add(new OrderNote
                {
                    Note = $"Order verified and confirmed by ClearSale.",
                    DisplayToCustomer = true,
                    CreatedOnUtc = DateTime.UtcNow
                });
                // This test path sets Processing directly and adds a customer-visible note,
                // without consulting the ApprovedClearSale setting that ConfirmOrder uses.
                order.OrderStatus = OrderStatus.Processing;
                _orderService.UpdateOrder(order);
            }
            catch (Exception e)
            {
                LogItem(LogLevel.Error, e.Message, e);
                return Conflict("Unhandled Error: " + e.Message);
            }
            return Ok($"Order {orderId} confirmed");
        }

        [HttpPost]
        public IActionResult ConfirmOrder([FromBody] ClearSaleModel.OrderScoreStatus clearSaleOrder)
        {
            #region initialise

            // These locals are declared before the try so that the catch block and the update
            // after the try can read them.
            Order order = null;
            string helperOrderInfo = null;
            string noteMessage = null;
            // status is assigned only on the path that reaches the order update. Every other
            // branch returns first.
            CSOrderStatus status;
            bool approved = false;

            int storeScope = _storeContext.ActiveStoreScopeConfiguration;
            // The settings load happens outside the try, so a failure here is not turned into a
            // Conflict response.
            var clearSaleSettings = _settingService.LoadSetting<ClearSaleSettings>(storeScope);
            #endregion

            try
            {
                // Like every LogItem call, this is written only when transaction logging is
                // enabled.
                this.LogItem(LogLevel.Information, $"ConfirmOrder: Request Received.", null);
                // Check request inputs
                if (clearSaleOrder == null || string.IsNullOrEmpty(clearSaleOrder.ID?.Trim()))
                {
                    this.LogItem(LogLevel.Error, $"ConfirmOrder: Bad Request. No content to process.", null);
                    return BadRequest("No content to process.");
                }

                // The header is read through the resolved HTTP context accessor rather than the
                // controller's Request property.
                var httpContext = EngineContext.Current.Resolve<IHttpContextAccessor>().HttpContext;
                // Check Security
                string apiKey = httpContext.Request.Headers["clearsale-apikey"];
                this.LogItem(LogLevel.Information, $"ConfirmOrder: apikey {(string.IsNullOrEmpty(apiKey) ? "missing" : "received")}.", null);

                // A missing key and a wrong key get distinct 400 messages so the caller can tell
                // them apart.
                if (string.IsNullOrEmpty(apiKey))
                {
                    this.LogItem(LogLevel.Error, $"ConfirmOrder: Missing API key.", null);
                    return BadRequest("Missing API key.");
                }

                if (clearSaleSettings.ApiKey != apiKey)
                {
                    this.LogItem(LogLevel.Error, $"ConfirmOrder: Mismatch in API key.", null);
                    return BadRequest("Mismatch in API key.");
                }

                // The payload is serialized back to JSON only so it can appear in the log.
                var processRequest = JsonConvert.SerializeObject(clearSaleOrder);
                this.LogItem(LogLevel.Information, $"ConfirmOrder: Request Content={processRequest}", null);

                // The incoming ID is matched against the custom order number, not the numeric
                // order id.
                order = _orderService.GetOrderByCustomOrderNumber(clearSaleOrder.ID);
                if (order == null)
                {
                    this.LogItem(LogLevel.Error, $"ConfirmOrder: {helperOrderInfo} Order not found.", null);
                    return NotFound("Order not found.");
                }

                // Only Pending orders are processed. A repeated callback for an order already
                // moved out of Pending is refused with 422.
                if (order.OrderStatus != OrderStatus.Pending)
                {
                    this.LogItem(LogLevel.Error, $"ConfirmOrder: {helperOrderInfo} Unable to process. Order Status={order.OrderStatus}. CC Status={clearSaleOrder.Status}.", null);
                    return UnprocessableEntity("Order is already processed or not pending.");
                }
                helperOrderInfo = "[OrderId=" + order.CustomOrderNumber + "]";

                #region no suggestions or mapping errors
                // A null or empty status, or the codes AMA, ERR and NVO, only adds a private note
                // and returns 200 without changing the order status.
                if (clearSaleOrder.Status == null || clearSaleOrder.Status == string.Empty || clearSaleOrder.Status == "AMA" || clearSaleOrder.Status == "ERR" || clearSaleOrder.Status == "NVO") // NVO=New order has been placed.
                {
                    return LogAndNoteNoAction(clearSaleOrder, order, helperOrderInfo, out noteMessage);
                }
                #endregion

                // The status starts as Cancelled, and the branches below overwrite it or leave
                // early.
                status = CSOrderStatus.Cancelled;
                // Example: "FRD" selects Denied, so the order later takes the ReprovedClearSale
                // status. Codes outside the listed ones fall through to the no-action path.
                if (clearSaleOrder.Status == "RPM" || clearSaleOrder.Status == "SUS" || clearSaleOrder.Status == "FRD" || clearSaleOrder.Status == "RPA" || clearSaleOrder.Status == "RPP")  //RPM=Reproved manually; SUS=Suspicious order status; FRD=Fraud status; RPA=Reproved because of AntiFraud; RPP=Reproved because of analysis policy.
                {
                    status = CSOrderStatus.Denied;
                }
                else if (clearSaleOrder.Status == "APA" || clearSaleOrder.Status == "APM")      //APA=Approved because of AntiFraud; APM=Approved manualy.
                {
                    status = CSOrderStatus.Confirmed;
                }
                else if (clearSaleOrder.Status == "CAN")
                {
                    status = CSOrderStatus.Cancelled;
                }
                else
                {
                    return LogAndNoteNoAction(clearSaleOrder, order, helperOrderInfo, out noteMessage);
                }

                // approved is true only for Confirmed. Denied and Cancelled share the rejection
                // wording in the note.
                approved = status == CSOrderStatus.Confirmed;

                // The note's trailing text is fixed as "Processing." or "Cancelled." and does not
                // read the configured target statuses.
                noteMessage = (approved ? $"Order confirmed by ClearSale." : $"Order Rejected/Cancelled by ClearSale.") + " Details => ConfirmOrder: " + helperOrderInfo + " Score=" + clearSaleOrder.Score + ", Status=" + clearSaleOrder.Status + ". OrderStatus=" + (approved ? "Processing." : "Cancelled.");
                this.LogItem(LogLevel.Information, noteMessage, null);
            }


            catch (Exception e)
            {
                // helperOrderInfo is still null if the failure happened before the order was
                // found, so the message then has no order reference.
                noteMessage = "ConfirmOrder: " + helperOrderInfo + " Message=" + e.Message;
                this.LogItem(LogLevel.Error, noteMessage, e);
                return Conflict("Unhandled Error: " + e.Message);
            }

            if (order != null)
            {
                order.OrderNotes.Add(new OrderNote()
                {
                    Note = noteMessage,
                    DisplayToCustomer = false,
                    CreatedOnUtc = DateTime.UtcNow
                });

                // The target status is the stored integer setting cast to OrderStatus. For
                // example, a setting of 20 becomes the OrderStatus member numbered 20.
                if (status == CSOrderStatus.Confirmed)
                {
                    order.OrderStatus = (OrderStatus)clearSaleSettings.ApprovedClearSale;
                }
                else if (status == CSOrderStatus.Denied)
                {
                    order.OrderStatus = (OrderStatus)clearSaleSettings.ReprovedClearSale;
                }
                else if (status == CSOrderStatus.Cancelled)
                {
                    order.OrderStatus = (OrderStatus)clearSaleSettings.CancelledClearSale;
                }
                // The new note and the status change are saved together in one UpdateOrder call.
                _orderService.UpdateOrder(order);
                this.LogItem(LogLevel.Information, "Updated order status(" + helperOrderInfo + ") = " + order.OrderStatus.ToString(), null);
            }
            // A successful update always answers 200 with the same text, whichever status was
            // applied.
            return Ok("Successfully processed.");
        }

        /// <summary>
        /// Handles callbacks that carry no decision. It builds a private note containing the score
        /// and status code, passes that text out through responseMessage, logs it, saves it on the
        /// order without touching the order status, and returns 200.
        /// </summary>
        private IActionResult LogAndNoteNoAction(ClearSaleModel.OrderScoreStatus clearSaleOrder, Order order, string orderInfo, out string responseMessage)
        {
            responseMessage = "Order processed by ClearSale. No suggestions. Details => ConfirmOrder: " + orderInfo + " Score=" + clearSaleOrder.Score + ", Status=" + clearSaleOrder.Status + ".";
            this.LogItem(LogLevel.Information, responseMessage, null);
            if (order != null)
            {
                order.OrderNotes.Add(new OrderNote()
                {
                    Note = responseMessage,
                    DisplayToCustomer = false,
                    CreatedOnUtc = DateTime.UtcNow
                });

                _orderService.UpdateOrder(order);
            }
            return Ok("No action required.");
        }

        /// <summary>
        /// Settings are reloaded for the active store scope on every call, so a change to
        /// EnableTransactionLog applies to the very next entry. Only the value 1 enables logging.
        /// details is logged through ToString, so an exception is written in its full text form.
        /// </summary>
        private void LogItem(LogLevel logLevel, string message, object details = null)
        {
            int storeScope = _storeContext.ActiveStoreScopeConfiguration;
            var clearSaleSettings = _settingService.LoadSetting<ClearSaleSettings>(storeScope);

            if (clearSaleSettings.EnableTransactionLog == 1)
                _logger.InsertLog(logLevel, message, details?.ToString());

        }
        #endregion

        /// <summary>
        /// Internal outcome categories used only to pick which configured order status applies.
        /// Their numbers are never stored or compared.
        /// </summary>
        private enum CSOrderStatus
        {
            Confirmed = 0,
            Cancelled = 1,
            Denied = 2
        }
    }
}
