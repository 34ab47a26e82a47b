/*
 * Event argument types for the MD5 helper that carry a private copy of the data bytes. The changed
 * variant also carries the resulting fingerprint string.
 */
using System;
using System.Security.Cryptography;

namespace MD5 {
	public class MD5ChangingEventArgs : EventArgs {
		public readonly byte[] NewData;
		public MD5ChangingEventArgs(byte[] data) {
			byte[] bytes = new byte[data.Length];
			for(int i =0; i<data.Length; i++) bytes[i]=data[i];
			NewData = bytes;
		}
		public MD5ChangingEventArgs(string data) {
			byte[] bytes = new byte[data.Length];
			// Each char is cast to byte, which keeps only its low 8 bits: 'é' (U+00E9) becomes
			// 0xE9, while 'ạ' (U+1EA1) becomes 0xA1.
			for(int i =0; i<data.Length; i++) bytes[i]=(byte)data[i];
			NewData = bytes;
		}
	}

	public class MD5ChangedEventArgs : EventArgs {
		public readonly byte[] NewData;
		public readonly string FingerPrint;

		public MD5ChangedEventArgs(byte[] data, string HashedValue) {
			byte[] bytes = new byte[data.Length];
			for(int i =0; i<data.Length; i++) bytes[i]=data[i];
			NewData = bytes;
			FingerPrint = HashedValue;
		}

		public MD5ChangedEventArgs(string data, string HashedValue) {
			byte[] bytes = new byte[data.Length];
			for(int i =0; i<data.Length; i++) bytes[i]=(byte)data[i];
			NewData = bytes;
			FingerPrint = HashedValue;
		}
	}
}
