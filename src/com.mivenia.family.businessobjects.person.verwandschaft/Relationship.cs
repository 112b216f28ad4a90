using com.mivenia.family.businessobjects.person.interfaces;

namespace com.mivenia.family.businessobjects.person.verwandschaft
{
    /// <summary>
    /// The relationship of a person (the ego) to a relative.
    /// </summary>
    public class Relationship
    {
        public IPerson Ego { get; set; }
        public IPerson Relative { get; set; }
        public RelationDescription RelationDescription { get; set; }
        public Role Role { get; set; }
    }
}
