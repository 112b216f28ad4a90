using System.Linq;
using Xunit;

namespace com.mivenia.core.Tests
{
    /// <summary>
    /// Keywords, categories, locations and persons: insert, trees, synonyms, rename, delete, lists and counts.
    /// </summary>
    public class EntityTests
    {
        [Fact]
        public void Names_are_inserted_and_an_empty_name_is_refused()
        {
            Assert.True(SampleDb.Connect());
            Assert.True(Core.InsertKeyword("Wald") && Core.InsertCategory("Reise") && Core.InsertLocationName("Rom") && Core.InsertPerson("Carl", "Braun"));
            Assert.False(Core.InsertKeyword("") || Core.InsertCategory("") || Core.InsertLocationName("") || Core.InsertPerson("", ""));

            var db = SampleDb.Committed();
            Assert.Subset(db.ToHashSet(), new[] { "W\tWald", "K\tReise", "O\tRom", "P\tCarl,Braun" }.ToHashSet());
        }

        [Fact]
        public void Names_are_inserted_below_their_parent_or_at_the_top_of_the_tree()
        {
            Assert.True(SampleDb.Connect());
            Assert.True(Core.InsertKeywordIntoTree("Ostsee", "Meer") && Core.InsertKeywordIntoTree("Wandern", "Schlagworte"));
            Assert.True(Core.InsertCategoryIntoTree("Kinder", "Familie") && Core.InsertCategoryIntoTree("Reise", "Kategorien"));
            Assert.True(Core.InsertLocationIntoTree("Lyon", "Frankreich") && Core.InsertLocationIntoTree("Italien", "Orte"));

            var db = SampleDb.Committed();
            Assert.Subset(db.ToHashSet(), new[] { "W\tMeer", "WL\tOstsee\tMeer", "W\tWandern", "KL\tKinder\tFamilie", "K\tReise", "OL\tLyon\tFrankreich", "O\tItalien" }.ToHashSet());
            Assert.DoesNotContain(db, l => l.StartsWith("WL\tWandern\t") || l.StartsWith("KL\tReise\t") || l.StartsWith("OL\tItalien\t"));
        }

        [Fact]
        public void A_synonym_stands_below_the_synonyms_and_is_linked_to_its_base()
        {
            Assert.True(SampleDb.Connect());
            Assert.True(Core.CreateSynonymForKeyword("Strand", "Beach"));
            Assert.True(Core.CreateSynonymForCategory("Natur", "Nature"));
            Assert.True(Core.CreateSynonymForLocation("Paris", "Lutetia"));

            Assert.Subset(SampleDb.Committed().ToHashSet(), new[] {
                "WL\tBeach\tSynonyme", "WS\tStrand\tBeach",
                "KL\tNature\tSynonyme", "KS\tNatur\tNature",
                "OL\tLutetia\tSynonyme", "OS\tParis\tLutetia" }.ToHashSet());
        }

        [Fact]
        public void A_rename_replaces_the_name_and_fails_for_a_missing_or_too_short_name()
        {
            Assert.True(SampleDb.Connect());
            Assert.True(Core.RenameKeyword("Strand", "Sandstrand") && Core.RenameCategory("Natur", "Landschaft") && Core.RenameLocation("Paris", "Paname"));
            Assert.True(Core.RenamePerson(" Anna ", "Schmidt", "Anna", "Weber"));
            Assert.False(Core.RenameKeyword("Strand", "Sand") || Core.RenameCategory("Natur", "Land") || Core.RenameLocation("Paris", "Lutetia"));
            Assert.False(Core.RenamePerson("Anna", "Schmidt", "Anna", "Fischer"));
            Assert.False(Core.RenamePerson("Ben", "Meier", " ", ""));

            var db = SampleDb.Committed();
            Assert.Subset(db.ToHashSet(), new[] { "WL\tSandstrand\tUrlaub", "K\tLandschaft", "OL\tPaname\tFrankreich", "P\tAnna,Weber", "P\tBen,Meier" }.ToHashSet());
            Assert.DoesNotContain(db, l => !l.StartsWith("F") && l.Split('\t').Intersect(new[] { "Strand", "Natur", "Paris", "Anna,Schmidt" }).Any());
        }

        [Fact]
        public void A_delete_removes_the_name_and_fails_for_a_missing_one()
        {
            Assert.True(SampleDb.Connect());
            Assert.True(Core.DeleteKeyword("Strand") && Core.DeleteCategory("Natur") && Core.DeleteLocation("Paris") && Core.DeletePerson("Ben", "Meier"));
            Assert.False(Core.DeleteKeyword("Strand") || Core.DeleteCategory("Natur") || Core.DeleteLocation("Paris") || Core.DeletePerson("Ben", "Meier"));
            Assert.False(Core.DeletePerson(" ", ""));

            Assert.DoesNotContain(SampleDb.Committed(), l => !l.StartsWith("F") && l.Split('\t').Intersect(new[] { "Strand", "Natur", "Paris", "Ben,Meier" }).Any());
        }

#if !NETFRAMEWORK
        // only .NET reads the lists back from picdb.dll (AnsiBStr)
        [Fact]
        public void The_lists_hold_every_name_beyond_the_maximum_list_length_and_the_top_level_ones_apart()
        {
            Assert.True(SampleDb.Connect());
            foreach (var name in new[] { "Ostsee", "Nordsee", "Bodensee", "Gardasee" })
            {
                Assert.True(Core.InsertKeywordIntoTree(name, "Urlaub"));
                Assert.True(Core.InsertCategoryIntoTree(name, "Natur"));
                Assert.True(Core.InsertLocationIntoTree(name, "Frankreich"));
            }

            Assert.Equal(new[] { "Urlaub", "Strand", "Berge", "Ostsee", "Nordsee", "Bodensee", "Gardasee" }, Core.AllKeywords);
            Assert.Equal(new[] { "Urlaub", "Berge" }, Core.ToplevelKeywords);
            Assert.Equal(new[] { "Familie", "Natur", "Ostsee", "Nordsee", "Bodensee", "Gardasee" }, Core.AllCategories);
            Assert.Equal(new[] { "Familie", "Natur" }, Core.TopLevelCategories);
            Assert.Equal(new[] { "Frankreich", "Paris", "Berlin", "Ostsee", "Nordsee", "Bodensee", "Gardasee" }, Core.AllLocationNames);
            Assert.Equal(new[] { "Frankreich", "Berlin" }, Core.ToplevelLocationNames);
            Assert.Equal(new[] { 7, 2, 6, 2, 7, 2 }, new[] { Core.CountAllKeywords, Core.CountToplevelKeywords, Core.CountAllCategories,
                Core.CountToplevelCategories, Core.CountAllLocationNames, Core.CountToplevelLocationNames });
        }

        [Fact]
        public void The_persons_are_listed_pre_name_first_in_either_sort_order()
        {
            foreach (var sort in new[] { "0", "1" })
            {
                Assert.True(SampleDb.Connect(edit: db => db.Replace("sort\t0", "sort\t" + sort)));
                Assert.Equal(new[] { "Anna,Schmidt", "Ben,Meier" }, Core.AllPersons);
                Assert.Equal(2, Core.CountAllPersons);
            }
        }
#endif
    }
}
