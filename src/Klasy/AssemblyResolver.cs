/*
 * Makes assemblies that the runtime fails to find load from the folder this library was loaded
 * from. The static constructor subscribes a resolve handler and a load handler to the current
 * AppDomain, and Init exists only to trigger that constructor, so it has to be called before the
 * first failed load. The resolve handler takes the simple name from the requested full name, looks
 * for "<name>.dll" next to the executing assembly, and loads it with LoadFrom. It returns null if
 * the file is missing or anything throws. Optional debug messages go to the console and/or a file,
 * depending on the _testOutputType flags.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
namespace PELSANIA.RALSAVEL.DMS.Library.Klasy
{
    internal static class AssemblyResolver
    {
        #region TestOutputControl

        /// <summary>
        /// Bit flags, so File and Console can be tested on their own; All is both bits set.
        /// </summary>
        [Flags]
        private enum TestOutputType
        {
            None = 0,
            File = (1 << 0),
            Console = (1 << 1),

            All = (File | Console)
        }

        /// <summary>
        /// Starts as None, so every debug branch below is skipped unless this value is changed.
        /// </summary>
        private static TestOutputType _testOutputType = TestOutputType.None;

        /// <summary>
        /// Used as a label in debug messages and as the base name of the debug output file.
        /// </summary>
        private static readonly string _testOutputName = "PELSANIA.RALSAVEL.DMS.Library.Helpers.AssemblyResolver";

        #endregion

        #region Constructor

        /// <summary>
        /// Runs once, on first use of the class; the handlers are static and are never
        /// unsubscribed, so they stay attached for the life of the AppDomain.
        /// </summary>
        static AssemblyResolver()
        {
            System.AppDomain.CurrentDomain.AssemblyResolve += System_AssemblyResolve;
            System.AppDomain.CurrentDomain.AssemblyLoad += System_AssemblyLoad;
        }

        #endregion

        #region Public methods

        public static void Init()
        {
            // NOTE: Only for purpose of calling static constructor.
        }

        #endregion

        #region Private methods

        private static string GetAssemblyFileNameWithoutExtension(string assemblyFullName)
        {
            string result = null;

            if (!string.IsNullOrEmpty(assemblyFullName))
            {
                int pos = assemblyFullName.IndexOf(',');
                result = (pos > -1) ?
                    (pos > 0) ? assemblyFullName.Substring(0, pos) : ""
                        : assemblyFullName;
            }

            return result;
        }


        /// <summary>
        /// The two flags are checked separately, so with All a message goes to both the console and
        /// the file.
        /// </summary>
        private static void AppendTestMessage(string testMessage)
        {
            if ((_testOutputType & TestOutputType.Console) == TestOutputType.Console)
            {
                System.Console.WriteLine(testMessage);
            }

            if ((_testOutputType & TestOutputType.File) == TestOutputType.File)
            {
                // Opens the file in append mode for each message and closes it at the end of the
                // using block, so earlier output is kept.
                using (StreamWriter sw = new StreamWriter(string.Format(@"C:\{0}.txt", _testOutputName), append: true))
                {
                    sw.WriteLine(testMessage);
                }
            }
        }

        /// <summary>
        /// Called by the runtime only after normal probing has failed; a null return lets that
        /// failure stand.
        /// </summary>
        private static System.Reflection.Assembly System_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            System.Reflection.Assembly result;

            try
            {
                // Uses the location of this library's assembly, not the application's, as the
                // folder to search.
                System.Reflection.Assembly currentAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                string currentDirPath = Path.GetDirectoryName(currentAssembly.Location);

                string assemblyToResolveFilePath = null;
                string assemblyToResolveFileNameWithoutExtension = GetAssemblyFileNameWithoutExtension(args.Name);   // sample line: args.Name == "PELSANIA.RALSAVEL.DMS.Library.Controls.AdvancedListControl, Version=8.9.4.0, Culture=neutral, PublicKeyToken=null"

                // An empty simple name (a full name that starts with a comma) leaves the path
                // null, so nothing is loaded.
                if (!string.IsNullOrEmpty(assemblyToResolveFileNameWithoutExtension))
                {
                    string assemblyToResolveFileName = assemblyToResolveFileNameWithoutExtension + ".dll";
                    assemblyToResolveFilePath = Path.Combine(currentDirPath, assemblyToResolveFileName);
                }

                // Checking File.Exists first means a missing file gives null instead of an
                // exception from LoadFrom.
                System.Reflection.Assembly assemblyToResolve = (!string.IsNullOrEmpty(assemblyToResolveFilePath) && File.Exists(assemblyToResolveFilePath)) ?
                    System.Reflection.Assembly.LoadFrom(assemblyToResolveFilePath) : null;

                // Only for debugging purposes:
                if (_testOutputType != TestOutputType.None)
                {
                    // This referenced-assembly check only feeds the debug message; it has no
                    // effect on what the handler returns.
                    AssemblyName[] referencedAssemblyNames = currentAssembly.GetReferencedAssemblies();

                    bool isReferencedAssembly = false;

                    foreach (AssemblyName referencedAssemblyName in referencedAssemblyNames)
                    {
                        // Compares simple names only, so version, culture and key token are
                        // ignored.
                        if (assemblyToResolveFileNameWithoutExtension == GetAssemblyFileNameWithoutExtension(referencedAssemblyName.FullName))
                        {
                            isReferencedAssembly = true;
                            break;
                        }
                    }

                    string testMessage = string.Format("DEBUGGING.*_DllExported - {0} - CurrentDomain_AssemblyResolve - args.Name: \"{1}\" - assemblyToResolveFilePath: \"{2}\" - isReferencedAssembly: \"{3}\" - found: \"{4}\"", _testOutputName, args.Name, assemblyToResolveFilePath, isReferencedAssembly, assemblyToResolve != null);

                    AppendTestMessage(testMessage);
                }
                
                result = assemblyToResolve;
            }
            catch (Exception exc)
            {
                // Only for debugging purposes:
                if (_testOutputType != TestOutputType.None)
                {
                    string testMessage = string.Format("DEBUGGING.*_DllExported - {0} - CurrentDomain_AssemblyResolve - args.Name: \"{1}\" - Exception: {2}", _testOutputName, args.Name, exc);

                    AppendTestMessage(testMessage);
                }

                // Any exception ends as a null result, so a failed load is reported as unresolved
                // rather than thrown out of the handler.
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Without debug output this does nothing; with it, it logs the full name of every assembly
        /// loaded into the domain.
        /// </summary>
        private static void System_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            // Only for debugging purposes:
            if (_testOutputType != TestOutputType.None)
            {
                string testMessage = string.Format("DEBUGGING.*_DllExported - {0} - CurrentDomain_AssemblyLoad - args.LoadedAssembly.FullName: \"{1}\"", _testOutputName, args.LoadedAssembly.FullName);

                AppendTestMessage(testMessage);
            }
        }

        #endregion
    }
}
