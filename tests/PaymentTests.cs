/*
 * Drives the SDK's payment calls against the in-process Server of the other part of ServiceTests,
 * whose Register, Run and server it uses. Each test registers its own user, which leaves the SDK
 * signed in, and Pay turns each callback-style coroutine into a plain result. Cards exist only
 * through server.AddCard, and orders become paid only through server.PayOrder or a card top-up.
 */
using System;
using com.caldalio.caldalioSDK;
using Xunit;

// Payments, logged in first; the billing stand-in answers unpaid unless the test adds a card or pays an order.
public partial class ServiceTests {
    /// <summary>
    /// The callback has already fired when Run returns, because StartCoroutine here runs the
    /// routine to its end; a routine that never calls back leaves null.
    /// </summary>
    static CODE_ERROS Pay(Func<Action<CODE_ERROS>, System.Collections.IEnumerator> call) {
        CODE_ERROS result = null;
        Run(call(r => result = r));
        return result;
    }

    static (int, string) Outcome(CODE_ERROS result) => (result.code, result.message);

    [Fact]
    public void OrderCheckoutGivesTheCheckoutAddress() {
        Register("ivy");
        CODE_ERROS order = Pay(cb => CaldalioSDK.handle_Order("order-1", "gems", 10000, cb));
        Assert.Equal(1, order.code);
        // The Server answers with a CheckoutMobile address carrying only token; the test expects
        // the SDK to add sdk=1 before it and the session's access token after it.
        Assert.Matches("^https://id\\.caldalio\\.example/Paygate/CheckoutMobile\\?sdk=1&token=[0-9a-f]{32}&access_token="
            + CaldalioSDK.accecstoken + "$", order.message);
        // The Server adds orders with TryAdd, so a second order with the same id is refused.
        Assert.Equal(-1, Pay(cb => CaldalioSDK.handle_Order("order-1", "gems", 10000, cb)).code);
    }

    [Fact]
    public void QueryOrderRechargesAPaidOrderOnce() {
        Register("jon");
        Pay(cb => CaldalioSDK.handle_Order("order-2", "gems", 20000, cb));
        // Unpaid, so refused; after PayOrder the first query recharges and sets Recharged, so the
        // third fails, as does an id the Server never saw.
        Assert.Equal((-1, "NẠP THẺ THẤT BẠI"), Outcome(Pay(cb => CaldalioSDK.QueryOrder("order-2", cb))));
        server.PayOrder("order-2");
        Assert.Equal((1, "NẠP THẺ THÀNH CÔNG !"), Outcome(Pay(cb => CaldalioSDK.QueryOrder("order-2", cb))));
        Assert.Equal(-1, Pay(cb => CaldalioSDK.QueryOrder("order-2", cb)).code);
        Assert.Equal(-1, Pay(cb => CaldalioSDK.QueryOrder("no-such-order", cb)).code);
    }

    [Fact]
    public void GameRechargeTakesAKnownCardOnce() {
        Register("kim");
        server.AddCard("viettel", "s-1", "p-1", 10000);
        Assert.Equal(1, Pay(cb => CaldalioSDK.mini_napcard("s-1", "p-1", "viettel", "1", cb)).code);
        // The Server removes a card when it accepts it, and its msg comes through as the message.
        Assert.Equal((-1, "card refused"), Outcome(Pay(cb => CaldalioSDK.mini_napcard("s-1", "p-1", "viettel", "1", cb))));
    }

    [Fact]
    public void TopUpCardPaysAndRechargesTheOrder() {
        Register("lea");
        server.AddCard("mobi", "s-2", "p-2", 20000);
        Assert.Equal((1, "NẠP THẺ THÀNH CÔNG !"), Outcome(Pay(cb => CaldalioSDK.TopUpCard("order-3", "gems", "s-2", "p-2", "mobi", cb))));
        // A new order id does not help, since order-3 used the card up.
        Assert.Equal((-1, "card refused"), Outcome(Pay(cb => CaldalioSDK.TopUpCard("order-4", "gems", "s-2", "p-2", "mobi", cb))));
    }

    [Fact]
    public void WalletRechargeAddsTheCardsValue() {
        Register("max");
        server.AddCard("vina", "s-3", "p-3", 50000);
        Assert.Equal(1, Pay(cb => CaldalioSDK.WalletRechargeForMobile("max", 3, "s-3", "p-3", cb)).code);
        Assert.Equal(-1, Pay(cb => CaldalioSDK.WalletRechargeForMobile("max", 3, "s-3", "p-3", cb)).code);
        CODE_PAYMENT wallet = null;
        Run(CaldalioSDK.requesCaldalio("max", w => wallet = w));
        // The user starts at 0, and the refused second card adds nothing.
        Assert.Equal(50000, wallet.Balance);
    }
}
