// Stand-in of the host platform's Nop.Services: the interfaces that the plug-in calls, with small in-memory services.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Services.Plugins;

namespace Nop.Services.Cms
{
    public interface IWidgetPlugin : IPlugin
    {
        IList<string> GetWidgetZones();

        string GetWidgetViewComponentName(string widgetZone);
    }
}

namespace Nop.Services.Common
{
    public interface IGenericAttributeService
    {
        TPropType GetAttribute<TPropType>(BaseEntity entity, string key);
    }

    public class GenericAttributeService : IGenericAttributeService
    {
        /// <summary>
        /// Nothing in the stand-in host saves generic attributes, so every entity has the type's default
        /// </summary>
        public TPropType GetAttribute<TPropType>(BaseEntity entity, string key)
        {
            return default;
        }
    }
}

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        T LoadSetting<T>(int storeId = 0) where T : ISettings, new();

        ISettings LoadSetting(Type type, int storeId = 0);

        void SaveSetting<T>(T settings, int storeId = 0) where T : ISettings;

        void SaveSetting<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearForAllStores = true) where T : ISettings;

        bool SettingExists<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings;

        void DeleteSetting<T>() where T : ISettings;

        void ClearCache();
    }

    /// <summary>
    /// Settings per store, kept in memory under the keys "{settings type}.{property}"; store 0 holds the values for all stores
    /// </summary>
    public class SettingService : ISettingService
    {
        private readonly ConcurrentDictionary<(string Key, int StoreId), string> _settings = new ConcurrentDictionary<(string Key, int StoreId), string>();

        public T LoadSetting<T>(int storeId = 0) where T : ISettings, new()
        {
            return (T)LoadSetting(typeof(T), storeId);
        }

        public ISettings LoadSetting(Type type, int storeId = 0)
        {
            var settings = (ISettings)Activator.CreateInstance(type);
            foreach (var property in type.GetProperties())
            {
                var key = GetKey(type, property);
                if (_settings.TryGetValue((key, storeId), out var value) || _settings.TryGetValue((key, 0), out value))
                    property.SetValue(settings, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value));
            }
            return settings;
        }

        public void SaveSetting<T>(T settings, int storeId = 0) where T : ISettings
        {
            foreach (var property in settings.GetType().GetProperties())
                SetSetting(settings, property, storeId);
        }

        public void SaveSetting<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearForAllStores = true) where T : ISettings
        {
            // the stand-in host has a single store: there are no values of other stores to clear
            SetSetting(settings, GetProperty(keySelector), storeId);
        }

        public bool SettingExists<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings
        {
            return _settings.ContainsKey((GetKey(typeof(T), GetProperty(keySelector)), storeId));
        }

        public void DeleteSetting<T>() where T : ISettings
        {
            foreach (var key in _settings.Keys.Where(key => key.Key.StartsWith(typeof(T).Name + ".")))
                _settings.TryRemove(key, out _);
        }

        /// <summary>
        /// The stand-in reads its store on every load, so it has no cache to clear
        /// </summary>
        public void ClearCache()
        {
        }

        private void SetSetting(ISettings settings, PropertyInfo property, int storeId)
        {
            var key = (GetKey(settings.GetType(), property), storeId);
            var value = property.GetValue(settings);
            // A null value removes the key here, so a later load leaves the property at its
            // default; the platform stores an empty string instead.
            if (value == null)
                _settings.TryRemove(key, out _);
            else
                _settings[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string GetKey(Type type, PropertyInfo property)
        {
            // Keys keep the names' case, such as "ClearSaleSettings.ApiKey"; the platform
            // lowercases its setting keys.
            return $"{type.Name}.{property.Name}";
        }

        private static PropertyInfo GetProperty(LambdaExpression keySelector)
        {
            return (PropertyInfo)((MemberExpression)keySelector.Body).Member;
        }
    }
}

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        string GetResource(string resourceKey);
    }

    public class LocalizationService : ILocalizationService
    {
        private readonly Dictionary<string, string> _resources = new Dictionary<string, string>
        {
            ["Admin.Plugins.Saved"] = "The plugin settings have been saved."
        };

        public string GetResource(string resourceKey)
        {
            // Only "Admin.Plugins.Saved" is known here, and any other key comes back unchanged,
            // whereas the platform looks keys up among the current language's resources.
            return _resources.TryGetValue(resourceKey, out var value) ? value : resourceKey;
        }
    }
}

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        void InsertLog(LogLevel logLevel, string shortMessage, string fullMessage = "");
    }

    /// <summary>
    /// The host's log: keeps the entries and writes them to the host's output
    /// </summary>
    public class Logger : ILogger
    {
        public ConcurrentQueue<string> Entries { get; } = new ConcurrentQueue<string>();

        public void InsertLog(LogLevel logLevel, string shortMessage, string fullMessage = "")
        {
            var entry = $"{logLevel}: {shortMessage} {fullMessage}";
            Entries.Enqueue(entry);
            Console.WriteLine(entry);
        }
    }
}

namespace Nop.Services.Messages
{
    public interface IEmailAccountService
    {
        EmailAccount GetEmailAccountById(int emailAccountId);
    }

    public interface IMessageTemplateService
    {
    }

    public interface IMessageTokenProvider
    {
        IEnumerable<string> GetListOfAllowedTokens();
    }

    public interface INotificationService
    {
        void SuccessNotification(string message);
    }

    public class EmailAccountService : IEmailAccountService
    {
        private readonly IList<EmailAccount> _emailAccounts;

        public EmailAccountService(params EmailAccount[] emailAccounts)
        {
            this._emailAccounts = emailAccounts;
        }

        public EmailAccount GetEmailAccountById(int emailAccountId)
        {
            return _emailAccounts.FirstOrDefault(account => account.Id == emailAccountId);
        }
    }

    public class MessageTemplateService : IMessageTemplateService
    {
    }

    public class MessageTokenProvider : IMessageTokenProvider
    {
        public IEnumerable<string> GetListOfAllowedTokens()
        {
            // A fixed list of four tokens; the platform builds its list from all of its token
            // groups.
            return new[] { "%Store.Name%", "%Store.URL%", "%Customer.Email%", "%Order.OrderNumber%" };
        }
    }

    /// <summary>
    /// Shows the notifications in the host's output
    /// </summary>
    public class NotificationService : INotificationService
    {
        public void SuccessNotification(string message)
        {
            Console.WriteLine($"Success: {message}");
        }
    }
}

namespace Nop.Services.Orders
{
    public interface IOrderService
    {
        Order GetOrderById(int orderId);

        Order GetOrderByCustomOrderNumber(string customOrderNumber);

        void UpdateOrder(Order order);
    }

    public class OrderService : IOrderService
    {
        private readonly ConcurrentDictionary<int, Order> _orders;

        public OrderService(IEnumerable<Order> orders)
        {
            this._orders = new ConcurrentDictionary<int, Order>(orders.ToDictionary(order => order.Id));
        }

        public Order GetOrderById(int orderId)
        {
            return _orders.GetValueOrDefault(orderId);
        }

        public Order GetOrderByCustomOrderNumber(string customOrderNumber)
        {
            return _orders.Values.FirstOrDefault(order => order.CustomOrderNumber == customOrderNumber);
        }

        public void UpdateOrder(Order order)
        {
            _orders[order.Id] = order;
        }
    }
}

namespace Nop.Services.Payments
{
    public interface IPaymentMethod : IPlugin
    {
        string GetPublicViewComponentName();
    }

    public interface IPaymentPluginManager
    {
        IList<IPaymentMethod> LoadAllPlugins();
    }

    /// <summary>
    /// Gives the payment methods that the host registers
    /// </summary>
    public class PaymentPluginManager : IPaymentPluginManager
    {
        private readonly IEnumerable<IPaymentMethod> _paymentMethods;

        public PaymentPluginManager(IEnumerable<IPaymentMethod> paymentMethods)
        {
            this._paymentMethods = paymentMethods;
        }

        public IList<IPaymentMethod> LoadAllPlugins()
        {
            // Gives every registered method with no filtering; the platform's manager takes an
            // optional customer and store to filter by.
            return _paymentMethods.ToList();
        }
    }
}

namespace Nop.Services.Plugins
{
    public interface IPlugin
    {
        PluginDescriptor PluginDescriptor { get; set; }

        string GetConfigurationPageUrl();

        void Install();

        void Uninstall();
    }

    public abstract class BasePlugin : IPlugin
    {
        public PluginDescriptor PluginDescriptor { get; set; }

        public virtual string GetConfigurationPageUrl()
        {
            return null;
        }

        public virtual void Install()
        {
        }

        public virtual void Uninstall()
        {
        }
    }

    /// <summary>
    /// What a plug-in's plugin.json tells of it
    /// </summary>
    public class PluginDescriptor
    {
        public string SystemName { get; set; }
        public string FriendlyName { get; set; }
        public string FileName { get; set; }

        public override string ToString()
        {
            return FriendlyName;
        }
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreMappingService
    {
    }

    public interface IStoreService
    {
    }

    public class StoreMappingService : IStoreMappingService
    {
    }

    public class StoreService : IStoreService
    {
    }
}
