/*
 * Picks and starts the 32-bit or 64-bit setup program for software that needs Outlook, or, when
 * given arguments, removes that software's leftover files and uninstall registry entries. With no
 * arguments, Main calls runInstaller. runInstaller first uses checkIsOutlookInstalled to find an
 * Outlook install, then uses IsOutlook64Bit to choose x64\setup.exe or x86\setup.exe under the
 * current directory. Both helpers list Office version keys through getOfficeVersions.
 * checkIsOutlookInstalled stores the version it found in the static installVersion, which
 * runInstaller later turns into a display name, so it must run first.
 */
using System;
using Microsoft.Win32;
using System.Collections.Generic; // List
using System.Linq; // Any
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace ChooseInstall
{
    class Program
    {
        /// <summary>
        /// Relative path under HKEY_LOCAL_MACHINE. The helpers open it under a chosen registry
        /// view, and method 1 of IsOutlook64Bit puts the hive name in front of it instead.
        /// </summary>
        static string OfficeRoot = @"SOFTWARE\Microsoft\Office";
        /// <summary>
        /// Set by checkIsOutlookInstalled to the first version key whose Outlook\InstallRoot has a
        /// Path value, and read by runInstaller. It stays empty if no such key was found.
        /// </summary>
        static string installVersion = "";

        /// <summary>
        /// Selects the view that getOfficeVersions reads: x64 opens the 64-bit registry view, and
        /// x86 opens the 32-bit view.
        /// </summary>
        enum ARCH
        {
            x86,
            x64,
        }

        /// <summary>
        /// Maps a version key name to the name that runInstaller prints. A key with no entry prints
        /// as blank, because FirstOrDefault then yields a pair whose Value is null.
        /// </summary>
        static Dictionary<string, string> verions = new Dictionary<string, string>()
        {
            { "7.0" , "Office 97" },
            { "8.0" , "Office 98" },
            { "9.0" , "Office 2000" },
            { "10.0" , "Office XP" },
            { "11.0" , "Office 2003" },
            { "12.0" , "Office 2007" },
            { "14.0" , "Office 2010" },
            { "15.0" , "Office 2013" },
            { "16.0" , "Office 2016" },
        };

        static Dictionary<string, string[]> default_product_codes = new Dictionary<string, string[]>()
        {
            { "1.0" , new string[] { "9A038431-FB56-4B58-A521-2D6AED8D0A14", "529F5EC8-F0A2-4A70-8651-65FF6E1553CA" } },
            { "1.1" , new string[] { "619E653F-3879-4D0F-BBEF-45A564DAFA62", "5F53362A-0E3A-47FB-9FD7-DFE4E29ACE81" } },
            { "1.1.1"  , new string[] { "8EDCB630-FC5F-4F36-9E3A-4D844F113E5B", "950EC251-7CA6-4730-B3C2-DFFF5DD1A37B" } },
            { "1.1.2"  , new string[] { "F25DD79B-A822-4C5C-836C-309AA287E7A6", "E99C6DF5-7BE5-49F5-9EF2-638D287F25E9" } },
            { "1.1.5"  , new string[] { "2825CB96-BA25-4E1A-945B-351DCC964AB6", "BEF87830-789E-4C73-B1FC-2893A93C2E5C" } },
            { "1.1.6"  , new string[] { "78892F87-1E8D-46C9-B653-2D1A966B568D", "82C3C712-AAEB-4871-A437-A7495A66F6FF" } },
        };

        static Dictionary<string, string[]> torlato_product_codes = new Dictionary<string, string[]>()
        {
            { "1.1.3" , new string[] { "85486A3E-4AB9-404E-888C-D23FBB9AF1D4", "2B38E5DA-406D-44D5-9EFF-991A6A1DA6E3" } },
            { "1.1.4" , new string[] { "0739D4A2-B042-4600-AD8F-651B4EC6A2A8", "AB5F446C-787B-4C2D-86E7-1AABAEABE9CD" } },
            { "1.1.5" , new string[] { "5C2591FB-FE3C-4332-9F7A-FB43A958856C", "08AFD599-BBEC-49F2-8474-53C47771CC01" } },
        };

        /// <summary>
        /// Each pair holds the GUID removed from the 32-bit registry view first, then the GUID
        /// removed from the 64-bit view. cleanUnistallRegistry depends on that order.
        /// </summary>
        static List<string[]> product_codes = new List<string[]>()
        {
            new string[]{ "9A038431-FB56-4B58-A521-2D6AED8D0A14", "529F5EC8-F0A2-4A70-8651-65FF6E1553CA" }, // default 1.0
            new string[]{ "619E653F-3879-4D0F-BBEF-45A564DAFA62", "5F53362A-0E3A-47FB-9FD7-DFE4E29ACE81" }, // default 1.1
            new string[]{ "8EDCB630-FC5F-4F36-9E3A-4D844F113E5B", "950EC251-7CA6-4730-B3C2-DFFF5DD1A37B" }, // default 1.1.1  -- 1.1.4.2
            new string[]{ "F25DD79B-A822-4C5C-836C-309AA287E7A6", "E99C6DF5-7BE5-49F5-9EF2-638D287F25E9" }, // default 1.1.2
            new string[]{ "2825CB96-BA25-4E1A-945B-351DCC964AB6", "BEF87830-789E-4C73-B1FC-2893A93C2E5C" }, // default 1.1.5
            new string[]{ "78892F87-1E8D-46C9-B653-2D1A966B568D", "82C3C712-AAEB-4871-A437-A7495A66F6FF" }, // default 1.1.6
            new string[]{ "85486A3E-4AB9-404E-888C-D23FBB9AF1D4", "2B38E5DA-406D-44D5-9EFF-991A6A1DA6E3" }, // Torlato 1.1.3
            new string[]{ "0739D4A2-B042-4600-AD8F-651B4EC6A2A8", "AB5F446C-787B-4C2D-86E7-1AABAEABE9CD" }, // Torlato 1.1.4
            new string[]{ "5C2591FB-FE3C-4332-9F7A-FB43A958856C", "08AFD599-BBEC-49F2-8474-53C47771CC01" }, // Torlato 1.1.5
        };

        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                runInstaller();
                return;
            }
            // Arguments are matched by substring, so "-r" or "--remove" triggers cleanConf and
            // anything containing "-u" triggers the registry cleanup. When both are given, they
            // run in that order.
            try
            {
                // remove 将会到
                // C:\Users\${username}\AppData\Roaming\OutlookSync 還有
                // "%HOMEPATH%\AppData\Roaming\Microsoft\Windows\Start Menu\Programs\Startup\OutlookCalendarSync.lnk"
                if (args.Count(x => x.Contains("-r")) != 0)
                {
                    cleanConf();
                }
                // clean uninstall info is registry
                if (args.Count(x => x.Contains("-u")) != 0)
                {
                    cleanUnistallRegistry();
                }
            }
            catch(Exception e)
            {
                // cleanUnistallRegistry catches its own registry errors, so failures that land
                // here come from cleanConf, and such a failure also skips the -u step. ReadLine
                // keeps the console open until Enter is pressed.
                Console.WriteLine("Cannot remove conf files ({0})", e.Message);
                Console.ReadLine();
            }           
        }

        static void runInstaller()
        {
            // Setup programs are looked up under the process's working directory, which need not
            // be the folder that holds this executable.
            var rootPath = System.IO.Directory.GetCurrentDirectory();
            var x64_msi_file = rootPath + "\\x64\\setup.exe";
            var x86_msi_file = rootPath + "\\x86\\setup.exe";

            Console.Write("detecting system...\n");
            if (!checkIsOutlookInstalled())
            {
                Console.Write("Please install outlook first\n");
                Console.Write("Press any button to close...\n");
                Console.ReadLine();

                return;
            }

            Console.Write("detecting x86/x64...\n");
            // Only reached after checkIsOutlookInstalled has succeeded, so installVersion is
            // already set for the messages below.
            if (IsOutlook64Bit())
            {
                if (!File.Exists(x64_msi_file))
                {
                    Console.Write("Cannot get x64 installer!\n");
                    Console.Write("Press any button to close...\n");
                    Console.ReadLine();

                    return;
                }
                Console.Write("Get 64 bit outlook in {0}", verions.FirstOrDefault(x => x.Key == installVersion).Value);
                try
                {
                    // Process.Start does not wait for the setup program, so this program ends as
                    // soon as the setup has been launched.
                    Process.Start(x64_msi_file);
                }
                catch (Exception e)
                {
                    Console.Write("\nCannot start x64 installer! ({0})\n", e.Message);
                    Console.Write("Press any button to close...\n");
                    Console.ReadLine();
                }
            }
            else
            {
                if (!File.Exists(x86_msi_file))
                {
                    Console.Write("Cannot get x86 installer!\n");
                    Console.Write("Press any button to close...\n");
                    Console.ReadLine();

                    return;
                }
                Console.Write("Get 32 bit outlook in {0}", verions.FirstOrDefault(x => x.Key == installVersion).Value);
                try
                {
                    Process.Start(x86_msi_file);
                }
                catch (Exception e)
                {
                    Console.Write("\nCannot start x86 installer! ({0})\n", e.Message);
                    Console.Write("Press any button to close...\n");
                    Console.ReadLine();
                }
            }
        }

        /// <summary>
        /// Tries every product pair in both registry views and deletes each matching uninstall key
        /// together with its subkeys. Writing under HKEY_LOCAL_MACHINE usually needs administrator
        /// rights; without them every deletion fails silently.
        /// </summary>
        static void cleanUnistallRegistry()
        {
            // get path: HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{GUID}
            // 删除这个key

            // x32
            foreach (string[] codes in product_codes)
            {
                var registryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{" + codes[0] + "}";
                try
                {
                    var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    // DeleteSubKeyTree throws when the key is absent or cannot be deleted. The
                    // empty catch then moves on, so the "Find" line prints only for keys that were
                    // actually removed.
                    key.DeleteSubKeyTree(registryKey);

                    Console.WriteLine("Find [{0}] in 32 bit mode", registryKey);
                }
                catch { }
            }
            
            // x64
            if (!Environment.Is64BitOperatingSystem) {
                // A 32-bit system has no separate 64-bit view, so the second GUID of each pair is
                // not tried there.
                return;
            }

            foreach (string[] codes in product_codes)
            {
                var registryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{" + codes[1] + "}";
                try
                {
                    var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    key.DeleteSubKeyTree(registryKey);

                    Console.WriteLine("Find [{0}] in 64 bit mode", registryKey);
                }
                catch { }
            }

        }

        /// <summary>
        /// Removes the OutlookSync folder under the roaming application data folder and the
        /// OutlookCalendarSync.lnk shortcut in the current user's Startup folder. A missing folder
        /// or shortcut is simply skipped.
        /// </summary>
        static void cleanConf() {
            // 删除 %appdata%\OutlookSync
            var targetPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                     + @"\OutlookSync";
            if (Directory.Exists(targetPath)) {
                // Recursive delete. An error, such as a file in use, propagates to Main and leaves
                // the startup shortcut in place.
                Directory.Delete(targetPath, true);
            }

            // 删除 %HOMEPATH%\AppData\Roaming\Microsoft\Windows\Start Menu\Programs\Startup\OutlookCalendarSync.lnk
            var targetLnkPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Startup)
                     + @"\OutlookCalendarSync.lnk";
            if (File.Exists(targetLnkPath))
            {
                File.Delete(targetLnkPath);
            }
        }
        
        /// <summary>
        /// Scans the version keys in the 32-bit view, then in the 64-bit view, and returns true at
        /// the first version whose Outlook\InstallRoot key has a value named Path. A 32-bit install
        /// therefore wins when both views have one. Before returning true it records that version
        /// in installVersion.
        /// </summary>
        static bool checkIsOutlookInstalled()
        {
            // x86
            List<string> versions = getOfficeVersions(ARCH.x86);
            foreach (var version in versions)
            {
                string officeRegPath = OfficeRoot + @"\" + version + @"\Outlook\InstallRoot";

                try
                {
                    var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    // OpenSubKey returns null when the version has no Outlook\InstallRoot key.
                    // Reading ValueCount then throws, and the empty catch below moves on to the
                    // next version.
                    var subKey = key.OpenSubKey(officeRegPath);
                    using (subKey)
                    {
                        // 找 InstallRoot 里面有没有 Path
                        for (int i = 0; i < subKey.ValueCount; ++i)
                        {
                            // Exact, case-sensitive match on the value name. Only the value's
                            // presence is checked; its data is not read.
                            if ("Path" == subKey.GetValueNames()[i])
                            {
                                installVersion = version;
                                return true;
                            }
                        }
                    }
                }
                catch (Exception e)
                {

                }
            }
            // end x86

            // x64
            if (!Environment.Is64BitOperatingSystem) {
                // On a 32-bit system only the 32-bit view exists, so nothing further is checked.
                return false;
            }

            versions = getOfficeVersions(ARCH.x64);
            foreach (var version in versions)
            {
                string officeRegPath = OfficeRoot + @"\" + version + @"\Outlook\InstallRoot";

                try
                {
                    var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    var subKey = key.OpenSubKey(officeRegPath);
                    using (subKey)
                    {
                        // 找 InstallRoot 里面有没有 Path
                        for (int i = 0; i < subKey.ValueCount; ++i)
                        {
                            if ("Path" == subKey.GetValueNames()[i])
                            {
                                installVersion = version;
                                return true;
                            }
                        }
                    }
                }
                catch (Exception e)
                {

                }
            }
            // end x64

            return false;
        }

        /// <summary>
        /// Returns true when any Office version reports an Outlook Bitness of x64. For each version
        /// it tries method 1, and tries method 2 only when method 1 found nothing. A 32-bit system
        /// always yields false.
        /// </summary>
        static bool IsOutlook64Bit()
        {
            Console.Write("detecting outlook arch...\n");
            if (!Environment.Is64BitOperatingSystem) return false;

            // 获得所有的版本
            Console.Write("enum Outlook registry...\n");
            // Versions are listed from both views, so a version key that exists only under the
            // 64-bit view, which method 2 reads, is checked too.
            List<string> officeVersions = getOfficeVersions(ARCH.x86).Union(getOfficeVersions(ARCH.x64)).ToList();

            // 假设初始值是x86
            bool isx64 = false;

            // 枚举每个版本的注册表，尝试找到 64位 的Outlook
            // HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\15.0\Outlook\
            foreach (string version in officeVersions)
            {
                // key 有 Bitness/Platform/Version/Default

                // method 1.
                string bitnessRegPath = "HKEY_LOCAL_MACHINE\\" + OfficeRoot + @"\" + version + @"\Outlook";
                bool needContinue = false;
                Console.Write("> method1: checking " + bitnessRegPath + "...\n");
                try
                {
                    // Registry.GetValue with a full path reads the process's own registry view.
                    // Convert.ToString turns the null returned for a missing key or value into an
                    // empty string, so empty means method 1 found nothing.
                    var bitness = Convert.ToString(Registry.GetValue(bitnessRegPath, "Bitness", null));
                    Console.Write("> method1: [" + bitness + "]\n");
                    if (bitness == "") {
                        Console.Write("> method1: got empty data.\n");
                    } else {
                        // A non-empty Bitness settles this version either way and skips method 2.
                        needContinue = true; // 读取到了数据，看来可以终结了。
                        if (bitness == "x64") {
                            Console.Write("> method1: Bitness is x64.\n");
                            // isx64 is only ever set to true, so one version reporting x64 makes
                            // the whole result true. For example, 15.0 with Bitness x86 and 16.0
                            // with x64 still returns true.
                            isx64 = true;
                        } else {
                            Console.Write("> method1: Bitness is not x64.\n");
                        }
                    }

                }
                catch (Exception e)
                {
                    Console.WriteLine("> method1: get error: ({0})", e.Message);
                }

                if (needContinue) {
                    continue;
                }

                string bitnessRegPath2 = OfficeRoot + @"\" + version + @"\Outlook";                
                Console.Write("> method2: checking " + bitnessRegPath2 + "...\n");

                // method 2.
                try
                {
                    // Method 2 forces the 64-bit view, so it reaches a Bitness value that a 32-bit
                    // process cannot see through method 1.
                    var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    var subKey = key.OpenSubKey(bitnessRegPath2);
                    using (subKey)
                    {
                        // A missing key or value makes this line throw. The exception is caught
                        // below and isx64 is left unchanged.
                        string bitness = subKey.GetValue("Bitness").ToString();
                        Console.Write("> method2: [" + bitness + "]\n");

                        if (bitness == "") {
                            Console.Write("> method2: got empty data.\n");
                        } else if (bitness == "x64") {
                            Console.Write("> method2: Bitness is x64.\n");
                            isx64 = true;
                        } else {
                            Console.Write("> method2: Bitness is not x64.\n");
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("> method2 get error: ({0})", e.Message);
                }

                // end foreach
            }            

            Console.WriteLine("isx64: " + isx64 + "\n");
            return isx64;
        }

        /// <summary>
        /// Lists the version-like subkey names under the Office root in the requested registry
        /// view, in the order the registry returns them.
        /// </summary>
        static List<string> getOfficeVersions(ARCH arch = ARCH.x86)
        {
            List<string> all_versions = new List<string>();
            try
            {
                var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, arch == ARCH.x64 ? RegistryView.Registry64 : RegistryView.Registry32);
                var officeReg = key.OpenSubKey(OfficeRoot);
                using (officeReg)
                {
                    for (int i = 0; i < officeReg.SubKeyCount; ++i)
                    {
                        // Keeps only names made of two digits, one character and one digit, such
                        // as 15.0 or 16.0. Names such as 9.0, Common or 16.0.1 are skipped.
                        Regex r = new Regex(@"^(\d\d.\d$)");
                        Match m = r.Match(officeReg.GetSubKeyNames()[i]);
                        if (m.Success)
                        {
                            all_versions.Add(m.Groups[1].ToString());
                        }
                    }
                }
            }
            catch
            {
                // A missing Office key leaves officeReg null and makes the loop throw. This
                // failure, or any other, returns an empty list and drops any versions already
                // collected.
                return new List<string>();
            }

            return all_versions;
        }
    }
}
