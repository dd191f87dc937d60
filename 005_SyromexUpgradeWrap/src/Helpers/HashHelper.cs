/*
 * Computes MD5 digests of byte arrays, streams, strings and files, giving raw bytes or a hex
 * string built by ByteArrayHelper. Each raw-byte overload first tries the platform MD5 provider
 * and, if that throws InvalidOperationException, falls back to the BouncyCastle MD5Digest, which
 * produces the same 16-byte digest.
 */
using System;
using System.IO;
using Org.BouncyCastle.Crypto.Digests;

namespace Syromex.UpgradeWrap.Helpers
{
	internal static class HashHelper
	{
		public static byte[] ComputeMD5(byte[] buffer)
		{
			try
			{
				using (var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider())
				{
					return md5.ComputeHash(buffer);
				}
			}
			catch (InvalidOperationException)
			{
				MD5Digest md5 = new MD5Digest();
				md5.BlockUpdate(buffer, 0, buffer.Length);
				byte[] o = new byte[md5.GetDigestSize()];
				md5.DoFinal(o, 0);
				return o;
			}
		}

		public static byte[] ComputeMD5(Stream stream)
		{
			try
			{
				using (var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider())
				{
					return md5.ComputeHash(stream);
				}
			}
			catch (InvalidOperationException)
			{
				MD5Digest md5 = new MD5Digest();
				byte[] buffer = new byte[4096];
				int c;
				// The fallback reads from the stream's current position in 4096-byte chunks until
				// Read returns 0, and feeds only the c bytes actually read into the digest.
				while ((c = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					md5.BlockUpdate(buffer, 0, c);
				}
				byte[] o = new byte[md5.GetDigestSize()];
				md5.DoFinal(o, 0);
				return o;
			}


		}
		public static string ComputeMD5(string value, System.Text.Encoding encoding)
		{
			// The same text gives a different hash under a different encoding, so callers must
			// agree on the encoding.
			var buffer = encoding.GetBytes(value);
			return ByteArrayHelper.ToHexString(HashHelper.ComputeMD5(buffer));
		}

		public static string ComputeFileMD5(string fileName)
		{
			// FileShare.ReadWrite lets the file be hashed while another process has it open for
			// writing; the stream is disposed once hashing ends.
			using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				return ByteArrayHelper.ToHexString(HashHelper.ComputeMD5(fileStream));
			}
		}
	}
}
