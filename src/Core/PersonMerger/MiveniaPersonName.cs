/*
 * Holds a person's first name and last name, parsed from one comma-separated string. A static flag
 * decides which of the two parts is the last name. The flag is shared by every instance and read
 * only in the constructor, so changing it later leaves names already built unchanged.
 */
using System;
using System.Linq;

using com.mivenia.family.businessobjects.person;
using com.mivenia.framework.common;

namespace com.mivenia.core
{
    public class MiveniaPersonName
    {
        #region constructors
        /// <summary>
        /// Only the first two comma-separated parts are used, and neither is trimmed. With
        /// SortByLastname set, "Smith,John" gives PreName "John" and LastName "Smith"; without it,
        /// the same input gives PreName "Smith" and LastName "John".
        /// </summary>
        public MiveniaPersonName(string separatedName)
        {
            Assert.AssertTrue(separatedName.Contains(ResourceStrings.Lookup(23713)), ResourceStrings.Lookup(18672));
            string[] names = separatedName.Split(',');

            if (SortByLastname)
            {
                PreName = names[1];
                LastName = names[0];
            }
            else
            {
                PreName = names[0];
                LastName = names[1];
            }
        }
        #endregion

        #region properties
        string m_PreName;
        public string PreName
        {
            get
            {
                return m_PreName;
            }
            set
            {
                m_PreName = value;
            }
        }

        string m_LastName;
        public string LastName
        {
            get
            {
                return m_LastName;
            }
            set
            {
                m_LastName = value;
            }
        }

        static bool m_SortByLastname = false;
        public static bool SortByLastname { get { return m_SortByLastname; } set { m_SortByLastname = value; } }
        #endregion
    }
}
