namespace com.mivenia.family.businessobjects.person.ereignis
{
    /// <summary>
    /// An event in the life of a person.
    /// </summary>
    public class PersonEvent
    {
        /// <summary>The type of the event as displayed</summary>
        public string TypeDisplay { get; set; }
        public string LocationName { get; set; }
        /// <summary>The date in the form of <see cref="PersonEventHelper.TechnicalDate"/></summary>
        public string TechnicalDate { get; set; }
        public string Bemerkung { get; set; }
    }
}
