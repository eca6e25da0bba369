/*
 * Describes which versions match a search for one Guid and combines such descriptions with set
 * algebra. posList holds included versions, where null means all versions; negList holds excluded
 * versions, where null means nothing matches. And, Or and Not each call Optimize on their inputs,
 * which changes those inputs in place, and return a new optimized list. Ordering and equality
 * compare only the Guid, which lets SearchHelper and MergeResults run sorted merges over result
 * streams.
 */
using System;
using System.Collections.Generic;
using MelnoTec.Common;

namespace MelnoTec.DMS
{
    internal class VersionList : IComparable, IComparable<VersionList>, IComparable<Guid>
    {
        /// <summary>
        /// The matched set is posList (or all versions when it is null) minus negList, and it is
        /// empty when negList is null. For example, posList null with negList {3} means every
        /// version but 3, and posList {1, 2} with negList {} means versions 1 and 2.
        /// </summary>
        private HashSet<CKVersion> posList, negList;

        public Guid Guid { get; private set;}

        public bool IsNegVersion(CKVersion ver)
        {
           return ((negList == null) || negList.Contains(ver));
        }

        /// <summary>
        /// Empty when everything is excluded, or when both lists are empty sets so that no explicit
        /// version is included.
        /// </summary>
        public bool IsNull { get { return (negList == null) || (posList != null && negList != null && posList.Count == 0 && negList.Count == 0); } }

        public VersionList(Guid guid)
        {
            // A new list matches every version: posList is null and nothing is excluded.
            Guid = guid;
            posList = null;
            negList = new HashSet<CKVersion>();
        }

        public void AddPosVersion(CKVersion ver)
        {
            // CKVersion.Zero widens the list back to all versions and drops any explicit ones
            // collected so far.
            if (ver == CKVersion.Zero)
            {
                posList = null;
                return;
            }
            if (posList == null)
                posList = new HashSet<CKVersion>();

            posList.Add(ver);
        }

        private void AddNegVersion(CKVersion ver)
        {
            if (negList != null)
                negList.Add(ver);
        }

        public IEnumerable<CKVersion> GetVersions()
        {
            // All versions are reported as the single entry CKVersion.Zero.
            if (posList == null)
                yield return CKVersion.Zero;
            else
            {
                foreach (CKVersion ver in posList)
                    yield return ver;
            }
        }

        public IEnumerable<CKVersion> GetNegativeVersions()
        {
            if (negList != null)
            {
                foreach (CKVersion ver in negList)
                    yield return ver;
            }
        }

        public static VersionList And(VersionList a, VersionList b)
        {
            a.Optimize();
            b.Optimize();

            if (b.Guid != a.Guid)
                throw new SearchException(-217, "Wrong GUID");

            VersionList vl = new VersionList(a.Guid);

            /* Add negative values */
            if (b.negList == null || a.negList == null)
                vl.negList = null;
            else if (b.negList.Count == 0)
                vl.negList = new HashSet<CKVersion>(a.negList);
            else if (a.negList.Count == 0)
                vl.negList = new HashSet<CKVersion>(b.negList);
            else
            {
                foreach (CKVersion ver in b.negList)
                    vl.AddNegVersion(ver);
                foreach (CKVersion ver in a.negList)
                    vl.AddNegVersion(ver);
            }

            /* Add positive values */
            if (b.posList == null)
            {
                if (a.posList != null)
                    vl.posList = new HashSet<CKVersion>(a.posList);
                else
                    vl.posList = null;
            }
            else if (a.posList == null)
                vl.posList = new HashSet<CKVersion>(b.posList);
            else
            {
                vl.posList = new HashSet<CKVersion>();

                foreach (CKVersion ver in b.posList)
                {
                    if (a.posList.Contains(ver))
                        vl.AddPosVersion(ver);
                }
            }

            vl.Optimize();

            return vl;
        }

        public static VersionList AndNot(VersionList a, VersionList b)
        {
            // Computes a minus b as the intersection of a with the complement of b.
            return VersionList.And(a, VersionList.Not(b));
        }

        public static VersionList Or(VersionList a, VersionList b)
        {
            a.Optimize();
            b.Optimize();

            if (b.Guid != a.Guid)
                throw new SearchException(-217, "Wrong GUID");

            VersionList vl = new VersionList(b.Guid);

            /* Add positive values */
            if (a.posList == null || b.posList == null)
                vl.posList = null;
            else
            {
                foreach (CKVersion ver in a.posList)
                    vl.AddPosVersion(ver);
                foreach (CKVersion ver in b.posList)
                    vl.AddPosVersion(ver);
            }

            /* Add negative values */
            if (a.negList == null)
            {
                if (b.negList != null)
                    vl.negList = new HashSet<CKVersion>(b.negList);
                else
                    vl.negList = null;
            }
            else if (b.negList == null)
                vl.negList = new HashSet<CKVersion>(a.negList);
            else
            {
                // When one side is all-except and the other explicit, only the exclusions the
                // explicit side does not cover remain; for example, all but {3, 4} OR {3} gives
                // all but {4}. When both are all-except, a version stays excluded only if both
                // exclude it.
                if (a.posList == null && b.posList != null)
                {
                    foreach (CKVersion ver in a.negList)
                    {
                        if (!b.posList.Contains(ver))
                            vl.negList.Add(ver);
                    }
                }
                else if (b.posList == null && a.posList != null)
                {
                    foreach (CKVersion ver in b.negList)
                    {
                        if (!a.posList.Contains(ver))
                            vl.negList.Add(ver);
                    }
                }
                else
                {
                    foreach (CKVersion ver in b.negList)
                    {
                        if (a.negList.Contains(ver))
                            vl.negList.Add(ver);
                    }
                }
            }

            vl.Optimize();

            return vl;
        }

        /// <summary>
        /// Normalizes so that an explicit posList never keeps exclusions. Excluded versions are
        /// removed from posList and negList becomes empty; if posList runs out instead, it becomes
        /// empty and negList null. For example, {1, 2} with negList {2} becomes {1} with negList
        /// {}.
        /// </summary>
        private void Optimize()
        {
            if(negList != null)
            {
                if(posList != null)
                {
                    bool clearAll = false;

                    foreach(CKVersion ver in negList)
                    {
                        if(posList.Contains(ver))
                        {
                            posList.Remove(ver);

                            if (posList.Count == 0)
                            {
                                clearAll = true;
                                break;
                            }
                        }
                    }

                    if(clearAll)
                    {
                        posList = new HashSet<CKVersion>();
                        negList = null;
                    }
                    else
                        negList = new HashSet<CKVersion>();
                }
            }
            else if(posList != null)
                posList.Clear();
        }

        public static VersionList Not(VersionList a)
        {
            a.Optimize();
            VersionList vl = new VersionList(a.Guid);

            // Takes the complement: nothing becomes all, all becomes nothing, an explicit set
            // becomes all except those versions, and all except a set becomes that set.
            if (a.IsNull)
            { /* NULL => ALL */
                vl.posList = null;
                vl.negList = new HashSet<CKVersion>();
            }
            else if (a.negList != null && a.negList.Count == 0)
            { /* ALL - a = NOT a */
                vl.posList = null;

                if (a.posList == null)
                    vl.negList = null;
                else
                    vl.negList = new HashSet<CKVersion>(a.posList);
            }
            else if (a.posList == null)
            { /* ALL - ALL\b = b */
                vl.posList = new HashSet<CKVersion>(a.negList);
                vl.negList = new HashSet<CKVersion>();
            }
            else
            {
                vl.posList = null;
                vl.negList = new HashSet<CKVersion>(a.posList);
            }

            vl.Optimize();

            return vl;
        }

        /// <summary>
        /// Equality, like CompareTo and GetHashCode, looks only at the Guid, so lists with the same
        /// Guid but different versions are equal. An argument that is not a VersionList, including
        /// null, throws ArgumentException.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is VersionList))
                throw new ArgumentException("object is not an VersionList");

            return CompareTo((VersionList)obj) == 0;
        }

        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }

        public int CompareTo(VersionList other)
        {
            if (other == null) return 1;

            return CompareTo(other.Guid);
        }

        public int CompareTo(Guid other)
        {
            return Guid.CompareTo(other);
        }

        public int CompareTo(object obj)
        {
            if (!(obj is VersionList))
                throw new ArgumentException("object is not an VersionList");

            return CompareTo((VersionList)obj);
        }

        /// <summary>
        /// Prints the included part (ALL or the versions in braces), then ';', then the excluded
        /// part the same way; an empty list prints "NULL;".
        /// </summary>
        public override string ToString()
        {
            if (IsNull)
                return "NULL;";

            string rtn = "";

            if (posList == null)
                rtn += "ALL";
            else
            {
                rtn += "{";
                foreach (CKVersion ver in posList)
                    rtn += ver + " ";
                rtn += "}";
            }
            rtn += ";";

            if (negList == null)
                rtn += "ALL";
            else
            {
                rtn += "{";
                foreach (CKVersion ver in negList)
                    rtn += ver + " ";
                rtn += "}";
            }

            return rtn;
        }

        /// <summary>
        /// Merges two Guid-sorted streams into one sorted stream and combines entries with the same
        /// Guid through Or. When Guids tie, the second stream's entry is taken first.
        /// </summary>
        public static IEnumerable<VersionList> MergeResults(IEnumerable<VersionList> n1, IEnumerable<VersionList> n2)
        {
            using (IEnumerator<VersionList> e1 = n1.GetEnumerator())
            using (IEnumerator<VersionList> e2 = n2.GetEnumerator())
            {
                // A placeholder start value that the Guid.Empty checks keep from being yielded.
                VersionList curr = new VersionList(new Guid());
                bool hasE1 = e1.MoveNext();
                bool hasE2 = e2.MoveNext();

                while (hasE1 || hasE2)
                {
                    VersionList vl;

                    if (!hasE1)
                    {
                        vl = e2.Current;
                        hasE2 = e2.MoveNext();
                    }
                    else if (!hasE2)
                    {
                        vl = e1.Current;
                        hasE1 = e1.MoveNext();
                    }
                    else if (e1.Current.CompareTo(e2.Current) < 0)
                    {
                        vl = e1.Current;
                        hasE1 = e1.MoveNext();
                    }
                    else
                    {
                        vl = e2.Current;
                        hasE2 = e2.MoveNext();
                    }

                    if (vl.Equals(curr))
                    {
                        // Entries for the same Guid are combined with Or, which also handles
                        // negated versions and NULL lists.
                        curr = Or(curr, vl);
                    }
                    else
                    {
                        // A new Guid closes the current group, so its combined entry is emitted
                        // before the next group starts.
                        if (curr.CompareTo(Guid.Empty) != 0)
                            yield return curr;

                        curr = vl;
                    }
                }

                if (curr.CompareTo(Guid.Empty) != 0)
                    yield return curr;
            }
        }
    }
}
