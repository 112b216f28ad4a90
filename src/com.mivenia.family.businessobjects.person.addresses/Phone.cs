namespace com.mivenia.family.businessobjects.person.addresses
{
    /// <summary>
    /// A phone number of a person.
    /// </summary>
    public class Phone
    {
        public string Display { get; set; }
    }
}
