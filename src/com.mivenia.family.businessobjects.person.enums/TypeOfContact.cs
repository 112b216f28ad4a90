namespace com.mivenia.family.businessobjects.person.enums
{
    /// <summary>
    /// The kinds of contact data of a person.
    /// </summary>
    public enum TypeOfContact
    {
        MailPrivate,
        MailOrg,
        MailMobile
    }
}
