// Stand-in of the host platform's web program: registers the stand-in services, loads the plug-ins that a
// plugin.json under Plugins/ names, installs them and serves them on http://127.0.0.1:5000. Not the real host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Customers;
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
using Nop.Services.Plugins;
using Nop.Services.Stores;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls("http://127.0.0.1:5000");
var mvcBuilder = builder.Services.AddControllersWithViews();
var settingsTypes = new List<Type> { typeof(MessageTemplatesSettings) };
foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Plugins"), "plugin.json", SearchOption.AllDirectories))
{
    var descriptor = JsonConvert.DeserializeObject<PluginDescriptor>(File.ReadAllText(file));
    var assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, descriptor.FileName));
    mvcBuilder.AddApplicationPart(assembly);
    settingsTypes.AddRange(assembly.GetTypes().Where(type => typeof(ISettings).IsAssignableFrom(type)));
    var pluginType = assembly.GetTypes().Single(type => typeof(IPlugin).IsAssignableFrom(type));
    builder.Services.AddSingleton(services =>
    {
        var plugin = (IPlugin)ActivatorUtilities.CreateInstance(services, pluginType);
        plugin.PluginDescriptor = descriptor;
        return plugin;
    });
}
foreach (var type in settingsTypes)
    builder.Services.AddTransient(type, services => services.GetRequiredService<ISettingService>().LoadSetting(type, services.GetRequiredService<IStoreContext>().ActiveStoreScopeConfiguration));

builder.Services.AddHttpContextAccessor();
builder.Services.AddSingleton<ISettingService, SettingService>();
builder.Services.AddSingleton<IStoreContext, StoreContext>();
builder.Services.AddSingleton<IWorkContext>(services => new WorkContext { CurrentCustomer = new Customer { Id = 1, Email = services.GetRequiredService<IConfiguration>()["CustomerEmail"] } });
builder.Services.AddSingleton<IStaticCacheManager, StaticCacheManager>();
builder.Services.AddSingleton<IGenericAttributeService, GenericAttributeService>();
builder.Services.AddSingleton<ILocalizationService, LocalizationService>();
builder.Services.AddSingleton<ILogger, Logger>();
builder.Services.AddSingleton<IEmailAccountService>(new EmailAccountService(new EmailAccount { Id = 1, Email = "store@127.0.0.1" }));
builder.Services.AddSingleton<IMessageTemplateService, MessageTemplateService>();
builder.Services.AddSingleton<IMessageTokenProvider, MessageTokenProvider>();
builder.Services.AddSingleton<INotificationService, NotificationService>();
builder.Services.AddSingleton<IStoreMappingService, StoreMappingService>();
builder.Services.AddSingleton<IStoreService, StoreService>();
builder.Services.AddSingleton<IOrderService>(new OrderService(Enumerable.Range(1, 5).Select(id => new Order { Id = id, CustomOrderNumber = $"{1000 + id}", OrderStatus = OrderStatus.Pending })));
builder.Services.AddSingleton<IPaymentPluginManager, PaymentPluginManager>();
builder.Services.AddSingleton<IPaymentMethod>(new PaymentMethod("Payments.CheckMoneyOrder", "Check / Money Order"));
builder.Services.AddSingleton<IPaymentMethod>(new PaymentMethod("Payments.Manual", "Credit Card"));
builder.Services.AddSingleton<IPaymentMethod>(new PaymentMethod("Payments.PayPalStandard", "PayPal Standard"));

var app = builder.Build();
EngineContext.Current = new EngineContext(app.Services);
foreach (var plugin in app.Services.GetServices<IPlugin>())
{
    // Every plug-in found is installed at each start, so its defaults are written before the
    // configuration values below are bound over them; the platform installs a plug-in only when an
    // administrator asks for it.
    plugin.Install();
    Console.WriteLine($"Installed {plugin.PluginDescriptor}; its configuration: {plugin.GetConfigurationPageUrl()}");
}
// setting values from the host's configuration, such as --ClearSaleSettings:ApiKey=KEY
var settingService = app.Services.GetRequiredService<ISettingService>();
foreach (var type in settingsTypes)
{
    var settings = settingService.LoadSetting(type);
    app.Configuration.GetSection(type.Name).Bind(settings);
    settingService.SaveSetting(settings);
}

app.MapControllerRoute("areaRoute", "{area:exists}/{controller}/{action}/{id?}");
app.MapDefaultControllerRoute();
app.Run();

/// <summary>
/// The host's public page, which renders the plug-ins' widget zone
/// </summary>
public class HomeController : Controller
{
    public IActionResult Index()
    {
        return View();
    }
}

/// <summary>
/// A payment method of the host's own data
/// </summary>
public class PaymentMethod : BasePlugin, IPaymentMethod
{
    public PaymentMethod(string systemName, string friendlyName)
    {
        PluginDescriptor = new PluginDescriptor { SystemName = systemName, FriendlyName = friendlyName };
    }

    public string GetPublicViewComponentName()
    {
        return PluginDescriptor.SystemName.Replace(".", string.Empty);
    }
}
