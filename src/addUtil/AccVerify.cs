using System.Globalization;
using System.IO;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace addUtil
{
	/// <summary>
	/// Registration key check: a key is the version letter "G" and 19 Base32 characters that
	/// encode an RSA signature of the licence text. Only the public key is held here.
	/// </summary>
	public static class AccVerify
	{
		private const string SZ_KeyVersion = "G";
		private const int CCH_KeySig = 19; // 19 Base32 characters = 95 bits
		private const string SZ_Base32 = "123456789ABCDEFGHJKLMNPRSTUVWXYZ";
		private const string SZ_Modulus = "05E60954A620B0A25208EE219"; // hex, under 2^95
		private const int PUBLIC_EXPONENT = 65537;

		private static BigInteger s_biModulus;
		private static BigInteger s_biExponent;

		public static void RsaInit ()
		{
			s_biModulus = BigInteger.Parse (SZ_Modulus, NumberStyles.HexNumber);
			s_biExponent = PUBLIC_EXPONENT;
		}

		/// <summary>
		/// The text that a registration key signs.
		/// </summary>
		public static string StrLicenseSrc (string strUserName, string strProduct, string strSetupPrefix)
		{
			return strUserName + "|" + strProduct + "|" + strSetupPrefix;
		}

		public static bool VerifyLicenseKey (string strLicenseSrc, string strKey, StreamWriter log)
		{
			bool fValid = false;
			StoredSignature sig = DecodeKey (strKey);
			if (sig != null)
			{
				BigInteger biSig = BigIntegerFromBytes (sig.GetSig ());
				byte [] rgbDigest;
				using (SHA1 sha = SHA1.Create ())
					rgbDigest = sha.ComputeHash (Encoding.UTF8.GetBytes (strLicenseSrc));
				fValid = biSig < s_biModulus
					&& BigInteger.ModPow (biSig, s_biExponent, s_biModulus) == BigIntegerFromBytes (rgbDigest) % s_biModulus;
			}
			if (log != null)
				log.WriteLine ("VerifyLicenseKey: " + (sig == null ? "malformed key" : fValid ? "valid" : "signature mismatch"));
			return fValid;
		}

		/// <summary>
		/// Reversible, so that a stored key is not kept as typed; a scrambled text scrambles back.
		/// </summary>
		public static string StrScramble (string str)
		{
			if (str == null)
				return null;
			char [] rgch = str.ToCharArray ();
			for (int i = 0; i < rgch.Length; i++)
				rgch [i] = (char) (rgch [i] ^ (0x10 + (i * 7) % 16));
			return new string (rgch);
		}

		public static string StrUnscramble (string str)
		{
			return StrScramble (str);
		}

		/// <summary>
		/// Null unless strKey is "G" and 19 Base32 characters; spaces, dashes and case are ignored.
		/// </summary>
		private static StoredSignature DecodeKey (string strKey)
		{
			if (strKey == null)
				return null;
			string strClean = strKey.Replace (" ", "").Replace ("-", "").ToUpperInvariant ();
			if (strClean.Length != 1 + CCH_KeySig || !strClean.StartsWith (SZ_KeyVersion))
				return null;
			BigInteger biSig = 0;
			for (int ich = 1; ich < strClean.Length; ich++)
			{
				int iDigit = SZ_Base32.IndexOf (strClean [ich]);
				if (iDigit < 0)
					return null;
				biSig = biSig * 32 + iDigit;
			}
			byte [] rgbSig = new byte [(CCH_KeySig * 5 + 7) / 8];
			for (int ib = rgbSig.Length - 1; ib >= 0; ib--, biSig >>= 8)
				rgbSig [ib] = (byte) (biSig & 0xFF);
			return new StoredSignature (rgbSig);
		}

		// big-endian and unsigned
		private static BigInteger BigIntegerFromBytes (byte [] rgb)
		{
			byte [] rgbLittle = new byte [rgb.Length + 1];
			for (int i = 0; i < rgb.Length; i++)
				rgbLittle [i] = rgb [rgb.Length - 1 - i];
			return new BigInteger (rgbLittle);
		}
	}
}
