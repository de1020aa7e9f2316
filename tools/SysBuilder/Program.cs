/*
 * Encrypts every XML file of a source folder into a .MM file by calling, through reflection, the
 * encryption and key methods of another assembly, then decrypts each result and checks it byte for
 * byte against its source. Main reads --name value pairs, and StageAndLoad copies the assembly
 * with its config and references into the stage folder and loads it from there. ResolveFromStage
 * answers later dependency lookups from that same folder through the shared StageFolder field. A
 * file that fails is reported and counted without stopping the others, and any failure or escaped
 * exception makes the exit code 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace SysBuilder
{
    /// <summary>
    /// Puts the SYS data files in the form the program reads: every file of the source folder, readable XML
    /// (what the program's XmlSerializer reads), becomes &lt;file name without extension&gt;.MM in the output folder,
    /// encrypted the way the program saves its databases: Cryptography.Cryption.EncryptFile with
    /// Helper.Get128Bytes(key name), both called in the program's own assembly. Each result is decrypted back with
    /// Cryption.DecryptFile and compared with its source.
    ///
    /// usage: SysBuilder --assembly MusicManager.exe --source src/SYS --output obj/SYS --stage obj/SysBuilder
    ///                   [--config App.config] [--reference Dependency.dll]... [--key MusicManager]
    /// The assembly (with its config, whose Mono dllmap Cryption's RtlZeroMemory needs, and its dependencies) is
    /// copied into the stage folder and loaded from there.
    /// </summary>
    internal static class Program
    {
        #region Constants

        private const string CryptionTypeName = "Cryptography.Cryption";
        private const string HelperTypeName = "MusicManager.Classes.Helper";
        private const string DefaultKeyName = "MusicManager"; // MusicManager.ClassName, the key name of every SYS database
        private const string OutputExtension = ".MM";
        /// <summary>
        /// Public and non-public both, so the lookup finds the methods whatever their access;
        /// instance methods are never matched.
        /// </summary>
        private const BindingFlags StaticMembers = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        #endregion

        #region Private Data Members

        /// <summary>
        /// Set by Main before StageAndLoad runs; ResolveFromStage reads it whenever the runtime
        /// asks for a dependency, so it must stay unchanged after loading.
        /// </summary>
        private static string StageFolder;

        #endregion

        #region Main

        private static int Main(string[] args)
        {
            try
            {
                Dictionary<string, List<string>> options = ParseOptions(args);
                // A required option that is absent or empty throws ArgumentException, which the
                // outer catch turns into an error line and exit code 1.
                string assemblyPath = GetOption(options, "assembly", true);
                string sourceFolder = GetOption(options, "source", true);
                string outputFolder = GetOption(options, "output", true);
                StageFolder = GetOption(options, "stage", true);
                string configPath = GetOption(options, "config", false);
                string keyName = GetOption(options, "key", false) ?? DefaultKeyName;
                // Every --reference value is kept in the order given; with none, no dependencies
                // are copied.
                List<string> references = options.ContainsKey("reference") ? options["reference"] : new List<string>();

                Assembly program = StageAndLoad(assemblyPath, configPath, references);
                // Both types are looked up without throwing; if either is absent the run ends with
                // exit code 0 and a warning, writing no .MM files.
                if (program.GetType(CryptionTypeName, false) == null || program.GetType(HelperTypeName, false) == null)
                {
                    //while the tree is built in parts: nothing to encrypt with yet
                    Console.WriteLine("SysBuilder : warning SYS0002: " + assemblyPath + " has no " + CryptionTypeName + " and " + HelperTypeName + " yet: SYS files not built");
                    return 0;
                }

                // The exact parameter types pick the overload; a different signature throws
                // MissingMethodException before any file is written.
                MethodInfo encryptFile = GetMethod(program, CryptionTypeName, "EncryptFile", typeof(MemoryStream), typeof(string), typeof(byte[]));
                MethodInfo decryptFile = GetMethod(program, CryptionTypeName, "DecryptFile", typeof(string), typeof(byte[]));
                MethodInfo get128Bytes = GetMethod(program, HelperTypeName, "Get128Bytes", typeof(string));

                // Full paths are compared with trailing slashes and dots trimmed and case ignored,
                // so "src/SYS/" and "src/sys" count as one folder; the .MM outputs would otherwise
                // be read as sources on the next run.
                if (string.Equals(Path.GetFullPath(sourceFolder).TrimEnd('/', '\\', '.'), Path.GetFullPath(outputFolder).TrimEnd('/', '\\', '.'), StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException("the output folder is the source folder: " + sourceFolder);

                Directory.CreateDirectory(outputFolder);
                int errors = 0;
                // Case-insensitive, so "Songs.xml" and "songs.txt" both give the name Songs.MM and
                // the second one is rejected.
                HashSet<string> outputNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                string[] sourceFiles = Directory.GetFiles(sourceFolder);
                // Ordinal order makes the processing order, and so which of two clashing files
                // wins, the same on each run; 'S' sorts before 's', so Songs.xml is built and
                // songs.txt reported.
                Array.Sort(sourceFiles, StringComparer.Ordinal);

                foreach (string sourceFile in sourceFiles)
                {
                    // Files whose names start with a dot are skipped and never claim an output
                    // name.
                    if (Path.GetFileName(sourceFile).StartsWith("."))
                        continue;

                    string outputName = Path.GetFileNameWithoutExtension(sourceFile) + OutputExtension;
                    if (!outputNames.Add(outputName))
                    {
                        Error(sourceFile, "a second source file for " + outputName);
                        errors++;
                        continue;
                    }

                    // A failed file is counted but the loop goes on, so every source gets its own
                    // report.
                    if (!BuildFile(sourceFile, Path.Combine(outputFolder, outputName), keyName, encryptFile, decryptFile, get128Bytes))
                        errors++;
                }

                return errors == 0 ? 0 : 1;
            }
            catch (Exception ex)
            {
                // Unwrap strips reflection's TargetInvocationException so the exception from the
                // invoked method is printed with its stack trace.
                Error("SysBuilder", Unwrap(ex).ToString());
                return 1;
            }
        }

        #endregion

        #region Private Methods

        private static bool BuildFile(string sourceFile, string outputFile, string keyName, MethodInfo encryptFile, MethodInfo decryptFile, MethodInfo get128Bytes)
        {
            try
            {
                // The same bytes are parsed, encrypted and compared, so the round trip checks
                // exactly what was read.
                byte[] content = File.ReadAllBytes(sourceFile);

                // Loading only checks that the file is well-formed XML; a parse error goes to the
                // catch before the old output is deleted.
                XmlDocument document = new XmlDocument();
                using (MemoryStream xml = new MemoryStream(content))
                    document.Load(xml);

                //EncryptFile opens without truncating: start from no file
                if (File.Exists(outputFile))
                    File.Delete(outputFile);

                //Cryption zeroes the key it was given: a fresh key for each call
                using (MemoryStream clear = new MemoryStream(content))
                    encryptFile.Invoke(null, new object[] { clear, outputFile, get128Bytes.Invoke(null, new object[] { keyName }) });

                // Decryption gets its own key from a second Get128Bytes call, since the one passed
                // to EncryptFile may no longer hold the key.
                byte[] roundTrip;
                // If DecryptFile returns something other than a MemoryStream, the cast throws and
                // is reported as this file's failure.
                using (MemoryStream decrypted = (MemoryStream)decryptFile.Invoke(null, new object[] { outputFile, get128Bytes.Invoke(null, new object[] { keyName }) }))
                    roundTrip = decrypted.ToArray();

                // On a mismatch the written .MM file stays in place, but the file counts as an
                // error.
                if (!SameBytes(content, roundTrip))
                {
                    Error(sourceFile, "Cryption.DecryptFile does not give back the file from " + outputFile);
                    return false;
                }

                Console.WriteLine("SysBuilder: " + sourceFile + " -> " + outputFile);
                return true;
            }
            catch (Exception ex)
            {
                // Only the innermost cause's type and message are shown for a file, not the stack
                // trace Main prints.
                Exception cause = Unwrap(ex);
                Error(sourceFile, cause.GetType().Name + ": " + cause.Message);
            }

            return false;
        }

        private static Assembly StageAndLoad(string assemblyPath, string configPath, List<string> references)
        {
            Directory.CreateDirectory(StageFolder);

            string stagedAssembly = Path.Combine(StageFolder, Path.GetFileName(assemblyPath));
            // Overwrites any earlier staged copy, so a rebuilt assembly replaces the old one.
            File.Copy(assemblyPath, stagedAssembly, true);

            //Mono reads the dllmap of an assembly from <assembly file>.config beside it
            string stagedConfig = stagedAssembly + ".config";
            // An existing --config wins, then a config beside the assembly; if neither exists
            // nothing is copied and an older staged config stays.
            if (!string.IsNullOrEmpty(configPath) && File.Exists(configPath))
                File.Copy(configPath, stagedConfig, true);
            else if (File.Exists(assemblyPath + ".config"))
                File.Copy(assemblyPath + ".config", stagedConfig, true);

            foreach (string reference in references)
            {
                // Reference paths that do not exist are skipped without a message.
                if (File.Exists(reference))
                    File.Copy(reference, Path.Combine(StageFolder, Path.GetFileName(reference)), true);
            }

            // Hooked before loading so dependencies requested while the assembly's types and
            // methods are resolved are found in the stage folder.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveFromStage;
            return Assembly.LoadFrom(stagedAssembly);
        }

        private static Assembly ResolveFromStage(object sender, ResolveEventArgs args)
        {
            // Only the simple name is used, so the requested version and key token are ignored;
            // .dll is tried before .exe.
            string name = new AssemblyName(args.Name).Name;
            foreach (string extension in new[] { ".dll", ".exe" })
            {
                string candidate = Path.Combine(StageFolder, name + extension);
                if (File.Exists(candidate))
                    return Assembly.LoadFrom(candidate);
            }
            // Returning null leaves the lookup to the runtime, which then reports its own load
            // failure.
            return null;
        }

        private static MethodInfo GetMethod(Assembly program, string typeName, string methodName, params Type[] parameters)
        {
            Type type = program.GetType(typeName, true);
            MethodInfo method = type.GetMethod(methodName, StaticMembers, null, parameters, null);
            if (method == null)
                throw new MissingMethodException(typeName, methodName);
            return method;
        }

        private static Dictionary<string, List<string>> ParseOptions(string[] args)
        {
            Dictionary<string, List<string>> options = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < args.Length; i++)
            {
                // Every option needs a value: a bare word, or a final "--key" with nothing after
                // it, throws.
                if (!args[i].StartsWith("--") || i + 1 >= args.Length)
                    throw new ArgumentException("expected --name value, found: " + args[i]);

                string name = args[i].Substring(2);
                if (!options.ContainsKey(name))
                    options[name] = new List<string>();
                // A repeated option appends, so --reference can be given many times; GetOption
                // reads only the first value of any option.
                options[name].Add(args[++i]);
            }
            return options;
        }

        private static string GetOption(Dictionary<string, List<string>> options, string name, bool required)
        {
            // An empty first value counts as missing, so a required option given as "" still
            // throws.
            if (options.ContainsKey(name) && !string.IsNullOrEmpty(options[name][0]))
                return options[name][0];
            if (required)
                throw new ArgumentException("missing --" + name);
            return null;
        }

        private static bool SameBytes(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }

        private static Exception Unwrap(Exception ex)
        {
            // Loops because nested reflection calls wrap one TargetInvocationException in another;
            // stops at the first exception of another type or without an inner one.
            while (ex is TargetInvocationException && ex.InnerException != null)
                ex = ex.InnerException;
            return ex;
        }

        private static void Error(string origin, string message)
        {
            //the canonical form MSBuild's Exec reports as a build error
            Console.Error.WriteLine(origin + " : error SYS0001: " + message);
        }

        #endregion
    }
}
