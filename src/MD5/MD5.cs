/*
 * The MD5 helper: setting Value raises ValueChanging before the change and ValueChanged, with the new
 * FingerPrint, after it. FingerPrint is the lowercase hex MD5 digest of Value's bytes as the event
 * args take them, one byte a char.
 */
using System;

namespace MD5 {
	public class MD5 {
		public event EventHandler<MD5ChangingEventArgs> ValueChanging;
		public event EventHandler<MD5ChangedEventArgs> ValueChanged;
		private string _value;

		public string FingerPrint { get; private set; }

		public string Value {
			get {
				return _value;
			}
			set {
				MD5ChangingEventArgs changing = new MD5ChangingEventArgs(value);
				ValueChanging?.Invoke(this, changing);
				_value = value;
				FingerPrint = Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(changing.NewData));
				ValueChanged?.Invoke(this, new MD5ChangedEventArgs(value, FingerPrint));
			}
		}
	}
}
