using System;
using System.Collections.Generic;
using System.Linq;

using com.mivenia.family.businessobjects.person.addresses;
using com.mivenia.family.businessobjects.person.enums;
using com.mivenia.family.businessobjects.person.ereignis;
using com.mivenia.family.businessobjects.person.interfaces;
using com.mivenia.family.businessobjects.person.verwandschaft;

namespace com.mivenia.family.businessobjects.person
{
    /// <summary>
    /// A person of the family application.
    /// </summary>
    public class Person : IPerson
    {
        public string Rufname { get; set; }
        public string Nachname { get; set; }
        public Gender Geschlecht { get; set; }
        public DateTime? Birth { get; set; }
        public DateTime? Death { get; set; }
        public List<string> ListeVornamen { get; } = new List<string>();
        public string Spitzname { get; set; }
        public string NamensVorsatz { get; set; }
        public string NamensZusatz { get; set; }
        public List<Contact> ContactData { get; } = new List<Contact>();
        public List<Phone> Phones { get; } = new List<Phone>();
        public string OccupationOne { get; set; }
        public string OccupationTwo { get; set; }
        public string Note { get; set; }
        public List<PersonEvent> PersonEvents { get; } = new List<PersonEvent>();
        public List<Residence> AddressLocations { get; } = new List<Residence>();
        public List<Relationship> Relationships { get; } = new List<Relationship>();

        /// <summary>
        /// The friends of the person
        /// </summary>
        public List<IPerson> Freunde { get; } = new List<IPerson>();

        /// <summary>
        /// Describes how the given person is related to this one.
        /// </summary>
        /// <param name="person">The other person</param>
        /// <returns>The description of the relationship to the person, or null if there is none</returns>
        public RelationDescription DescribRelationToPerson(Person person)
        {
            var relation = Relationships.FirstOrDefault(r => r.Relative == person);
            return relation != null ? relation.RelationDescription : null;
        }
    }
}
