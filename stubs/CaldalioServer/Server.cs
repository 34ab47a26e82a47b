/*
 * Plain stand-in for the web services the SDK talks to: the account, sign-in and billing service
 * (https://id.caldalio.example/...) and the app-open report service (http://sdkws.igosu.example/gWS.asmx),
 * on 127.0.0.1. It knows the one game client of the settings file it is given, keeps accounts, tokens,
 * codes, wallets, cards and orders in memory, and checks every signature the SDK sends against the
 * fields it received. Billing answers unpaid: it knows no card and no order is paid; only test code
 * changes that, through AddCard and PayOrder.
 * Run: CaldalioServer <settings file> [port, 5080 when none is given]
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace CaldalioServer {
    public class Server {
        static readonly string[] CardTypes = { "bit", "mobi", "vina", "viettel", "fpt", "vtc" };
        static readonly Dictionary<string, string> wsSecrets = new Dictionary<string, string> {
            ["testws"] = "YOUR_WS_SECRET", ["sdkmobile"] = "YOUR_SDK_SECRET"
        };
        readonly Dictionary<string, string> client;
        readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        readonly Dictionary<string, Account> tokens = new Dictionary<string, Account>();
        readonly Dictionary<string, Account> codes = new Dictionary<string, Account>();
        readonly Dictionary<string, string> otps = new Dictionary<string, string>();
        readonly Dictionary<(string type, string serial, string pin), int> cards = new Dictionary<(string, string, string), int>();
        readonly Dictionary<string, Order> orders = new Dictionary<string, Order>();
        public readonly List<string> Reports = new List<string>();
        int logs;

        class Account {
            public int Id, SmsStatus, Balance;
            public string Name, Password, Email;
        }

        class Order {
            public string Info, Token = Guid.NewGuid().ToString("N");
            public int Amount;
            public bool Paid, Recharged;
        }

        public Server(string settings) {
            client = settings.Split('\n').Where(l => l.Contains('='))
                .ToDictionary(l => l.Split('=')[0].Trim(), l => l.Split('=')[1].Trim());
        }

        public static void Main(string[] args) {
            var server = new Server(File.ReadAllText(args[0]));
            Console.WriteLine("listening on " + server.Start(args.Length > 1 ? int.Parse(args[1]) : 5080));
            Thread.Sleep(Timeout.Infinite);
        }

        public void AddCard(string type, string serial, string pin, int value) => cards[(type, serial, pin)] = value;

        public void PayOrder(string orderId) => orders[orderId].Paid = true;

        /// <summary>Starts listening on 127.0.0.1 (port 0: a free one) and returns the address.</summary>
        public string Start(int port) {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            WebApplication app = builder.Build();
            app.Urls.Add("http://127.0.0.1:" + port);
            app.Run(async ctx => {
                IFormCollection form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
                string body = form == null ? await new StreamReader(ctx.Request.Body).ReadToEndAsync() : null;
                string V(string key) => ctx.Request.Query.TryGetValue(key, out var q) ? q.ToString() : form != null ? form[key].ToString() : "";
                IResult result;
                lock (accounts) result = Answer(ctx.Request.Path.Value.ToLowerInvariant(), V, body);
                await result.ExecuteAsync(ctx);
            });
            app.StartAsync().Wait();
            return app.Urls.First();
        }

        IResult Answer(string path, Func<string, string> V, string body) {
            Account user = accounts.GetValueOrDefault(V("UserName"));
            bool passwordRight = user != null && user.Password == V("Password");
            bool clientKnown = V("client_id") == client["client_id"];
            bool clientSecret = clientKnown && V("client_secret") == client["client_secret"];
            bool Service(string clientId, string serviceId) => V(clientId) == client["client_id"] && V(serviceId) == client["service_id"];
            bool TakeCard(out int value) => cards.Remove((V("cardtype"), V("Serial"), V("PinNumber")), out value);
            switch (path) {
                case "/account/checklogin":
                    return clientSecret && passwordRight ? Token(user) : Refuse(-1, "wrong user name or password");
                case "/account/registermobile":
                    if (!clientKnown || !WsSigned(V, "UserName", "Password", "IP")) return Refuse(-99, "bad signature");
                    return user != null ? Refuse(-2, "user name taken") : Token(Add(V("UserName"), V("Password"), ""));
                case "/account/registerformobile":
                    if (!clientKnown || !WsSigned(V, "UserName", "IP")) return Refuse(-99, "bad signature");
                    return Token(user ?? Add(V("UserName"), V("Password"), V("Email")));
                case "/auth/profile":
                    if (!clientKnown || !tokens.TryGetValue(V("access_token"), out Account who)) return Refuse(-1, "bad token");
                    return Json(new {
                        UserID = who.Id.ToString(), UserName = who.Name, FullName = who.Name, Birthday = "", Email = who.Email,
                        who.SmsStatus, Status = 1, EnablePayment = 1, EnablePayment_iOS = 1
                    });
                case "/account/sendsms":
                    if (user == null || !WsSigned(V, "UserName", "PhoneNumber")) return Refuse(-1, "bad request");
                    string code = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
                    otps[user.Name + "|" + V("PhoneNumber")] = code;
                    Console.WriteLine($"SMS to {V("PhoneNumber")}: {code}");
                    return Json(new { code = 1 });
                case "/account/verifyotp":
                    string otpKey = V("UserName") + "|" + V("PhoneNumber");
                    if (user == null || otps.GetValueOrDefault(otpKey) != V("OTP")) return Refuse(-1, "wrong code");
                    otps.Remove(otpKey);
                    user.SmsStatus = 1;
                    return Json(new { code = 1 });
                case "/account/linkaccount":
                    Account old = accounts.GetValueOrDefault(V("OldAccount"));
                    if (old == null || accounts.ContainsKey(V("NewAccount"))) return Results.Text("0");
                    accounts[V("NewAccount")] = old;
                    old.Name = V("NewAccount");
                    old.Password = V("Password");
                    return Results.Text("1");
                case "/account/duoauthorization":
                    return clientKnown && passwordRight ? Redirect(V, user) : Results.Unauthorized();
                case "/account/authorization":
                    string partnerName = V("partner") + "_" + V("oldaccount");
                    if (!clientKnown) return Results.Unauthorized();
                    return Redirect(V, accounts.GetValueOrDefault(partnerName) ?? Add(partnerName, Guid.NewGuid().ToString(), ""));
                case "/auth/token":
                    return clientSecret && V("grant_type") == "authorization_code" && codes.Remove(V("code"), out Account owner)
                        ? Token(owner) : Refuse(-1, "bad code");
                case "/account/getwalletinfo":
                    if (!WsSigned(V, "UserName")) return Refuse(-99, "bad signature");
                    if (user == null) return Results.Text("");
                    return Json(new {
                        WalletID = user.Id.ToString(), UserName = user.Name, user.Balance, Promotion = 0, Enabled = true, IsTest = false,
                        ValidKey = Md5(user.Id + user.Name + user.Balance)
                    });
                case "/account/getpaymenttypeformobile":
                    return Json(CardTypes);
                case "/gws.asmx":
                    XDocument soap = XDocument.Parse(body);
                    string X(string name) => soap.Descendants().First(e => e.Name.LocalName == name).Value;
                    int reported = X("ClientID") == client["client_id"] && Signed(X("wsSignature"), X("wsUserName"), X("UserName")) ? 1 : -1;
                    string report = $"app-open report: {X("UserName")} {X("ClientID")} {X("Platform")} {X("DeviceModel")} {X("ProviderID")}: {reported}";
                    if (reported == 1) Reports.Add(report);
                    Console.WriteLine(report);
                    return Results.Text("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                        + $"<AppOpenInfoReportResponse xmlns=\"http://sdkws.igosu.example/gWS.asmx/\"><AppOpenInfoReportResult>{reported}</AppOpenInfoReportResult>"
                        + "</AppOpenInfoReportResponse></soap:Body></soap:Envelope>", "text/xml");
                case "/paygate/init":
                    if (!Service("client_id", "service_id") || !int.TryParse(V("amount"), out int amount)
                        || V("signature") != Md5(V("client_id") + V("service_id") + V("order_id") + amount + "gosu" + V("redirect_url") + client["servicekey"])
                        || !orders.TryAdd(V("order_id"), new Order { Info = V("order_info"), Amount = amount }))
                        return Json(new { Code = -1, Message = "order refused" });
                    return Json(new { Code = 1, Data = "https://id.caldalio.example/Paygate/CheckoutMobile?token=" + orders[V("order_id")].Token });
                case "/paygate/queryorder":
                    if (!Service("client_id", "service_id") || V("Signature") != Md5(V("client_id") + V("service_id") + V("order_id") + client["servicekey"])
                        || !orders.TryGetValue(V("order_id"), out Order queried))
                        return Json(new { Code = -1, Message = "unknown order" });
                    return Json(new { Code = 1, Data = new { order_id = V("order_id"), order_info = queried.Info, amount = queried.Amount } });
                case "/payment/mobilerecharge":
                    if (Service("clientid", "serviceid") && V("servicekey") == client["servicekey"] && WsSigned(V, "clientid", "serviceid", "orderid", "amount")
                        && orders.TryGetValue(V("orderid"), out Order paid) && paid.Paid && !paid.Recharged && V("amount") == paid.Amount.ToString()) {
                        paid.Recharged = true;
                        return Results.Text("1");
                    }
                    return Results.Text("0");
                case "/payment/topupcard":
                    if (user == null || !Service("ClientID", "ServiceID") || V("Signature") != Md5(V("ClientID") + V("ServiceID") + V("OrderID") + "0direct" + client["servicekey"]))
                        return Json(new { code = -99, msg = "bad signature" });
                    if (!TakeCard(out int topUpValue))
                        return Json(new { code = -1, msg = "card refused" });
                    Order topped = orders.GetValueOrDefault(V("OrderID")) ?? (orders[V("OrderID")] = new Order { Info = V("OrderInfo"), Amount = topUpValue });
                    topped.Paid = true;
                    return Json(new {
                        code = 0, msg = "card accepted", data = JsonSerializer.Serialize(new {
                            LogID = ++logs, ServiceID = V("ServiceID"), ServiceName = "card top-up", OrderID = V("OrderID"), OrderInfo = topped.Info,
                            Created = DateTime.Now.ToString("s"), topped.Amount, RedirectURL = "", Signature = V("Signature"), Status = 1,
                            ResponseMsg = "paid", WalletID = user.Id, UserName = user.Name, user.Balance, Promotion = 0, Enabled = true
                        })
                    });
                case "/account/gamerechargeformobile":
                    return Json(user != null && V("game") == client["gameid"] && WsSigned(V, "UserName", "game", "IP")
                        && TakeCard(out int gameValue)
                        ? new { code = 1, msg = $"{gameValue} recharged to server {V("server")}" } : new { code = -1, msg = "card refused" });
                case "/account/walletrechargeformobile":
                    if (user == null || !WsSigned(V, "UserName", "cardtype", "Serial", "PinNumber", "IP")
                        || !TakeCard(out int walletValue))
                        return Json(new { code = -1, msg = "card refused" });
                    user.Balance += walletValue;
                    return Json(new { code = 1, msg = walletValue + " added to the wallet" });
                default:
                    return Results.NotFound();
            }
        }

        static string Md5(string text) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));

        static bool Signed(string signature, string wsUserName, string text) =>
            wsSecrets.TryGetValue(wsUserName, out string secret) && signature == Md5(text + wsUserName + secret);

        static bool WsSigned(Func<string, string> V, params string[] keys) =>
            Signed(V("Signature"), V("wsUserName"), string.Concat(keys.Select(V)));

        static IResult Json(object reply) => Results.Text(JsonSerializer.Serialize(reply), "application/json");

        static IResult Refuse(int code, string message) => Json(new { code, message });

        Account Add(string name, string password, string email) =>
            accounts[name] = new Account { Id = accounts.Count + 1, Name = name, Password = password, Email = email };

        IResult Token(Account who) {
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = who;
            return Json(new { access_token = token, token_type = "bearer", expires_in = 3600, refresh_token = Guid.NewGuid().ToString("N") });
        }

        IResult Redirect(Func<string, string> V, Account who) {
            string code = Guid.NewGuid().ToString("N");
            codes[code] = who;
            return Results.Redirect(V("returnURL") + "?code=" + code + (V("state") == "" ? "" : "&state=" + V("state")));
        }
    }
}
