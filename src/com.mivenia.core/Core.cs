using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using com.mivenia.family.businessobjects.image;
using com.mivenia.family.businessobjects.location;
using com.mivenia.family.businessobjects.person;
using com.mivenia.family.businessobjects.person.addresses;
using com.mivenia.family.businessobjects.person.enums;
using com.mivenia.family.businessobjects.person.ereignis;
using com.mivenia.family.businessobjects.person.interfaces;

using com.mivenia.framework.common;
using logging = com.mivenia.framework.common.logging;

using Microsoft.Win32;

namespace com.mivenia.core
{
    /// <summary>
    /// This class represents a gateway for the access to the data model of the
    /// established database and the query results related to it. It interfaces
    /// the p/invoke wrappers of the picture database library.
    /// </summary>
    public class Core
    {
        private static readonly logging.ILog logger = logging.LogManager.GetLogger(typeof(Core));
        #region PInvoke storage

        /// <summary>
        /// All imports below bind to this file name. The wrappers treat a return of 0 as success.
        /// Two exceptions are hasCurrentUserRight, where 0 means the right is granted, and
        /// NachNachnamenSortieren, where any non-zero value means true.
        /// </summary>
        public const string MiveniaCoreDllName = "picdb.dll";

        /// <summary>
        /// Loading the library by its full path before any other import is called puts it into the
        /// process, so that the later DllImport calls on the bare file name bind to this module and
        /// not to another copy on the search path. SetLastError lets the Win32Exception below pick
        /// up the failing error code.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "LoadLibraryEx", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr LoadLibraryEx(string fileName, IntPtr file, int flags);

        /// <summary>
        /// AnsiBStr with ref lets the library replace the managed string. The value passed in is
        /// only the starting content, and the result comes back through the same reference.
        /// </summary>
        [DllImport(MiveniaCoreDllName, EntryPoint = "VBgetPicdbVersion", SetLastError = true)]
        private static extern int VBgetPicdbVersion([MarshalAs(UnmanagedType.AnsiBStr)] ref string version);

        [DllImport(MiveniaCoreDllName, EntryPoint = "WebConnectToDB", SetLastError = true)]
        private static extern int VBwebConnectToDB(string user, string password);

        [DllImport(MiveniaCoreDllName, EntryPoint = "commitChanges", SetLastError = true)]
        private static extern int VBcommit();

        [DllImport(MiveniaCoreDllName, EntryPoint = "rollbackChanges", SetLastError = true)]
        private static extern int VBrollback();

        [DllImport(MiveniaCoreDllName, EntryPoint = "hasCurrentUserRight", SetLastError = true)]
        private static extern int VBhasCurrentUserRight(string right);

        [DllImport(MiveniaCoreDllName, EntryPoint = "ignoreMaxListLen", SetLastError = true)]
        private static extern void VBignoreMaxListLen(int ignore);

        [DllImport(MiveniaCoreDllName, EntryPoint = "NachNachnamenSortieren", SetLastError = true)]
        private static extern int VBNachNachnamenSortieren();

        [DllImport(MiveniaCoreDllName, EntryPoint = "clearTempMarks", SetLastError = true)]
        private static extern int VBdeleteTempFiles();

        [DllImport(MiveniaCoreDllName, EntryPoint = "getPic", SetLastError = true)]
        private static extern int VBgetPic(string fileName, uint flags);

        [DllImport(MiveniaCoreDllName, EntryPoint = "getCountTMarked", SetLastError = true)]
        private static extern int VBgetCountTMarked(ref uint count);

        [DllImport(MiveniaCoreDllName, EntryPoint = "SelectMarked3", SetLastError = true)]
        private static extern int VBselectMarked3(uint index, ref uint state, ref uint id, [MarshalAs(UnmanagedType.AnsiBStr)] ref string fileName);

        [DllImport(MiveniaCoreDllName, EntryPoint = "changeWort", SetLastError = true)]
        private static extern int VBchangeWort(string word, string parent);

        [DllImport(MiveniaCoreDllName, EntryPoint = "changeOrt", SetLastError = true)]
        private static extern int VBchangeOrt(string location, string parent);

        [DllImport(MiveniaCoreDllName, EntryPoint = "changeKategorie", SetLastError = true)]
        private static extern int VBchangeKategorie(string category, string parent);

        [DllImport(MiveniaCoreDllName, EntryPoint = "RenameKeyword", SetLastError = true)]
        private static extern int VBRenameKeyword(string oldName, string newName);

        [DllImport(MiveniaCoreDllName, EntryPoint = "RenameKategorie", SetLastError = true)]
        private static extern int VBRenameKategorie(string oldName, string newName);

        [DllImport(MiveniaCoreDllName, EntryPoint = "RenameOrt", SetLastError = true)]
        private static extern int VBRenameOrt(string oldName, string newName);

        [DllImport(MiveniaCoreDllName, EntryPoint = "RenamePerson", SetLastError = true)]
        private static extern int VBRenamePerson(string oldName, string newName);

        [DllImport(MiveniaCoreDllName, EntryPoint = "updatePerson", SetLastError = true)]
        private static extern int VBupdatePerson(string preName, string lastName, int sex, string birth, string death);

        [DllImport(MiveniaCoreDllName, EntryPoint = "insertPersonBeziehung", SetLastError = true)]
        private static extern int VBinsertPersonBeziehung(string egoPreName, string egoLastName, string alterPreName, string alterLastName, string relationDescription, string roleKey,
            int consanguine, int degree, int step, int half, int ex);

        [DllImport(MiveniaCoreDllName, EntryPoint = "insertPersonEreignis", SetLastError = true)]
        private static extern int VBinsertPersonEreignis(string preName, string lastName, string type, string location, string date, string note);

        [DllImport(MiveniaCoreDllName, EntryPoint = "insertPersonWohnort", SetLastError = true)]
        private static extern int VBinsertPersonWohnort(string preName, string lastName, string location, string movedIn);

        [DllImport(MiveniaCoreDllName, EntryPoint = "insertPersonAttribut", SetLastError = true)]
        private static extern int VBinsertPersonAttribut(string person, string nameAttribute, string data);

        [DllImport(MiveniaCoreDllName, EntryPoint = "insertPersonAttribute", SetLastError = true)]
        private static extern int VBinsertPersonAttribute(string person, string nameAttribute, int index, string data);

        [DllImport(MiveniaCoreDllName, EntryPoint = "getPersonAttribut", SetLastError = true)]
        private static extern int VBgetPersonAttribut(string person, string nameAttribute, [MarshalAs(UnmanagedType.AnsiBStr)] ref string data);

        /// <summary>
        /// This is the only import declared Cdecl; the others use the platform default. The calling
        /// convention has to match the export, and a mismatch corrupts the stack after each call
        /// with these eight doubles.
        /// </summary>
        [DllImport(MiveniaCoreDllName, EntryPoint = "addOrtCoord", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int VBaddOrtCoord(string location, double latitude, double longitude, double altitude,
            double northEastLatitude, double northEastLongitude, double southWestLatitude, double southWestLongitude);

        [DllImport(MiveniaCoreDllName, EntryPoint = "insertOrtAttribut", SetLastError = true)]
        private static extern int VBinsertOrtAttribut(string location, string nameAttribute, string data);

        [DllImport(MiveniaCoreDllName, EntryPoint = "insertOrtAttribute", SetLastError = true)]
        private static extern int VBinsertOrtAttribute(string location, string nameAttribute, int index, string data);

        [DllImport(MiveniaCoreDllName, EntryPoint = "getOrtAttribut", SetLastError = true)]
        private static extern int VBgetOrtAttribut(string location, string nameAttribute, [MarshalAs(UnmanagedType.AnsiBStr)] ref string data);

        [DllImport(MiveniaCoreDllName, EntryPoint = "ConnectSchlagwortSchlagwort", SetLastError = true)]
        private static extern int VBConnectSchlagwortSchlagwort(string basis, string synonym);

        [DllImport(MiveniaCoreDllName, EntryPoint = "ConnectKategorieKategorie", SetLastError = true)]
        private static extern int VBConnectKategorieKategorie(string basis, string synonym);

        [DllImport(MiveniaCoreDllName, EntryPoint = "ConnectOrtOrt", SetLastError = true)]
        private static extern int VBConnectOrtOrt(string basis, string synonym);

        [DllImport(MiveniaCoreDllName, EntryPoint = "insertWort", SetLastError = true)]
        private static extern int VBinsertWort(string word);

        [DllImport(MiveniaCoreDllName, EntryPoint = "insertOrt", SetLastError = true)]
        private static extern int VBinsertOrt(string location);

        [DllImport(MiveniaCoreDllName, EntryPoint = "insertKategorie", SetLastError = true)]
        private static extern int VBinsertKategorie(string category);

        [DllImport(MiveniaCoreDllName, EntryPoint = "insertPerson", SetLastError = true)]
        private static extern int VBinsertPerson(string preName, string lastName);

        [DllImport(MiveniaCoreDllName, EntryPoint = "delSchlagwortSilent", SetLastError = true)]
        private static extern int VBdelSchlagwortSilent(string word);

        [DllImport(MiveniaCoreDllName, EntryPoint = "delOrtSilent", SetLastError = true)]
        private static extern int VBdelOrtSilent(string location);

        [DllImport(MiveniaCoreDllName, EntryPoint = "delKategorieSilent", SetLastError = true)]
        private static extern int VBdelKategorieSilent(string category);

        [DllImport(MiveniaCoreDllName, EntryPoint = "delPersonSilent", SetLastError = true)]
        private static extern int VBdelPersonSilent(string person);

        [DllImport(MiveniaCoreDllName, EntryPoint = "getKategoriebaum", SetLastError = true)]
        private static extern int VBgetKategoriebaum([MarshalAs(UnmanagedType.AnsiBStr)] ref string result, string parent);

        [DllImport(MiveniaCoreDllName, EntryPoint = "getOrtbaum", SetLastError = true)]
        private static extern int VBgetOrtbaum([MarshalAs(UnmanagedType.AnsiBStr)] ref string result, string parent);

        [DllImport(MiveniaCoreDllName, EntryPoint = "getWortbaum", SetLastError = true)]
        private static extern int VBgetWortbaum([MarshalAs(UnmanagedType.AnsiBStr)] ref string result, string parent);

        [DllImport(MiveniaCoreDllName, EntryPoint = "getTopWortList", SetLastError = true)]
        private static extern int VBgetTopWortList([MarshalAs(UnmanagedType.AnsiBStr)] ref string result, string filter);

        [DllImport(MiveniaCoreDllName, EntryPoint = "getWortList", SetLastError = true)]
        private static extern int VBgetWortList([MarshalAs(UnmanagedType.AnsiBStr)] ref string result, string filter);

        [DllImport(MiveniaCoreDllName, EntryPoint = "getTopOrtList", SetLastError = true)]
        private static extern int VBgetTopOrtList([MarshalAs(UnmanagedType.AnsiBStr)] ref string result, string filter);

        [DllImport(MiveniaCoreDllName, EntryPoint = "getOrtList", SetLastError = true)]
        private static extern int VBgetOrtList([MarshalAs(UnmanagedType.AnsiBStr)] ref string result, string filter);

        [DllImport(MiveniaCoreDllName, EntryPoint = "getKategorienList", SetLastError = true)]
        private static extern int VBgetKategorienList([MarshalAs(UnmanagedType.AnsiBStr)] ref string result, string filter);

        [DllImport(MiveniaCoreDllName, EntryPoint = "getKategorienListFlat", SetLastError = true)]
        private static extern int VBgetKategorienListFlat([MarshalAs(UnmanagedType.AnsiBStr)] ref string result, string filter);

        [DllImport(MiveniaCoreDllName, EntryPoint = "getPersonList", SetLastError = true)]
        private static extern int VBgetPersonList([MarshalAs(UnmanagedType.AnsiBStr)] ref string result, string filter);

        #endregion
        #region Registry paths and keys

        private const string MiveniaAppLogKey = "SOFTWARE\\mivenia";
        private const string MiveniaProgDirKey = "Programmverzeichnis";
        private const string MiveniaCacheFileKey = "pixafepath";
        private const string QueryTempDirKey = @"TempDir";
        private const string MiveniaPixQueryPathKey = "Software\\VB and VBA Program Settings\\PictureDB\\picdb";

        #endregion
        #region File names

        private const string MiveniaQueryFilename = "miveniaFamily.exe";
        private const string MiveniaQueryResultFilnameConst = "miveniaQuery.exe";
        private const string QueryTempFilenameConst = "query";

        #endregion
        #region DB tree entity names

        private const string DescriptionEntityNameSynonyme = "Synonyme";
        private const string DescriptionEntityNameKeywords = "Schlagworte";
        private const string DescriptionEntityNameLocations = "Orte";
        private const string DescriptionEntityNameCategories = "Kategorien";
        private const string DescriptionEntityNameCategoryTree = "CLASSIC-USR-Kategoriebaum";
        private const string DescriptionEntityNameKeywordTree = "CLASSIC-USR-Schlagwortbaum";
        private const string DescriptionEntityNameLocationTree = "CLASSIC-USR-Ortbaum";
        #endregion

        /// <summary>
        /// Set only by ConnectToDatabase; the static constructor resets it to false.
        /// </summary>
        private static bool _isConnected;
        private static string miveniaDLLPath = string.Empty;
        private static string miveniaEntryPath = string.Empty;
        private static string miveniaCacheBaseDir = string.Empty;
        private static string miveniaQueryResultFilename = string.Empty;
        /// <summary>
        /// Holds the last query process so it can be disposed before the next start.
        /// </summary>
        private static Process _miveniaQueryProcess;
        /// <summary>
        /// Set only after a successful connect, and used as command line arguments for the query
        /// program.
        /// </summary>
        private static string currentUser;
        private static string currentPassword;
        private static string classicExchangeFilePath;
        private static bool _isMiveniaIntegrated;

        /// <summary>
        /// Handlers receive the step number and a progress text, and return true to cancel.
        /// </summary>
        public static event Func<int, string, bool> LocationMapCreatedStep;

        public static event DatabaseConnectionStateChanged DatabseConnectionChangedEvent;

        /// <summary>
        /// fires the event that the state of the database connection has changed.
        /// </summary>
        /// <param name="isConnected"></param>
        private static void DatabseConnectionChangedEventFire(bool isConnected)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                // Only ConnectToDatabase raises this event, and only with true after the version
                // check has passed.
                if(DatabseConnectionChangedEvent!=null)
                    DatabseConnectionChangedEvent(isConnected);
            }
        }

        #region static instance methods - initialization, paths and file availability

        /// <summary>
        /// Last query applied to the picdb
        /// </summary>
        public static string LatestQuery = null;

        /// <summary>
        /// Loads the picdb.dll and resets the connection state.
        /// </summary>
        static Core()
        {
            using (var tracer = logging.LogManager.GetTracer(logger))
            {
                try
                {
                    // A missing library makes MiveniaCorePath throw, and a failing LoadLibraryEx
                    // throws here. Both are caught below and leave IsMiveniaIntegrated false.
                    if (LoadLibraryEx(MiveniaCorePath, IntPtr.Zero, 8) == IntPtr.Zero)
                        throw new Win32Exception();
                    IsMiveniaIntegrated = true;
                }
                catch (Exception ex)
                {
                    // The failure is logged at info level when no install directory is registered
                    // in the local machine hive, and as a warning when one is.
                    string pinstalldir = RegistryAccessor.HKLMReadString(ResourceStrings.Lookup(24276), ResourceStrings.Lookup(24292));
                    if (string.IsNullOrEmpty(pinstalldir))
                        logger.InfoFormat(ResourceStrings.Lookup(24200) + ex.Message);
                    else
                        logger.WarnFormat(ResourceStrings.Lookup(24248) + ex.Message);

                    IsMiveniaIntegrated = false;
                }
                // The type always starts disconnected, whether or not the library was loaded.
                _isConnected = false;

            }
        }

        /// <summary>
        /// Clears the temporary marks of the database and tells whether that worked.
        /// </summary>
        /// <returns></returns>
        private static bool checkMiveniaTempDir()
        {
            using (var tracer = logging.LogManager.GetTracer(logger))
            {

                try
                {
                    // The result only reflects the return code. An exception, for example when the
                    // library is not loaded, is logged and gives false.
                    int pErr = VBdeleteTempFiles();
                    return (pErr == 0);
                }
                catch (Exception ex)
                {
                    logger.Warn(ResourceStrings.Lookup(24138) + ex.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Reads hit number call, counting from 0, of the last ExecuteQuery run.
        /// </summary>
        public static bool RetrieveQueryResult(uint call, ref string imageFile, ref string thumbnailFile)
        {
            uint pInt = 0;
            uint pId = 0;
            string pImagefile = string.Empty;
            // On an error the state, id and file name are logged as the library returned them.
            int pErr = VBselectMarked3(call, ref pInt, ref pId, ref pImagefile);
            if (pErr != 0)
            {
                logger.ErrorFormat(ResourceStrings.Lookup(24169), call, pInt, pId, pImagefile);
                return false;
            }

            // A non-zero state means the hit is not returned. This case returns false without
            // logging, and the ref arguments stay unchanged.
            if (pInt > 0)
            {
                return false;
            }


            // Registering the file must come before the thumbnail lookup. GetThumbnailPath and
            // GetImagePath only find ids that were registered here.
            ImageStore.RegisterImageFile(pImagefile);
            imageFile = pImagefile;
            // The thumbnail path is null when the thumbnail file does not exist, even though the
            // method returns true.
            thumbnailFile = ImageStore.GetThumbnailPath(pImagefile);

            return true;
        }

        /// <summary>
        /// Returns null for ids that were never registered through RetrieveQueryResult.
        /// </summary>
        public static string GetImagePath(uint id)
        {
            return ImageStore.GetImageFilePathById(id);
        }

        /// <summary>
        /// Returns an empty string when no id can be parsed from the name. Returns null when the id
        /// was never registered or the file cannot be provided.
        /// </summary>
        public static string GetImagePath(string fileNameThumb)
        {
            uint id;

            if (!ImageStore.TryGetImageId(fileNameThumb, out id))
                return string.Empty;

            return GetImagePath(id);
        }

        /// <summary>
        /// Retrieves the classic version by calling the libraries exposed method.
        /// </summary>
        /// <param name="major">Major version</param>
        /// <param name="minor">Minor version</param>
        /// <returns>true if successful, false else wise</returns>
        public static bool GetMiveniaVersion(out int major, out int minor)
        {
            major = 0;
            minor = 0;
            string version = string.Empty;
            try
            {
                // Both outputs are 0 whenever false is returned.
                if (VBgetPicdbVersion(ref version) == 0)
                {

                    string numeric;
                    if (version.StartsWith(ResourceStrings.Lookup(24112)))
                    {
                        // The version number is taken as the five characters from position 9 or
                        // 13. A reply too short for that throws ArgumentOutOfRangeException, which
                        // the catch below turns into false.
                        numeric = version.Substring(9, 5).Trim();
                    }
                    else if (version.StartsWith(ResourceStrings.Lookup(24521)))
                    {
                        numeric = version.Substring(13, 5).Trim();
                    }
                    else
                    {
                        numeric = ResourceStrings.Lookup(24538);
                    }

                    // Without the separator the text is not treated as a version, and major and
                    // minor stay 0.
                    if (numeric.Contains(ResourceStrings.Lookup(24540)))
                    {
                        var s = numeric.Split('.');
                        // For "8.700", s[0] is "8" and s[1] is "700". Any text after a second dot
                        // is ignored.
                        if (Int32.TryParse(s[0], out major) &&
                            Int32.TryParse(s[1], out minor))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ResourceStrings.Lookup(24530) + ex.Message);
            }
            return false;

        }

        /// <summary>
        /// Holds the directory in which the database library is searched first.
        /// Setting it loads the library again.
        /// </summary>
        public static string MiveniaDLLPath
        {
            get
            {
                return miveniaDLLPath;
            }
            set
            {
                using (logging.LogManager.GetTracer(logger))
                {
                    // The new directory is stored before loading. MiveniaCorePath searches this
                    // directory first.
                    miveniaDLLPath = value;

                    // When no library is found, MiveniaCorePath throws and the exception leaves
                    // this setter. This setter only ever sets the flag to true and never back to
                    // false.
                    if (LoadLibraryEx(Core.MiveniaCorePath, IntPtr.Zero, 8) != IntPtr.Zero)
                        IsMiveniaIntegrated = true;
                }
            }
        }

        #endregion

        #region static instance methods - Make it possible to change the trees

        /// <summary>
        /// Tells whether the current connected user may change the entries
        /// of the category tree.
        /// </summary>
        public static bool CurrentUserMayChangeKategoriebaum
        {
            get
            {
                // Each access asks the library again, and 0 means the right is granted.
                return VBhasCurrentUserRight(ResourceStrings.Lookup(24555)) == 0;
            }
        }

        /// <summary>
        /// Tells whether the current connected user may change the entries
        /// of the location tree.
        /// </summary>
        public static bool CurrentUserMayChangeOrtbaum
        {
            get
            {
                return VBhasCurrentUserRight(ResourceStrings.Lookup(24561)) == 0;
            }
        }

        /// <summary>
        /// Tells whether the current connected user may change the entries
        /// of the keyword tree.
        /// </summary>
        public static bool CurrentUserMayChangeSchlagwortbaum
        {
            get
            {
                return VBhasCurrentUserRight(ResourceStrings.Lookup(24453)) == 0;
            }
        }

        /// <summary>
        /// Type: Retrieve list
        /// Evaluates the number of categories in the database.
        /// </summary>
        public static int CountAllCategories
        {
            get
            {
                var count = 0;
                // Counting enumerates the whole list, so each access runs one full library list
                // call.
                foreach (var item in AllCategories)
                {
                    count++;
                }
                return count;
            }
        }

        /// <summary>
        /// Type: Retrieve list
        /// Evaluates the number of toplevel categories in the database.
        /// </summary>
        public static int CountToplevelCategories
        {
            get
            {
                var count = 0;
                foreach (var item in TopLevelCategories)
                {
                    count++;
                }
                return count;
            }
        }

        /// <summary>
        /// Type: Retrieve list
        /// Evaluates the number of person entities in the database.
        /// </summary>
        public static int CountAllPersons
        {
            get
            {
                var count = 0;
                foreach (var item in AllPersons)
                {
                    count++;
                }
                return count;
            }
        }

        /// <summary>
        /// Type: Retrieve list
        /// Evaluates the number of location names in the database.
        /// </summary>
        public static int CountAllLocationNames
        {
            get
            {
                var count = 0;
                foreach (var item in AllLocationNames)
                {
                    count++;
                }
                return count;
            }
        }

        /// <summary>
        /// Type: Retrieve list
        /// Evaluates the number of toplevel location names in the database.
        /// </summary>
        public static int CountToplevelLocationNames
        {
            get
            {
                var count = 0;
                foreach (var item in ToplevelLocationNames)
                {
                    count++;
                }
                return count;
            }
        }

        /// <summary>
        /// Type: Retrieve list
        /// Evaluates the number of keywords in the database.
        /// </summary>
        public static int CountAllKeywords
        {
            get
            {
                var count = 0;
                foreach (var item in AllKeywords)
                {
                    count++;
                }
                return count;
            }
        }

        /// <summary>
        /// Type: Retrieve list
        /// Evaluates the number of toplevel keywords in the database.
        /// </summary>
        public static int CountToplevelKeywords
        {
            get
            {
                var count = 0;
                foreach (var item in ToplevelKeywords)
                {
                    count++;
                }
                return count;
            }
        }

        /// <summary>
        /// The library call runs lazily when the sequence is enumerated, and it runs again on every
        /// enumeration.
        /// </summary>
        public static IEnumerable<string> AllCategories
        {
            get
            {
                foreach (var item in readDescriptionEntityPane(DescriptionEntity.Categories, false))
                {
                    yield return item;
                }
            }
        }

        public static IEnumerable<string> AllKeywords
        {
            get
            {
                foreach (var item in readDescriptionEntityPane(DescriptionEntity.Keywords, false))
                {
                    yield return item;
                }
            }
        }

        public static IEnumerable<string> AllLocationNames
        {
            get
            {
                foreach (var item in readDescriptionEntityPane(DescriptionEntity.LocationNames, false))
                {
                    yield return item;
                }
            }
        }

        public static IEnumerable<string> AllPersons
        {
            get
            {
                foreach (var item in readDescriptionEntityPane(DescriptionEntity.Persons, false))
                {
                    yield return item;
                }
            }
        }

        public static IEnumerable<string> TopLevelCategories
        {
            get
            {
                foreach (var item in readDescriptionEntityPane(DescriptionEntity.Categories, returnTopLevelOnly: true))
                {
                    yield return item;
                }
            }
        }

        public static IEnumerable<string> ToplevelKeywords
        {
            get
            {
                foreach (var item in readDescriptionEntityPane(DescriptionEntity.Keywords, returnTopLevelOnly: true))
                {
                    yield return item;
                }
            }
        }

        public static IEnumerable<string> ToplevelLocationNames
        {
            get
            {
                foreach (var item in readDescriptionEntityPane(DescriptionEntity.LocationNames, returnTopLevelOnly: true))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Inserts a new keyword and establishes the relation between the keyword to
        /// its parent keyword, which can be any keyword of the database. It interfaces
        /// the (n)->(m) database relation of the keyword tree.
        /// </summary>
        /// <param name="keyword">The keyword which shall be inserted</param>
        /// <param name="parentWord">The wort which shall be parent</param>
        /// <returns>true if successful, false else wise</returns>
        public static bool InsertKeywordIntoTree(string keyword, string parentWord)
        {
            using (logging.LogManager.GetTracer(logger))
            {

                var schlagwortAllgem = keyword.Trim();
                var schlagwortPar = parentWord.Trim();
                // A failing insert of the keyword itself ends the method before any parent is
                // touched.
                var pErr = VBinsertWort(schlagwortAllgem);
                if (pErr != 0)
                {
                    return false;
                }

                // A parent equal to the tree root text, compared without case, leaves the keyword
                // at the top level. The same text is used as the root node in
                // readDescriptionEntityTreeInNode.
                if (!schlagwortPar.Equals(ResourceStrings.Lookup(24480), StringComparison.InvariantCultureIgnoreCase))
                {
                    // The parent is inserted before the relation is changed. Its return value is
                    // ignored, and only the change call decides the result.
                    VBinsertWort(schlagwortPar);
                    pErr = VBchangeWort(schlagwortAllgem, schlagwortPar);
                    if (pErr != 0)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Inserts a new keyword and establishes the relation between the keyword to
        /// its synonyms, which can be any keyword of the database. 
        /// Existing keywords might be inserted as user defined synonyms.
        /// </summary>
        /// <param name="keyword">The basic keyword</param>
        /// <param name="synonym">The synonym keyword shall inherit all keywords of the basic keyword in future</param>
        /// <returns>true if successful, false else wise</returns>
        public static bool CreateSynonymForKeyword(string keyword, string synonym)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                var pBasisKeyword = keyword.Trim();
                var pSynonymKeyword = synonym.Trim();

                // The basis and synonym are inserted so that both exist before they are connected.
                VBinsertWort(pBasisKeyword);
                VBinsertWort(pSynonymKeyword);

                // The synonym is placed below the shared synonym node, which is created first if
                // needed. Only the result of the connect call is returned; the insert and move
                // calls are not checked.
                VBinsertWort(ResourceStrings.Lookup(24508));
                VBchangeWort(pSynonymKeyword, ResourceStrings.Lookup(24508));

                // True only when the synonym relation itself was created.
                return VBConnectSchlagwortSchlagwort(pBasisKeyword, pSynonymKeyword) == 0;
            }
        }

        /// <summary>
        /// Inserts a new category and establishes the relation between the keyword to
        /// its parent category, which can be any category of the database. It interfaces
        /// the (n)->(m) database relation of the category tree.
        /// </summary>
        /// <param name="category">The category which shall be inserted</param>
        /// <param name="parentCategory">The category which shall be parent</param>
        /// <returns>true if successful, false else wise</returns>
        public static bool InsertCategoryIntoTree(string category, string parentCategory)
        {
            using (logging.LogManager.GetTracer(logger))
            {

                var kategorieAllgem = category.Trim();
                var kategoriePar = parentCategory.Trim();
                var pErr = VBinsertKategorie(kategorieAllgem);
                if (pErr != 0)
                {
                    return false;
                }

                // A parent equal to the category root text, compared without case, adds no parent
                // relation.
                if (!kategoriePar.Equals(ResourceStrings.Lookup(24501), StringComparison.InvariantCultureIgnoreCase))
                {
                    VBinsertKategorie(kategoriePar);
                    pErr = VBchangeKategorie(kategorieAllgem, kategoriePar);
                    if (pErr != 0)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Inserts a new category and establishes the relation between the category to
        /// its synonyms, which can be any category of the database. 
        /// Existing categories might be inserted as user defined synonyms.
        /// </summary>
        /// <param name="basis">The basic category</param>
        /// <param name="synonym">The synonym category shall inherit all category entrances of the basic category in future</param>
        /// <returns>true if successful, false else wise</returns>
        public static bool CreateSynonymForCategory(string basis, string synonym)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                var pBasisCategory = basis.Trim();
                var pSynonymCategory = synonym.Trim();

                // Same order as for keywords: insert both entries and the synonym node, move the
                // synonym below it, then connect.
                VBinsertKategorie(pBasisCategory);
                VBinsertKategorie(pSynonymCategory);
                VBinsertKategorie(ResourceStrings.Lookup(24508));
                VBchangeKategorie(pSynonymCategory, ResourceStrings.Lookup(24508));

                return VBConnectKategorieKategorie(pBasisCategory, pSynonymCategory) == 0;
            }
        }

        /// <summary>
        /// Inserts a new location name and establishes the relation between the location name to
        /// its parent location name, which can be any location name of the database. It interfaces
        /// the (n)->(m) database relation of the location name tree.
        /// </summary>
        /// <param name="locationName">The location name which shall be inserted</param>
        /// <param name="parentLocationName">The location name which shall be parent</param>
        /// <returns>true if successful, false else wise</returns>
        public static bool InsertLocationIntoTree(string locationName, string parentLocationName)
        {
            using (logging.LogManager.GetTracer(logger))
            {

                var ortAllgem = locationName.Trim();
                var ortPar = parentLocationName.Trim();
                var pErr = VBinsertOrt(ortAllgem);
                if (pErr != 0)
                {
                    return false;
                }

                // A parent equal to the location root text, compared without case, adds no parent
                // relation.
                if (!ortPar.Equals(ResourceStrings.Lookup(24384), StringComparison.InvariantCultureIgnoreCase))
                {
                    VBinsertOrt(ortPar);
                    pErr = VBchangeOrt(ortAllgem, ortPar);
                    if (pErr != 0)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Inserts a new Ort and establishes the relation between the Ort to
        /// its synonyms, which can be any Ort of the database. 
        /// Existing Orte might be inserted as user defined synonyms.
        /// </summary>
        /// <param name="basis">The basic Ort</param>
        /// <param name="synonym">The synonym Ort shall inherit all Ort entrances of the basic Ort in future</param>
        /// <returns>true if successful, false else wise</returns>
        public static bool CreateSynonymForLocation(string basis, string synonym)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                var pBasisLocation = basis.Trim();
                var pSynonymLocation = synonym.Trim();

                // Same order as for keywords: insert both entries and the synonym node, move the
                // synonym below it, then connect.
                VBinsertOrt(pBasisLocation);
                VBinsertOrt(pSynonymLocation);
                VBinsertOrt(ResourceStrings.Lookup(24508));
                VBchangeOrt(pSynonymLocation, ResourceStrings.Lookup(24508));

                return VBConnectOrtOrt(pBasisLocation, pSynonymLocation) == 0;
            }
        }

        /// <summary>
        /// Connects to the database with the given credentials. The connection is only
        /// accepted if the database library has at least version 8.700.
        /// </summary>
        /// <param name="user">User</param>
        /// <param name="password">Password</param>
        /// <returns>true if connected</returns>
        public static bool ConnectToDatabase(string user, string password)
        {
            using (logging.LogManager.GetTracer(logger))
            {

                // The library is only called again when not connected or when the user or password
                // differ from the last successful connect.
                if (!(_isConnected) || user != currentUser || password != currentPassword)
                {
                    _isConnected = (VBwebConnectToDB(user, password) == 0);

                    if (!_isConnected)
                    {
                        logger.Warn(ResourceStrings.Lookup(24389) + user + ResourceStrings.Lookup(24363));
                    }
                    else
                    {
                        // The credentials are kept only after a successful connect. ExecuteQuery
                        // passes them on to the query program.
                        currentUser = user;
                        currentPassword = password;

                        int major;
                        int minor;
                        if (GetMiveniaVersion(out major, out minor))
                        {
                            // The minor part is compared as a number. 8.700 and 8.950 pass, 8.80
                            // gives minor 80 and fails, and any major above 8 passes.
                            if (major > 8 || (major == 8 && minor >= 700))
                            {
                                DatabseConnectionChangedEventFire(_isConnected);
                            }
                            else
                            {
                                // A library below this version leaves the class disconnected, even
                                // though the library accepted the login.
                                _isConnected = false;
                                logger.Error(ResourceStrings.Lookup(23789));
                            }
                        }
                    }
                }
                return _isConnected;
            }
        }

        /// <summary>
        /// Commits database modify operations. This method should be called after some 
        /// modify methods of this class where a rollback might be required.
        /// </summary>
        /// <returns>true if successful, false if not</returns>
        public static bool Commit()
        {
            using (logging.LogManager.GetTracer(logger))
            {
                // Commits everything written since the last Commit or Rollback, including partial
                // exports that returned false.
                return VBcommit() == 0;
            }
        }

        /// <summary>
        /// Rollbacks the database manipulations. This operation should be
        /// run only if earlier methods of this class did not perform as expected.
        /// </summary>
        /// <returns></returns>
        public static bool Rollback()
        {
            using (logging.LogManager.GetTracer(logger))
            {
                return VBrollback() == 0;
            }
        }

        /// <summary>
        /// Inserts a new keyword
        /// </summary>
        /// <param name="keyword">The keyword which should be inserted</param>
        /// <returns>true if successfull, false else wise</returns>
        public static bool InsertKeyword(string keyword)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                return (VBinsertWort(keyword) == 0);
            }
        }

        /// <summary>
        /// Inserts a new category
        /// </summary>
        /// <param name="category">The category which should be inserted</param>
        /// <returns>true if successfull, false else wise</returns>
        public static bool InsertCategory(string category)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                return (VBinsertKategorie(category) == 0);
            }
        }

        /// <summary>
        /// Inserts a new location name
        /// </summary>
        /// <param name="locationName">The location name which should be inserted</param>
        /// <returns></returns>
        public static bool InsertLocationName(string locationName)
        {
            using (logging.LogManager.GetTracer(logger))
            {

                return (VBinsertOrt(locationName) == 0);
            }
        }

        /// <summary>
        /// Inserts a new person
        /// </summary>
        /// <param name="preName">The pre name of the person which should be inserted</param>
        /// <param name="lastName">The last name of the person which should be inserted</param>
        /// <returns>true if successfull, false else wise</returns>
        public static bool InsertPerson(string preName, string lastName)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                return (VBinsertPerson(preName, lastName) == 0);
            }
        }

        /// <summary>
        /// Renames a keyword
        /// </summary>
        /// <param name="currentKeyword">The current keyword which should be renamed</param>
        /// <param name="newKeyword">The new name of the keyword</param>
        /// <returns>true if successfull, false otherwise</returns>
        public static bool RenameKeyword(string currentKeyword, string newKeyword)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                return CallRenameFunction(DescriptionEntity.Keywords, currentKeyword, newKeyword);
            }
        }

        /// <summary>
        /// Renames a location name
        /// </summary>
        /// <param name="currentLocationName">The current location name which should be renamed</param>
        /// <param name="newLocationName">The new name of the location name</param>
        /// <returns>true if successfull, false otherwise</returns>
        public static bool RenameLocation(string currentLocationName, string newLocationName)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                return CallRenameFunction(DescriptionEntity.LocationNames, currentLocationName, newLocationName);
            }
        }

        /// <summary>
        /// Renames a category
        /// </summary>
        /// <param name="currentCategory">The current category which should be renamed</param>
        /// <param name="newCategory">The new name of the category</param>
        /// <returns>true if successfull, false otherwise</returns>
        public static bool RenameCategory(string currentCategory, string newCategory)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                return CallRenameFunction(DescriptionEntity.Categories, currentCategory, newCategory);
            }
        }

        /// <summary>
        /// Renames a person
        /// </summary>
        /// <param name="currentPreName">The current pre lastname of the person which should be renamed</param>
        /// <param name="currentLastName">The current last lastname of the person which should be renamed</param>
        /// <param name="newPreName">The new pre name of the person</param>
        /// <param name="newLastName">The new last name of the person</param>
        /// <returns>true if successfull, false otherwise</returns>
        public static bool RenamePerson(string currentPreName, string currentLastName, string newPreName, string newLastName)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                // Both old and new names are joined the same way as in createPersonName.
                var currentPerson = currentPreName.Trim() + ResourceStrings.Lookup(23713) + currentLastName.Trim();
                var newPerson = newPreName.Trim() + ResourceStrings.Lookup(23713) + newLastName.Trim();

                // The joined name is at least the separator plus whatever remains of both names
                // after trimming. A length below 3 is rejected before the library is called.
                if (currentPerson.Length < 3)
                {
                    logger.Error(ResourceStrings.Lookup(23719) + currentPerson);
                    return false;
                }

                if (newPerson.Length < 3)
                {
                    logger.Error(ResourceStrings.Lookup(23629) + newPerson);
                    return false;
                }

                return CallRenameFunction(DescriptionEntity.Persons, currentPerson, newPerson);
            }
        }

        /// <summary>
        /// Deletes a keyword
        /// </summary>
        /// <param name="keyword">The keyword which should be delete</param>
        /// <returns>true if successfull, false otherwise</returns>
        public static bool DeleteKeyword(string keyword)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                return (VBdelSchlagwortSilent(keyword) == 0);
            }
        }

        /// <summary>
        /// Deletes a category
        /// </summary>
        /// <param name="category">The category which should be delete</param>
        /// <returns>true if successfull, false otherwise</returns>
        public static bool DeleteCategory(string category)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                return (VBdelKategorieSilent(category) == 0);
            }
        }

        /// <summary>
        /// Deletes a location name
        /// </summary>
        /// <param name="locationName">The location name which should be delete</param>
        /// <returns>true if successfull, false otherwise</returns>
        public static bool DeleteLocation(string locationName)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                return (VBdelOrtSilent(locationName) == 0);
            }
        }

        /// <summary>
        /// Deletes a person
        /// </summary>
        /// <param name="preName">The pre name of the person which should be delete</param>
        /// <param name="lastName">The last name of the person which should be delete</param>
        /// <returns>true if successfull, false otherwise</returns>
        public static bool DeletePerson(string preName, string lastName)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                // The key is built the same way as in createPersonName.
                var person = preName.Trim() + ResourceStrings.Lookup(23713) + lastName.Trim();

                // Rejected before the library call; the check is the same as in RenamePerson.
                if (person.Length < 3)
                {
                    logger.Error(ResourceStrings.Lookup(23659) + person);
                    return false;
                }

                return (VBdelPersonSilent(person) == 0);
            }

        }

        /// <summary>
        /// Assembles the key for an entry in the person's entity regarding two name elements.
        /// </summary>
        /// <param name="preName">The prename</param>
        /// <param name="lastName">The last name</param>
        /// <returns></returns>
        private static string createPersonName(string preName, string lastName)
        {
            // This is the person key used by all attribute calls. Both parts are trimmed before
            // they are joined with the separator.
            return preName.Trim() + ResourceStrings.Lookup(23713) + lastName.Trim();
        }

        /// <summary>
        /// Exports entity model based person representation (a.k.a. 'Person') to the database.
        /// </summary>
        /// <param name="person">The person provided by the application</param>
        /// <param name="address">The address of the person provided by the application</param>
        /// <param name="allPersons">All person provided by the application is required as well to enable determination of relations and references</param>
        /// <returns>true if successful</returns>
        public static bool ExportPersonToDatabase(IPerson person, Location address, List<IPerson> allPersons)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                // The person base entry has to exist before updatePerson and the attribute calls.
                // Every later step looks the person up by first and last name.
                if (VBinsertPerson(person.Rufname, person.Nachname) != 0)
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(23677), person.Rufname, person.Nachname);
                    return false;
                }

                // Male maps to 0, Female to 1, and every other value to 2.
                int sex = person.Geschlecht == Gender.Male ? 0 : person.Geschlecht == Gender.Female ? 1 : 2;
                string birth = DatabaseTypeConverter.DBDate(PersonEventHelper.TechnicalDate(person.Birth));
                string death = DatabaseTypeConverter.DBDate(PersonEventHelper.TechnicalDate(person.Death));

                // Birth and death dates are converted to the database date format first.
                if (VBupdatePerson(person.Rufname, person.Nachname, sex, birth, death) != 0)
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(23586), person.Rufname, person.Nachname);
                    return false;
                }

                WritePersonAttribute(person.Rufname, person.Nachname, ResourceStrings.Lookup(24004), person.Rufname);
                // A single first name is only written as the plain attribute. The array form is
                // added only when there are at least two names.
                if (person.ListeVornamen.Count > 1)
                {
                    // The array form is written in addition to the plain first name attribute.
                    WritePersonAttributeArray(person.Rufname, person.Nachname, ResourceStrings.Lookup(24004), person.ListeVornamen);
                }

                WritePersonAttribute(person.Rufname, person.Nachname, ResourceStrings.Lookup(24018), person.Spitzname);
                WritePersonAttribute(person.Rufname, person.Nachname, ResourceStrings.Lookup(24043), person.NamensVorsatz);
                WritePersonAttribute(person.Rufname, person.Nachname, ResourceStrings.Lookup(24038), person.NamensZusatz);

                // Without an address, the address attributes are left unchanged in the database.
                if (address != null)
                {
                    WritePersonAttribute(person.Rufname, person.Nachname, ResourceStrings.Lookup(24060), address.StreetHnr);
                    WritePersonAttribute(person.Rufname, person.Nachname, ResourceStrings.Lookup(24052), address.PostCode);
                    // Address attributes are only written when an address is passed.
                    WritePersonAttribute(person.Rufname, person.Nachname, ResourceStrings.Lookup(23939), address.City);
                    WritePersonAttribute(person.Rufname, person.Nachname, ResourceStrings.Lookup(23940), address.Country);
                    WritePersonAttribute(person.Rufname, person.Nachname, ResourceStrings.Lookup(23964), address.State);

                }

                // Only the first private mail address is written.
                if (person.ContactData.Any(x => x.Type == TypeOfContact.MailPrivate))
                {
                    WritePersonAttribute(person.Rufname, person.Nachname, ResourceStrings.Lookup(23958),
                        person.ContactData.First(x => x.Type == TypeOfContact.MailPrivate).Display);
                }

                if (person.ContactData.Any(x => x.Type == TypeOfContact.MailOrg))
                {
                    WritePersonAttribute(person.Rufname, person.Nachname, ResourceStrings.Lookup(23970),
                        person.ContactData.First(x => x.Type == TypeOfContact.MailOrg).Display);
                }

                // The first phone and the second phone go to two different attributes. Phones
                // beyond the second are not exported.
                if (person.Phones.Any())
                {
                    WritePersonAttribute(person.Rufname, person.Nachname, ResourceStrings.Lookup(23992),
                        person.Phones.First().Display);
                }

                // The second phone is taken with Skip(1), so it is written only when there are at
                // least two phones.
                if (person.Phones.Count() > 1)
                {
                    WritePersonAttribute(person.Rufname, person.Nachname, ResourceStrings.Lookup(23988),
                        person.Phones.Skip(1).First().Display);
                }

                if (person.ContactData.Any(x => x.Type == TypeOfContact.MailMobile))
                {
                    WritePersonAttribute(person.Rufname, person.Nachname, ResourceStrings.Lookup(23873),
                        person.ContactData.First(x => x.Type == TypeOfContact.MailMobile).Display);
                }

                WritePersonAttribute(person.Rufname, person.Nachname, ResourceStrings.Lookup(23897), person.OccupationOne);
                WritePersonAttribute(person.Rufname, person.Nachname, ResourceStrings.Lookup(23892), person.OccupationTwo);
                WritePersonAttribute(person.Rufname, person.Nachname, ResourceStrings.Lookup(23904), person.Note);

                // The relationship update writes through the insertPersonBeziehung import that is
                // passed in.
                var personRelationUpdate = new com.mivenia.core.relationship.Update(person as Person, allPersons, VBinsertPersonBeziehung);
                // The relationships are checked before any events or residences are written. A
                // failure here leaves the person and attributes already written; Rollback is the
                // way to undo them.
                if (!personRelationUpdate.ValidateRelationships() || !personRelationUpdate.ValidateMutualRelations())
                    return false;

                // The first failing event ends the export. Events written before it stay in the
                // database until Rollback.
                foreach (var ereignis in person.PersonEvents)
                {
                    var eventDate = DatabaseTypeConverter.DBDate(ereignis.TechnicalDate);
                    if (VBinsertPersonEreignis(person.Rufname, person.Nachname, ereignis.TypeDisplay,
                        ereignis.LocationName, eventDate, ereignis.Bemerkung) != 0)
                    {
                        logger.ErrorFormat(
                            ResourceStrings.Lookup(23930),
                            ereignis.TypeDisplay, person.Rufname, person.Nachname);
                        // Residences are not written when an event fails.
                        return false;
                    }
                }

                foreach (var location in person.AddressLocations)
                {
                    var moved = DatabaseTypeConverter.DBDate(location.DateMovedIn);
                    if (VBinsertPersonWohnort(person.Rufname, person.Nachname, location.LocationName, moved) != 0)
                    {
                        logger.ErrorFormat(
                            ResourceStrings.Lookup(23846),
                            location.LocationName, person.Rufname, person.Nachname);
                        return false;
                    }
                }

                // Attribute write failures are only logged inside WritePersonAttribute. They do
                // not change this result.
                return true;
            }
        }

        /// <summary>
        /// Failures are logged and not returned to the caller.
        /// </summary>
        private static void WritePersonAttribute(string preName, string lastName, string nameAttribute, object data)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                // A null value is stored as an empty string. Other values are stored using their
                // ToString text.
                var strData = data == null ? "" : data.ToString();

                // The data model requires the person base entry before an attribute can be written.
                if (VBinsertPerson(preName, lastName) != 0)
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(23677), preName, lastName);
                    return;
                }

                var personName = createPersonName(preName, lastName);
                // Attributes are keyed by the joined person name from createPersonName, not by the
                // two name parts.
                if (VBinsertPersonAttribut(personName, nameAttribute, strData) != 0)
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(23276), personName, nameAttribute, data);
                    return;
                }
            }
        }

        private static void WritePersonAttribute(string preName, string lastName, string nameAttribute, int index, object data)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                var strData = data == null ? "" : data.ToString();

                // The data model requires the person base entry before an attribute can be written.
                if (VBinsertPerson(preName, lastName) != 0)
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(23677), preName, lastName);
                    return;
                }

                var personName = createPersonName(preName, lastName);
                if (VBinsertPersonAttribute(personName, nameAttribute, index, strData) != 0)
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(23216), personName, nameAttribute, index, data);
                    return;
                }
            }
        }

        /// <summary>
        /// Adds a List as Word Attribute to the Person Entity
        /// </summary>
        /// <param name="preName">The prename of the person</param>
        /// <param name="lastName">The lastname of the person</param>
        /// <param name="nameAttribute">The name attribute under which the List will be stored</param>
        /// <param name="data">List containing values for the nameAttribute, indicies will get the List indexes</param>
        public static void WritePersonAttributeArray(string preName, string lastName, string nameAttribute, IEnumerable<string> data)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                // The marker with index -1 and empty data is written before the elements. For the
                // list "Anna", "Maria" this writes -1 as "", then 0 as "Anna", then 1 as "Maria".
                WriteArrayindicator(preName, lastName, nameAttribute);

                var index = 0;
                foreach (var person in data)
                {
                    WritePersonAttribute(preName, lastName, nameAttribute, index, person);
                    index++;
                }
            }
        }

        /// <summary>
        /// Writes an indicator into the database that a person attribute will be a array
        /// plus creates the base relation for the person name entry
        /// </summary>
        /// <param name="preName">The pre name of the person</param>
        /// <param name="lastName">The last name of the person</param>
        /// <param name="nameAttribute">The name of the array, which will be written</param>
        private static void WriteArrayindicator(string preName, string lastName, string nameAttribute)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                // The data model requires the person base entry before an attribute can be written.
                if (VBinsertPerson(preName, lastName) != 0)
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(23677), preName, lastName);
                    return;
                }

                var personName = createPersonName(preName, lastName);
                // Index -1 with empty data is the array marker. Real elements start at index 0.
                if (VBinsertPersonAttribute(personName, nameAttribute, -1, "") != 0)
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(23060), personName, nameAttribute);
                    return;
                }
            }
        }

        /// <summary>
        /// Reads a person attribute from the database.
        /// </summary>
        /// <param name="preName">The pre name of the person</param>
        /// <param name="lastName">The last name of the person</param>
        /// <param name="nameAttribute">The name of the attribute in the database</param>
        /// <param name="intData">The output of the method, which number will be written inside</param>
        public static void GetPersonAttribute(string preName, string lastName, string nameAttribute, out int? intData)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                var stringData = "";
                // The output is null both when the read fails and when the text is not a valid
                // integer. Only a failed read is logged.
                intData = null;
                var personName = createPersonName(preName, lastName);
                if (VBgetPersonAttribut(personName, nameAttribute, ref stringData) == 0)
                {
                    int output;
                    if (Int32.TryParse(stringData, out output))
                        intData = output;
                }
                else
                    logger.ErrorFormat(ResourceStrings.Lookup(23523), personName, nameAttribute);
            }
        }

        /// <summary>
        /// Reads a person attribute from the database.
        /// </summary>
        /// <param name="preName">The pre name of the person</param>
        /// <param name="lastName">The last name of the person</param>
        /// <param name="nameAttribute">The name of the attribute in the database</param>
        /// <param name="doubleData">The output of the method, which number will be written inside</param>
        public static void GetPersonAttribute(string preName, string lastName, string nameAttribute, out double? doubleData)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                var stringData = "";
                doubleData = null;
                var personName = createPersonName(preName, lastName);
                if (VBgetPersonAttribut(personName, nameAttribute, ref stringData) == 0)
                {
                    double output;
                    // Double.TryParse without a culture uses the current culture, so the accepted
                    // decimal separator depends on the machine settings.
                    if (Double.TryParse(stringData, out output))
                        doubleData = output;
                }
                else
                    logger.ErrorFormat(ResourceStrings.Lookup(23523), personName, nameAttribute);
            }
        }

        /// <summary>
        /// Reads a person attribute from the database.
        /// </summary>
        /// <param name="preName">The pre name of the person</param>
        /// <param name="lastName">The last name of the person</param>
        /// <param name="nameAttribute">The name of the attribute in the database</param>
        /// <param name="longData">The output of the method, which number will be written inside</param>
        public static void GetPersonAttribute(string preName, string lastName, string nameAttribute, out long? longData)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                var stringData = "";
                longData = null;
                var personName = createPersonName(preName, lastName);
                if (VBgetPersonAttribut(personName, nameAttribute, ref stringData) == 0)
                {
                    long output;
                    if (Int64.TryParse(stringData, out output))
                        longData = output;
                }
                else
                    logger.ErrorFormat(ResourceStrings.Lookup(23523), personName, nameAttribute);
            }
        }

        /// <summary>
        /// Reads a person attribute from the database.
        /// </summary>
        /// <param name="preName">The pre name of the person</param>
        /// <param name="lastName">The last name of the person</param>
        /// <param name="nameAttribute">The name of the attribute in the database</param>
        /// <param name="strringData">The output of the method, which string will be written inside</param>
        public static void GetPersonAttribute(string preName, string lastName, string nameAttribute, out string strringData)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                var stringData = "";
                // The output is empty on failure and keeps the library text unchanged on success.
                strringData = String.Empty;

                var personName = createPersonName(preName, lastName);
                if (VBgetPersonAttribut(personName, nameAttribute, ref stringData) == 0)
                {
                    strringData = stringData;
                }
                else
                    logger.ErrorFormat(ResourceStrings.Lookup(23523), personName, nameAttribute);
            }
        }


        /// <summary>
        /// Exports entity model based location representation (a.k.a. 'Location') to the database.
        /// </summary>
        /// <param name="location">The location provided by the application</param>
        /// <param name="blacklist">Passed on when the parent locations are exported</param>
        /// <returns>true if successful</returns>
        public static bool ExportLocationToDatabase(Location location, List<Location> blacklist)
        {
            using (logging.LogManager.GetTracer(logger))
            {

                // The location entry is inserted before coordinates and attributes are written.
                if (VBinsertOrt(location.CustomName) != 0)
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(23463), location.CustomName);
                    return false;
                }

                // A precise coordinate takes precedence. The range is only used when no precise
                // coordinate exists.
                if (location.PreciseCoordinate != null)
                {
                    WriteLocationCoordinate(location.CustomName, location.PreciseCoordinate);
                }
                else if (location.Range != null)
                {
                    // The center of the range is used as the coordinate.
                    WriteLocationCoordinate(location.CustomName, location.Range.Center(), location.Range);
                }

                WriteLocationAttribute(location.CustomName, ResourceStrings.Lookup(23378), LocationHelper.Place(location));
                WriteLocationAttribute(location.CustomName, ResourceStrings.Lookup(23380), LocationHelper.PostalCode(location));
                WriteLocationAttribute(location.CustomName, ResourceStrings.Lookup(23395), LocationHelper.Locality(location));
                WriteLocationAttribute(location.CustomName, ResourceStrings.Lookup(23416), LocationHelper.AdminZone1(location));
                WriteLocationAttribute(location.CustomName, ResourceStrings.Lookup(23940), LocationHelper.Country(location));

                // Tree relations are only written for locations that were not imported from the
                // database.
                if (!location.WasImportedFromMivenia)
                {
                    if (location.ParentLocation != null)
                    {
                        // The parent is exported first, so that it exists before the tree relation
                        // to it is made. The recursion follows ParentLocation until a location
                        // without a parent is reached.
                        ExportLocationToDatabase(location.ParentLocation, blacklist);
                        InsertLocationIntoTree(location.CustomName, location.ParentLocation.CustomName);
                    }
                    else
                        InsertLocationIntoTree(location.CustomName, ResourceStrings.Lookup(23415));
                }

                return true;
            }
        }

        /// <summary>
        /// Writes the coordinates of a location into the database
        /// </summary>
        /// <param name="ort">The name of the location</param>
        /// <param name="center">The geocoordinates of the location</param>
        public static void WriteLocationCoordinate(string ort, GeoCoordinate center)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                if (VBinsertOrt(ort) != 0)
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(23463), ort);
                    return;
                }

                // A missing altitude is written as 0.0.
                var altitude = center.Altitude != null ? center.Altitude.Value : 0.0;
                // A precise coordinate is stored with all four corners of the box set to 0. A
                // missing altitude is stored as 0.0.
                if (VBaddOrtCoord(ort, center.Latitude, center.Longitude, altitude,
                    0, 0, 0, 0) != 0)
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(23297), ort, center.Latitude, center.Longitude);
                }
            }
        }

        /// <summary>
        /// Writes imprecise coordinates of a location into the database
        /// </summary>
        /// <param name="ort">The name of the location</param>
        /// <param name="center">The geocoordinates of the location's center</param>
        /// <param name="range">The imprecision amount</param>
        public static void WriteLocationCoordinate(string ort, GeoCoordinate center, GeoRange range)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                if (VBinsertOrt(ort) != 0)
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(23463), ort);
                    return;
                }

                var altitude = center.Altitude != null ? center.Altitude.Value : 0.0;
                // The range is stored as the center of the range plus its north-east and
                // south-west corners.
                if (VBaddOrtCoord(ort, center.Latitude, center.Longitude, altitude,
                    range.NorthEast.Latitude, range.NorthEast.Longitude,
                    range.SouthWest.Latitude, range.SouthWest.Longitude) != 0)
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(22743), ort, center.Latitude, center.Longitude,
                        range.NorthEast.Latitude, range.NorthEast.Longitude,
                        range.SouthWest.Latitude, range.SouthWest.Longitude);
                }
            }
        }

        /// <summary>
        /// Writes a Location Attribute into the database
        /// </summary>
        /// <param name="ort">The name of the location</param>
        /// <param name="nameAttribute">The name of the attribute which will be set</param>
        /// <param name="attribute">The value of the attribute</param>
        public static void WriteLocationAttribute(string ort, string nameAttribute, object attribute)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                // A null value is stored as an empty string, and the location entry is inserted
                // before the attribute.
                var strData = attribute == null ? "" : attribute.ToString();

                if (VBinsertOrt(ort) != 0)
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(23463), ort);
                    return;
                }

                // Failures are logged with the original value, not its text.
                if (VBinsertOrtAttribut(ort, nameAttribute, strData) != 0)
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(22554), ort, nameAttribute, attribute);
                }
            }
        }

        /// <summary>
        /// Writes a Location Attribute into the database
        /// </summary>
        /// <param name="ort">The name of the location</param>
        /// <param name="nameAttribute">The name of the attribute which will be set</param>
        /// <param name="index">The Index of the Attribute - use only when importing an Array</param>
        /// <param name="attribute">The value of the attribute</param>
        public static void WriteLocationAttribute(string ort, string nameAttribute, int index, object attribute)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                var strData = attribute == null ? "" : attribute.ToString();

                if (VBinsertOrt(ort) != 0)
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(23463), ort);
                    return;
                }

                if (VBinsertOrtAttribute(ort, nameAttribute, index, strData) != 0)
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(22996), ort, nameAttribute, index, attribute);
                }
            }
        }

        /// <summary>
        /// Adds a List as Word Attribute to a location
        /// </summary>
        /// <param name="ort">The location to attach the attribute to</param>
        /// <param name="nameAttribute">The name of the attribute</param>
        /// <param name="data">List containing values for the nameAttribute, indicies will get the List indexes</param>
        public static void WriteLocationAttributeArray(string ort, string nameAttribute, IEnumerable<string> data)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                // indicate that in the database this is an array
                writeLocationArray(ort, nameAttribute);

                var index = 0;
                foreach (var location in data)
                {
                    WriteLocationAttribute(ort, nameAttribute, index, location);
                    index++;
                }
            }
        }

        private static void writeLocationArray(string ort, string nameAttribute)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                if (VBinsertOrt(ort) != 0)
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(23463), ort);
                    return;
                }

                // Index -1 with empty data marks the attribute as an array. The elements written
                // afterwards start at index 0.
                if (VBinsertOrtAttribute(ort, nameAttribute, -1, "") != 0)
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(22972), ort, nameAttribute);
                }
            }
        }

        /// <summary>
        /// Reads a location Attribute as integer from the database
        /// </summary>
        /// <param name="ort">The name of the location</param>
        /// <param name="nameAttribute">The name of the attribute in the database</param>
        /// <param name="intData">The output of the attribute, which will be a integer value, or null otherwise</param>
        public static void GetLocationAttribute(string ort, string nameAttribute, out int? intData)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                var stringData = "";
                intData = null;
                if (VBgetOrtAttribut(ort, nameAttribute, ref stringData) == 0)
                {
                    int output;
                    if (Int32.TryParse(stringData, out output))
                        intData = output;
                }
                else
                    logger.ErrorFormat(ResourceStrings.Lookup(22900), ort, nameAttribute);
            }
        }

        /// <summary>
        /// Reads a location Attribute as double from the database
        /// </summary>
        /// <param name="ort">The name of the location</param>
        /// <param name="nameAttribute">The name of the attribute in the database</param>
        /// <param name="doubleData">The output of the attribute, which will be a double value, or null otherwise</param>
        public static void GetLocationAttribute(string ort, string nameAttribute, out double? doubleData)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                var stringData = "";
                doubleData = null;
                if (VBgetOrtAttribut(ort, nameAttribute, ref stringData) == 0)
                {
                    double output;
                    // Double.TryParse without a culture uses the current culture. A value stored
                    // with another decimal separator gives null or a different number.
                    if (Double.TryParse(stringData, out output))
                        doubleData = output;
                }
                else
                    logger.ErrorFormat(ResourceStrings.Lookup(22900), ort, nameAttribute);
            }
        }

        /// <summary>
        /// Reads a location Attribute as long from the database
        /// </summary>
        /// <param name="ort">The name of the location</param>
        /// <param name="nameAttribute">The name of the attribute in the database</param>
        /// <param name="longData">The output of the attribute, which will be a long value, or null otherwise</param>
        public static void GetLocationAttribute(string ort, string nameAttribute, out long? longData)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                var stringData = "";
                longData = null;
                if (VBgetOrtAttribut(ort, nameAttribute, ref stringData) == 0)
                {
                    long output;
                    if (Int64.TryParse(stringData, out output))
                        longData = output;
                }
                else
                    logger.ErrorFormat(ResourceStrings.Lookup(22900), ort, nameAttribute);
            }
        }

        /// <summary>
        /// Reads a location Attribute as string from the database
        /// </summary>
        /// <param name="ort">The name of the location</param>
        /// <param name="nameAttribute">The name of the attribute in the database</param>
        /// <param name="strringData">The output of the attribute, which will be a string value, or empty otherwise</param>
        public static void GetLocationAttribute(string ort, string nameAttribute, out string strringData)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                var stringData = "";
                strringData = String.Empty;

                if (VBgetOrtAttribut(ort, nameAttribute, ref stringData) == 0)
                {
                    strringData = stringData;
                }
                else
                    logger.ErrorFormat(ResourceStrings.Lookup(22900), ort, nameAttribute);
            }
        }

        #endregion

        /// <summary>
        /// Reads the Treeview of the Keywords into a TreeView
        /// </summary>
        /// <param name="treeView">The TreeView, which will be filled with the Keywords</param>
        public static void ReadKeywordTree(ref TreeView treeView)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                readDescriptionEntityTreeInNode(ref treeView, DescriptionEntity.Keywords);
            }
        }

        /// <summary>
        /// Reads the Treeview of the Categories into a TreeView
        /// </summary>
        /// <param name="treeView">The TreeView, which will be filled with the Categories</param>
        public static void ReadCategoryTree(ref TreeView treeView)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                readDescriptionEntityTreeInNode(ref treeView, DescriptionEntity.Categories);
            }
        }

        /// <summary>
        /// Reads the Treeview of the Locations into a TreeView
        /// </summary>
        /// <param name="treeView">The TreeView, which will be filled with the Locations</param>
        public static void ReadLocationTree(ref TreeView treeView)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                readDescriptionEntityTreeInNode(ref treeView, DescriptionEntity.LocationNames);
            }
        }

        /// <summary>
        /// Holds the path of the database library. It is searched in the configured directory,
        /// beside the installed application, in the application settings and in the registry.
        /// </summary>
        private static string MiveniaCorePath
        {
            get
            {
                using (logging.LogManager.GetTracer(logger))
                {
                    string filepath;
                    // Search order: the configured directory, then the assembly folder or its
                    // parent, then the app setting directory or its parent, then the install
                    // directory from the local machine hive. The first file that exists wins.
                    if (!getMiveniaBlueDLLPathFromAppConfigManager(out filepath) &&
                        !getMiveniaBlueDLLPathFromInstalledFamilyApp(out filepath) &&
                        !getMiveniaBlueDLLPathFromAppConfXML(out filepath) &&
                        !getMiveniaBlueDLLPathFromHKLM(out filepath))
                    {
                        // The static constructor catches this exception. The MiveniaDLLPath setter
                        // does not.
                        throw new Exception(ResourceStrings.Lookup(22838));
                    }
                    return filepath;
                }
            }
        }

        /// <summary>
        /// Holds the cache directory of the database as read from the registry of the current user.
        /// It is empty if the directory does not exist.
        /// </summary>
        private static string MiveniaCacheDirectory
        {
            get
            {
                // An empty value is treated as not yet read. A directory that is missing is
                // therefore looked up again in the registry on every access.
                if (string.IsNullOrEmpty(miveniaCacheBaseDir))
                {
                    miveniaCacheBaseDir = RegistryAccessor.HKCUReadString(ResourceStrings.Lookup(22404), ResourceStrings.Lookup(22345));
                    // A value that is not an existing directory is stored as empty.
                    if (String.IsNullOrEmpty(miveniaCacheBaseDir) || !Directory.Exists(miveniaCacheBaseDir))
                    {
                        miveniaCacheBaseDir = "";

                        logger.Info(ResourceStrings.Lookup(22337) + miveniaCacheBaseDir);
                    }
                }
                return miveniaCacheBaseDir;
            }
        }

        /// <summary>
        /// Holds the location (file path) of the query program. The installation
        /// directory is read from the registry of the local machine.
        /// </summary>
        private static string MiveniaQueryPath
        {
            get
            {
                if (string.IsNullOrEmpty(miveniaEntryPath))
                {
                    var filePath = RegistryAccessor.HKLMReadString(ResourceStrings.Lookup(24276), ResourceStrings.Lookup(24292));

                    // The loop runs at most once and acts as an if with an early exit. A missing
                    // program resets the path to empty, so the next access reads the registry
                    // again.
                    while (!string.IsNullOrEmpty(filePath))
                    {
                        miveniaEntryPath = Path.Combine(filePath, ResourceStrings.Lookup(22372));
                        miveniaEntryPath = Path.Combine(miveniaEntryPath, ResourceStrings.Lookup(22398));

                        if (File.Exists(miveniaEntryPath)) break;

                        logger.Info(ResourceStrings.Lookup(22286) + miveniaEntryPath);
                        miveniaEntryPath = "";
                        break;

                    }

                    // An empty path after the lookup is logged as a warning on every access.
                    if (!string.IsNullOrEmpty(miveniaEntryPath))
                    {
                        return miveniaEntryPath;
                    }
                    else
                    {
                        logger.Warn(ResourceStrings.Lookup(22292));
                    }
                }

                return miveniaEntryPath;
            }
        }

        /// <summary>
        /// Holds the exchange folder below the documents folder of the user. It is created
        /// if it does not exist.
        /// </summary>
        private static string QueryDocuments
        {
            get
            {
                using (logging.LogManager.GetTracer(logger))
                {
                    // get user directory my documents
                    string mydocpath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                    // create the exchange folder in my docs if not exists
                    string exchangeFilesLocation = Path.Combine(mydocpath, ResourceStrings.Lookup(22326));
                    // The exchange folder is created on every access where it is missing.
                    if (!Directory.Exists(exchangeFilesLocation))
                    {
                        Directory.CreateDirectory(exchangeFilesLocation);
                    }

                    return exchangeFilesLocation;
                }
            }
        }

        /// <summary>
        /// Holds path of the filename of the file to be used to transfer query results between the
        /// query program and this application.
        /// </summary>
        private static string MiveniaQueryResultsfilename
        {
            get
            {

                // The loop body runs at most once and only fills the cached file name the first
                // time.
                while (string.IsNullOrEmpty(miveniaQueryResultFilename))
                {
                    miveniaQueryResultFilename = Path.Combine(QueryDocuments, ResourceStrings.Lookup(21701));

                    break;
                }

                return miveniaQueryResultFilename;
            }
        }

        /// <summary>
        /// This method reads the registry of the current machine to get the location of
        /// the database library.
        /// </summary>
        /// <param name="filepath">the output file path</param>
        /// <returns>true if successful, false else wise</returns>
        private static bool getMiveniaBlueDLLPathFromHKLM(out string filepath)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                filepath = "";
                // The registry key is opened read-only and closed by the using block.
                using (var pRegKey = Registry.LocalMachine.OpenSubKey(ResourceStrings.Lookup(24276), false))
                {
                    if (pRegKey != null)
                    {
                        string pDir = pRegKey.GetValue(ResourceStrings.Lookup(24292)) as string;
                        if (String.IsNullOrEmpty(pDir))
                        {
                            logger.Info(ResourceStrings.Lookup(21717));
                        }
                        else
                        {
                            // The library file name is added to the install directory.
                            string pFilePath = Path.Combine(pDir, ResourceStrings.Lookup(21650));
                            if (File.Exists(pFilePath))
                            {
                                logger.Info(ResourceStrings.Lookup(21672) +
                                            pFilePath);
                                filepath = pFilePath;
                                return true; // Success
                            }

                            logger.Info(ResourceStrings.Lookup(21569) + pFilePath);
                        }
                    }
                    else
                    {
                        logger.Info(ResourceStrings.Lookup(21512));
                    }
                }

                return false;
            }
        }

        private static bool getMiveniaBlueDLLPathFromAppConfXML(out string filepath)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                filepath = "";

                // The app setting gives a directory and not a file; the library file name is added
                // to it.
                var pDir = ConfigurationManager.AppSettings[ResourceStrings.Lookup(21565)];
                if (String.IsNullOrEmpty(pDir))
                {
                    logger.Info(ResourceStrings.Lookup(21960));
                    return false; // no folder configured
                }

                // The configured directory is checked first, then its parent directory.
                if (Directory.Exists(pDir))
                {
                    string pFilePath = Path.Combine(pDir, ResourceStrings.Lookup(21650));
                    if (File.Exists(pFilePath))
                    {
                        logger.Info(ResourceStrings.Lookup(21990) + pFilePath);
                        filepath = pFilePath;
                        return true; // successful
                    }

                    logger.Info(ResourceStrings.Lookup(21904) + pDir);

                    // else:
                    string pParentDir = Directory.GetParent(pDir).ToString();
                    // The parent directory is the second place tried for the configured directory.
                    if (Directory.Exists(pParentDir))
                    {
                        pFilePath = Path.Combine(pParentDir, ResourceStrings.Lookup(21650));

                        if (File.Exists(pFilePath))
                        {
                            logger.Info(ResourceStrings.Lookup(21854) + pFilePath);
                            filepath = pFilePath;
                            return true; // successful
                        }
                        // else
                        logger.Info(ResourceStrings.Lookup(21904) + pParentDir);

                        return false; // again no chance, since both failed.
                    }
                    
                    logger.Info(ResourceStrings.Lookup(21763) + pParentDir);

                    return false;
                }
                
                logger.Info(ResourceStrings.Lookup(21192) + pDir);
                return false; // no way at all.
            }
        }

        private static bool getMiveniaBlueDLLPathFromInstalledFamilyApp(out string filepath)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                filepath = "";

                // The library is looked for beside the executing assembly, then one directory
                // above.
                string pPath = System.Reflection.Assembly.GetExecutingAssembly().Location;

                // The assembly folder must exist; otherwise an error is logged and false is
                // returned.
                string pParentPath = Directory.GetParent(pPath).ToString();
                if (Directory.Exists(pParentPath))
                {
                    string pFilePath = Path.Combine(pParentPath, ResourceStrings.Lookup(21650));
                    if (File.Exists(pFilePath))
                    {
                        logger.Info(ResourceStrings.Lookup(21246) + pFilePath);
                        filepath = pFilePath;
                        return true; // Success!
                    }

                    // else:
                    string pSecondParent = Directory.GetParent(pParentPath).ToString();
                    // The parent of the assembly folder is the second place tried.
                    if (Directory.Exists(pSecondParent))
                    {
                        pFilePath = Path.Combine(pSecondParent, ResourceStrings.Lookup(21650));
                        if (File.Exists(pFilePath))
                        {
                            logger.Info(ResourceStrings.Lookup(21163) + pFilePath);
                            filepath = pFilePath;
                            return true; // Success!
                        }
                    }

                    logger.Info(ResourceStrings.Lookup(21087) + pParentPath);
                    return false; // Error
                }

                logger.Error(ResourceStrings.Lookup(21023) + pParentPath);
                return false; // stop, must exist
            }
        }

        /// <summary>
        /// This method uses the configured library directory to get the path
        /// of the database library.
        /// </summary>
        /// <param name="filepath">the returned path of the library file</param>
        /// <returns>possible errors are logged. Returns true if successful, false else wise</returns>
        private static bool getMiveniaBlueDLLPathFromAppConfigManager(out string filepath)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                filepath = "";

                // An empty path means no directory has been set through MiveniaDLLPath. The next
                // source is then tried.
                if (String.IsNullOrEmpty(miveniaDLLPath))
                {
                    logger.Info(ResourceStrings.Lookup(21442));
                    return false; // Path not yet known
                }

                // A directory that does not exist is logged as a warning and the next source is
                // tried.
                if (Directory.Exists(miveniaDLLPath))
                {
                    string pFilePath = Path.Combine(miveniaDLLPath, ResourceStrings.Lookup(21650));
                    if (File.Exists(pFilePath))
                    {
                        logger.Info(ResourceStrings.Lookup(21499) +
                                               pFilePath);
                        filepath = pFilePath;
                        return true; // Success
                    }

                    logger.Warn(ResourceStrings.Lookup(21394) + pFilePath);
                }
                else
                {
                    logger.Warn(ResourceStrings.Lookup(21342) + miveniaDLLPath);
                }

                return false; // try again with another path then
            }
        }

        /// <summary>
        /// Tells whether the database sorts person names by last name.
        /// </summary>
        public static bool SortNamesByLastName
        {
            get
            {
                bool sorted = false;
                try
                {
                    // Any non-zero reply counts as sorted by last name. A failing call, for
                    // example when the library is not loaded, gives false.
                    sorted = (VBNachNachnamenSortieren() != 0);
                }
                catch (Exception ex)
                {
                    logger.Error(ResourceStrings.Lookup(21248) + ex.Message);
                }
                return sorted;
            }
        }

        /// <summary>
        /// Reads the internal flag if the database library is integrated or not.
        /// If True, then the dll was loaded successfully.
        /// </summary>
        public static bool IsMiveniaIntegrated
        {
            get
            {
                return _isMiveniaIntegrated;
            }
            // The flag is only set by the static constructor and by the MiveniaDLLPath setter.
            private set
            {
                _isMiveniaIntegrated = value;
            }
        }

        /// <summary>
        /// Pairs the two ignoreMaxListLen calls. The constructor passes 1 and Dispose passes 0, so
        /// it must always be used in a using block. Nested use would switch the limit back on when
        /// the inner block ends.
        /// </summary>
        private class MaxListCountIgnorer : IDisposable
        {
            public MaxListCountIgnorer()
            {
                // Switches the list length limit off for the lifetime of the object.
                VBignoreMaxListLen(1);
            }

            public void Dispose()
            {
                // Switches the list length limit back on.
                VBignoreMaxListLen(0);
            }
        }

        /// <summary>
        /// The method will check for the right DLL Access Method, depending on the passed Enity.
        /// </summary>
        /// <param name="entity">The entity which is required</param>
        /// <param name="flat">defines whether only the top level entries are requested</param>
        /// <returns>The correct
        /// <see cref="ListfunktionsDelegate"/>
        /// function to call</returns>
        private static ListfunktionsDelegate getVBget(DescriptionEntity entity, bool flat)
        {
            // An unknown entity is logged and null is returned; the callers check for null.
            ListfunktionsDelegate decl = null;
            switch (entity)
            {
                case DescriptionEntity.Keywords:
                    decl = flat ? new ListfunktionsDelegate(VBgetTopWortList) : new ListfunktionsDelegate(VBgetWortList);
                    break;
                case DescriptionEntity.LocationNames:
                    decl = flat ? new ListfunktionsDelegate(VBgetTopOrtList) : new ListfunktionsDelegate(VBgetOrtList);
                    break;
                case DescriptionEntity.Categories:
                    decl = flat ? new ListfunktionsDelegate(VBgetKategorienList) : new ListfunktionsDelegate(VBgetKategorienListFlat);
                    break;
                // Persons always use the full person list, whatever the flat argument is.
                case DescriptionEntity.Persons:
                    // The person list has no flat variant.
                    decl = VBgetPersonList;
                    break;
                default:
                    logger.Error(ResourceStrings.Lookup(21290) + entity);
                    break;

            }
            return decl;
        }

        /// <summary>
        /// The method will check for the right DLL Access Method, depending on the passed Enity.
        /// </summary>
        /// <param name="entity">The entity which is required</param>
        /// <returns>The correct
        /// <see cref="RenamefunktionsDelegate"/>
        /// function to call</returns>
        private static RenamefunktionsDelegate getVBrename(DescriptionEntity entity)
        {
            RenamefunktionsDelegate decl = null;
            switch (entity)
            {
                case DescriptionEntity.Keywords:
                    decl = VBRenameKeyword;
                    break;
                case DescriptionEntity.LocationNames:
                    decl = VBRenameOrt;
                    break;
                case DescriptionEntity.Categories:
                    decl = VBRenameKategorie;
                    break;
                case DescriptionEntity.Persons:
                    decl = VBRenamePerson;
                    break;
                default:
                    logger.Error(ResourceStrings.Lookup(21290) + entity);
                    break;
            }
            return decl;
        }

        /// <summary>
        /// Calls the rename function to rename a specific entity
        /// </summary>
        /// <param name="entity">Entity type of the old name</param>
        /// <param name="oldName">The old name</param>
        /// <param name="newName">The new name</param>
        /// <returns>true if successfull, false otherwise</returns>
        private static bool CallRenameFunction(DescriptionEntity entity, string oldName, string newName)
        {
            var vbFunc = getVBrename(entity);
            // vbFunc is null only for an entity that getVBrename does not map. All four
            // DescriptionEntity values are mapped.
            return vbFunc(oldName, newName) == 0;
        }

        /// <summary>
        /// reads the description entity - i.e. the database node with the given
        /// moniker in the argument. It is understood as db node of a tree.
        /// </summary>
        /// <param name="entity">The description entity to read</param>
        /// <param name="returnTopLevelOnly">the function returns all entitytrees node names
        /// or returns the names of the top level entries only</param>
        /// <returns></returns>
        private static IEnumerable<string> readDescriptionEntityPane(DescriptionEntity entity,
            bool returnTopLevelOnly)
        {
            // An unknown entity gives an empty list rather than null.
            var list = new List<string>();

            var vbFunc = getVBget(entity, returnTopLevelOnly);
            // An entity without a list function returns the empty list right away.
            if (vbFunc == null)
                return list;

            // calls to the database 
            var result = "";

            // The list length limit of the library is switched off only for the duration of this
            // call. The using block switches it back on even if the call throws.
            using (new MaxListCountIgnorer())
            {
                vbFunc(ref result, "");
            }

            // result entities are separated by ~
            foreach (var x in result.Split('~'))
            {
                // Empty parts are dropped. A leading, trailing or doubled ~ therefore adds no
                // entries.
                if (!String.IsNullOrEmpty(x))
                    list.Add(entity == DescriptionEntity.Persons ? readPersonInReverse(x) : x);
            }

            return list;
        }

        /// <summary>
        /// Reads a person string given by the database in the format
        /// (pre)Lastname and return a string of format
        /// Pre lastname
        /// </summary>
        /// <param name="person">The raw string as the database provides it</param>
        /// <returns>The person name displayed is returned</returns>
        private static string readPersonInReverse(string person)
        {
            // Without the sort setting or the separator, the raw entry is returned unchanged.
            var formated = person;

            // SortNamesByLastName is a library call. It runs once for every person in the list.
            if (SortNamesByLastName && person.Contains(ResourceStrings.Lookup(23713)))
            {
                // The raw entry is split on ',', and the first two parts are swapped around the
                // name separator. For example "Muster,Erika" becomes "Erika", then the separator,
                // then "Muster".
                var list = person.Split(',');
                formated = list[1] + ResourceStrings.Lookup(23713) + list[0];
            }


            return formated;
        }

        /// <summary>
        /// reads tree structure contained in a db node given by the object moniker in the
        /// argument
        /// </summary>
        /// <param name="treeView">Tree view object of the main application into which the function will place all entities retrieved for a db node</param>
        /// <param name="entity">Treenode moniker as enum value</param>
        private static void readDescriptionEntityTreeInNode(ref TreeView treeView, DescriptionEntity entity)
        {
            // The view is cleared first. For Persons it stays empty, because the switch returns
            // before any root node is added.
            TreeNodeCollection trees = treeView.Nodes;
            trees.Clear();

            TreeNode tn2;
            switch (entity)
            {
                case DescriptionEntity.LocationNames:
                    tn2 = new TreeNode(ResourceStrings.Lookup(24384));
                    break;
                case DescriptionEntity.Categories:
                    tn2 = new TreeNode(ResourceStrings.Lookup(24501));
                    break;
                case DescriptionEntity.Keywords:
                    tn2 = new TreeNode(ResourceStrings.Lookup(24480));
                    break;
                default:
                    logger.Error(ResourceStrings.Lookup(21303) + entity);
                    return;
            }

            // Each tree gets a single root node named after the tree. All top-level entries go
            // below it.
            treeView.Nodes.Add(tn2);

            // 1. try to get list representation of the entity from db 
            var vbfunc = getVBget(entity, true);
            // No further reading happens without a list function; the root node stays empty.
            if (vbfunc == null) return;

            var result = "";

            // The limit is restored before the nodes are built.
            using (new MaxListCountIgnorer())
            {
                vbfunc(ref result, "");
            }

            // Top-level entries are separated by ~.
            foreach (var x in result.Split('~'))
            {
                // Empty list parts produce no nodes.
                if (x.Length <= 0) continue;

                var tn = new TreeNode(x);
                tn2.Nodes.Add(tn);
            }

            // 2. go through the top level nodes and build up the tree structure
            foreach (TreeNode tmptn in tn2.Nodes)
            {
                // Only children of the top-level nodes are added here, not tn2.Nodes itself, so
                // the collection being enumerated does not change.
                switch (entity)
                {
                    case DescriptionEntity.Categories:
                        insertSubCategoriesInNode(tmptn);
                        break;
                    case DescriptionEntity.LocationNames:
                        insertSubLocationsInNode(tmptn);
                        break;
                    case DescriptionEntity.Keywords:
                        insertSubKeywordsInNode(tmptn);
                        break;
                }
            }
        }

        private static void insertSubCategoriesInNode(TreeNode parent)
        {
            string vbresult = "";
            // Each node costs one library call, and children are added depth first. The recursion
            // goes as deep as the tree.
            VBgetKategoriebaum(ref vbresult, parent.Text);

            // An empty reply means the node has no children, and the recursion ends.
            if (vbresult.Length <= 0)
                return;

            var list = vbresult.Split('~');

            foreach (var tmpstring in list)
            {
                // Entries are trimmed both for the empty check and for the node text.
                if (tmpstring.Trim().Length > 0)
                {
                    var sn = new TreeNode(tmpstring.Trim());
                    parent.Nodes.Add(sn);

                    // Each child node is filled before the next sibling is read.
                    insertSubCategoriesInNode(sn);
                }
            }
        }

        private static void insertSubLocationsInNode(TreeNode parent)
        {
            string vbresult = "";
            VBgetOrtbaum(ref vbresult, parent.Text);

            if (vbresult.Length <= 0)
                return;

            var list = vbresult.Split('~');

            foreach (var tmpstring in list)
            {
                if (tmpstring.Trim().Length > 0)
                {
                    var sn = new TreeNode(tmpstring.Trim());
                    parent.Nodes.Add(sn);

                    insertSubLocationsInNode(sn);
                }
            }
        }

        private static void insertSubKeywordsInNode(TreeNode parent)
        {
            string vbresult = "";
            VBgetWortbaum(ref vbresult, parent.Text);

            if (vbresult.Length <= 0) return;

            var list = vbresult.Split('~');

            foreach (var tmpstring in list)
            {
                if (tmpstring.Trim().Length > 0)
                {
                    var sn = new TreeNode(tmpstring.Trim());
                    parent.Nodes.Add(sn);

                    insertSubKeywordsInNode(sn);
                }
            }
        }

        /// <summary>
        /// Defines file name and location of file being used to get the classc exchange data from the picdb.dll
        /// </summary>
        private static string ClassicExchangeFilePath
        {
            get
            {
                // The exchange file lives in the application directory, and its path is computed
                // once.
                if (String.IsNullOrEmpty(classicExchangeFilePath))
                {
                    classicExchangeFilePath = Path.Combine(Io.ApplicationPath, ResourceStrings.Lookup(20702));
                }
                return classicExchangeFilePath;
            }
        }

        /// <summary>
        /// Method that passes the last query string over to pixquery to show the same query in the classic user interface
        /// </summary>
        /// <returns>true if the file with the last query was written successfully, false else wise</returns>
        public static bool ShowQueryInClassic()
        {
            using (logging.LogManager.GetTracer(logger))
            {
                // Nothing is written unless the library is loaded, a query exists and no exchange
                // file is pending.
                if (CanShowDBQueryResultsInClassic)
                {
                    try
                    {
                        // The query text already has its placeholders filled in by ExecuteQuery.
                        File.WriteAllText(ClassicExchangeFilePath, ResourceStrings.Lookup(20713) + LatestQuery);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        logger.Warn(ResourceStrings.Lookup(20706) + ex.Message);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Method that passes the ID of an image over to pixquery to show the image in the classic user interface
        /// </summary>
        /// <param name="id">The picdb internal ID value for an image</param>
        /// <returns>true if the file with the id was written successfully, false else wise</returns>
        public static bool ShowImageInClassic(uint id)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                // The id is written with the invariant culture, so no digit grouping appears.
                if (CanShowDBImageInClassic)
                {
                    try
                    {
                        File.WriteAllText(ClassicExchangeFilePath, ResourceStrings.Lookup(20626) + id.ToString(CultureInfo.InvariantCulture));
                        return true;
                    }
                    catch (Exception ex)
                    {
                        logger.Warn(ResourceStrings.Lookup(20706) + ex.Message);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Checks whether the classis app can show the current query. It can if it's dll is loaded, there is
        /// a current query available and and the classic exchange file does not exists.
        /// </summary>
        public static bool CanShowDBQueryResultsInClassic
        {
            get
            {
                // A request is only written while no exchange file exists, so a pending request is
                // never overwritten.
                return IsMiveniaIntegrated && !string.IsNullOrEmpty(LatestQuery) && !File.Exists(ClassicExchangeFilePath);
            }
        }

        /// <summary>
        /// Checks whether the classis app can show the latest picdb image. It can if it's dll is loaded and 
        /// and the classic exchange file does not exists.
        /// </summary>
        public static bool CanShowDBImageInClassic
        {
            get
            {
                // False whenever the library is not loaded, without checking the file.
                return IsMiveniaIntegrated ? !File.Exists(ClassicExchangeFilePath) : false;
            }
        }

        /// <summary>
        /// This method executes a query and tells how many hits for this query are found. Use
        /// <see cref="RetrieveQueryResult"/> method one at a time to retrieve the files
        /// </summary>
        /// <param name="countResults">The number of hits</param>
        /// <param name="queryString">A string containing the query in the pixquery grammar</param>
        /// <param name="parameters">Optional parameters to fill the holds within the query text</param>
        /// <returns>true if successful, else wise</returns>
        public static bool ExecuteQuery(out uint countResults, string queryString, params object[] parameters)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                // countResults is 0 on every failing return.
                countResults = 0;

                // Queries need a prior successful ConnectToDatabase call with an accepted library
                // version.
                if (!_isConnected)
                {
                    logger.Error(ResourceStrings.Lookup(20631));
                    return false;
                }

                // Temporary marks from an earlier run are cleared before the query program runs.
                // The count read after the query comes from the marks, so this step has to come
                // first.
                if (!checkMiveniaTempDir())
                {
                    logger.Error(ResourceStrings.Lookup(20490));
                    return false;
                }

                // With at most nine parameters each placeholder number is a single digit.
                // Replacing placeholder 1 therefore can never also match the start of a
                // placeholder 10.
                if (parameters.Length > 9)
                {
                    logger.Error(ResourceStrings.Lookup(20974) + parameters.Length);
                    return false;
                }
                // The query program path is read from the registry on each call until it is found.
                if (!File.Exists(MiveniaQueryPath))
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(20817), MiveniaQueryPath);
                    return false;
                }

                // LatestQuery is set before the placeholders are filled in and cleared again on
                // timeout or when the count cannot be read. Only queries that produced a count
                // remain available to ShowQueryInClassic.
                LatestQuery = queryString;
                var arguments = ResourceStrings.Lookup(20795) + currentUser + ResourceStrings.Lookup(20799) + currentPassword + ResourceStrings.Lookup(20784) + queryString + ResourceStrings.Lookup(20163);

                string arguments2 = ResourceStrings.Lookup(20161);
                if (parameters.Length > 0)
                {
                    var i = 1;
                    // The foreach casts each element of the object array to string. Any element
                    // that is not a string throws InvalidCastException here, after the temporary
                    // marks have already been cleared.
                    foreach (string param in parameters)
                    {
                        // Placeholder numbers are written with the invariant culture, for example
                        // 1 becomes "1".
                        var tmp = i.ToString(CultureInfo.InvariantCulture).Trim();

                        // Each placeholder in LatestQuery is replaced by its parameter text. The
                        // stored query is then a complete query without parameters.
                        LatestQuery = LatestQuery.Replace(ResourceStrings.Lookup(20167) + tmp, param);

                        arguments2 += ResourceStrings.Lookup(20165) + tmp + ResourceStrings.Lookup(20184) + param + ResourceStrings.Lookup(20163);
                        arguments2 = arguments2.Trim();
                        i++;
                    }

                    // The parameter block follows the query text in the argument string.
                    arguments += ResourceStrings.Lookup(20161) + arguments2;
                }

                // The password is written to the log as *** and never as its value.
                logger.InfoFormat(ResourceStrings.Lookup(20191), currentUser, "***", queryString, arguments2);

                var processStartInfo = new ProcessStartInfo(MiveniaQueryPath);
                processStartInfo.Arguments = arguments;
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                // Only one query process is kept at a time. The previous Process object is
                // disposed before a new one is started.
                if (_miveniaQueryProcess != null) _miveniaQueryProcess.Dispose();
                _miveniaQueryProcess = Process.Start(processStartInfo);

                // The query program gets 10 seconds, given as 10000 ms. After that it is killed
                // and the query is treated as failed.
                if (!_miveniaQueryProcess.WaitForExit(10000))
                {
                    logger.WarnFormat(ResourceStrings.Lookup(20032));
                    // The process is killed, so no further marks are set after the timeout.
                    _miveniaQueryProcess.Kill();
                    // Clearing the query keeps ShowQueryInClassic from offering a query that did
                    // not finish.
                    LatestQuery = string.Empty;
                    return false;
                }
                // The hit count is read through the library only after the query program has
                // exited. The program does the marking, and the count reflects it.
                if (VBgetCountTMarked(ref countResults) == 0)
                {
                    logger.InfoFormat(ResourceStrings.Lookup(19977), countResults);
                    return true;
                }
                // A query whose hit count cannot be read is not kept.
                LatestQuery = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// This method executes a query and collects the reported values from the result file
        /// of the query program. On errors the output of this method is null.
        /// </summary>
        /// <param name="parameters">Optional parameters that are used to fill the query holes in the query grammar.</param>
        /// <param name="queryString">A string containing the query in the picdb grammar</param>
        /// <param name="countColumns">The number of columns of the report</param>
        /// <returns>A list of lists of strings</returns>
        public static List<List<string>> ExecuteQueryReport(int countColumns, string queryString, params object[] parameters)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                if (!_isConnected)
                {
                    logger.Error(ResourceStrings.Lookup(20009));
                    return null;
                }

                if (!checkMiveniaTempDir())
                {
                    logger.Error(ResourceStrings.Lookup(20352));
                    return null;
                }

                if (parameters.Length > 9)
                {
                    logger.Error(ResourceStrings.Lookup(20349) + parameters.Length);
                    return null;
                }
                // At least one column is required, because the table is built with one list per
                // column.
                if (countColumns < 1)
                {
                    logger.Error(ResourceStrings.Lookup(19709) + countColumns.ToString(CultureInfo.InvariantCulture));
                    return null;
                }

                if (!File.Exists(MiveniaQueryPath))
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(19580), MiveniaQueryPath);
                    return null;
                }

                // A result file from an earlier run is deleted first. If the query program writes
                // no new file, no stale data is read below and an empty table is returned.
                if (File.Exists(MiveniaQueryResultsfilename))
                    File.Delete(MiveniaQueryResultsfilename);

                var arguments = ResourceStrings.Lookup(20795) + currentUser + ResourceStrings.Lookup(20799) + currentPassword + ResourceStrings.Lookup(20784) + queryString + ResourceStrings.Lookup(20163);

                string arguments2 = ResourceStrings.Lookup(20161);
                if (parameters.Length > 0)
                {
                    var i = 1;
                    foreach (string param in parameters)
                    {
                        arguments2 += ResourceStrings.Lookup(20165) + i.ToString(CultureInfo.InvariantCulture).Trim() + ResourceStrings.Lookup(20184) + param + ResourceStrings.Lookup(20163);
                        arguments2 = arguments2.Trim();
                        // Placeholder numbers count from 1.
                        i++;
                    }

                    // The parameter block follows the query text.
                    arguments += ResourceStrings.Lookup(20161) + arguments2;
                }

                logger.InfoFormat(ResourceStrings.Lookup(19935), currentUser, "***", queryString, arguments2);

                var processStartInfo = new ProcessStartInfo(MiveniaQueryPath);
                processStartInfo.Arguments = arguments;
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                if (_miveniaQueryProcess != null) _miveniaQueryProcess.Dispose();
                _miveniaQueryProcess = Process.Start(processStartInfo);

                // The query program gets 10000 ms before it is killed.
                if (!_miveniaQueryProcess.WaitForExit(10000))
                {
                    logger.WarnFormat(ResourceStrings.Lookup(19896));
                    _miveniaQueryProcess.Kill();
                    return null;
                }

                // The table is column-major, so resultTable[column][row]. For example, with
                // countColumns 3 the data line "a | b | c" adds "a" to column 0, "b" to column 1
                // and "c" to column 2.
                var resultTable = new List<List<string>>();

                // When the file is missing, the table stays empty with no column lists.
                if (File.Exists(MiveniaQueryResultsfilename))
                {
                    // Init the Result Table with one list per column
                    for (var j = 0; j < countColumns; j++)
                    {
                        resultTable.Add(new List<string>());
                    }

                    // Read the results
                    var line = 0;
                    // Encoding.Default is the system ANSI code page under the .NET Framework. The
                    // file is read with that encoding.
                    using (TextReader reader = new StreamReader(MiveniaQueryResultsfilename, Encoding.Default))
                    {
                        while (true)
                        {
                            var text = reader.ReadLine();
                            if (text == null)
                                break;

                            // the first line is skipped, the data follows from the second line on
                            line++;
                            // Data starts on the second line of the file.
                            if (line >= 2)
                            {
                                text = text.Trim();
                                text = Regex.Replace(text, ResourceStrings.Lookup(19808), ResourceStrings.Lookup(19834));

                                // The first line that is empty after trimming and replacing ends
                                // the reading. Any lines after it are ignored.
                                if (String.IsNullOrEmpty(text))
                                    break;

                                // Fields are separated by '|' and trimmed one by one.
                                var tmpList = text.Split('|');
                                // A line whose number of '|' fields differs from countColumns is
                                // skipped as a whole. All columns therefore always keep the same
                                // length.
                                if (tmpList.Length == countColumns)
                                {
                                    for (var i = 0; i < countColumns; i++)
                                    {
                                        resultTable[i].Add(tmpList[i].Trim());
                                    }
                                }
                            }
                        }
                    }
                }

                // Errors before the run return null. A run that writes no result file returns an
                // empty list, not null.
                return resultTable;
            }
        }

        /// <summary>
        /// Fires the progress event. It is observed by a potential listener.
        /// </summary>
        /// <param name="calling">calling number</param>
        /// <param name="query">pixquery string</param>
        /// <param name="cancel">true if the operation should be cancelled.</param>
        private static void doProgress(int calling, string query, out bool cancel)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                // With several handlers, only the return value of the last handler decides.
                // Without a handler, the operation never cancels.
                cancel = LocationMapCreatedStep != null && LocationMapCreatedStep(calling, query);
            }
        }

        /// <summary>
        /// This method provides the results of a query. It executes the query, retrieves
        /// each hit and builds located images from the hits that carry a geo position.
        /// </summary>
        /// <param name="getCountOnly">Returns only the amount of hits if set to true</param>
        /// <param name="countResult">Holds the number of hits</param>
        /// <param name="query">A string containing the query in the picdb grammar</param>
        /// <param name="parameters">Any argument that fills the query tempoary</param>
        /// <returns>Returns the results of the query in form of locatedimage set, or null if cancelled</returns>
        public static IEnumerable<LocatedImage> RadiusImageSearch(bool getCountOnly, out uint countResult,
            string query, params object[] parameters)
        {
            using (logging.LogManager.GetTracer(logger))
            {
                var locatedImages = new List<LocatedImage>();

                // A failed query returns an empty list with countResult 0. Null is returned only
                // on cancel.
                var success = ExecuteQuery(out countResult, query, parameters);
                if (!success)
                {
                    countResult = 0;
                    logger.Info(ResourceStrings.Lookup(19757));

                    return locatedImages;
                }

                logger.InfoFormat(ResourceStrings.Lookup(19832), countResult);

                // With getCountOnly, countResult holds the hits but the list stays empty.
                if (getCountOnly)
                {
                    return locatedImages;
                }

                string imageFileName = "";
                string thumbFileName = "";

                // The sort setting is read once before the loop, and the person names below use
                // it.
                MiveniaPersonName.SortByLastname = SortNamesByLastName;
                // Hits are read by index from 0 to countResult - 1. Skipped hits mean the result
                // may hold fewer images than countResult.
                for (uint i = 0; i < countResult; i++)
                {
                    // Failed or skipped hits do not count toward progress.
                    if (!RetrieveQueryResult(i, ref imageFileName, ref thumbFileName))
                        continue;

                    bool cancel;
                    // Progress is only reported for hits that could be retrieved, and it happens
                    // before the image is evaluated.
                    doProgress(0, string.Format(ResourceStrings.Lookup(19738), i, countResult), out cancel);
                    // Cancelling drops all images collected so far and returns null.
                    if (cancel)
                        return null;


                    var info = new MiveniaImageInformation(imageFileName, MiveniaCacheDirectory);

                    GeoCoordinate location;
                    // Images without GPS data use the best location from their location names.
                    // Images that have neither are left out.
                    if (!info.HasGpsData)
                    {
                        // BestGeoCoordinateLocations is null when no location name has a
                        // coordinate.
                        if (info.BestGeoCoordinateLocations == null)
                            continue;
                        location = info.BestGeoCoordinateLocations;
                    }
                    else {
                        location = info.GeoCoordiante;
                    }
                    var locatedImage = new LocatedImage
                    {
                        ThumbnailPath = info.ThumbnailFilename,
                        Coordinate = location,
                        Description = info.Description,
                        Ranking = info.Ranking,
                        RetrieveImageDelegate = GetImagePath,
                        ImageId = info.ImageId,
                        Id = info.ImageId.ToString(CultureInfo.InvariantCulture),
                    };

                    // add all keywords of the image
                    foreach (var keyword in info.Keywords)
                    {
                        locatedImage.AddKeyWord(keyword);
                    }

                    // add all categories of the image
                    foreach (var category in info.Categories)
                    {
                        locatedImage.AddCategory(category);
                    }

                    // add all location names of the image
                    foreach (var location1 in info.LocationNames)
                    {
                        locatedImage.AddLocationName(location1);
                    }

                    // add all pictured persons of the image
                    foreach (var person in info.PicturedPersonNames)
                    {
                        locatedImage.AddPersonName(person.PreName, person.LastName);
                    }

                    // Only images with a coordinate reach this point.
                    locatedImages.Add(locatedImage);
                }

                return locatedImages;
            }
        }

        /// <summary>
        /// Keeps the image and thumbnail paths of the query results by their database id.
        /// </summary>
        private static class ImageStore
        {
            /// <summary>
            /// The three maps are static and only grow. They are filled by RegisterImageFile from
            /// query results and never cleared.
            /// </summary>
            private static readonly Dictionary<uint, string> imageFilePaths = new Dictionary<uint, string>();
            private static readonly Dictionary<string, uint> imageIdsByFileName = new Dictionary<string, uint>();
            private static readonly Dictionary<uint, string> thumbnailPaths = new Dictionary<uint, string>();

            /// <summary>
            /// Null, empty or unparsable names give false with id 0.
            /// </summary>
            public static bool TryGetImageId(string fileName, out uint id)
            {
                Assert.AssertNotNullOrEmpty(fileName, ResourceStrings.Lookup(19138));
                id = 0;
                // Empty input returns false after the assertion.
                if (string.IsNullOrEmpty(fileName))
                    return false;

                var name = Path.GetFileNameWithoutExtension(fileName);
                Assert.AssertNotNullOrEmpty(name, ResourceStrings.Lookup(19163));
                if (string.IsNullOrEmpty(name))
                    return false;

                name = name.ToLower();
                // The file name is compared in lower case, so "X123.jpg" becomes "x123" and yields
                // id 123. A bare "x" gives an empty number and returns false.
                if (name[0] == 'x')
                    return uint.TryParse(name.Substring(1), out id);

                // The id is parsed from the third character on. This branch relies on the
                // looked-up prefix being two characters long.
                if (name.StartsWith(ResourceStrings.Lookup(19168)))
                    return uint.TryParse(name.Substring(2), out id);

                return false;
            }

            /// <summary>
            /// Names without a parsable id are not registered.
            /// </summary>
            public static void RegisterImageFile(string imageFile)
            {
                var fileName = Path.GetFileName(imageFile);
                Assert.AssertNotNull(fileName, ResourceStrings.Lookup(19138));
                if (string.IsNullOrEmpty(fileName))
                    return;

                // Lower-casing keeps the file name key the same as the one TryGetImageId works on.
                fileName = fileName.ToLower();
                uint id;
                if (!TryGetImageId(fileName, out id))
                    return;

                // Entries are keyed by the lower-cased file name. Registering the same id again
                // overwrites the stored paths.
                imageIdsByFileName[fileName] = id;
                // If the cache directory is empty, Path.Combine returns just the file name. The
                // stored path is then relative to the current working directory.
                imageFilePaths[id] = Path.Combine(Core.MiveniaCacheDirectory, fileName);

                // The thumbnail name is derived from the lower-cased file name.
                var name = Path.GetFileNameWithoutExtension(fileName);
                Assert.AssertNotNull(name, ResourceStrings.Lookup(19175));
                // The thumbnail path is the cache directory plus a prefix and the image name
                // without its extension. The thumbnail name carries no extension.
                thumbnailPaths[id] = Path.Combine(Core.MiveniaCacheDirectory, ResourceStrings.Lookup(19084) + name);
            }

            /// <summary>
            /// Ids that were never registered give null and are logged.
            /// </summary>
            private static string GetThumbnailPathById(uint id)
            {
                if (!thumbnailPaths.ContainsKey(id))
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(18952), id);
                    return null;
                }

                var path = thumbnailPaths[id];
                // A thumbnail path is only returned if the file exists on disk. Otherwise the
                // result is null.
                if (File.Exists(path))
                    return thumbnailPaths[id];

                logger.ErrorFormat(ResourceStrings.Lookup(19074), path);
                return null;
            }

            public static string GetThumbnailPath(string fileName)
            {
                uint id;
                if (!TryGetImageId(fileName, out id))
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(18989), id);
                    return null;
                }

                return GetThumbnailPathById(id);
            }

            /// <summary>
            /// Unregistered ids give null and are logged.
            /// </summary>
            public static string GetImageFilePathById(uint id)
            {
                if (!imageFilePaths.ContainsKey(id))
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(19353), id);
                    return null;
                }

                // An existing cached file is returned without calling the library.
                var path = imageFilePaths[id];
                if (File.Exists(path))
                    return path;

                // If the image file is not in the cache, the library is asked to provide it at
                // that path. A zero return is taken as success, and the path is returned without
                // checking for the file again.
                if (VBgetPic(path, 0) != 0)
                {
                    logger.ErrorFormat(ResourceStrings.Lookup(19412), path, id);
                    return null;
                }

                return path;
            }
        }

        #region Untility declarations at the end of the core class

        /// <summary>
        /// This enummeration describes the description entities which are supported (currently).
        /// </summary>
        private enum DescriptionEntity
        {
            /// <summary>
            /// Signifies the tree structure of keywords
            /// </summary>
            Keywords,
            /// <summary>
            /// Signifies the tree structure of location names
            /// </summary>
            LocationNames,
            /// <summary>
            /// Signifies the tree structure of categories
            /// </summary>
            Categories,
            /// <summary>
            /// Signifies the list of person names
            /// </summary>
            Persons
        }

        /// <summary>
        /// Defines function call types for the list functions from the dll
        /// </summary>
        /// <param name="result">The result list</param>
        /// <param name="filter">The filter or parent entry</param>
        /// <returns></returns>
        private delegate int ListfunktionsDelegate(ref string result, string filter);
        /// <summary>
        /// Matches the signature of the four Rename imports; 0 means success.
        /// </summary>
        private delegate int RenamefunktionsDelegate(string oldName, string newName);

        #endregion
    }
}
