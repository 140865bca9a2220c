// Stand-in for the maker's NY.Common framework (NY.Common.Securitys): a reversible encoding of the stand-in's own
// (not the maker's format) for cell files and text files. Data it did not encode passes through unchanged.
using System;
using System.Text;

namespace NY.Common.Securitys
{
    public static class SecurityHelper
    {
        public enum EncryptCellVersion { V1, Version2, Cell50, FZBG, Xor, TelBetween3And5_1_0, 二 }

        private static readonly byte[] CellMagic = Encoding.ASCII.GetBytes("NYSTANDIN-CELL1\n");
        private const string TextPrefix = "NYSTANDIN-TEXT1:";
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("NY.Common stand-in key");

        public static byte[] EncryptCell(this byte[] data, EncryptCellVersion version)
        {
            if (data == null) return null;
            var result = new byte[CellMagic.Length + data.Length];
            Buffer.BlockCopy(CellMagic, 0, result, 0, CellMagic.Length);
            Buffer.BlockCopy(Scramble(data), 0, result, CellMagic.Length, data.Length);
            return result;
        }

        public static byte[] DecryptCell(byte[] data)
        {
            if (data == null || !StartsWith(data, CellMagic)) return data;
            var body = new byte[data.Length - CellMagic.Length];
            Buffer.BlockCopy(data, CellMagic.Length, body, 0, body.Length);
            return Scramble(body);
        }

        public static string Encrypt(string text)
        {
            if (text == null) return null;
            return TextPrefix + Convert.ToBase64String(Scramble(Encoding.UTF8.GetBytes(text)));
        }

        public static string Decrypt(string text)
        {
            if (text == null || !text.StartsWith(TextPrefix, StringComparison.Ordinal)) return text;
            return Encoding.UTF8.GetString(Scramble(Convert.FromBase64String(text.Substring(TextPrefix.Length))));
        }

        // XOR with a position-dependent key stream: applying it twice gives the input back.
        private static byte[] Scramble(byte[] data)
        {
            var output = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
                output[i] = (byte)(data[i] ^ Key[i % Key.Length] ^ (byte)(i * 31 + 7));
            return output;
        }

        private static bool StartsWith(byte[] data, byte[] prefix)
        {
            if (data.Length < prefix.Length) return false;
            for (int i = 0; i < prefix.Length; i++)
                if (data[i] != prefix[i]) return false;
            return true;
        }
    }
}
