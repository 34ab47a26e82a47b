/*
 * Turns server replies and a settings text into plain data objects and maps error replies to
 * Vietnamese messages. BaseAccecsToken and BaseProfile parse JSON with SimpleJSON into ACCESTOKEN
 * and PROFILE. baseConfig reads key=value entries by position into CONFIG. check_erros scans a
 * flat reply for a code key and reports the result through a callback. GetMd5Hash passes text to
 * the MD5 helper and returns its fingerprint; every member is static and shares no state, so the
 * calls need no order.
 */
using UnityEngine;
using System;
using MD5;
using System.Security.Cryptography;
using SimpleJSON; 
using System.Collections.Generic;
using System.Text.RegularExpressions;
 
namespace com.caldalio.caldalioSDK{
	public class CaldalioSdkHellper : MonoBehaviour {

		/// <summary>
		/// Reads the four token fields by name from the parsed reply; only expires_in is converted,
		/// through AsInt, so it arrives as an int while the rest stay strings.
		/// </summary>
		public static ACCESTOKEN BaseAccecsToken(string _data){
			JSONNode p=JSON.Parse(_data);
			return new ACCESTOKEN()
			{
				access_token=p["access_token"].Value,
				token_type=p["token_type"].Value,
				expires_in=p["expires_in"].AsInt,
				refresh_token=p["refresh_token"].Value
			};
		}

		/// <summary>
		/// The hashing is done by the MD5 helper: the input is assigned to Value, and FingerPrint
		/// is read back as the result string.
		/// </summary>
		public static string GetMd5Hash(string input)
		{
			MD5.MD5 md5 = new MD5.MD5();
			md5.Value = input;
			return md5.FingerPrint;
		}

		/// <summary>
		/// Maps the profile reply field by field; SmsStatus, Status, EnablePayment and
		/// EnablePayment_iOS are read with AsInt, and the two payment flags are kept as separate
		/// values.
		/// </summary>
		public static PROFILE BaseProfile(string _data){
			JSONNode p=JSON.Parse(_data);
			return new PROFILE()
			{
				UserID=p["UserID"].Value,
				UserName=p["UserName"].Value,
				FullName=p["FullName"].Value,
				Birthday=p["Birthday"].Value,
				Email=p["Email"].Value,
				SmsStatus=p["SmsStatus"].AsInt,
				Status=p["Status"].AsInt,
				EnablePayment=p["EnablePayment"].AsInt,
				EnablePayment_iOS=p["EnablePayment_iOS"].AsInt
			};
		}

		/// <summary>
		/// Expects nine key=value entries in this fixed order: client_id, client_secret,
		/// service_id, servicekey, gameid, notif_id, faceapp_id, providerid, Version. Keys are
		/// never checked, only position counts, so an extra or blank entry shifts every later
		/// field.
		/// </summary>
		public static CONFIG baseConfig(string _data){
			// Splits on newlines and on spaces, so no
			// entry may hold a space, whether around '=' or inside a value. For example,
			// 'gameid=12' as the fifth entry becomes data[4] and yields '12'. Each value is the
			// text between the first and second '='; all values but Version are trimmed.
			string[] data=_data.Split(new char[]{'\n',' '});
			return new CONFIG(){
				client_id=data[0].Split(new char[]{'='})[1].Trim(),
				client_secret=data[1].Split(new char[]{'='})[1].Trim(),
				service_id=data[2].Split(new char[]{'='})[1].Trim(),
				servicekey=data[3].Split(new char[]{'='})[1].Trim(),
				gameid=data[4].Split(new char[]{'='})[1].Trim(),
				notif_id=data[5].Split(new char[]{'='})[1].Trim(),
				faceapp_id=data[6].Split(new char[]{'='})[1].Trim(),
				providerid=data[7].Split(new char[]{'='})[1].Trim(),
				Version=data[8].Split(new char[]{'='})[1]

			};
		}

		/// <summary>
		/// Calls erros with true and a CODE_ERROS when the reply holds a code key, and with false
		/// and null otherwise. The reply is parsed by hand, so it must be a flat one-level object.
		/// </summary>
		public static void check_erros(string _result,Action<bool,CODE_ERROS> erros){
			Debug.Log(_result);
			// Contains tests the raw text anywhere; a reply whose keys hold no exact code still
			// gives false and null below.
			if(_result.Contains("code")){
				_result=_result.TrimStart(new char[]{'{'});
				_result=_result.TrimEnd(new char[]{'}'});
				// Example: with '{"code":"-4","message":"x"}', the braces are stripped, the comma
				// split gives '"code":"-4"' and '"message":"x"', and each part is cut at ':' with
				// quotes and backslashes removed, giving code mapped to -4. A part with no colon is
				// skipped, and each key may appear once, since Add rejects a repeat.
				string[] _datas=_result.Split(new char[]{','});
				Dictionary<string,string> inDictionary=new Dictionary<string, string>();
				for(var i=0;i<_datas.Length;i++){
					string[] _valuecut=_datas[i].Split(new char[]{':'});
					if(_valuecut.Length<2) continue;
					Debug.Log(Regex.Replace(_valuecut[0],"\"|\\\\","")+"add}"+Regex.Replace(_valuecut[1],"\"|\\\\",""));
					inDictionary.Add(Regex.Replace(_valuecut[0],"\"|\\\\",""),Regex.Replace(_valuecut[1],"\"|\\\\",""));
				}

				if(!inDictionary.ContainsKey("code")){
					erros(false,null);
					return;
				}
				Debug.Log(inDictionary["code"]);
				// A code matching no case leaves ces with code 0 and a null message, yet erros
				// still receives true.
				CODE_ERROS ces=new CODE_ERROS();
				// Cases compare the cleaned string, so the code must match exactly, such as '-4'
				// with no spaces.
				switch(inDictionary["code"]){
				case "-99":
					ces.code=-99;
					ces.message="UserName và Password của WsUser không đúng";
					break;
				case "-100":
					ces.code=-100;
					ces.message="WsUser không tồn tại";
					break;
				case "-101":
					ces.code=-101;
					ces.message="WsUser bị cấm truy cập do sai IP";
					break;
				case "-1":
					ces.code=-1;
					ces.message="Thông tin đăng nhập của User không đúng";
					break;
				case "-2":
					ces.code=-2;
					ces.message="UserName không hợp lệ (không đúng định dạng hoặc đã dùng)";
					break;
				case "-4":
					ces.code=-4;
					ces.message="Mật khẩu không hợp lệ";
					break;
				case "-5":
					ces.code=-5;
					ces.message="Tài khoản của User không tồn tại";
					break;
				}
				erros(true,ces);
			}else{
				erros(false,null);
			}


		}
	 
	}
}


/// <summary>
/// Holds the token fields filled by BaseAccecsToken; expires_in is the only numeric field.
/// </summary>
public class ACCESTOKEN{

	#region Getter & Setter

	public string access_token
	{
		get
		{
			return _access_token;
		}
		set
		{
			_access_token = value;
		}
	}
	
	public string token_type
	{
		get
		{
			return _token_type;
		}
		set
		{
			_token_type = value;
		}
	}
	
	public int expires_in
	{
		get
		{
			return _expires_in;
		}
		set
		{
			_expires_in = value;
		}
	}

	public string refresh_token{
		get{
			return _refresh_token;
		}
		set{
			_refresh_token=value;
		}
	}

	#endregion - Getter & Setter

	#region Private Members

	private string _access_token;
	private string _token_type;
	private int _expires_in;
	private string _refresh_token;

	#endregion Private Members
}

/// <summary>
/// Filled by BaseProfile; the status and payment flags are ints as read with AsInt, and the
/// identity fields are kept as the reply's strings.
/// </summary>
public class PROFILE{
	#region Getter & Setter
	public string UserID {
		get {
			return _UserID;
		}
		set {
			_UserID = value;
		}
	}
	
	public string UserName {
		get {
			return _UserName;
		}
		set {
			_UserName = value;
		}
	}

	public string FullName {
		get {
			return _FullName;
		}
		set {
			_FullName = value;
		}
	}

	public string Birthday {
		get {
			return _Birthday;
		}
		set {
			_Birthday = value;
		}
	}
	public string Email {
		get {
			return _Email;
		}
		set {
			_Email = value;
		}
	}
	
	public int Status
	{
		get
		{
			return _Status;
		}
		set
		{
			_Status = value;
		}
	}
	
	public int SmsStatus
	{
		get
		{
			return _SmsStatus;
		}
		set
		{
			_SmsStatus = value;
		}
	}
	
	public int EnablePayment {
		get {
			return _EnablePayment;
		}
		set {
			_EnablePayment = value;
		}
	}

	public int EnablePayment_iOS {
		get {
			return _EnablePayment_ios;
		}
		set {
			_EnablePayment_ios = value;
		}
	}

	#endregion - Getter & Setter	
	
	#region Private Members
	
	private string _UserID;
	private string _UserName;
	private string _FullName;
	private string _Birthday;
	private string _Email;
	private int _Status;
	private int _SmsStatus;
	private int _EnablePayment;
	private int _EnablePayment_ios;

	#endregion Private Members
	
}

/// <summary>
/// Filled by baseConfig from the settings text; every field is a string, including numeric ids such
/// as gameid.
/// </summary>
public class CONFIG{
	#region Getter & Setter
	public string client_id {
		get {
			return _client_id;
		}
		set {
			_client_id = value;
		}
	}
	
	public string client_secret
	{
		get
		{
			return _client_secret;
		}
		set
		{
			_client_secret = value;
		}
	}
	
	public string service_id
	{
		get
		{
			return _service_id;
		}
		set
		{
			_service_id = value;
		}
	}
	
	public string servicekey
	{
		get
		{
			return _servicekey;
		}
		set
		{
			_servicekey = value;
		}
	}
	
	public string gameid
	{
		get
		{
			return _gameid;
		}
		set
		{
			_gameid = value;
		}
	}
	
	public string notif_id
	{
		get
		{
			return _notif_id;
		}
		set
		{
			_notif_id = value;
		}
	}
	
	public string faceapp_id
	{
		get
		{
			return _faceapp_id;
		}
		set
		{
			_faceapp_id = value;
		}
	}

	public string providerid
	{
		get
		{
			return _providerid;
		}
		set
		{
			_providerid = value;
		}
	}

	public string Version {
		get {
			return _Version;
		}
		set {
			_Version = value;
		}
	}


	#endregion - Getter & Setter
	
	#region Private Members
	
	private string _client_id;
	private string _client_secret;
	private string _service_id;
	private string _servicekey;
	private string _gameid;
	private string _notif_id;
	private string _faceapp_id;
	private string _providerid;
	private string _Version;
	#endregion Private Members
}


/// <summary>
/// Result given to the check_erros callback, pairing the server's numeric code with its Vietnamese
/// message.
/// </summary>
public class CODE_ERROS{
	#region Getter & Setter
	public int code {
		get {
			return _code;
		}
		set {
			_code = value;
		}
	}
	
	public string message
	{
		get
		{
			return _message;
		}
		set
		{
			_message = value;
		}
	}

	#endregion - Getter & Setter
	
	#region Private Members
	
	private int _code;
	private string _message;

	#endregion Private Members
}

/// <summary>
/// Holds wallet data: balance and promotion amounts as ints, with Enabled and IsTest flags.
/// </summary>
public class CODE_PAYMENT{
	#region Getter & Setter
	public string WalletID {
		get {
			return _WalletID;
		}
		set {
			_WalletID = value;
		}
	}
	
	public string UserName{
		get {
			return _UserName;
		}
		set {
			_UserName = value;
		}
	}

	public int Balance {
		get {
			return _Balance;
		}
		set {
			_Balance = value;
		}
	}

	public int Promotion {
		get {
			return _Promotion;
		}
		set {
			_Promotion = value;
		}
	}

	public bool Enabled{
		get{
			return _Enabled;
		}
		set{
			_Enabled=value;
		}
	}

	public bool IsTest {
		get {
			return _IsTest;
		}
		set {
			_IsTest = value;
		}
	}

	public string ValidKey {
		get {
			return _ValidKey;
		}
		set {
			_ValidKey = value;
		}
	}
	#endregion - Getter & Setter
	
	#region Private Members
	
	private string _WalletID;
	private string _UserName;
	private int _Balance;
	private int _Promotion;
	private bool _Enabled;
	private bool _IsTest;
	private string _ValidKey;
	#endregion Private Members
}

/// <summary>
/// The TopupCard reply read by TopUpCard; data is the log that the reply carries as JSON text.
/// </summary>
public class TopUpResult{
	public int code;
	public string msg;
	public Data data;

	public class Data{
		public int LogID, Amount, Status, WalletID, Balance, Promotion;
		public string ServiceID, ServiceName, OrderID, OrderInfo, Created, RedirectURL, Signature, ResponseMsg, UserName;
		public bool Enabled;
	}
}
