/*
 * Drives the library from a console. It writes a folder into the local-machine registry and gives
 * the same folder to Core, then copies the sample picture database into a new temporary folder and
 * makes it the current directory. From there it connects, edits keywords, exports two related
 * persons and a location, commits, runs a query and a report, and hands the query to the classic
 * application, printing each result.
 */
using System;
using System.Collections.Generic;
using System.IO;

using com.mivenia.core;
using com.mivenia.family.businessobjects.location;
using com.mivenia.family.businessobjects.person;
using com.mivenia.family.businessobjects.person.interfaces;
using com.mivenia.family.businessobjects.person.verwandschaft;

using Microsoft.Win32;

/// <summary>
/// What a calling application does with the library, here against the stand-ins of stubs/.
/// </summary>
static class Program
{
    static void Main()
    {
        // Four steps up from the build output folder reach the stubs folder; a deeper or shallower
        // output folder changes where this path points.
        var stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs"));
        var classicFolder = Path.Combine(stubs, "bin");

        // the classic application's installer records its folder (here in Mono's registry)
        using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\mivenia"))
            key.SetValue("Programmverzeichnis", classicFolder);
        Core.MiveniaDLLPath = classicFolder;
        Console.WriteLine("picdb.dll integrated: " + Core.IsMiveniaIntegrated);

        // a fresh working directory with the sample database
        var work = Path.Combine(Path.GetTempPath(), "mivenia-example-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(work);
        File.Copy(Path.Combine(stubs, "sample", "picdb.db"), Path.Combine(work, "picdb.db"));
        Directory.SetCurrentDirectory(work);
        Console.WriteLine("connected as anna: " + Core.ConnectToDatabase("anna", "geheim"));

        Console.WriteLine("keyword Ostsee below Strand: " + Core.InsertKeywordIntoTree("Ostsee", "Strand"));
        Console.WriteLine("keyword Reisen at the top: " + Core.InsertKeywordIntoTree("Reisen", "Schlagworte"));
        Console.WriteLine("synonym Beach for Strand: " + Core.CreateSynonymForKeyword("Strand", "Beach"));

        var clara = new Person { Rufname = "Clara", Nachname = "Vogel", Birth = new DateTime(1950, 5, 7) };
        var david = new Person { Rufname = "David", Nachname = "Vogel" };
        clara.Relationships.Add(new Relationship { Ego = clara, Relative = david, RelationDescription = new RelationDescription { Short = "Mutter", Consanguine = true }, Role = new Role { Key = "Sohn", Degree = 1 } });
        var exported = new List<IPerson>();
        // David goes first, and each person joins the exported list before its own export call, so
        // when Clara is exported the list already holds David, her relative.
        foreach (var person in new[] { david, clara })
        {
            exported.Add(person);
            Console.WriteLine("exported " + person.Rufname + " " + person.Nachname + ": " + Core.ExportPersonToDatabase(person, null, exported));
        }

        var rome = new Location { CustomName = "Rom", City = "Rom", Country = "Italien", PreciseCoordinate = new GeoCoordinate { Latitude = 41.9, Longitude = 12.5 } };
        Console.WriteLine("exported the location Rom: " + Core.ExportLocationToDatabase(rome, new List<Location>()));
        Console.WriteLine("committed: " + Core.Commit());

        uint count;
        // Operands are evaluated left to right, so count is read only after ExecuteQuery has
        // filled it.
        Console.WriteLine("query keyword=Strand: " + Core.ExecuteQuery(out count, "keyword=%1", "Strand") + ", " + count + " pictures");
        var report = Core.ExecuteQueryReport(3, "keyword=%1", "Strand");
        // Rows are counted by the first column, and a null report skips the loop.
        for (var row = 0; report != null && row < report[0].Count; row++)
            Console.WriteLine("  " + report[0][row] + " | " + report[1][row] + " | " + report[2][row]);

        var handedOver = Core.ShowQueryInClassic();
        Console.WriteLine("query handed to the classic application: " + handedOver);
        var exchangeFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "query");
        // The exchange file named query in the application folder is read and removed only when
        // the hand-over reports success.
        if (handedOver)
        {
            Console.WriteLine("  " + File.ReadAllText(exchangeFile));
            File.Delete(exchangeFile); // as the classic application does when it has read it
        }
    }
}
