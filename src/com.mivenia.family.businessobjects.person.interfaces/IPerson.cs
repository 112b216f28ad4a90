using System;
using System.Collections.Generic;

using com.mivenia.family.businessobjects.person.addresses;
using com.mivenia.family.businessobjects.person.enums;
using com.mivenia.family.businessobjects.person.ereignis;
using com.mivenia.family.businessobjects.person.verwandschaft;

namespace com.mivenia.family.businessobjects.person.interfaces
{
    /// <summary>
    /// A person of the family application with names, life data, contact data and relationships.
    /// </summary>
    public interface IPerson
    {
        /// <summary>The first name the person is called by</summary>
        string Rufname { get; }
        string Nachname { get; }
        Gender Geschlecht { get; }
        DateTime? Birth { get; }
        DateTime? Death { get; }
        /// <summary>All first names of the person</summary>
        List<string> ListeVornamen { get; }
        string Spitzname { get; }
        string NamensVorsatz { get; }
        string NamensZusatz { get; }
        List<Contact> ContactData { get; }
        List<Phone> Phones { get; }
        string OccupationOne { get; }
        string OccupationTwo { get; }
        string Note { get; }
        List<PersonEvent> PersonEvents { get; }
        /// <summary>The places the person lived at</summary>
        List<Residence> AddressLocations { get; }
        /// <summary>The relationships in which the person is the ego</summary>
        List<Relationship> Relationships { get; }
    }
}
