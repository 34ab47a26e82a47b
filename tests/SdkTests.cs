/*
 * Checks SDK pieces that need no server: reading the settings string, mapping error replies, the
 * MD5 helpers and the signing of the ATM address. Settings is also what ServiceTests gives both
 * the Server and the SDK, so their client, service and key values agree.
 */
using System;
using System.Text;
using System.Web;
using com.caldalio.caldalioSDK;
using UnityEngine;
using Xunit;

public class SdkTests {
    public const string Settings = "client_id=game1\nclient_secret=secret1\nservice_id=1001\nservicekey=key1\ngameid=12\nnotif_id=7\nfaceapp_id=8\nproviderid=9\nVersion=1.0";

    static string Md5(string text) => Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text)));

    [Fact]
    public void InitReadsTheNineSettings() {
        CaldalioSDK.Init(new MonoBehaviour(), Settings);
        CONFIG c = CaldalioSDK._config;
        Assert.Equal(new[] { "game1", "secret1", "1001", "key1", "12", "7", "8", "9", "1.0" },
            new[] { c.client_id, c.client_secret, c.service_id, c.servicekey, c.gameid, c.notif_id, c.faceapp_id, c.providerid, c.Version });
    }

    /// <summary>
    /// The -4 reply gets the SDK's own message instead of the reply's, -3 gives true with no error
    /// object, and a reply without code gives false and null; e?.code ?? 0 lets a null error
    /// compare as 0.
    /// </summary>
    [Theory]
    [InlineData("{\"code\":\"-4\",\"message\":\"x\"}", true, -4, "Mật khẩu không hợp lệ")]
    [InlineData("{\"code\":\"-3\"}", true, 0, null)]
    [InlineData("{\"message\":\"x\"}", false, 0, null)]
    [InlineData("{\"msg\":\"wrong code, try again\"}", false, 0, null)]
    public void CheckErrosMapsTheCode(string reply, bool hasCode, int code, string message) {
        bool called = false;
        CaldalioSdkHellper.check_erros(reply, (ok, e) => {
            called = true;
            Assert.Equal(hasCode, ok);
            Assert.Equal(code, e?.code ?? 0);
            Assert.Equal(message, e?.message);
        });
        // Fails if check_erros skips the callback, which the cases without an error object would
        // otherwise hide.
        Assert.True(called);
    }

    [Fact]
    public void Md5GivesTheDigestAndItsEvents() {
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", CaldalioSdkHellper.GetMd5Hash("abc"));
        var md5 = new MD5.MD5();
        string changing = null, changed = null;
        // ValueChanging runs before FingerPrint is set, so on this first set FingerPrint is still
        // null and adds nothing to the string.
        md5.ValueChanging += (s, e) => changing = Encoding.Latin1.GetString(e.NewData) + md5.FingerPrint;
        md5.ValueChanged += (s, e) => changed = Encoding.Latin1.GetString(e.NewData) + e.FingerPrint;
        md5.Value = "abc";
        Assert.Equal("abc", changing);
        Assert.Equal("abc900150983cd24fb0d6963f7d28e17f72", changed);
    }

    [Fact]
    public void AtmAddressIsSigned() {
        CaldalioSDK.Init(new MonoBehaviour(), Settings);
        var q = HttpUtility.ParseQueryString(new Uri(CaldalioSDK.getStringATM("ann", 50000)).Query);
        Assert.Equal("50000", q["amount"]);
        // The Signature is the MD5 of the signed fields in order, then wsUserName, then the secret
        // the Server keeps for testws, the same scheme as the Server's WsSigned.
        Assert.Equal(Md5(q["UserName"] + q["cardtype"] + q["Serial"] + q["PinNumber"] + q["IP"] + q["wsUserName"] + "YOUR_WS_SECRET"), q["Signature"]);
    }
}
