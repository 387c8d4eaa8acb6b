/*
 * Decodes a license activation code for a registered user and fills the given License with its
 * name, demo flag, quantity, expiration date, status and description. The constructor stores both
 * inputs and calls DecryptAcCode at once, so the License is filled when construction returns and a
 * failed check surfaces as an exception from the constructor. DecryptAcCode turns the hex text of
 * acCode into characters and runs them through Decrypt. It then reads single characters of the
 * result by position as numeric fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VetWebApi.Models;
using VetWebApi.Models.LicenseModel;

namespace VetWebApi.BL
{
    public class LicenseBL
    {
        private static LicenseData.LicenseType[] _validLicenses = new LicenseData.LicenseType[]{LicenseData.LicenseType.DEMO,LicenseData.LicenseType.PARA,LicenseData.LicenseType.PARC,LicenseData.LicenseType.PARF};
        /// <summary>
        /// Two-digit install types, built from character 2 of the decrypted code, that
        /// IsDemoLicense treats as demo.
        /// </summary>
        private static string[] _demoLicenseTypes = new string[] { "01", "11", "12", "21", "22", "31", "32", "41", "42", "51", "52", "61", "62", "72", "71", "81", "82", "91", "92", "15", "25", "35" };
        /// <summary>
        /// Multiplier and increment used by the key update in Decrypt.
        /// </summary>
        private const int nEncrypt1 = 20867;
        private const int nEncrypt2 = 20795;
        public License license { get; private set; }
        private Dictionary<string, string> ConnectionStrings = new Dictionary<string, string>();
        RegUser regUser;
        public LicenseBL(License license, RegUser regUser)
        {
            this.regUser = regUser;
            this.license = license;

            DecryptAcCode();
        }
        /// <summary>
        /// Each pair of characters of acCode is read as one hexadecimal byte, so "41" becomes the
        /// character with code 65; a pair of blanks becomes a null character.
        /// </summary>
        public void DecryptAcCode()
        {
            string text = license.acCode;
            char[] array = text.PadRight((int)Math.Round((float)(text.Length / 2f)), ' ').ToCharArray();
            string text2 = "";
            // The loop steps two characters at a time and reads i + 1 on each step, so acCode
            // needs an even length.
            for (int i = 0; i < array.Length; i += 2)
            {
                string text3 = array[i].ToString() + array[i + 1].ToString();
                if (text3.Trim() != "")
                {
                    text3 = ((char)Convert.ToInt32(text3, 16)).ToString();
                }
                else
                {
                    text3 = '\0'.ToString();
                }
                text2 += text3;
            }
            // Rejects codes of 12 characters or fewer and a missing or empty acRegUser before any
            // field is read from the decrypted text.
            if (license.acCode == null | license.acCode.Length <= 12 || regUser.acRegUser == null || regUser.acRegUser.Length == 0)
            {
                throw new Exception("No code or registered user");
            }

            
            // Decrypt starts from a fixed key. Each character code of the result is then used as
            // one field value, looked up by its position.
            license.acDecryptedCode = this.Decrypt(text2, 16371);
            // Field values become two-digit strings, so a character with code 5 gives "05".
            string InstallType = ((int)license.acDecryptedCode[2]).ToString().PadLeft(2, '0');
            int expiration_month = ((int)license.acDecryptedCode[1]);


            int anQuantity = (int)license.acDecryptedCode[10];
            int serialNum_F = (int)license.acDecryptedCode[12];
            // When the field holds 255 and acCode is longer than 25 characters, character 12
            // adjusts it: with 40 there, 255 + 40 - 27 gives 268.
            if (expiration_month == 255 && license.acCode.Length > 25)
            {
                expiration_month = expiration_month + serialNum_F - 27;
            }
            // The year is the count divided by 12 and rounded, plus 2000. A count of 60 gives
            // 2005; the date then moves from 1 July to 1 August and back 3 ms, ending at the last
            // moment of 31 July.
            DateTime expration_date = new DateTime((int)Math.Round((float)(expiration_month / 12f)) + 1995 + 5, 7, 1);
            expration_date = expration_date.AddMonths(1);
            expration_date = expration_date.AddMilliseconds(-3.0);


            string serialNumP1 = ((int)license.acDecryptedCode[4]).ToString().PadLeft(2, '0');

            string serialNumP2 = ((int)license.acDecryptedCode[6]).ToString().PadLeft(2, '0');
            // Characters 4, 6 and 8 form a six-digit serial number that must match the user's
            // acSerialNo.
            string serialNumFromEncrytedCode = serialNumP1 + serialNumP2 + ((int)license.acDecryptedCode[8]).ToString().PadLeft(2, '0');
            string st_NLicenseType_1 = ((int)license.acDecryptedCode[3]).ToString().PadLeft(2, '0');
            string st_NLicenseType_2 = ((int)license.acDecryptedCode[5]).ToString().PadLeft(2, '0');
            string st_NLicenseType_3 = ((int)license.acDecryptedCode[7]).ToString().PadLeft(2, '0');
            string acnLicenseType = ((int)license.acDecryptedCode[9]).ToString().PadLeft(2, '0');
            // Characters 3, 5, 7 and 9 are each taken as a character code, so codes 80, 65, 70 and
            // 75 give the name "PAFK".
            string licenseName = Convert.ToString(Convert.ToChar(Convert.ToInt16(st_NLicenseType_1))) + Convert.ToString(Convert.ToChar(Convert.ToInt16(st_NLicenseType_2))) + Convert.ToString(Convert.ToChar(Convert.ToInt16(st_NLicenseType_3))) + Convert.ToString(Convert.ToChar(Convert.ToInt16(acnLicenseType)));
            license.licenseName = licenseName;

            // TrimEnd with an empty array trims trailing whitespace only.
            if (serialNumFromEncrytedCode != regUser.acSerialNo.TrimEnd(new char[0]))
           {
               throw new Exception("LicenseErrorInvalidSerialNumber");
            }
           // Counts below 20 are rejected before any status is set.
           if (expiration_month < 20)
           {
                throw new Exception("LicenseErrorInvalidUpgradeAgreement");
           }
            license.isDemo =IsDemoLicense(InstallType);

            license.quantity = anQuantity;
            // Longer codes carry the quantity in more bytes. From 28 characters on, character 13
            // adds multiples of 256; from 30 on, character 14 adds multiples of 65536. For
            // example, 10 + 2 * 256 = 522.
            if (license.acCode.Length >= 28)
            {
                license.quantity = (anQuantity + (int)license.acDecryptedCode[13] * 256);
            }
            if (license.acCode.Length >= 30)
            {
                license.quantity = license.quantity + (int)license.acDecryptedCode[14] * 65536;
            }
            license.expirationDate = expration_date;

            // Status is tested in order: expired, then empty, then valid. The empty test reads the
            // single byte anQuantity.
            if (license.expirationDate < DateTime.Now)
            {
               
                license.licenseStatus = LicenseData.LicenseStatus.Expired.ToString();
            }
            else if(anQuantity < 1)
            {
                
                license.licenseStatus = LicenseData.LicenseStatus.Empty.ToString();
            }
            else
            {
                license.licenseStatus = LicenseData.LicenseStatus.Valid.ToString();
            }
            // Only the demo case sets licenseType here.
            if (license.isDemo)
            {
                license.licenseType = LicenseData.LicenseType.DEMO.ToString();
            }

            LicenseData.LicenseTypeFarmer outVal = LicenseData.LicenseTypeFarmer.UNKNOWN;
            Enum.TryParse<LicenseData.LicenseTypeFarmer>(license.licenseName, out outVal);
            // Each recognized name sets a fixed description and returns; a name with no case
            // leaves licenseDescription as it was.
            switch (outVal)
            {
                case LicenseData.LicenseTypeFarmer.UNKNOWN:
                    license.licenseDescription = "Unknown";
                    return;
                case LicenseData.LicenseTypeFarmer.PAFK:
                    license.licenseDescription = "Wine (HL)";
                    return;
                case LicenseData.LicenseTypeFarmer.PAFE:
                    license.licenseDescription = "Wineyard (Ha)";
                    return;
                case LicenseData.LicenseTypeFarmer.PAFD:
                    license.licenseDescription = "Vegetables (KG)";
                    return;
                case LicenseData.LicenseTypeFarmer.PAFN:
                    license.licenseDescription = "Pigs";
                    return;
                case LicenseData.LicenseTypeFarmer.PAFG:
                    license.licenseDescription = "Cattle and hoofed";
                    return;
                case LicenseData.LicenseTypeFarmer.PAFC:
                    license.licenseDescription = "Orchard (HA)";
                    return;
                case LicenseData.LicenseTypeFarmer.PAFJ:
                    license.licenseDescription = "Chickens";
                    return;
                case LicenseData.LicenseTypeFarmer.PAFI:
                    license.licenseDescription = "Goats and sheeps";
                    return;
                case LicenseData.LicenseTypeFarmer.PAFB:
                    license.licenseDescription = "Agriculture (HA)";
                    return;
                case LicenseData.LicenseTypeFarmer.PAMF:
                    license.licenseDescription = "Pantheon MF license";
                    return;
                case LicenseData.LicenseTypeFarmer.PAVC:
                    license.licenseDescription = "Pantheon Vet - client";
                    return;
                case LicenseData.LicenseTypeFarmer.PAVM:
                    license.licenseDescription = "Pantheon Vet - master";
                    return;
                case LicenseData.LicenseTypeFarmer.PACS:
                    license.licenseDescription = "Pantheon connector";
                    return;
                default:
                    return;
            }
        }
        /// <summary>
        /// Each output character is the input byte XORed with the key's high byte. The key is then
        /// rebuilt from that input byte with 16-bit wraparound, so each output depends on every
        /// input character before it.
        /// </summary>
        private string Decrypt(string cStr, ushort nKey)
        {
            string text = "";
            for (int i = 0; i < cStr.Length; i++)
            {
                char c = (char)((byte)cStr[i] ^ nKey >> 8);
                text += c.ToString();
                nKey = (ushort)(((byte)cStr[i] + nKey) * LicenseBL.nEncrypt1 + LicenseBL.nEncrypt2);
            }
            return text;
        }
        /// <summary>
        /// Returns true for any install type listed in _demoLicenseTypes.
        /// </summary>
        private bool IsDemoLicense(string installType)
        {
            if (_demoLicenseTypes.Contains(installType))
            {
                installType = "99";
                return true;
            }
            return false;
        }
        /// <summary>
        /// Maps install types "01" and "03" to SI and "11" and "13" to HR; every other type also
        /// gives SI.
        /// </summary>
        private LicenseData.LicenseLocalization GetLicenseLicalization(string installType)
        {
            List<string> list = new List<string>
			{
				"01",
				"03"
			};
            List<string> list2 = new List<string>
			{
				"11",
				"13"
			};
            if (list.Contains(installType))
            {

                return LicenseData.LicenseLocalization.SI;
            }
            else if (list2.Contains(installType))
            {

                return LicenseData.LicenseLocalization.HR;
            }
            return LicenseData.LicenseLocalization.SI;
        }
    }
}
