using System;
using System.Globalization;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace com.dranovex.lockbox
{
	/// <summary>
	/// Hashing of device and card ids, and the RSA check of licence signatures.
	/// </summary>
	public class LockBox
	{
		/// <summary>
		/// SHA-1 of the text (UTF-8) as upper-case hex in groups of eight joined by '-'.
		/// </summary>
		public static string hash(string text)
		{
			byte[] digest = new SHA1Managed().ComputeHash(Encoding.UTF8.GetBytes(text));
			string hex = BitConverter.ToString(digest).Replace("-", "");
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < hex.Length; i += 8)
			{
				if (i > 0) sb.Append('-');
				sb.Append(hex.Substring(i, 8));
			}
			return sb.ToString();
		}

		// DER prefix of a PKCS#1 DigestInfo holding a SHA-1 digest
		private static readonly byte[] sha1DigestInfo = {
			0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2b, 0x0e, 0x03, 0x02, 0x1a, 0x05, 0x00, 0x04, 0x14 };

		/// <summary>
		/// RSA (PKCS#1 v1.5, SHA-1) check of a hex signature of clearText against the public
		/// exponent and modulus given in hex.
		/// </summary>
		public static bool verify(string clearText, string expHex, string modHex, string signature)
		{
			if (clearText == null || signature == null) return false;
			BigInteger e = parseHex(expHex);
			BigInteger n = parseHex(modHex);
			BigInteger s = parseHex(signature);
			if (n <= 1 || e <= 1 || s <= 0 || s >= n) return false;

			int k = n.ToByteArray().Length;
			if (n.ToByteArray()[k - 1] == 0) k--;
			byte[] m = toBigEndian(BigInteger.ModPow(s, e, n), k);

			byte[] digest = new SHA1Managed().ComputeHash(Encoding.UTF8.GetBytes(clearText));
			int tLen = sha1DigestInfo.Length + digest.Length;
			if (k < tLen + 11) return false;
			byte[] expected = new byte[k];
			expected[1] = 0x01;
			for (int i = 2; i < k - tLen - 1; i++) expected[i] = 0xFF;
			Array.Copy(sha1DigestInfo, 0, expected, k - tLen, sha1DigestInfo.Length);
			Array.Copy(digest, 0, expected, k - digest.Length, digest.Length);

			int diff = 0;
			for (int i = 0; i < k; i++) diff |= m[i] ^ expected[i];
			return diff == 0;
		}

		private static BigInteger parseHex(string hex)
		{
			return BigInteger.Parse("0" + hex.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
		}

		private static byte[] toBigEndian(BigInteger v, int length)
		{
			byte[] le = v.ToByteArray();
			byte[] be = new byte[length];
			for (int i = 0; i < le.Length && i < length; i++) be[length - 1 - i] = le[i];
			return be;
		}
	}
}
