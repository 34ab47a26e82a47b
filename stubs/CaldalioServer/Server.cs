/*
 * Plain stand-in for the web services the SDK talks to: the account and sign-in service
 * (https://id.caldalio.example/...) and the app-open report service (http://sdkws.igosu.example/gWS.asmx),
 * on 127.0.0.1. It knows the one game client of the settings file it is given, keeps accounts, tokens
 * and codes in memory, and checks every signature the SDK sends against the fields it received.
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
        public readonly List<string> Reports = new List<string>();

        class Account {
            public int Id, SmsStatus, Balance;
            public string Name, Password, Email;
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

        /// <summary>Starts listening on 127.0.0.1 (port 0: a free one) and returns the address.</summary>
        public string Start(int port) {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            WebApplication app = builder.Build();
            app.Urls.Add("http://127.0.0.1:" + port);
            app.Run(async ctx => {
                IFormCollection form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
                string body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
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
            bool clientKnown = V("client_id") == client["client_id"];
            bool clientSecret = clientKnown && V("client_secret") == client["client_secret"];
            switch (path) {
                case "/account/checklogin":
                    return clientSecret && user != null && user.Password == V("Password") ? Token(user) : Refuse(-1, "wrong user name or password");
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
                    return clientKnown && user != null && user.Password == V("Password") ? Redirect(V, user) : Results.Unauthorized();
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
