namespace com.mivenia.family.businessobjects.person.verwandschaft
{
    /// <summary>
    /// Describes a relationship.
    /// </summary>
    public class RelationDescription
    {
        /// <summary>The short name of the relationship</summary>
        public string Short { get; set; }
        /// <summary>Tells whether the persons are related by blood</summary>
        public bool Consanguine { get; set; }
    }
}
