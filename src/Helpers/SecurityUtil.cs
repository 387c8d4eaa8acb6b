/*
 * Turns a plain password into a derived SQL password string. GetChangedPassWord wraps the password
 * in the "Data" prefix and "Lab" suffix and calls EncryptSQLPassword, which strips them again.
 * That method runs the wrapped text through the byte-wise XOR cipher in Encrypt via EncryptToHex,
 * appends the bare password, keeps at most the last 29 characters and puts "a" in front. DelphiShr
 * supplies the right shift the cipher's key schedule uses.
 */
using System;
using System.Collections;

namespace VetWebApi.Helpers
{
    public class SecurityUtil
    {
        private string cUserPasswordPrefix = "Data";
        private string cUserPasswordSufix = "Lab";

        private int nEncrypt1 = 0x5183;
        private int nEncrypt2 = 0x513b;

        /// <summary>
        /// Logical right shift on the 32 bits of value: high bits fill with zero, unlike C#'s
        /// &gt;&gt; on int. Example: DelphiShr(0x1234, 8) is 0x12 and DelphiShr(-1, 8) is
        /// 0x00FFFFFF.
        /// </summary>
        internal static int DelphiShr(int value, int offset)
        {
            var ba = new BitArray(new[] { value });

            offset = offset % ba.Count;

            // Shift to right
            for (var i = 0; i < ba.Count; i++)
            {
                ba[i] = (i < ba.Count - offset) ? ba[i + offset] : false;
            }

            var result = new int[1];
            ba.CopyTo(result, 0);

            return result[0];
        }
        public string Encrypt(String cStr, int nKey)
        {
            byte nKeyByte;
            int nEncodeChar;

            var cCrypted = cStr.ToCharArray();
            for (var i = 0; i < cStr.Length; i++)
            {
                // Only the low byte of each char is used, and the key's bits 8 to 15 are XORed
                // into it, so every output char lies between 0 and 255.
                var cSourceByte = (byte)(cStr[i]);
                nKeyByte = (byte)(DelphiShr(nKey, 8));
                nEncodeChar = cSourceByte ^ nKeyByte;
                cCrypted[i] = (char)(nEncodeChar);
                // The next key depends on the byte just produced; int overflow wraps in an
                // unchecked context.
                nKey = (((byte)(cCrypted[i])) + (nKey)) * nEncrypt1 + nEncrypt2;
            }
            var encrypted = new string(cCrypted);
            return encrypted;
        }


        public string EncryptToHex(string cStr, int nKey)
        {
            var result = "";
            var encrypted = Encrypt(cStr, nKey);

            for (var i = 0; i < encrypted.Length; i++)
            {
                // Each output char becomes exactly two uppercase hex digits, so the hex string is
                // twice the input length.
                result = result + ((int)encrypted[i]).ToString("X2");
            }
            return result;
        }
        public string EncryptSQLPassword(string cPassword)
        {
            var result = "";


            // An input shorter than the prefix makes Substring throw, which GetChangedPassWord
            // turns into an empty result.
            if (cPassword.Substring(0, cUserPasswordPrefix.Length) == cUserPasswordPrefix)
            {
                cPassword = cPassword.Substring(cUserPasswordPrefix.Length, cPassword.Length - cUserPasswordPrefix.Length);
                cPassword = cPassword.Substring(0, cPassword.Length - cUserPasswordSufix.Length);

                var cInit = "";
                if (cInit.Length < 20)
                    cInit = cPassword.Substring(0, cPassword.Length);
                else
                    cInit = cPassword.Substring(0, 19);
                cPassword = EncryptToHex(cUserPasswordPrefix + cPassword + cUserPasswordSufix, 16371);

                cPassword = cPassword + cInit;

                // Example: for pass "abc", "DataabcLab" gives 20 hex digits, and appending "abc"
                // makes 23 characters, all kept, so the result is "a" followed by those 23.
                var n = 29;
                if (cPassword.Length < 29)
                    n = cPassword.Length;
                cPassword = "a" + cPassword.Substring(cPassword.Length - n, n);
                result = cPassword;
            }
            else
            {
                result = cPassword;
            }
            return result;
        }

        internal string GetChangedPassWord(string pass)
        {
            var result = "";
            if (pass == "")
            {
                return "";
            }

            try
            {
                result = EncryptSQLPassword(cUserPasswordPrefix + pass + cUserPasswordSufix);
            }
            catch (Exception)
            {
            }

            return result;
        }
    }
}
