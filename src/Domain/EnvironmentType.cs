/*
 * Selectable environments. Values start at one, so zero matches neither.
 */
namespace Nop.Plugin.Orders.ClearSale.Domain
{
    public enum EnvironmentType
    {
        SANDBOX = 1,
        PRODUCTION = 2
    }
}
