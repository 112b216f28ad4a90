/*
 * The sex of a person; Unknown is zero, so an unset value reads as Unknown.
 */
namespace com.mivenia.family.businessobjects.person.enums
{
    public enum Gender
    {
        Unknown,
        Male,
        Female
    }
}
