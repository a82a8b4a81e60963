using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Orders;
using Nop.Plugin.Orders.ClearSale;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Xunit;

namespace ClearSale.Tests
{
    /// <summary>
    /// Each test starts the stand-in host as its Program joins the parts, and uses the plug-in over HTTP
    /// </summary>
    public class ClearSaleTests
    {
        /// <summary>
        /// Each argument is "key=value", split at the first '=' only, so values such as the
        /// tracking script keep any later text intact; an argument without '=' becomes both key and
        /// value. UseSetting puts the pair into the configuration that Program binds after install,
        /// and "CustomerEmail" feeds the current customer.
        /// </summary>
        private static WebApplicationFactory<Program> StartHost(params string[] settings)
        {
            return new WebApplicationFactory<Program>().WithWebHostBuilder(builder =>
            {
                foreach (var setting in settings)
                    builder.UseSetting(setting.Split('=')[0], setting.Substring(setting.IndexOf('=') + 1));
            });
        }

        /// <summary>
        /// With these values APA leads to 30 (Complete), RPM to 40 (Cancelled) and CAN to 20
        /// (Processing), and callbacks must carry the key KEY.
        /// </summary>
        private static WebApplicationFactory<Program> StartHostForCallbacks(string enableTransactionLog = "1")
        {
            return StartHost("ClearSaleSettings:ApiKey=KEY", "ClearSaleSettings:ApprovedClearSale=30", "ClearSaleSettings:ReprovedClearSale=40",
                "ClearSaleSettings:CancelledClearSale=20", $"ClearSaleSettings:EnableTransactionLog={enableTransactionLog}");
        }

        /// <summary>
        /// A null apiKey sends no clearsale-apikey header at all, which the callback answers with
        /// 400.
        /// </summary>
        private static Task<HttpResponseMessage> PostStatus(WebApplicationFactory<Program> host, string apiKey, string body)
        {
            var client = host.CreateClient();
            if (apiKey != null)
                client.DefaultRequestHeaders.Add("clearsale-apikey", apiKey);
            return client.PostAsync("/ClearSale/ConfirmOrder", new StringContent(body, null, "application/json"));
        }

        /// <summary>
        /// Adds the save field that the form's submit button would send.
        /// </summary>
        private static Task<HttpResponseMessage> PostConfiguration(WebApplicationFactory<Program> host, string form)
        {
            return host.CreateClient().PostAsync("/Admin/ClearSale/Configure", new StringContent(form + "&save=save", null, "application/x-www-form-urlencoded"));
        }

        /// <summary>
        /// Reads the values saved for all stores (store 0), which is what the configuration page
        /// writes here.
        /// </summary>
        private static ClearSaleSettings LoadSettings(WebApplicationFactory<Program> host)
        {
            return host.Services.GetRequiredService<ISettingService>().LoadSetting<ClearSaleSettings>();
        }

        [Fact]
        public void Host_InstallsPluginWithDefaultSettings()
        {
            using var host = StartHost();

            // Single throws unless exactly one plugin was loaded; Install left PaymentMethod as an
            // empty string.
            Assert.Equal("Orders.ClearSale", host.Services.GetServices<IPlugin>().Single().PluginDescriptor.SystemName);
            Assert.Equal(string.Empty, LoadSettings(host).PaymentMethod);
        }

        [Fact]
        public async Task Configure_SavesSettingsAndShowsThemBack()
        {
            using var host = StartHost();
            const string form = "ApiKey=NEWKEY&Environment=2&AnalysisLocation=BRA&ApprovedClearSale=30&ReprovedClearSale=40&CancelledClearSale=20&EnableTransactionLog=1";
            await PostConfiguration(host, form + "&PaymentMethod=PaymentsManual - Credit Card&PaymentMethod=PaymentsPayPalStandard - PayPal Standard");
            var page = await host.CreateClient().GetStringAsync("/Admin/ClearSale/Configure");

            // Posted values must come back selected and the others plain: PRODUCTION over SANDBOX,
            // BRA over USA, Complete and Processing for the statuses, Yes for logging, and PayPal
            // Standard selected while Check / Money Order is not.
            foreach (var expected in new[] { "value=\"NEWKEY\"", "value=\"1\">SANDBOX<", "selected\" value=\"2\">PRODUCTION<", "value=\"USA\">USA<",
                "selected\" value=\"BRA\">", "selected\" value=\"30\">Complete<", "selected\" value=\"20\">Processing<", "selected\" value=\"1\">Yes<",
                "<option value=\"PaymentsCheckMoneyOrder - Check / Money Order\">", "selected\" value=\"PaymentsPayPalStandard - PayPal Standard\">" })
                Assert.Contains(expected, page);

            // A second post without PaymentMethod still succeeds and clears the earlier selection
            // to an empty string.
            Assert.Equal(HttpStatusCode.OK, (await PostConfiguration(host, form)).StatusCode);
            Assert.Equal(string.Empty, LoadSettings(host).PaymentMethod);
        }

        [Fact]
        public async Task Configure_InvalidFormSavesNothing()
        {
            using var host = StartHost();
            // The empty ApprovedClearSale makes the form invalid, so the page returns a validation
            // summary and ApiKey stays unsaved.
            var response = await PostConfiguration(host, "ApiKey=NEWKEY&Environment=2&ApprovedClearSale=&ReprovedClearSale=40&CancelledClearSale=20&EnableTransactionLog=1");

            Assert.Contains("validation-summary-errors", await response.Content.ReadAsStringAsync());
            Assert.Null(LoadSettings(host).ApiKey);
        }

        /// <summary>
        /// The callback's ID is the custom order number, so "1001" is the order with Id 1 (Program
        /// numbers them 1000 + Id). APA, RPM and CAN move it from Pending to the configured status,
        /// while AMA and an unknown status leave it Pending. Every case still adds exactly one
        /// private note carrying the score and status.
        /// </summary>
        [Theory]
        [InlineData("APA", OrderStatus.Complete, "Successfully processed.")]
        [InlineData("RPM", OrderStatus.Cancelled, "Successfully processed.")]
        [InlineData("CAN", OrderStatus.Processing, "Successfully processed.")]
        [InlineData("AMA", OrderStatus.Pending, "No action required.")]
        [InlineData("XYZ", OrderStatus.Pending, "No action required.")]
        public async Task ConfirmOrder_MovesPendingOrderToConfiguredStatus(string status, OrderStatus expectedStatus, string expectedAnswer)
        {
            using var host = StartHostForCallbacks();
            var response = await PostStatus(host, "KEY", $"{{\"ID\": \"1001\", \"Status\": \"{status}\", \"Score\": 12.5}}");
            var order = host.Services.GetRequiredService<IOrderService>().GetOrderByCustomOrderNumber("1001");

            Assert.Equal(expectedAnswer, await response.Content.ReadAsStringAsync());
            Assert.Equal(expectedStatus, order.OrderStatus);
            var note = Assert.Single(order.OrderNotes);
            Assert.Contains($"Score=12.5, Status={status}", note.Note);
            Assert.False(note.DisplayToCustomer);
        }

        [Fact]
        public async Task ConfirmOrder_AnswersMistakes()
        {
            using var host = StartHostForCallbacks();
            const string body = "{\"ID\": \"1002\", \"Status\": \"APA\"}";

            // An empty body, a body without ID, and a missing or wrong key each give 400. An ID
            // that no order has gives 404, even with no Status in the body. The first approval of
            // order 1002 gives 200, and posting the same body again gives 422.
            Assert.Equal(HttpStatusCode.BadRequest, (await PostStatus(host, "KEY", string.Empty)).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await PostStatus(host, "KEY", "{\"Status\": \"APA\"}")).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await PostStatus(host, null, body)).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await PostStatus(host, "WRONG", body)).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await PostStatus(host, "KEY", "{\"ID\": \"9999\"}")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await PostStatus(host, "KEY", body)).StatusCode);
            Assert.Equal(HttpStatusCode.UnprocessableEntity, (await PostStatus(host, "KEY", body)).StatusCode);
        }

        [Fact]
        public async Task ConfirmOrderTest_MovesOrderToProcessing()
        {
            using var host = StartHostForCallbacks();
            var client = host.CreateClient();
            // Without the key header the endpoint answers 400 and order 3 stays Pending; the order
            // object is the one the service holds, so the later assertion sees the update without
            // fetching it again.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/ClearSale/ConfirmOrderTest?orderId=3")).StatusCode);
            var order = host.Services.GetRequiredService<IOrderService>().GetOrderById(3);
            Assert.Equal(OrderStatus.Pending, order.OrderStatus);

            client.DefaultRequestHeaders.Add("clearsale-apikey", "KEY");
            await client.GetStringAsync("/ClearSale/ConfirmOrderTest?orderId=3");
            Assert.Equal(OrderStatus.Processing, order.OrderStatus);
            // Unlike the callback's notes, the note from this endpoint is shown to the customer.
            Assert.True(Assert.Single(order.OrderNotes).DisplayToCustomer);
        }

        [Theory]
        [InlineData("1", true)]
        [InlineData("0", false)]
        public async Task LogItem_WritesTheHostLogOnlyWhenEnabled(string enableTransactionLog, bool logged)
        {
            // With logging at 1 the approval of 1004 writes its status line; at 0 the log stays
            // empty, so nothing else in the host logs during the call.
            using var host = StartHostForCallbacks(enableTransactionLog);
            await PostStatus(host, "KEY", "{\"ID\": \"1004\", \"Status\": \"APA\"}");
            // The cast holds because Program registers Logger itself as the ILogger singleton.
            var entries = ((Logger)host.Services.GetRequiredService<ILogger>()).Entries;

            Assert.Equal(logged, entries.Any(entry => entry.Contains("Updated order status([OrderId=1004]) = Complete")));
            Assert.Equal(logged, entries.Any());
        }

        [Theory]
        [InlineData("true", "<script>track('TRACK7', 'o\\'neil@example.com');</script>")]
        [InlineData("false", "<h1>Store</h1>")]
        public async Task PublicPage_RendersTrackingScriptOnlyWhenMarketingAutomationIsOn(string useMarketingAutomation, string expected)
        {
            // The placeholders get MarketingAutomationKey and the customer e-mail, whose
            // apostrophe appears escaped as \' in the page; with marketing automation off the page
            // has no script at all, only the host's heading.
            using var host = StartHost($"ClearSaleSettings:UseMarketingAutomation={useMarketingAutomation}", "ClearSaleSettings:MarketingAutomationKey=TRACK7",
                "ClearSaleSettings:TrackingScript=<script>track('{TRACKING_ID}', '{CUSTOMER_EMAIL}');</script>", "CustomerEmail=o'neil@example.com");
            var page = await host.CreateClient().GetStringAsync("/");

            Assert.Contains(expected, page);
            Assert.Equal(useMarketingAutomation == "true", page.Contains("<script"));
        }
    }
}
