/*
 * Card brands and payment method kinds as enums. Values follow declaration order from Invalid at
 * zero, e.g. Visa is 3.
 */
using Nop.Plugin.Orders.ClearSale.Models;

namespace Nop.Plugin.Orders.ClearSale.Domain
{
    enum CSCardType
    {
        Invalid,
        Diners,
        MasterCard,
        Visa,
        Others,
        AmericanExpress,
        HiperCard,
        Aura
    }

    enum CSPaymentMethodType
    {
        Invalid,
        CREDITCARD,
        PAYMENTSLIP,
        DIRECTDEBIT,
        AMAZONPAYMENTS,
        BITCOIN,
        BANKTRANSFER,
        APPLEPAY,
        CHECK,
        CASH,
        FINANCING,
        INVOICE,
        COUPOM,
        PAYPAL,
        OTHER
    }
}
