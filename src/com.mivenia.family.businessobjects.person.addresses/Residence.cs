namespace com.mivenia.family.businessobjects.person.addresses
{
    /// <summary>
    /// A place a person lived at.
    /// </summary>
    public class Residence
    {
        public string LocationName { get; set; }
        /// <summary>The date of moving in, in the form of PersonEventHelper.TechnicalDate</summary>
        public string DateMovedIn { get; set; }
    }
}
