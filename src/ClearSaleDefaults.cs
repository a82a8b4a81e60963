namespace Nop.Plugin.Orders.ClearSale
{
    /// <summary>
    /// Represents the constants of the ClearSale plugin
    /// </summary>
    public static class ClearSaleDefaults
    {
        public const string HideGeneralBlock = "ClearSalePage.HideGeneralBlock";
        public const string TrackingScriptId = "{TRACKING_ID}";
        public const string TrackingScriptCustomerEmail = "{CUSTOMER_EMAIL}";
    }
}
