using com.mivenia.family.businessobjects.person.enums;

namespace com.mivenia.family.businessobjects.person.addresses
{
    /// <summary>
    /// A mail address of a person.
    /// </summary>
    public class Contact
    {
        public TypeOfContact Type { get; set; }
        public string Display { get; set; }
    }
}
