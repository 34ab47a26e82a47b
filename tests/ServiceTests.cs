/*
 * Runs the SDK's sign-in, account, wallet and report calls as a game would, against one Server
 * this class starts on a free local port. The constructor, run before each test, points every WWW
 * request at that server through WWW_SERVER and initialises the SDK again. Engine coroutines and
 * WWW requests finish before returning, so callbacks have fired when a call returns, which Result,
 * Run and Logged rely on. The server's accounts, the SDK's static session, the environment
 * variable and Console.Out are shared, which is why parallel runs are disabled and each test uses
 * its own user names.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using CaldalioServer;
using com.caldalio.caldalioSDK;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The jobs run through the SDK, as a game calls it, against the stand-in services this process starts.
public partial class ServiceTests {
    /// <summary>
    /// Static, so both parts of the class share one Server; its accounts outlive each test, hence a
    /// new name per test.
    /// </summary>
    static readonly Server server = new Server(SdkTests.Settings);
    /// <summary>
    /// Port 0 makes Start bind a free port and return the address it got.
    /// </summary>
    static readonly string address = server.Start(0);

    /// <summary>
    /// Setting WWW_SERVER here also undoes the unreachable port that
    /// LinkedNameLogsInToTheOldAccount leaves behind.
    /// </summary>
    public ServiceTests() {
        Environment.SetEnvironmentVariable("WWW_SERVER", address);
        CaldalioSDK.Init(new MonoBehaviour(), SdkTests.Settings);
    }

    /// <summary>
    /// If the SDK never calls back, the result stays (false, null), the same as a refusal.
    /// </summary>
    static (bool ok, PROFILE profile) Result(Action<Action<bool, PROFILE>> call) {
        (bool, PROFILE) result = (false, null);
        call((ok, profile) => result = (ok, profile));
        return result;
    }

    /// <summary>
    /// The password is always pw; later steps use the session this leaves in the SDK, such as
    /// accecstoken.
    /// </summary>
    static PROFILE Register(string name) => Result(cb => CaldalioSDK.regAcount(name, "pw", cb)).profile;

    static void Run(IEnumerator routine) => CaldalioSDK.instancle.StartCoroutine(routine);

    /// <summary>
    /// Console.SetOut is process-wide, so this also catches what the in-process Server prints;
    /// finally restores the old writer even when the action throws.
    /// </summary>
    static string Logged(Action action) {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); } finally { Console.SetOut(console); }
        return log.ToString();
    }

    [Fact]
    public void LoginChecksThePassword() {
        PROFILE registered = Register("ann");
        var (ok, profile) = Result(cb => CaldalioSDK.login("ann", "pw", cb));
        Assert.True(ok);
        Assert.Equal(("ann", registered.UserID), (profile.UserName, profile.UserID));
        Assert.Equal((false, null), Result(cb => CaldalioSDK.login("ann", "wrong", cb)));
    }

    [Fact]
    public void RegisterRefusesATakenName() {
        var (ok, profile) = Result(cb => CaldalioSDK.regAcount("bob", "pw", cb));
        Assert.True(ok);
        Assert.Equal("bob", profile.UserName);
        Assert.Equal((false, null), Result(cb => CaldalioSDK.regAcount("bob", "other", cb)));
    }

    [Fact]
    public void FastAccountIsTheDevicesOwn() {
        var first = Result(CaldalioSDK.reg_fast_account);
        Assert.True(first.ok);
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, first.profile.UserName);
        Assert.Equal(first.profile.UserID, Result(CaldalioSDK.reg_fast_account).profile.UserID);
    }

    [Fact]
    public void PhoneCodeIsVerified() {
        Register("cat");
        bool sent = false, wrong = true, right = false;
        string sms = Logged(() => CaldalioSDK.reg_codeactive("cat", "+84900000001", ok => sent = ok));
        // The Server only prints the code, so the test reads it from the captured output.
        string code = Regex.Match(sms, @"SMS to \+84900000001: (\d+)").Groups[1].Value;
        // Appending 9 gives seven digits, which never match the six-digit code; the Server removes
        // the code only on a match, so the right code still works next.
        CaldalioSDK.VerifyOTP(code + "9", "cat", "+84900000001", ok => wrong = ok);
        CaldalioSDK.VerifyOTP(code, "cat", "+84900000001", ok => right = ok);
        Assert.True(sent);
        Assert.False(wrong);
        Assert.True(right);
        Assert.Equal(1, Result(cb => CaldalioSDK.login("cat", "pw", cb)).profile.SmsStatus);
    }

    [Fact]
    public void LinkedNameLogsInToTheOldAccount() {
        PROFILE old = Register("dan");
        bool linked = false, again = true;
        CaldalioSDK.lienkettaikhoan("dan", "dan2", "pw2", ok => linked = ok);
        // Refused because dan2 is taken; the name dan still maps to the same account too.
        CaldalioSDK.lienkettaikhoan("dan", "dan2", "pw3", ok => again = ok);
        Assert.True(linked);
        Assert.False(again);
        Assert.Equal(old.UserID, Result(cb => CaldalioSDK.login("dan2", "pw2", cb)).profile.UserID);
        // Nothing listens on port 1, so the request fails and the SDK reports false.
        Environment.SetEnvironmentVariable("WWW_SERVER", "http://127.0.0.1:1");
        CaldalioSDK.lienkettaikhoan("dan2", "dan3", "pw3", ok => again = ok);
        Assert.False(again);
    }

    [Fact]
    public void SignInPagesGiveACodeForTheAccount() {
        // Redirects are not followed, so the Location header carrying the code can be read.
        using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        string Code(string url) {
            Uri location = http.GetAsync(address + new Uri(url).PathAndQuery).Result.Headers.Location;
            Assert.StartsWith("http://gosusdk.example/?code=", location.ToString());
            return HttpUtility.ParseQueryString(location.Query)["code"];
        }
        PROFILE eve = Register("eve");
        // duoauthorization checks the password, so the credentials are appended to the SDK's
        // address.
        string duoCode = Code(CaldalioSDK.oauthDuo() + "&UserName=eve&Password=pw");
        Assert.Equal(eve.UserID, Result(cb => Run(CaldalioSDK.requestTokenID(duoCode, cb))).profile.UserID);
        // The Server removes a code when it swaps it for a token, so reuse fails.
        Assert.Equal((false, null), Result(cb => Run(CaldalioSDK.requestTokenID(duoCode, cb))));
        // The Server names these accounts partner, underscore, oldaccount, so a second Google code
        // finds the same account and a Facebook code another.
        var google = Result(cb => Run(CaldalioSDK.requestTokenID(Code(CaldalioSDK.oauGoogle()), cb)));
        Assert.True(google.ok);
        Assert.Equal(google.profile.UserID, Result(cb => Run(CaldalioSDK.requestTokenID(Code(CaldalioSDK.oauGoogle()), cb))).profile.UserID);
        Assert.NotEqual(google.profile.UserID, Result(cb => Run(CaldalioSDK.requestTokenID(Code(CaldalioSDK.oauFacebook()), cb))).profile.UserID);
    }

    [Fact]
    public void ProfileRequestSetsTheSession() {
        Register("fay");
        string token = CaldalioSDK.accecstoken;
        // Clearing the token shows that requestProfile stores the one it is given.
        CaldalioSDK.accecstoken = null;
        var (ok, profile) = Result(cb => Run(CaldalioSDK.requestProfile(token, cb)));
        Assert.True(ok);
        Assert.Equal("fay", profile.UserName);
        Assert.Same(profile, CaldalioSDK._profile);
        Assert.Equal(token, CaldalioSDK.accecstoken);
    }

    [Fact]
    public void WalletOfAnUnknownUserHasBalanceMinusOne() {
        Register("gus");
        CODE_PAYMENT wallet = null, unknown = null;
        Run(CaldalioSDK.requesCaldalio("gus", w => wallet = w));
        Run(CaldalioSDK.requesCaldalio("nobody", w => unknown = w));
        Assert.Equal(("gus", 0, true), (wallet.UserName, wallet.Balance, wallet.Enabled));
        // The Server answers an unknown name with an empty body, which the SDK turns into balance
        // -1.
        Assert.Equal(-1, unknown.Balance);
    }

    [Fact]
    public void PaymentTypesAreLogged() {
        Assert.Contains("\"viettel\"", Logged(() => Run(CaldalioSDK.getAllCard())));
    }

    [Fact]
    public void AppOpenReportIsRecorded() {
        Register("hal");
        string log = Logged(CaldalioSDK.send_provide_id);
        // Looks for a line holding just 1, the result the SDK logs; Reports holds only reports
        // whose client id and signature the Server accepted.
        Assert.Contains("1", log.Split('\n'));
        Assert.Contains(server.Reports, r => r.StartsWith("app-open report: hal game1 "));
    }
}
