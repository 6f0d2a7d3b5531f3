/*
 * Maps names to display aliases through a sorted list. Alias lower-cases the name before looking
 * up the key, while Name searches the values exactly as given. Each returns its input unchanged
 * when nothing matches.
 */
using System;
using System.Collections;

namespace eMis
{
    public class cLanguage
    {
        private SortedList sL;

        public cLanguage()
        {
        }

        public SortedList Dictionary {
            get { return sL; }
            set { sL = value; }
        }

        public string Alias(string strName)
        {
            string strAlias = strName;
            // Dictionary must be assigned before either lookup is called.
            int nPosition = sL.IndexOfKey(strName.ToLower());

            if(nPosition >= 0) strAlias = (string)sL.GetByIndex(nPosition);

            return strAlias;
        }

        public string Name(string strAlias)
        {
            string strName = strAlias;
            // IndexOfValue scans linearly, so for an alias shared by several keys the first key in
            // sorted order is returned.
            int nPosition = sL.IndexOfValue(strAlias);

            if(nPosition >= 0) strName = (string)sL.GetKey(nPosition);

            return strName;
        }
    }
}
