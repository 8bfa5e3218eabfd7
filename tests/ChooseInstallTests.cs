/*
 * Drives the ChooseInstall program as a child process and checks its printed output and what it
 * leaves on disk and in the Mono registry. The constructor gives each test a random root with
 * copies of the x64 and x86 setup.exe under work. installOutlook and run both go through
 * setEnvironment, so the script and the program see one home and one registry. Tests that need
 * Outlook call installOutlook before run.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    // Runs the built ChooseInstall.exe under Mono, with a registry, home and working folder of its own.
    public class ChooseInstallTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own random root.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string stubs = RepoRoot.Find("stubs");
        readonly string work;

        public ChooseInstallTests()
        {
            // Run from work, the program finds x64/setup.exe and x86/setup.exe; run from root,
            // which lacks them, it meets the missing-installer case.
            work = Directory.CreateDirectory(root + "/work").FullName;
            foreach (string arch in new[] { "x64", "x86" })
            {
                Directory.CreateDirectory(work + "/" + arch);
                File.Copy(stubs + "/" + arch + "/setup.exe", work + "/" + arch + "/setup.exe");
            }
        }

        string run(string workDir, params string[] args)
        {
            // Arguments are joined by spaces without quotes, so each must be one word such as -r
            // or -u.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(RepoRoot.Bin, "ChooseInstall.exe") + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                WorkingDirectory = workDir,
            };
            setEnvironment(psi);
            using (Process p = Process.Start(psi))
            {
                // Closing input lets any console read in the program end instead of waiting on the
                // test.
                p.StandardInput.Close();
                // Reading to the end before WaitForExit keeps a full output pipe from stalling
                // both processes.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        void setEnvironment(ProcessStartInfo psi)
        {
            psi.EnvironmentVariables["HOME"] = root + "/home";
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = root + "/registry";
            // Makes Mono's file paths ignore case, so the lowercase registry folders match keys
            // named in mixed case.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Without it the config folder falls back to .config under HOME, where the remove test
            // looks.
            psi.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
        }

        void installOutlook(string bitness)
        {
            ProcessStartInfo psi = new ProcessStartInfo("sh", "\"" + stubs + "/outlook-install.sh\" " + bitness) { UseShellExecute = false };
            setEnvironment(psi);
            using (Process p = Process.Start(psi))
            {
                p.WaitForExit();
            }
        }

        [Fact]
        public void NoArgumentsStartsTheSetupOfOutlooksBitness()
        {
            installOutlook("x64");
            string output = run(work);
            Assert.Contains("Get 64 bit outlook in Office 2016", output);
            Assert.Contains("x64 setup started", output);
        }

        [Fact]
        public void AnX86OutlookStartsTheX86Setup()
        {
            installOutlook("x86");
            string output = run(work);
            Assert.Contains("x86 setup started", output);
            Assert.DoesNotContain("x64 setup", output);
        }

        [Fact]
        public void WithoutOutlookOrItsSetupNoSetupStarts()
        {
            string output = run(work);
            Assert.Contains("Please install outlook first", output);
            Assert.DoesNotContain("setup started", output);

            installOutlook("x64");
            output = run(root);
            Assert.Contains("Cannot get x64 installer!", output);
            Assert.DoesNotContain("setup started", output);
        }

        [Fact]
        public void RemoveDeletesTheSettingsFolder()
        {
            string settings = root + "/home/.config/OutlookSync";
            Directory.CreateDirectory(settings + "/sub");
            File.WriteAllText(settings + "/sub/IDMap.txt", "0");
            run(work, "-r");
            Assert.False(Directory.Exists(settings));
            Assert.True(Directory.Exists(root + "/home/.config"));
        }

        [Fact]
        public void UninstallDeletesTheProductsUninstallKeys()
        {
            string uninstall = root + "/registry/LocalMachine/software/microsoft/windows/currentversion/uninstall/";
            Directory.CreateDirectory(uninstall + "{9a038431-fb56-4b58-a521-2d6aed8d0a14}");
            Directory.CreateDirectory(uninstall + "{08afd599-bbec-49f2-8474-53c47771cc01}");
            // Only the two product keys may go; the output names them upper-cased, the first found
            // in 32 bit mode and the second in 64 bit mode.
            Directory.CreateDirectory(uninstall + "{another-product}");
            string output = run(work, "-u");
            Assert.Contains(@"Find [SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{9A038431-FB56-4B58-A521-2D6AED8D0A14}] in 32 bit mode", output);
            Assert.Contains(@"Find [SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{08AFD599-BBEC-49F2-8474-53C47771CC01}] in 64 bit mode", output);
            Assert.Equal(new[] { uninstall + "{another-product}" }, Directory.GetDirectories(uninstall));
        }
    }
}
