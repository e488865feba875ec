/*
 * Checks the registration tool from outside: each test writes XML backups, plans and distribution
 * records into its own folder, runs a tool command on them and reads back the registry files
 * written there. Run returns the exit code and the combined output. Values reads one key back, and
 * Key, Absent and Backup build the XML the tool reads. A restore also seeds the registry before
 * the command under test, and Dispose deletes the folder, so no state carries between tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the built RuntimeRegistration.exe as a child process with HOME in a temporary folder,
    /// where Mono keeps the registry in files, on backups and plans the test writes.
    /// </summary>
    public class RegistrationTests : IDisposable
    {
        /// <summary>
        /// Two class keys: the control under test and a neighbour that shows untouched keys stay as
        /// they are.
        /// </summary>
        const string Clsid = @"CLSID\{11111111-1111-1111-1111-111111111111}";
        const string Other = @"CLSID\{22222222-2222-2222-2222-222222222222}";
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a fresh folder and its own
        /// registry.
        /// </summary>
        readonly string home = Path.Combine(Path.GetTempPath(), "registration-" + Guid.NewGuid().ToString("N"));

        public RegistrationTests() { Directory.CreateDirectory(home); }
        public void Dispose() { Directory.Delete(home, true); }

        (int, string) Run(params string[] args)
        {
            string tool = Path.Combine(Path.GetDirectoryName(typeof(RegistrationTests).Assembly.Location), "RuntimeRegistration.exe");
            // Each argument is wrapped in double quotes, so paths containing spaces stay one
            // argument.
            var start = new ProcessStartInfo("mono", "\"" + tool + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = home };
            // HOME decides where the runtime keeps its file-backed registry, which is why Values
            // looks under home/.mono.
            start.EnvironmentVariables["HOME"] = home;
            using (Process process = Process.Start(start))
            {
                // Both streams are read to the end before waiting and are joined, so assertions
                // can search either.
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        /// <summary>The values of one key under HKCU\Software\Classes as Mono stores them, or null where the key is absent.</summary>
        string Values(string path)
        {
            // Key path segments are lowercased, and HKCU\Software\Classes maps to
            // CurrentUser/software/classes beneath .mono/registry.
            string file = Path.Combine(new[] { home, ".mono", "registry", "CurrentUser", "software", "classes" }.Concat(path.ToLowerInvariant().Split('\\')).Concat(new[] { "values.xml" }).ToArray());
            // A missing folder means the key does not exist. A folder without values.xml is an
            // existing key with no values, reported as an empty string.
            if (!Directory.Exists(Path.GetDirectoryName(file))) return null;
            // Values sort by name with ordinal comparison, so the unnamed default value comes
            // first: a default of Calendar and a Flags of 3 give "=Calendar;Flags=3".
            return File.Exists(file) ? string.Join(";", XElement.Load(file).Elements("value").OrderBy(v => (string)v.Attribute("name"), StringComparer.Ordinal).Select(v => (string)v.Attribute("name") + "=" + v.Value)) : "";
        }

        static XElement Key(string path, params (string, string, string)[] values)
        {
            // Each value carries a name, a kind such as String or DWord, and its data as text;
            // nested key elements may be added as children, as the restore test does.
            return new XElement("key", new XAttribute("path", path), new XAttribute("exists", true),
                values.Select(v => new XElement("value", new XAttribute("name", v.Item1), new XAttribute("kind", v.Item2), v.Item3)));
        }

        /// <summary>
        /// Records a key that must not exist.
        /// </summary>
        static XElement Absent(string path) { return new XElement("key", new XAttribute("path", path), new XAttribute("exists", false)); }

        string Save(string name, XElement content)
        {
            string path = Path.Combine(home, name);
            content.Save(path);
            return path;
        }

        /// <summary>
        /// The bits attribute is the test process's bitness, 64 or 32.
        /// </summary>
        string Backup(params XElement[] keys) { return Save("backup.xml", new XElement("registration", new XAttribute("bits", IntPtr.Size * 8), keys)); }

        /// <summary>
        /// The state of an installed distribution: the control's key before installation (absent) and after
        /// it, the other key unchanged by installation; the plan beside the backup names the control.
        /// </summary>
        string Distribution()
        {
            XElement installed = Key(Clsid, ("", "String", "Calendar Control"), ("Count", "DWord", "7"));
            XElement other = Key(Other, ("", "String", "Untouched"));
            // This restore writes the installed state into the registry, so the installed view
            // recorded below matches what is really there.
            Assert.Equal(0, Run("restore", Backup(installed, other)).Item1);
            // The plan file name ends in x64 or x86 after the process bitness and names the
            // control Calendar with its class id, without braces or prefix.
            Save("plan-" + (IntPtr.Size == 8 ? "x64" : "x86") + ".xml", new XElement("plan", new XElement("control", new XAttribute("name", "Calendar"), new XAttribute("clsid", "11111111-1111-1111-1111-111111111111"))));
            int bits = IntPtr.Size * 8;
            // distributionViews holds the state before installation, where the control's key is
            // absent; installedDistributionViews holds the state after it.
            return Save("distribution.xml", new XElement("registration", new XAttribute("bits", bits),
                new XElement("distributionViews", new XElement("view", new XAttribute("bits", bits), Absent(Clsid), other)),
                new XElement("installedDistributionViews", new XElement("view", new XAttribute("bits", bits), installed, other))));
        }

        [Fact]
        public void RestorePutsEveryKeyBackAsRecorded()
        {
            // The first restore seeds a stale default value for Other and an Extra subkey under
            // it.
            Assert.Equal(0, Run("restore", Backup(Key(Other, ("", "String", "Stale")), Key(Other + @"\Extra", ("A", "String", "1")))).Item1);
            XElement control = Key(Clsid, ("", "String", "Calendar"), ("Flags", "DWord", "3"));
            // A key element nested inside another stands for its subkey.
            control.Add(Key(Clsid + @"\InprocServer32", ("Class", "String", "EvteVex.DatePickerControl")));
            // The backup also names Clsid\Gone as absent, a key that never existed, and the
            // restore still succeeds.
            var (code, output) = Run("restore", Backup(control, Key(Other, ("", "String", "Fresh")), Absent(Clsid + @"\Gone")));
            Assert.Equal(0, code);
            Assert.Contains("PASS registration restored", output);
            Assert.Equal("=Calendar;Flags=3", Values(Clsid));
            Assert.Equal("Class=EvteVex.DatePickerControl", Values(Clsid + @"\InprocServer32"));
            Assert.Equal("=Fresh", Values(Other));
            // Restoring Other as recorded removes the subkey the backup does not list.
            Assert.Null(Values(Other + @"\Extra"));
        }

        [Fact]
        public void CheckDistributionPassesOnTheInstalledStateAndStopsOnAChangedKey()
        {
            string backup = Distribution();
            var (code, output) = Run("check-distribution", backup);
            Assert.Equal(0, code);
            Assert.Contains("PASS distribution registration matches", output);
            // Overwriting the control's default value after installation makes the registry differ
            // from the recorded installed view.
            Run("restore", Backup(Key(Clsid, ("", "String", "Someone else's"))));
            (code, output) = Run("check-distribution", backup);
            Assert.Equal(1, code);
            Assert.Contains("Registration has changed since installation", output);
        }

        [Fact]
        public void RemoveDistributionRestoresThePreInstallKeysAndCarriesOnWhenRunAgain()
        {
            string backup = Distribution();
            var (code, output) = Run("remove-distribution", backup);
            Assert.Equal(0, code);
            // Removal returns to the pre-install view: the control's key is gone, while Other
            // keeps its value.
            Assert.Null(Values(Clsid));
            Assert.Equal("=Untouched", Values(Other));
            (code, output) = Run("remove-distribution", backup);
            // A second removal finds nothing left to undo and still exits with 0 and the success
            // message.
            Assert.Equal(0, code);
            Assert.Contains("PASS distribution registration restored", output);
        }

        [Fact]
        public void NameDistributionControlsSetsTheDisplayNameAndKeepsItVerifiable()
        {
            string backup = Distribution();
            var (code, output) = Run("name-distribution-controls", backup);
            Assert.Equal(0, code);
            Assert.Contains("PASS ActiveX control display names updated", output);
            // The default value becomes the plan's control name with a prefix, and Count is kept.
            Assert.Equal("=DaldaNix.Calendar;Count=7", Values(Clsid));
            // After renaming, the check still passes and removal still deletes the key.
            Assert.Equal(0, Run("check-distribution", backup).Item1);
            Assert.Equal(0, Run("remove-distribution", backup).Item1);
            Assert.Null(Values(Clsid));
        }

        [Fact]
        public void ABackupOfTheOtherBitnessIsRefused()
        {
            // The bits attribute is the opposite of the test process's bitness.
            string backup = Save("backup.xml", new XElement("registration", new XAttribute("bits", IntPtr.Size == 8 ? 32 : 64), Key(Clsid, ("", "String", "Other bitness"))));
            var (code, output) = Run("restore", backup);
            Assert.Equal(1, code);
            Assert.Contains("Registry architecture mismatch", output);
            // The refused restore writes nothing.
            Assert.Null(Values(Clsid));
        }

        [Fact]
        public void InstallNeverOverwritesAnExistingBackup()
        {
            string backup = Backup(Key(Clsid, ("", "String", "Kept")));
            // install gets the home folder and the backup path; because the backup file already
            // exists, it stops with exit code 1.
            var (code, output) = Run("install", home, backup);
            Assert.Equal(1, code);
            Assert.Contains("Registration backup already exists", output);
            // The backup still holds its earlier content.
            Assert.Contains("Kept", File.ReadAllText(backup));
        }
    }
}
