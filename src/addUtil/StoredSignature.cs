/*
 * Wraps a signature byte array; GetSig returns the same array reference passed in.
 */
namespace addUtil
{
	public class StoredSignature
	{
		private byte [] m_rgbSig;

		public StoredSignature (byte [] rgbSig)
		{
			m_rgbSig = rgbSig;
		}

		public byte [] GetSig ()
		{
			return m_rgbSig;
		}
	}
}
