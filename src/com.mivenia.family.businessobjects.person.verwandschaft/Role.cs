namespace com.mivenia.family.businessobjects.person.verwandschaft
{
    /// <summary>
    /// The role of the relative in a relationship.
    /// </summary>
    public class Role
    {
        public string Key { get; set; }
        public int Degree { get; set; }
        public bool Step { get; set; }
        public bool Half { get; set; }
        public bool Ex { get; set; }
    }
}
