/*
 * Creates and checks serial numbers made of three consecutive integers starting at a random seed.
 * Each integer has its low byte copied into its top byte; the 12 bytes are encrypted with a fixed
 * password and written as three dash-separated groups of eight hex digits. Validate reverses this:
 * it parses the hex, decrypts, checks every copied byte and that the values step by one, then
 * classes the first value as trial (0 to 10000) or full (0x100000 to 0x300000).
 */
using System;
using System.Security.Cryptography;
using System.Text;


namespace CyriLix
{
	internal class SerialNumber
	{
		private static int MinSeedValue = 0x100000;
		private static int MaxSeedValue = 0x300000;
        private static int MaxTrialSeedValue = 10000;
		private static int Length = 3;
		/// <summary>
		/// Generate and Validate must use the same value, or no serial will validate.
		/// </summary>
		internal static String PASSWORD = "SERIAL-NUMBER-PASSWORD-PLACEHOLDER";
		private static RNGCryptoServiceProvider gen = new RNGCryptoServiceProvider();

		public SerialNumber()
		{
		}

        public static String Generate(bool Trial)
        {
            if (!Trial)
                return Generate(MinSeedValue, MaxSeedValue);
            return Generate(0, MaxTrialSeedValue);
        }

		/// <summary>
		/// MaxValue is exclusive; for the full range the seed falls in [0x100000, 0x300000).
		/// </summary>
		private static int NextSeed(int MinValue, int MaxValue)
		{
			if (MaxValue <= MinValue)
				return MinValue;
			byte [] buf = new byte [4];
			lock (gen)
			{
				gen.GetBytes(buf);
			}
			uint r = BitConverter.ToUInt32(buf, 0);
			return MinValue + (int)(r % (uint)(MaxValue - MinValue));
		}
		
		private static String Generate(int MinValue, int MaxValue)
		{
			int seed = NextSeed(MinValue, MaxValue);
			byte [] sn = new byte [Length*4];
	 
			for (int i = 0; i < Length; i ++)
			{
				int val = seed ++;
				// For seed 0x123456 this gives 0x56123456 and then 0x57123457; seeds stay below
				// 2^24, so the top byte is free for the copy.
				val |= (val & 0xff) << 24;
				Buffer.BlockCopy(BitConverter.GetBytes(val), 0, sn, i * 4, 4);
			}
			byte [] enc = Crypto.Encrypt(PASSWORD, sn);
			StringBuilder o = new StringBuilder();
			for (int i = 0; i < Length; i ++)
			{
				for (int j = 0; j < 4; j ++)
					o.Append(String.Format("{0:X2}", enc[i*4 + j]));
				o.Append("-");
			}
			// Each group is eight digits plus a dash, 27 characters in all, so index 26 is the
			// trailing dash.
			o.Remove(Length * 9 - 1, 1);
			return o.ToString();
		}
		private static byte ConvertChar(char c)
		{
			if (c >= '0' && c <= '9')
				return (byte)(c - '0');
			if (c >= 'A' && c <= 'F')
				return (byte)(c - 'A' + 10);
			if (c >= 'a' && c <= 'f')
				return (byte)(c - 'a' + 10);
			return 0;
		}
		/// <summary>
		/// Dashes are skipped and any non-hex character counts as 0. Pairs of digits fill the 12
		/// bytes; a serial holding more digits returns false, and a shorter one leaves the
		/// remaining bytes zero.
		/// </summary>
		internal static bool Validate(String serial, ref bool Trial)
		{
			byte [] enc = new byte [Length*4];
			byte b = 0;
			int res = 0;
			int d = 0;
			int i;
			for (i = 0; i < serial.Length; i ++)
			{
				if (d >= Length*4)
					return false;
				if (serial[i] == '-')
					continue;
				byte c = ConvertChar(serial[i]);
				if (res == 0)
				{
					b = c;
				}
				else
				{
					b = (byte)((b<<4) | c);
					Buffer.SetByte(enc, d++, b);
				}
				res = 1 - res;
			}
			byte [] deenc = Crypto.Decrypt(PASSWORD, enc);
			int prev = 0;
			// Walks from the last value back to the first, so each value must be one below the
			// next; a zero value skips the step test. At the end, prev holds the seed.
			for (int j = Length - 1; j >= 0; j --)
			{
				int v = BitConverter.ToInt32(deenc, j * 4);
				d = (int)(v & 0xff);
				if ((v & 0xff) != ((v & 0xff000000) >> 24))
					return false;
				d = (int)(v & 0xffffff);
				if (prev != 0)
					if ((prev - d) != 1)
						return false;
				prev = d;
			}
            // Trial is written only on success. The trial bound is inclusive, although Generate
            // never produces 10000 itself.
            if (prev >= 0 && prev <= MaxTrialSeedValue)
            {
                Trial = true;
                return true;
            }
            if (prev < MinSeedValue || prev > MaxSeedValue)
				return false;
            Trial = false;
            return true;
		}
	}
}
