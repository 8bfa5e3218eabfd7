// Stand-in for the Redemption library and Outlook's MAPI store, which these machines don't have:
// an in-memory store for each Outlook profile found in the registry, with the members that
// RDOUtil calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace Redemption
{
    public enum rdoDefaultFolders { olFolderCalendar = 9 }

    public class RDOSession
    {
        const string ProfilesKey = @"Software\Microsoft\Office\16.0\Outlook\Profiles";
        // One store, that is one default calendar, per profile for the life of the process.
        static readonly Dictionary<string, RDOFolder> stores = new Dictionary<string, RDOFolder>();
        RDOFolder calendar;

        public RDOProfiles Profiles
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ProfilesKey))
                {
                    return new RDOProfiles(key == null ? new string[0] : key.GetSubKeyNames());
                }
            }
        }

        public RDOTimeZones TimeZones { get; } = new RDOTimeZones();

        public void Logon(object profile)
        {
            string name = Profiles.names.FirstOrDefault(x => String.Equals(x, profile as string, StringComparison.OrdinalIgnoreCase));
            if (name == null)
            {
                throw new COMException("MAPI_E_NOT_FOUND: no profile " + profile, unchecked((int)0x8004010F));
            }
            name = name.ToLowerInvariant();
            lock (stores)
            {
                if (!stores.TryGetValue(name, out calendar))
                {
                    // A real store keeps its default calendar's EntryID, so it is made from the profile.
                    string entryID = "00000000" + BitConverter.ToString(Encoding.UTF8.GetBytes(name)).Replace("-", "");
                    stores[name] = calendar = new RDOFolder(entryID, "Calendar", null);
                }
            }
        }

        public void Logoff()
        {
            calendar = null;
        }

        public RDOFolder GetDefaultFolder(rdoDefaultFolders folder)
        {
            if (calendar == null)
            {
                throw new COMException("MAPI_E_NOT_INITIALIZED: not logged on", unchecked((int)0x80040605));
            }
            return calendar;
        }
    }

    public class RDOProfiles
    {
        internal readonly string[] names;

        internal RDOProfiles(string[] names)
        {
            this.names = names;
        }

        public int Count { get { return names.Length; } }

        public string this[int index] { get { return names[index - 1]; } }
    }
}
