using System.IO;
using System.Linq;
using Xunit;

namespace com.mivenia.core.Tests
{
    /// <summary>
    /// Loading picdb.dll, connecting, user rights and transactions.
    /// </summary>
    public class ConnectionTests
    {
        [Fact]
        public void The_library_is_found_beside_the_application_and_in_MiveniaDLLPath()
        {
            Assert.True(Core.IsMiveniaIntegrated);
            var bin = Path.Combine(SampleDb.Stubs, "bin");
            using (var log = new LogLines())
            {
                Core.MiveniaDLLPath = bin;
                Assert.Contains(log.Lines, l => l.EndsWith("found in the set folder: " + Path.Combine(bin, "picdb.dll")));

                // no picdb.dll there: the next place is beside the application
                Core.MiveniaDLLPath = SampleDb.Stubs;
                Assert.Contains(log.Lines, l => l.Contains("found beside the application: "));
            }
        }

        [Fact]
        public void A_recorded_user_connects_and_a_wrong_password_does_not()
        {
            var states = new System.Collections.Generic.List<bool>();
            DatabaseConnectionStateChanged handler = states.Add;
            Core.DatabseConnectionChangedEvent += handler;
            try
            {
                Assert.True(SampleDb.Connect());
                Assert.False(SampleDb.Connect("anna", "falsch"));
#if !NETFRAMEWORK
                // only .NET reads the version back from picdb.dll (AnsiBStr): the event fires after the version check
                Assert.Equal(new[] { true }, states);
                Assert.False(SampleDb.Connect(edit: db => db.Replace("8.710", "8.600")));
#endif
            }
            finally
            {
                Core.DatabseConnectionChangedEvent -= handler;
            }
        }

        [Fact]
        public void The_tree_rights_are_those_recorded_for_the_user()
        {
            Assert.True(SampleDb.Connect());
            Assert.True(Core.CurrentUserMayChangeSchlagwortbaum && Core.CurrentUserMayChangeOrtbaum && Core.CurrentUserMayChangeKategoriebaum);

            Assert.True(SampleDb.Connect("gast", "gast"));
            Assert.False(Core.CurrentUserMayChangeSchlagwortbaum || Core.CurrentUserMayChangeOrtbaum || Core.CurrentUserMayChangeKategoriebaum);
        }

        [Fact]
        public void A_committed_insert_survives_a_rollback_and_an_uncommitted_one_does_not()
        {
            Assert.True(SampleDb.Connect());
            Assert.True(Core.InsertKeyword("Wald"));
            Assert.True(Core.Commit());
            Assert.True(Core.InsertKeyword("Wiese"));

            Assert.True(Core.Rollback());
            Assert.True(Core.DeleteKeyword("Wald"));
            Assert.False(Core.DeleteKeyword("Wiese"));
        }

        [Fact]
        public void SortNamesByLastName_is_as_the_database_sets_it()
        {
            Assert.True(SampleDb.Connect());
            Assert.False(Core.SortNamesByLastName);
            Assert.True(SampleDb.Connect(edit: db => db.Replace("sort\t0", "sort\t1")));
            Assert.True(Core.SortNamesByLastName);
        }
    }
}
