/*
 * String helpers: a lowercase hex MD5 of the UTF-8 bytes, which is the form the forum stub
 * compares with vb_login_md5password; HTML numeric entities; and form URL encoding, where a space
 * becomes '+'.
 */
using System;
using System.Net;
using System.Text;

namespace ralrovan
{
    public static class Tools
    {
        //-- MD5(text)
        public static string MD5(string text)
        {
            byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text));
            return Convert.ToHexStringLower(hash);
        }

        //-- StrToEnt(text)
        public static string StrToEnt(string text)
        {
            StringBuilder result = new StringBuilder();
            foreach (char c in text)
            {
                // Each UTF-16 unit is handled on its own: 'ł' (322) becomes "&#322;", 'é' (233) is
                // kept, and a surrogate pair gives two entities.
                result.Append(c > 255 ? "&#" + (int)c + ";" : c.ToString());
            }
            return result.ToString();
        }

        //-- UrlEncode(text)
        public static string UrlEncode(string text)
        {
            return WebUtility.UrlEncode(text);
        }
    }
}
