using System;
using System.Text;

namespace check_url
{
    /// <summary>
    /// Check-digit validation of standard numbers: ISBN-10, ISBN-13 and ISSN.
    /// </summary>
    public class isbn
    {
        /// <summary>
        /// True when the number (hyphens and spaces allowed) is an ISBN-10, ISBN-13 or ISSN whose
        /// check digit is right.
        /// </summary>
        public static bool TryValidate(string sNumber)
        {
            if (sNumber == null)
            {
                return false;
            }
            StringBuilder sb = new StringBuilder();
            foreach (char c in sNumber.Trim())
            {
                if (c == '-' || c == ' ')
                {
                    continue;
                }
                sb.Append(char.ToUpper(c));
            }
            string s = sb.ToString();
            switch (s.Length)
            {
                case 8:
                    return CheckMod11(s, 8);
                case 10:
                    return CheckMod11(s, 10);
                case 13:
                    return CheckISBN13(s);
                default:
                    return false;
            }
        }

        /// <summary>
        /// ISSN (8) and ISBN-10 (10): weights from the length down to 2, check digit (X = 10)
        /// making the sum a multiple of 11.
        /// </summary>
        private static bool CheckMod11(string s, int iLength)
        {
            int iSum = 0;
            for (int i = 0; i < iLength - 1; i++)
            {
                if (!char.IsDigit(s[i]))
                {
                    return false;
                }
                iSum += (s[i] - '0') * (iLength - i);
            }
            char cCheck = s[iLength - 1];
            int iCheck;
            if (cCheck == 'X')
            {
                iCheck = 10;
            }
            else if (char.IsDigit(cCheck))
            {
                iCheck = cCheck - '0';
            }
            else
            {
                return false;
            }
            return (iSum + iCheck) % 11 == 0;
        }

        /// <summary>ISBN-13 (EAN-13): weights 1 and 3, sum a multiple of 10.</summary>
        private static bool CheckISBN13(string s)
        {
            int iSum = 0;
            for (int i = 0; i < 13; i++)
            {
                if (!char.IsDigit(s[i]))
                {
                    return false;
                }
                iSum += (s[i] - '0') * (i % 2 == 0 ? 1 : 3);
            }
            return iSum % 10 == 0;
        }
    }
}
