using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Configuration;

namespace eMis
{
    // What the pages take from a request and put into SQL, a path or a link: database, table and column names,
    // a sort order, a filter's formula and value, an uploaded file's name; the signature of what the site itself
    // handed out (the login cookies, a booking link), so that a request cannot change it; and who the superuser is.
    public class cCheck
    {
        private static readonly byte[] bKey = new byte[32];
        private static readonly string[] strFormulas = { "like", "prefix like", "=", ">", ">=", "<", "<=", "<>", "in" };

        static cCheck()
        {
            new RNGCryptoServiceProvider().GetBytes(bKey);
        }

        // The values one per line, so that none can take another's place.
        public static string Sign(params string[] strValues)
        {
            using (HMACSHA256 oHMAC = new HMACSHA256(bKey))
                return BitConverter.ToString(oHMAC.ComputeHash(Encoding.UTF8.GetBytes(string.Join("\n", strValues)))).Replace("-", "");
        }

        // The superuser whom the settings name as "company;user", whose filters admit every row; none where no setting is.
        public static bool Superuser(string strC, string strE)
        {
            return strC + ";" + strE == WebConfigurationManager.AppSettings["superuser"];
        }

        public static string Name(string strName)
        {
            if (strName == null || !Regex.IsMatch(strName, @"^\w+$")) throw new Exception("invalid name");
            return strName;
        }

        public static string Sort(string strSort)
        {
            if (strSort == null || !Regex.IsMatch(strSort, @"^\s*order by \w+( asc| desc)?(\s*,\s*\w+( asc| desc)?)*\s*$", RegexOptions.IgnoreCase))
                throw new Exception("invalid sort");
            return strSort;
        }

        // Whether a filter's formula is one the pages offer and its value can stand in the SQL: a string goes in quoted (its
        // quotes doubled or dropped by the caller), a date between #, a number bare.
        public static bool Value(string strFormula, string strValue, string strType)
        {
            if (Array.IndexOf(strFormulas, strFormula) == -1) return false;
            if (strFormula == "like" || strFormula == "prefix like" || strType == "System.String") return true;
            if (strType == "System.DateTime") return strValue.IndexOf("#") == -1;
            return Regex.IsMatch(strValue, @"^[\w.,+-]*$");
        }

        // The spaces around the formula of a filter "column formula value": the first formula, as the dictionary shows it,
        // that stands between spaces, so that a formula or a column alias of two words splits right.
        public static int[] Spaces(string strFilter, cLanguage oLG)
        {
            int[] iSpaces = { strFilter.IndexOf(" "), -1 };
            iSpaces[1] = strFilter.IndexOf(" ", iSpaces[0] + 1);
            int iFirst = strFilter.Length;
            foreach (string strFormula in strFormulas)
            {
                string strAlias = " " + oLG.Alias(strFormula) + " ";
                int i = strFilter.IndexOf(strAlias);
                if (i != -1 && i < iFirst)
                {
                    iFirst = i;
                    iSpaces = new int[] { i, i + strAlias.Length - 1 };
                }
            }
            return iSpaces;
        }

        // The name part of an uploaded file's path, either separator, and never a type that the web host runs.
        public static string FileName(string strPath)
        {
            string strName = Path.GetFileName(strPath.Replace('\\', '/'));
            string[] strServerTypes = { ".aspx", ".asmx", ".ashx", ".asax", ".ascx", ".axd", ".config", ".master", ".dll", ".cs", ".browser" };
            if (Array.IndexOf(strServerTypes, Path.GetExtension(strName).ToLower()) != -1) throw new Exception("invalid file type");
            return strName;
        }
    }
}
