/*
 * Looks up a key in Lang/English.ini under the app's base directory and reads the file again on
 * every call. A trimmed [name] line sets the current section, the first "key=" line in the
 * matching section gives everything after '=', and a key that is not found gives null.
 */
using System;
using System.IO;

namespace ralrovan
{
    public static class Lang
    {
        //-- GetValue(section, key)
        public static string GetValue(string section, string key)
        {
            string current = "";
            foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Lang", "English.ini")))
            {
                string text = line.Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    current = text.Substring(1, text.Length - 2);
                }
                else if (current == section && text.StartsWith(key + "="))
                {
                    return text.Substring(key.Length + 1);
                }
            }
            return null;
        }
    }
}
