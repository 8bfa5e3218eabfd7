// Stand-in for Redemption's folders and item collections over the in-memory Outlook store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Redemption
{
    public class RDOFolder
    {
        internal readonly RDOFolder parent;

        internal RDOFolder(string entryID, string name, RDOFolder parent)
        {
            EntryID = entryID;
            Name = name;
            this.parent = parent;
            Items = new RDOItems(this);
            Folders = new RDOFolders(this);
        }

        public string EntryID { get; }
        public string Name { get; set; }
        public string Description { get; set; }
        public RDOItems Items { get; }
        public RDOFolders Folders { get; }

        public void Save() { }

        public void Delete()
        {
            parent.Folders.list.Remove(this);
        }

        internal static string NewEntryID()
        {
            return Guid.NewGuid().ToString("N").ToUpperInvariant();
        }
    }

    public class RDOFolders : IEnumerable
    {
        internal readonly List<RDOFolder> list = new List<RDOFolder>();
        readonly RDOFolder owner;

        internal RDOFolders(RDOFolder owner)
        {
            this.owner = owner;
        }

        public int Count { get { return list.Count; } }

        public RDOFolder this[int index] { get { return list[index - 1]; } }

        public RDOFolder Add(string name, object type)
        {
            if (list.Any(x => String.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new COMException("MAPI_E_COLLISION: a folder named " + name + " exists", unchecked((int)0x80040604));
            }
            RDOFolder folder = new RDOFolder(RDOFolder.NewEntryID(), name, owner);
            list.Add(folder);
            return folder;
        }

        // Walks the live list by position, as a COM collection's enumerator does: a folder deleted
        // inside the loop moves the next one into its place.
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < list.Count; i++)
            {
                yield return list[i];
            }
        }
    }

    public class RDOItems : IEnumerable
    {
        internal readonly List<RDOAppointmentItem> list = new List<RDOAppointmentItem>();
        internal readonly RDOFolder folder;

        internal RDOItems(RDOFolder folder)
        {
            this.folder = folder;
        }

        public int Count { get { return list.Count; } }

        // The new item enters the folder when it is saved.
        public RDOAppointmentItem Add(object type)
        {
            return new RDOAppointmentItem(this);
        }

        // Understands the one filter RDOUtil uses: SELECT * from Folder WHERE EntryID = '...'.
        public RDOAppointmentItem Find(string filter)
        {
            Match m = Regex.Match(filter, @"EntryID\s*=\s*'((?:[^']|'')*)'", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                throw new COMException("Unsupported filter: " + filter, unchecked((int)0x80040102));
            }
            string entryID = m.Groups[1].Value.Replace("''", "'");
            return list.FirstOrDefault(x => x.EntryID == entryID)?.copy();
        }

        // Hands out copies, as each read of a MAPI message does: a change stays on its copy until
        // that copy is saved.
        public IEnumerator GetEnumerator()
        {
            return list.Select(x => x.copy()).ToList().GetEnumerator();
        }
    }
}
