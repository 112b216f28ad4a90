/*
 * Passes relationships between one reference person and a list of newly related persons to a
 * caller-supplied insert delegate, one call per relationship. The delegate receives both persons'
 * call names and surnames, a short relation text, a role key and numeric flags, and its result is
 * checked against zero. Each pass stops at the first non-zero result, logs an error naming both
 * persons and returns false. Insertions made before that point are not undone by this code.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using com.mivenia.family.businessobjects.person;
using com.mivenia.family.businessobjects.person.interfaces;
using com.mivenia.family.businessobjects.person.verwandschaft;
using com.mivenia.framework.common.logging;

namespace com.mivenia.core.relationship
{
    class Update
    {
        #region ctor
        public Update
            (Person personOfReferenz,
            List<IPerson> newRelatedPersonList,
            InsertAction insertAction
            )
        {
            this.personOfReferenz = personOfReferenz;
            this.newRelatedPersonList = newRelatedPersonList;

            this.insertFunc = insertAction;
        }
        #endregion

        #region attr
        readonly Person personOfReferenz;
        readonly List<IPerson> newRelatedPersonList;
        readonly InsertAction insertFunc;

        /// <summary>
        /// The consanguine, step, half and ex parameters carry booleans as 1 or 0, while degree is
        /// passed through unchanged. Every caller in this class treats any non-zero return value as
        /// failure.
        /// </summary>
        public delegate Int32 InsertAction(string ego_fn, string ego_ln, string alter_fn, string alter_ln, string relationBezeichnung,
                                                string roleKeyString,
                                                Int32 consanguine, Int32 degree, Int32 step, Int32 half, Int32 ex);
        #endregion

        static readonly ILog log = LogManager.GetLogger(typeof(Core));

        /// <summary>
        /// Inserts in two passes. The first pass sends the reference person's own relationships
        /// whose relative is in the new list, with the reference person as ego. The second pass
        /// sends every relationship held by a listed person that points back to the reference
        /// person, with that listed person as ego. A relationship stored on both sides is therefore
        /// sent once in each direction.
        /// </summary>
        public bool ValidateRelationships()
        {
            foreach (Relationship relation in (personOfReferenz.Relationships.Where(r => this.newRelatedPersonList.Contains(r.Relative))))
            {
                if (insertFunc(personOfReferenz.Rufname, personOfReferenz.Nachname, relation.Relative.Rufname, relation.Relative.Nachname, relation.RelationDescription.Short, relation.Role.Key,
                               relation.RelationDescription.Consanguine ? 1 : 0, relation.Role.Degree, relation.Role.Step ? 1 : 0, relation.Role.Half ? 1 : 0, relation.Role.Ex ? 1 : 0) != 0)
                {
                    log.ErrorFormat("Die Beziehung zwischen {0} {1} und {2} {3} konnte nicht eingefügt werden.", personOfReferenz.Rufname, personOfReferenz.Nachname, relation.Relative.Rufname, relation.Relative.Nachname);
                    return false;
                }
            }

            foreach (Relationship relation in (from r in newRelatedPersonList.SelectMany(p => p.Relationships) where r.Relative == personOfReferenz select r))
            {
                if (insertFunc(relation.Ego.Rufname, relation.Ego.Nachname, personOfReferenz.Rufname, personOfReferenz.Nachname, relation.RelationDescription.Short, relation.Role.Key, relation.RelationDescription.Consanguine ? 1 : 0, relation.Role.Degree, relation.Role.Step ? 1 : 0, relation.Role.Half ? 1 : 0, relation.Role.Ex ? 1 : 0) != 0)
                {
                    log.ErrorFormat("Die Beziehung zwischen {0} {1} und {2} {3} konnte nicht eingefügt werden.", relation.Ego.Rufname, relation.Ego.Nachname, personOfReferenz.Rufname, personOfReferenz.Nachname);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Handles only friends that are also in the new list and are Person objects, and Intersect
        /// drops duplicates. Each friendship is inserted in both directions with role key "Freund",
        /// consanguine 0 and degree 1, with the step, half and ex flags set to 0. When no relation
        /// description exists, the relation text is empty.
        /// </summary>
        public bool ValidateMutualRelations()
        {
            foreach (Person p in personOfReferenz.Freunde.Intersect<IPerson>(newRelatedPersonList).OfType<Person>())
            {
                RelationDescription rd = personOfReferenz.DescribRelationToPerson(p);
                if (insertFunc(personOfReferenz.Rufname, personOfReferenz.Nachname, p.Rufname, p.Nachname, rd != null ? rd.Short : string.Empty, "Freund", 0, 1, 0, 0, 0) != 0)
                {
                    log.ErrorFormat("Die Beziehung zwischen {0} {1} und {2} {3} konnte nicht eingefügt werden.", personOfReferenz.Rufname, personOfReferenz.Nachname, p.Rufname, p.Nachname);
                    return false;
                }

                RelationDescription rdInverse = p.DescribRelationToPerson(personOfReferenz);
                if (insertFunc(p.Rufname, p.Nachname, personOfReferenz.Rufname, personOfReferenz.Nachname, rdInverse != null ? rdInverse.Short : string.Empty, "Freund", 0, 1, 0, 0, 0) != 0)
                {
                    log.ErrorFormat("Die Beziehung zwischen {0} {1} und {2} {3} konnte nicht eingefügt werden.", p.Rufname, p.Nachname, personOfReferenz.Rufname, personOfReferenz.Nachname);
                    return false;
                }
            }
            return true;
        }
    }
}
