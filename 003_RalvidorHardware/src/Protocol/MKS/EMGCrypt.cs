/*
 * Builds signed control packages: a command byte, then any data, then a 32-byte signature. The
 * signature is the SHA-256 hash of that payload, encrypted with AES in CBC mode under the fixed
 * 128-bit key held in SignData.
 */
using Ralvidor.Essentials;
using System.Linq;
using System.Security.Cryptography;
using System.IO;

namespace Ralvidor.Hardware.Protocol.MKS
{
	internal static class EMGCrypt
	{
		/// <summary>
		/// Null data gives just the command byte; e.g. 3 data bytes give a 4-byte payload and a
		/// 36-byte package.
		/// </summary>
		public static byte[] CreateControlPackage(EMGCommand Cmd, byte[] data_)
		{
			int tmp = 0;
			if(data_!=null) tmp = data_.Length;
			byte[] data = new byte[tmp + 1];
			int index = 0;
			data[index++] = (byte)Cmd;
			if (data_ != null)
				for (int i = 0; i < data_.Length; i++) data[index++] = data_[i];

			byte[] sign = new byte[32];
			SignData(data, ref sign);

			index = 0;
			byte[] res = new byte[32 + data.Length];
			for (int i = 0; i < data.Length; i++) res[index++] = data[i];
			for (int i = 0; i < sign.Length; i++) res[index++] = sign[i];
			return res;
		}

		static public void SignData(byte[] data, ref byte[] sign)
		{
			byte[] hash;
			using (SHA256 sha2561 = SHA256.Create())
				hash = sha2561.ComputeHash(data);

			byte[] encryptHost = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
			using (Aes rijndael = Aes.Create())
			{
				rijndael.Mode = CipherMode.CBC;
				// KeySize follows the length of the key array: 16 bytes give 128 bits.
				rijndael.KeySize = encryptHost.Length * 8;
				rijndael.BlockSize = 128;
				rijndael.FeedbackSize = rijndael.BlockSize;
				// The 32-byte hash is exactly two 16-byte blocks, so zero padding adds nothing and
				// the signature stays 32 bytes.
				rijndael.Padding = PaddingMode.Zeros;
				rijndael.Key = encryptHost;
				byte[] IV = new byte[rijndael.BlockSize / 8];
				rijndael.IV = IV;

				// The sign array passed in is replaced by the encryptor's output.
				using (ICryptoTransform _encryptor = rijndael.CreateEncryptor(rijndael.Key, rijndael.IV))
					sign = PerformCryptography(_encryptor, hash);
			}
		}
		static byte[] PerformCryptography(ICryptoTransform cryptoTransform, byte[] data)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			using (CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write))
			{
				cryptoStream.Write(data, 0, data.Length);
				// FlushFinalBlock writes the last block before the memory stream is read back.
				cryptoStream.FlushFinalBlock();
				return memoryStream.ToArray();
			}
		}
	}
}
