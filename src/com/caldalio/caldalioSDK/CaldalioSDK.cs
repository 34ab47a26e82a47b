/*
 * Wraps an HTTP account and payment service for a Unity game: sign-in, registration, SMS codes,
 * account linking, card and wallet top-ups, order checkout and a SOAP app-open report. Init must
 * run first, because every request reads the parsed config and every coroutine runs on the
 * MonoBehaviour it stores. The public wrappers start private coroutines. Each coroutine posts a
 * WWWForm, waits on WWW, parses the reply with SimpleJSON and answers through a callback. Sign-in
 * and registration paths end by chaining into requestProfile, which fills the shared token and
 * profile fields that the payment and report calls later read. Most requests carry an MD5
 * signature made by joining request values with fixed suffixes.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using SimpleJSON;
using UnityEngine;

namespace com.caldalio.caldalioSDK {
    public class CaldalioSDK {
        /// <summary>
        /// Host for every coroutine this class starts. Init sets it, and the wrappers use it
        /// without checking it first.
        /// </summary>
        public static MonoBehaviour instancle;
        /// <summary>
        /// Config parsed by Init. The request builders read its client_id, client_secret,
        /// service_id, servicekey, gameid, Version and providerid.
        /// </summary>
        public static CONFIG _config;
        /// <summary>
        /// requestProfile stores the token here before it sends the profile request, so the field
        /// holds the last token tried even when that request fails. handle_Order puts it into the
        /// checkout URL.
        /// </summary>
        public static string accecstoken;
        /// <summary>
        /// Holds the result of the last requestProfile call and is replaced whether or not that
        /// call succeeded. mini_napcard, TopUpCard and load_soap read its UserName.
        /// </summary>
        public static PROFILE _profile;

        /// <param name="_it">this</param>
        /// <param name="_dtConfig">client_1|servicekey_2|service_id_3|gameid_4|version_5|providerid_6|server_7|roleid_8</param>
        public static void Init(MonoBehaviour _it, string _dtConfig) {
            // Must run before any other member, since everything below reads instancle or _config.
            instancle = _it;
            _config = CaldalioSdkHellper.baseConfig(_dtConfig);
            Debug.Log(_dtConfig.ToString());
        }

        public static void login(string Username, string Pass,
            Action<bool, PROFILE> result) {
            // The callback is not invoked here. The coroutine invokes it once the reply has
            // arrived, and the same stop-then-start pattern recurs in the wrappers below.
            instancle.StopCoroutine(nameof(handle_checklogin));
            instancle.StartCoroutine(handle_checklogin(Username, Pass,
                result));
        }

        /// <summary>
        /// On success the result arrives through requestProfile, after registration has returned a
        /// token.
        /// </summary>
        public static void regAcount(string Username, string Pass,
            Action<bool, PROFILE> result) {
            instancle.StopCoroutine(nameof(handle_regAccount));
            instancle.StartCoroutine(handle_regAccount(Username, Pass,
                result));
        }

        /// <summary>
        /// Registers with the device's unique identifier as the user name; see
        /// handle_regFastAccount.
        /// </summary>
        public static void reg_fast_account(Action<bool, PROFILE> result) {
            instancle.StopCoroutine(nameof(handle_regFastAccount));
            instancle.StartCoroutine(handle_regFastAccount(result));
        }

        public static void
            reg_codeactive(string username, string phone, Action<bool> result) {
            instancle.StopCoroutine(nameof(handle_getcodebyMobile));
            Debug.Log(username + "---" + phone);
            instancle.StartCoroutine(handle_getcodebyMobile(username, phone,
                result));
        }

        /// <summary>
        /// Sends the code the user received, together with the user name and phone number, to the
        /// verification endpoint.
        /// </summary>
        public static void VerifyOTP(string code, string Username,
            string phonenumber, Action<bool> result) {
            instancle.StopCoroutine(nameof(handle_VerifyOTP));
            instancle.StartCoroutine(handle_VerifyOTP(code, Username, phonenumber,
                result));
        }

        public static string oauthDuo() {
            // Builds an authorization URL for the caller to open. Its returnURL is the same
            // address that requestTokenID later sends as redirect_uri when it trades the returned
            // code for a token.
            return string.Format("{0}?response_type=code&client_id={1}&returnURL=http://gosusdk.example/","https://id.caldalio.example/Account/DuoAuthorization",_config.client_id);
        }
        public static string oauGoogle() {
            // state tells the partners apart (2 here, 1 in the facebook variant). oldaccount
            // carries the device identifier, which is the same value reg_fast_account uses as a
            // user name.
            return string.Format("https://id.caldalio.example/Account/Authorization?partner=google&client_id={0}&returnURL=http://gosusdk.example/&state={1}&oldaccount={2}",_config.client_id,2,SystemInfo.deviceUniqueIdentifier);
        }
        public static string oauFacebook() {
            return string.Format("https://id.caldalio.example/Account/Authorization?partner=facebook&client_id={0}&returnURL=http://gosusdk.example/&state={1}&oldaccount={2}", _config.client_id, 1,SystemInfo.deviceUniqueIdentifier);
        }

        /// <summary>
        /// Unlike the other wrappers, this one does not stop an earlier run before starting; see
        /// handle_lienkettaikhoan.
        /// </summary>
        public static void lienkettaikhoan(string username,string newUsername,string pass, Action<bool> result)
        {
            instancle.StartCoroutine(handle_lienkettaikhoan(username, newUsername, pass,
                result));
        }


        #region ACTION

        /// <summary>
        /// Reports through result directly on failure. On success it reports through
        /// requestProfile, so the callback receives the full profile rather than the token.
        /// </summary>
        private static IEnumerator handle_checklogin(string UserName,
            string Pass, Action<bool, PROFILE> result) {
            Debug.Log(_config.client_id);
            string url = "https://id.caldalio.example/Account/checklogin";
            WWWForm form = new WWWForm();
            form.AddField("UserName", UserName);
            form.AddField("Password", Pass);
            form.AddField("client_id", _config.client_id);
            form.AddField("client_secret", _config.client_secret);
            WWW w = new WWW(url, form);
            yield return w;
            Debug.Log(w.text.ToString());
            JSONNode jSON = JSON.Parse(w.text.ToString());
            // Rejects both a missing key and a field whose text is the literal "null".
            if (jSON["access_token"] == null ||
                jSON["access_token"] == "null") {
                result(false, null);
                
            }
            else {
                ACCESTOKEN _token = CaldalioSdkHellper.BaseAccecsToken(w.text
                    .ToString());
                // Second check, this time on the token as parsed by the helper, again against the
                // literal text "null".
                if (_token.access_token == "null") {
                    result(false, null);
                }
                else {
                    instancle.StopCoroutine(nameof(requestProfile));
                    instancle.StartCoroutine(requestProfile(_token.access_token,
                        result));
                }
            }
        }

        /// <summary>
        /// Public coroutine that the caller must start itself. The callback gets the server's Code
        /// and a checkout URL to open. That URL embeds accecstoken, so a sign-in should have
        /// completed first.
        /// </summary>
        public static IEnumerator handle_Order(string OrderID,
            string OrderInfo, int amount, Action<CODE_ERROS> result) {
            WWWForm form = new WWWForm();
            // The hashed text is client_id, service_id, order id and amount, then a fixed literal
            // ending with the redirect_url value sent below, then servicekey. For client "c",
            // service "s", order "o1" and amount 50, the text starts "cso150".
            string signature = CaldalioSdkHellper.GetMd5Hash(_config.client_id +
                                                         _config.service_id +
                                                         OrderID +
                                                         amount +
                                                         "gosuhttp://gosusdk.example/" +
                                                         _config.servicekey);
            form.AddField("client_id", _config.client_id);
            form.AddField("service_id", _config.service_id);
            form.AddField("order_id", OrderID);
            form.AddField("order_info", OrderInfo);
            form.AddField("amount", amount);
            form.AddField("redirect_url", "http://gosusdk.example/");
            form.AddField("payment_method", "caldalio");
            form.AddField("signature", signature);
            WWW w = new WWW("https://id.caldalio.example/paygate/init", form);
            yield return w;
            Debug.Log(w.text);

            Debug.Log(w.text.ToString());
            JSONNode jSON = JSON.Parse(w.text.ToString());
            // Data is turned back into JSON text, quotes included, and split on '='. Only the
            // piece after the first '=' is used, cut at the next double quote. For Data
            // "pay?token=ab12" the pieces are ["\"pay?token", "ab12\""], so value becomes "ab12".
            // With no '=' in Data, value is empty.
            string[] data = jSON["Data"].ToString().Split('=');
            string value = data.Length > 1 ? data[1].Split('"')[0] : "";
            result(new CODE_ERROS {
                code = jSON["Code"].AsInt,
                message = string.Format(
                    "https://id.caldalio.example/Paygate/CheckoutMobile?sdk={0}&token={1}&access_token={2}",
                    1, value, accecstoken)
            });
        }

        #region tao acount nhanh

        /// <summary>
        /// Requests an SMS code. The name and phone are URL-escaped in the query string, while the
        /// signature hashes them unescaped with a fixed suffix.
        /// </summary>
        private static IEnumerator handle_getcodebyMobile(string Username,
            string phone, Action<bool> result) {
            string signature = CaldalioSdkHellper.GetMd5Hash(Username + phone +
                "testwsYOUR_WS_SECRET");
            string url =
                $"https://id.caldalio.example/account/SendSMS?Username={Uri.EscapeDataString(Username)}&PhoneNumber={Uri.EscapeDataString(phone)}&wsUserName=testws&Signature={signature}";
            Debug.Log(url);
            WWW w = new WWW(url);
            yield return w;
            Debug.Log(w.text.ToString());
            JSONNode jSON = JSON.Parse(w.text.ToString());
            // Only code 1 counts as success. A missing or non-numeric code reads as 0 through
            // AsInt, so it reports false.
            if (jSON["code"].AsInt == 1) {
                result(true);
            }
            else {
                result(false);
            }
        }

        /// <summary>
        /// Completes the SMS step started by handle_getcodebyMobile. Unlike that request, this one
        /// carries no signature.
        /// </summary>
        private static IEnumerator handle_VerifyOTP(string code,
            string username, string phonenumber, Action<bool> result) {
            Debug.Log(code + "'''" + username + "---" + phonenumber);
            string url = "https://id.caldalio.example/account/VerifyOTP";
            WWWForm form = new WWWForm();
            form.AddField("username", username);
            form.AddField("OTP", code);
            form.AddField("Phonenumber", phonenumber);
            Debug.Log(url);
            WWW w =
                new WWW(url,
                    form);
            yield return w;
            Debug.Log(w.text.ToString());
            JSONNode jSON = JSON.Parse(w.text.ToString());
            if (jSON["code"].AsInt == 1) {
                result(true);
            }
            else {
                result(false);
            }
        }

        /// <summary>
        /// On success requestProfile invokes result. When the reply has no access_token, result
        /// gets false directly.
        /// </summary>
        private static IEnumerator handle_regAccount(string uName,
            string uPass, Action<bool, PROFILE> result) {
            string url = "https://id.caldalio.example/account/RegisterMobile";
            // The IP in the hashed text is the same literal sent in the IP field, so the two must
            // change together.
            string signature =
                CaldalioSdkHellper.GetMd5Hash(uName + uPass +
                                          "127.0.0.1testwsYOUR_WS_SECRET");
            WWWForm form = new WWWForm();
            form.AddField("UserName", uName);
            form.AddField("Password", uPass);
            form.AddField("IP", "127.0.0.1");
            form.AddField("wsUserName", "testws");
            form.AddField("Signature", signature);
            form.AddField("client_id", _config.client_id);
            WWW w = new WWW(url,
                form);
            yield return w;
            Debug.Log(w.text.ToString());
            JSONNode jSON = JSON.Parse(w.text.ToString());
            if (jSON["access_token"] != null) {
                ACCESTOKEN _token = CaldalioSdkHellper.BaseAccecsToken(w.text.ToString());
                // Unlike the login path, this start is not preceded by StopCoroutine.
                instancle.StartCoroutine(requestProfile(_token.access_token,
                    result));
            }
            else {
                result(false, null);
            }

            Debug.Log(w.text);
        }

        /// <summary>
        /// The reply is not checked here. Whatever token the helper extracts goes to
        /// requestProfile, which reports false when the profile request errors or returns no
        /// UserID.
        /// </summary>
        private static IEnumerator handle_regFastAccount(
            Action<bool, PROFILE> result) {
            WWWForm form = new WWWForm();
            // The device identifier serves as the user name and is also the only variable part of
            // the signature.
            form.AddField("UserName", SystemInfo.deviceUniqueIdentifier);
            form.AddField("Password", "abcdefg");

            form.AddField("Email", "user@example.com");
            form.AddField("IP", "127.0.0.1");
            form.AddField("wsUserName", "testws");
            form.AddField("Signature", CaldalioSdkHellper.GetMd5Hash(SystemInfo
                .deviceUniqueIdentifier +
                "127.0.0.1testwsYOUR_WS_SECRET"));
            form.AddField("client_id", _config.client_id);
            WWW w = new WWW("https://id.caldalio.example/Account/RegisterForMobile",
                form);
            yield return w;
            Debug.Log(w.text.ToString());
            ACCESTOKEN tokenbase = CaldalioSdkHellper.BaseAccecsToken(w.text.ToString());
            instancle.StopCoroutine(nameof(requestProfile));
            instancle.StartCoroutine(requestProfile(tokenbase.access_token, result));
        }

        /// <summary>
        /// Two-step public coroutine. It first looks up the order, then submits the order id, info
        /// and amount taken from the lookup reply to the recharge endpoint.
        /// </summary>
        public static IEnumerator QueryOrder(string order_id,
            Action<CODE_ERROS> code) {
            WWWForm form = new WWWForm();
            form.AddField("client_id", _config.client_id);
            form.AddField("service_id", _config.service_id);
            form.AddField("order_id", order_id);
            string signature = CaldalioSdkHellper.GetMd5Hash(_config.client_id +
                                                         _config.service_id +
                                                         order_id +
                                                         _config.servicekey);
            form.AddField("Signature", signature);
            WWW w = new WWW("https://id.caldalio.example/paygate/queryorder", form);
            yield return w;
            Debug.Log(w.text.ToString());
            // The lookup reply is not checked for an error code; its Data fields are read directly
            // and cast to string.
            JSONNode jSON = JSON.Parse(w.text.ToString());
            var form_reCharge = new WWWForm();
            form_reCharge.AddField("clientid", _config.client_id);
            form_reCharge.AddField("serviceid", _config.service_id);
            form_reCharge.AddField("servicekey", _config.servicekey);
            form_reCharge.AddField("orderid", (string)jSON["Data"]["order_id"]);
            form_reCharge.AddField("orderinfo", (string)jSON["Data"]["order_info"]);
            form_reCharge.AddField("amount", (string)jSON["Data"]["amount"]);
            form_reCharge.AddField("wsUserName", "testws");
            // The recharge signature hashes client_id, service_id, order id and amount with a
            // fixed suffix. Order info and servicekey are sent but not hashed.
            string signature_reCharge =
                CaldalioSdkHellper.GetMd5Hash(_config.client_id + _config.service_id +
                                          (string)jSON["Data"]["order_id"] +
                                          (string)jSON["Data"]["amount"] +
                                          "testwsYOUR_WS_SECRET");
            form_reCharge.AddField("signature", signature_reCharge);
            WWW rt_ReCharge = new WWW(
                "https://id.caldalio.example/payment/MobileRecharge", form_reCharge);
            yield return rt_ReCharge;
            // The recharge endpoint answers with bare text. Only a body that parses as the integer
            // 1 yields code 1; anything else, JSON included, yields code -1.
            if (int.TryParse(rt_ReCharge.text.ToString(), out int recharged) && recharged == 1) {
                code(new CODE_ERROS() {
                    code = 1,
                    message = "NẠP THẺ THÀNH CÔNG !"
                });
            }
            else {
                code(new CODE_ERROS() {
                    code = -1,
                    message = "NẠP THẺ THẤT BẠI"
                });
            }
        }
        
        /// <summary>
        /// Requires _profile from a finished sign-in. Amount is sent as 1. The signature covers
        /// only the user name, gameid, IP and the fixed ws values, not the card fields or the
        /// server. The callback gets the server's code and msg unchanged.
        /// </summary>
        public static IEnumerator mini_napcard(string serial, string pinNumber, string cardType, string server,Action<CODE_ERROS> code) {
            WWWForm form = new WWWForm();
            form.AddField("UserName", _profile.UserName);
            form.AddField("game", _config.gameid);
            form.AddField("server", server);
            form.AddField("cardType", cardType);
            form.AddField("Amount", 1);
            form.AddField("retunrURL", "http://gosusdk.example/");
            form.AddField("Serial", serial);
            form.AddField("PinNumber", pinNumber);
            form.AddField("IP", "127.0.0.1");
            form.AddField("wsUserName", "testws");
            string signature =
                CaldalioSdkHellper.GetMd5Hash(
                    string.Format("{0}{1}{2}{3}{4}", _profile.UserName, _config.gameid, "127.0.0.1",
                        "testws", "YOUR_WS_SECRET"));
            Debug.Log(signature);
            form.AddField("Signature", signature);
            WWW rt = new WWW("https://id.caldalio.example/account/GameRechargeForMobile", form);
            yield return rt;
            Debug.Log(rt.text);
            JSONNode jSON = JSON.Parse(rt.text.ToString());
            code(new CODE_ERROS() {
                code = jSON["code"].AsInt,
                message = jSON["msg"]
            });
        }

        /// <summary>
        /// Public coroutine that submits a card against an order. When the card step returns code
        /// 0, it runs the same MobileRecharge step as QueryOrder, using the order id, info and
        /// amount echoed in the reply.
        /// </summary>
        public static IEnumerator TopUpCard(string Order_id,
            string OrderInfo,
            string Serial, string Pincode, string TypeCard,
            Action<CODE_ERROS> code) {
            Debug.Log(Order_id);
            WWWForm form = new WWWForm();
            form.AddField("UserName", _profile.UserName);
            form.AddField("ClientID", _config.client_id);
            form.AddField("ServiceID", _config.service_id);
            form.AddField("OrderID", Order_id);
            form.AddField("OrderInfo", OrderInfo);
            form.AddField("Serial", Serial);
            form.AddField("PinNumber", Pincode);
            form.AddField("cardtype", TypeCard);
            Debug.Log(TypeCard);
            form.AddField("IP", "127.0.0.1");
            // The hashed text uses a literal 0 for the amount and "direct" in place of a redirect,
            // followed by servicekey. For client "c", service "s", order "o1" and key "k", it
            // hashes "cso10directk".
            var signature =
                CaldalioSdkHellper.GetMd5Hash(string.Format("{0}{1}{2}{3}{4}{5}",
                    _config.client_id, _config.service_id, Order_id, 0,
                    "direct", _config.servicekey));
            form.AddField("Signature", signature);
            WWW www =
                new WWW("https://id.caldalio.example/Payment/TopupCard",
                    form);
            yield return www;
            Debug.Log(www.text);
            if (www.error == null) {
                JSONNode jSON =
                    JSON.Parse(www.text.Trim('\"')
                        .ToString());
                if (jSON["code"].AsInt == 0) {
                    JSONNode jsonNode = JSON.Parse(jSON["data"]);
                    Debug.Log(jsonNode["LogID"]);
                    TopUpResult topUp = new TopUpResult {
                        code = jSON["code"].AsInt,
                        msg = jSON["msg"],
                        data = new TopUpResult.Data {
                            LogID = jsonNode["LogID"].AsInt,
                            ServiceID = jsonNode["ServiceID"],
                            ServiceName = jsonNode["ServiceName"],
                            OrderID = jsonNode["OrderID"],
                            OrderInfo = jsonNode["OrderInfo"],
                            Created = jsonNode["Created"],
                            Amount = jsonNode["Amount"].AsInt,
                            RedirectURL = jsonNode["RedirectURL"],
                            Signature = jsonNode["Signature"],
                            Status = jsonNode["Status"].AsInt,
                            ResponseMsg = jsonNode["ResponseMsg"],
                            WalletID = jsonNode["WalletID"].AsInt,
                            UserName = jsonNode["UserName"],
                            Balance = jsonNode["Balance"].AsInt,
                            Promotion = jsonNode["Promotion"].AsInt,
                            Enabled = jsonNode["Enabled"].AsBool
                        }
                    };
                    if (topUp.code == 0) {
                        var form_reCharge = new WWWForm();
                        form_reCharge.AddField("clientid", _config.client_id);
                        form_reCharge.AddField("serviceid", _config.service_id);
                        form_reCharge.AddField("servicekey", _config.servicekey);
                        form_reCharge.AddField("orderid", topUp.data.OrderID);
                        form_reCharge.AddField("orderinfo",
                            topUp.data.OrderInfo);
                        form_reCharge.AddField("amount", topUp.data.Amount);
                        form_reCharge.AddField("wsUserName", "testws");
                        var signature_reCharge =
                            CaldalioSdkHellper.GetMd5Hash(_config.client_id +
                                                      _config.service_id +
                                                      topUp.data.OrderID +
                                                      topUp.data.Amount +
                                                      "testwsYOUR_WS_SECRET");
                        form_reCharge.AddField("signature", signature_reCharge);
                        WWW rt_ReCharge =
                            new WWW(
                                "https://id.caldalio.example/payment/MobileRecharge",
                                form_reCharge);
                        yield return rt_ReCharge;
                        Debug.Log(rt_ReCharge.text);
                        // A network failure on the recharge step gives the same fixed message with
                        // code -1 as a network failure on the card step.
                        if (rt_ReCharge.error == null) {
                            if (int.TryParse(rt_ReCharge.text.ToString(), out int recharged) && recharged == 1)
                                code(new CODE_ERROS {
                                    code = 1,
                                    message = "NẠP THẺ THÀNH CÔNG !"
                                });
                            else
                                code(new CODE_ERROS {
                                    code = -1,
                                    message = "NẠP THẺ THẤT BẠI"
                                });
                        }
                        else {
                            code(new CODE_ERROS {
                                code = -1,
                                message = "Hệ thống đang bị gián đoạn, xin thử lại sau"
                            });
                        }
                    }
                }
                else {
                    // A non-zero code from the card step returns the server's msg with code -1.
                    code(new CODE_ERROS {
                        code = -1,
                        message = jSON["msg"]
                    });
                }
            }
            else {
                code(new CODE_ERROS {
                    code = -1,
                    message = "Hệ thống đang bị gián đoạn, xin thử lại sau"
                });
            }
        }

        /// <summary>
        /// Builds and returns a URL rather than sending a request. The hashed text is user name,
        /// card type, serial, PIN, IP and fixed suffix in that order, which is the layout
        /// WalletRechargeForMobile signs. "1234567812345678" is the serial and PIN values below
        /// joined together. The amount is not part of the signature.
        /// </summary>
        public static string getStringATM(string user_name, int payment) {
            string signature =
                CaldalioSdkHellper.GetMd5Hash(user_name + "onepay" +
                                          "1234567812345678" +
                                          "127.0.0.1" +
                                          "testwsYOUR_WS_SECRET");
            return string.Format(
                "https://id.caldalio.example/account/WalletRechargeForMobile?UserName={0}&cardtype={1}&amount={2}&returnURL={3}&wsUserName={4}&Signature={5}&IP={6}&Serial={7}&PinNumber={8}"
                , user_name, "onepay", payment, "http://gosusdk.example/",
                "testws" ,signature, "127.0.0.1", "12345678", "12345678");
        }

        /// <summary>
        /// Success is only a body that parses as the integer 1. No signature or client_id is sent.
        /// </summary>
        private static IEnumerator handle_lienkettaikhoan(string username,string newUsername,string pass, Action<bool> result) {
            string Linkurl =
                "https://id.caldalio.example/account/LinkAccount";
            WWWForm form = new WWWForm();
            form.AddField("OldAccount", username);
            form.AddField("NewAccount", newUsername);
            form.AddField("Password", pass);
            WWW w = new WWW(Linkurl, form);
            yield return w;
            Debug.Log(w.text.ToString());
            if (int.TryParse(w.text.ToString(), out int linked) && linked == 1) {
                result(true);
            }
            else {
                result(false);
            }
        }

        /// <summary>
        /// Every sign-in and registration path calls this as the step that invokes its callback.
        /// The token is stored before the request, and _profile is replaced by the helper's parse
        /// of the reply even on failure. Success needs no network error and a non-empty UserID.
        /// </summary>
        public static IEnumerator requestProfile(string _acces,
            Action<bool, PROFILE> result) {
            accecstoken = _acces;
            Debug.Log(_config.Version);
            string url = String.Format("https://id.caldalio.example/auth/profile?version={0}&access_token={1}&client_id={2}", _config.Version.Trim(), _acces, _config.client_id);
            WWW www = new WWW(url);
            yield return www;
            Debug.Log(www.text.ToString());
            _profile = CaldalioSdkHellper.BaseProfile(www.text.ToString());
            if (www.error == null && !string.IsNullOrEmpty(_profile.UserID)) {
                result(true, _profile);
            }
            else {
                result(false, null);
            }
        }

        /// <summary>
        /// Trades an authorization code for a token with grant_type authorization_code.
        /// redirect_uri matches the returnURL in the authorization URLs above. The token reply is
        /// not checked; requestProfile decides success.
        /// </summary>
        public static IEnumerator requestTokenID(string _code,
            Action<bool, PROFILE> result) {
            string url = "https://id.caldalio.example/auth/token";
            WWWForm form = new WWWForm();
            form.AddField("code", _code);
            form.AddField("client_id", _config.client_id);
            form.AddField("client_secret", _config.client_secret);
            form.AddField("redirect_uri", "http://gosusdk.example/");
            form.AddField("grant_type", "authorization_code");
            WWW www = new WWW(url, form);
            yield return www;
            ACCESTOKEN _token = CaldalioSdkHellper.BaseAccecsToken(www.text.ToString());
            instancle.StartCoroutine(requestProfile(_token.access_token, result));
        }

        /// <summary>
        /// Reads wallet details for the given user name, signed with that name and a fixed suffix.
        /// </summary>
        public static IEnumerator requesCaldalio(string username,
            Action<CODE_PAYMENT> result) {
            string url =
                "https://id.caldalio.example/account/GetWalletInfo";
            WWWForm form = new WWWForm();
            form.AddField("UserName", username);
            form.AddField("wsUserName", "testws");
            form.AddField("Signature",
                CaldalioSdkHellper.GetMd5Hash(username +
                    "testwsYOUR_WS_SECRET"));
            WWW www = new WWW(url, form);
            yield return www;
            Debug.Log(www.text);
            // An empty body is reported as Balance -1, which callers can test for. Otherwise the
            // wallet fields are copied from the JSON, where missing numbers read as 0 and missing
            // flags as false.
            if (www.text.ToString() == "" || www.text.ToString() == null) {
                result(new CODE_PAYMENT {
                    Balance = -1
                });
            }
            else {
                var jsonNode = JSON.Parse(www.text.ToString());
                result(new CODE_PAYMENT {
                    WalletID = jsonNode["WalletID"],
                    UserName = jsonNode["UserName"],
                    Balance = jsonNode["Balance"].AsInt,
                    Promotion = jsonNode["Promotion"].AsInt,
                    Enabled = jsonNode["Enabled"].AsBool,
                    IsTest = jsonNode["IsTest"].AsBool,
                    ValidKey = jsonNode["ValidKey"]
                });
            }
        }

        /// <summary>
        /// Only logs the list of payment types; nothing is passed back to the caller.
        /// </summary>
        public static IEnumerator getAllCard() {
            var www =
                new WWW("https://id.caldalio.example/account/GetPaymentTypeForMobile");
            yield return www;
            Debug.Log(www.text.ToString());
        }

        public static IEnumerator WalletRechargeForMobile(string Username,
            int cardtype, string Serial, string PinNumber,
            Action<CODE_ERROS> code) {
            string TypeCard = "";
            // Maps 1 to 6 to card type codes. Any other value leaves TypeCard empty, and the
            // request is still sent with it. getTypeCard holds the same mapping.
            switch (cardtype) {
                case 1:
                    TypeCard = "bit";
                    break;
                case 2:
                    TypeCard = "mobi";
                    break;
                case 3:
                    TypeCard = "vina";
                    break;
                case 4:
                    TypeCard = "viettel";
                    break;
                case 5:
                    TypeCard = "fpt";
                    break;
                case 6:
                    TypeCard = "vtc";
                    break;
            }

            // The PIN is replaced by "****" in these log lines, while the serial and user name are
            // logged as given.
            Debug.Log(string.Format("{0} - {1} - {2} -{3}", TypeCard, Serial,
                "****", Username));
            WWWForm form = new WWWForm();
            form.AddField("UserName", Username);
            form.AddField("cardtype", TypeCard);
            form.AddField("Serial", Serial);
            form.AddField("PinNumber", PinNumber);
            form.AddField("IP", "127.0.0.1");
            form.AddField("wsUserName", "testws");
            Debug.Log(cardtype);
            // Hashes user name, card type, serial, PIN, IP and fixed suffix in that order;
            // getStringATM builds its signature the same way.
            var signatureCode = CaldalioSdkHellper.GetMd5Hash(Username + TypeCard + Serial + PinNumber+
                "127.0.0.1" +
                "testwsYOUR_WS_SECRET");
            Debug.Log(signatureCode+"jajajaja"+CaldalioSdkHellper.GetMd5Hash(signatureCode));
            form.AddField("Signature", signatureCode);
            Debug.Log(string.Format("{0} - {1} - {2} -{3} - {4}", TypeCard, Serial,
                "****", Username,signatureCode));
            WWW www =
                new WWW("https://id.caldalio.example/account/WalletRechargeForMobile",
                    form);
            yield return www;
            Debug.Log(www.text.ToString());
            JSONNode jSON = JSON.Parse(www.text.ToString());
            code(new CODE_ERROS {
                code = jSON["code"].AsInt,
                message = jSON["msg"]
            });
        }

        /// <summary>
        /// Same mapping as the switch in WalletRechargeForMobile; unknown values return an empty
        /// string.
        /// </summary>
        protected static string getTypeCard(int card_type) {
            var type_card = "";
            switch (card_type) {
                case 1:
                    type_card = "bit";
                    break;
                case 2:
                    type_card = "mobi";
                    break;
                case 3:
                    type_card = "vina";
                    break;
                case 4:
                    type_card = "viettel";
                    break;
                case 5:
                    type_card = "fpt";
                    break;
                case 6:
                    type_card = "vtc";
                    break;
            }

            Debug.Log(type_card);
            return type_card;
        }

        #endregion

        #region logsdk
        /// <summary>
        /// Starts the SOAP report and returns without a callback. It needs _profile and _config to
        /// be set.
        /// </summary>
        public static void send_provide_id() {
            instancle.StartCoroutine(load_soap());
        }
        /// <summary>
        /// Builds a SOAP 1.1 AppOpenInfoReport envelope from the signed-in user name, the client
        /// and provider ids from config, the device model and fixed placeholder values. It then
        /// posts the envelope and logs the result element.
        /// </summary>
        static IEnumerator load_soap()
        {
            string username = CaldalioSDK._profile.UserName;
            string server = "N/A";
            string RoleID = "N/A";
            string ClientID = CaldalioSDK._config.client_id;
            string ClientName = "game";
            string ClientVersion = "1.01";
            string SdkVersion = "2.01";
            string Platform = "editor";
            string MacAddress = "null";
            string DeviceVersion = "N/A";
            string wsUserName = "sdkmobile";
            // This signature is the user name plus a fixed suffix under the "sdkmobile" ws name,
            // not the ws account the other requests use.
            string wsSignature = CaldalioSdkHellper.GetMd5Hash(CaldalioSDK._profile.UserName +
                                                           "sdkmobileYOUR_SDK_SECRET");
            string httpBody =
                $"<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">\r\n<soap:Body>\r\n<AppOpenInfoReport xmlns=\"http://sdkws.igosu.example/gWS.asmx/\">\r\n<UserName>{username}</UserName>\r\n<Server>{server}</Server>\r\n<RoleID>{RoleID}</RoleID>\r\n<ClientID>{ClientID}</ClientID>\r\n<ClientName>{ClientName}</ClientName>\r\n<ClientVersion>{ClientVersion}</ClientVersion>\r\n<SdkVersion>{SdkVersion}</SdkVersion>\r\n<Platform>{Platform}</Platform>\r\n<DeviceModel>{SystemInfo.deviceModel}</DeviceModel>\r\n<DeviceVersion>{DeviceVersion}</DeviceVersion>\r\n<MacAddress>{MacAddress}</MacAddress>\r\n<wsUserName>{wsUserName}</wsUserName>\r\n<wsSignature>{wsSignature}</wsSignature>\r\n<ProviderID>{CaldalioSDK._config.providerid}</ProviderID></AppOpenInfoReport>\r\n</soap:Body></soap:Envelope>";
            var headers = new System.Collections.Generic.Dictionary<string, string>();
            headers["Content-Type"] = "text/xml";
            // Content-Length is the UTF-8 byte count of the same body that is encoded for the
            // request below, so it stays correct for non-ASCII user names.
            headers["Content-Length"] = System.Text.Encoding.UTF8.GetByteCount(httpBody).ToString();
            // SOAP 1.1 routes the call by this SOAPAction header, so it must match the operation
            // element named in the body.
            headers["SOAPAction"] = "http://sdkws.igosu.example/gWS.asmx/AppOpenInfoReport";
            Debug.Log(httpBody);
            WWW w = new WWW("http://sdkws.igosu.example/gWS.asmx",System.Text.Encoding.UTF8.GetBytes(httpBody), headers);
            yield return w;
            Debug.Log(w.text.ToString());
            if (w.error == null)
            {
                using (XmlReader xmlReader = XmlReader.Create(new StringReader(w.text)))
                {
                    // If the reply has no AppOpenInfoReportResult element, the reader ends up at
                    // the end of input and ReadElementContentAsString throws; the catch only logs
                    // the exception.
                    xmlReader.ReadToFollowing("AppOpenInfoReportResult");
                    try
                    {
                        Debug.Log(xmlReader.ReadElementContentAsString());
                    }
                    catch (Exception ex)
                    {
                        Debug.Log(ex);
                    }
                }
            }
        }
        #endregion

        #endregion
    }
}
