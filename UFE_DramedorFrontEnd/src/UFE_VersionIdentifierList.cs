/*
 * Keeps a list of identifiers, each made of a major and a minor number with a short and a friendly
 * name, and looks them up by that pair. An identifier registers itself in the list given to its
 * constructor, and a pair already present makes the constructor throw IndexOutOfRangeException.
 * Lookups scan the list in order and, on a miss, return a new unregistered identifier named
 * Unknown instead of null.
 */
using System;
using System.Collections.Generic;

namespace UFE_DramedorFrontEnd
{
    public class UFE_VersionIdentifierList
    {
        /// <summary>
        /// Class used to represent extra versioning informations through an unsigned 16 bits identifier
        /// </summary>
        public class VersionIdentifier
        {
            /// <summary>
            /// Id is MajorId alone, so 3.0 and 3.1 report the same Id; matching always uses both
            /// numbers.
            /// </summary>
            public ushort Id { get { return MajorId; } }

            public ushort MajorId { get; }
            public ushort MinorId { get; }
            public string ShortName { get; }
            public string FriendlyName { get; }

            /// <summary>
            /// Version identifier constructor
            /// </summary>
            /// <param name="x_id">identifier</param>
            /// <param name="x_shortName">Short name</param>
            /// <param name="x_friendlyName">Friendly name</param>
            public VersionIdentifier(UFE_VersionIdentifierList x_list, ushort x_id, string x_shortName, string x_friendlyName)
            {
                MajorId = x_id;
                // The minor number defaults to 0, which is what GetIdentifier(x_id) searches for.
                MinorId = 0;
                ShortName = x_shortName;
                FriendlyName = x_friendlyName;
                // Registration runs after the fields are set, because Add compares them. A null
                // list leaves the identifier standalone, which is how the GetIdentifier fallback
                // uses it.
                if (x_list != null && !x_list.Add(this))
                    throw new IndexOutOfRangeException(string.Format("The id '{0}' is already used in the list '{1}'", x_id, x_list.ToString()));
            }

            /// <summary>
            /// Version identifier constructor
            /// </summary>
            /// <param name="x_majorId">major identifier</param>
            /// <param name="x_minorId">minor identifier</param>
            /// <param name="x_shortName">Short name</param>
            /// <param name="x_friendlyName">Friendly name</param>
            public VersionIdentifier(UFE_VersionIdentifierList x_list, ushort x_majorId, ushort x_minorId, string x_shortName, string x_friendlyName)
            {
                MajorId = x_majorId;
                MinorId = x_minorId;
                ShortName = x_shortName;
                FriendlyName = x_friendlyName;
                if (x_list != null && !x_list.Add(this))
                    throw new IndexOutOfRangeException(string.Format("The id '{0}.{1}' is already used in the list '{2}'", x_majorId, x_minorId, x_list.ToString()));
            }
        }

        /// <summary>
        /// Returns the internal list itself through a read-only interface, so it reflects later
        /// additions.
        /// </summary>
        internal IReadOnlyList<VersionIdentifier> Identifiers { get { return m_list; } }

        private List<VersionIdentifier> m_list;

        public UFE_VersionIdentifierList()
        {
            m_list = new List<VersionIdentifier>();
        }

        public VersionIdentifier GetIdentifier(ushort x_id)
        {
            return GetIdentifier(x_id, 0);
        }

        public VersionIdentifier GetIdentifier(ushort x_majorId, ushort x_minorId)
        {
            int found = 0;
            for (; found < m_list.Count; ++found)
                if (m_list[found].MajorId == x_majorId && m_list[found].MinorId == x_minorId)
                    break;
            if (found < m_list.Count)
                return m_list[found];
            // A miss builds a fresh identifier each time without adding it, so calling
            // GetIdentifier(9, 2) twice gives two distinct objects, both 9.2 and both named
            // Unknown.
            return new VersionIdentifier(null, x_majorId, x_minorId, "Unknown", "Unknown Identifier");
        }

        internal bool Add(VersionIdentifier x_id)
        {
            bool added = false;
            int found = 0;
            for(; found < m_list.Count; ++found)
                if (m_list[found].MajorId == x_id.MajorId && m_list[found].MinorId == x_id.MinorId)
                    break;
            // found reaches Count only when no entry has the same pair; a duplicate leaves the
            // list unchanged and returns false.
            if (found == m_list.Count)
            {
                m_list.Add(x_id);
                added = true;
            }
            return added;
        }
    }
}
