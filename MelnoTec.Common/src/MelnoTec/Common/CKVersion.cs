using System;
using System.Collections;

namespace MelnoTec.Common
{
    /// <summary>
    /// CKVersion ermöglicht den Vergleich von "Versionsnummern"
    /// (Major.Minor.Patch.Build) untereinander. Da die einzelnen
    /// Versionsteile in Form von eigenen Variablen abgelegt sind,
    /// können die Teile auch einzel gesetzt werden.
    /// Mit der Property IsZero kann abgefragt
    /// werden, ob die Version "0.0.0.0" ist.
    /// </summary>
    public class CKVersion : ICloneable, IComparable, IComparable<CKVersion>, IEquatable<CKVersion>
    {
        /// <summary>
        /// Shared and read-only. Assigning any of its parts throws NotSupportedException.
        /// </summary>
        public static readonly CKVersion Zero = new CKVersion(0, 0, 0, 0, true);
        private bool _readonly = false;
        private uint _major = 0;
        private uint _minor = 0;
        private uint _patch = 0;
        private uint _build = 0;

        /// <summary>
        /// Erstellt ein Versions-Objekt mit dem Wert 0.0.0.0.
        /// Die Versionsnummer muss später noch einzeln gesetzt werden.
        /// </summary>
        public CKVersion()
        {
            Major = 0;
            Minor = 0;
            Patch = 0;
            Build = 0;
        }

        /// <summary>
        /// Erstellt ein Versions-Objekt mit der in der Form "major.minor.patch" als string übergebenen Versionsnummer.
        /// Die Versionsnummer wird anhand dieser Parameter erstellt.
        /// </summary>
        /// <param name="str">Versionsnummer als String</param>
        public CKVersion(string str)
        {
            Major = 0;
            Minor = 0;
            Patch = 0;
            Build = 0;

            // Null or empty input leaves 0.0.0.0.
            if (string.IsNullOrEmpty(str))
                return;

            string[] sections = str.Split(new char[] { '.' });

            if (sections.GetLength(0) >= 1)
            {
                uint u = 0;

                if (uint.TryParse(sections[0], out u))
                    Major = u;
                else
                    return;
            }

            if (sections.GetLength(0) >= 2)
            {
                uint u = 0;

                if (uint.TryParse(sections[1], out u))
                    Minor = u;
                else
                    return;
            }

            if (sections.GetLength(0) >= 3)
            {
                uint u = 0;

                if (uint.TryParse(sections[2], out u))
                    Patch = u;
                else
                    return;
            }

            if (sections.GetLength(0) >= 4)
            {
                uint u = 0;

                if (uint.TryParse(sections[3], out u))
                    Build = u;
                else
                    return;
            }
        }

        /// <summary>
        /// Erstellt ein Versions-Objekt mit den angegebenen Parametern.
        /// Die Versionsnummer wird anhand dieser Parameter erstellt.
        /// </summary>
        /// <param name="major">erste Zahl</param>
        /// <param name="minor">zweite Zahl</param>
        /// <param name="patch">dritte Zahl</param>
        /// <param name="build">vierte Zahl</param>
        public CKVersion(uint major, uint minor, uint patch, uint build)
        {
            Major = major;
            Minor = minor;
            Patch = patch;
            Build = build;
        }

        private CKVersion(uint major, uint minor, uint patch, uint build, bool readOnly)
            : this(major, minor, patch, build)
        {
            // The flag is set only after the chained constructor has assigned the parts, since the
            // setters would otherwise throw.
            _readonly = readOnly;
        }

        /// <summary>
        /// Erstellt ein neues Versions-Objekt anhand eines existenten.
        /// </summary>
        /// <param name="ver">Referenz auf das zu kopierende Versions-Objekt</param>
        public CKVersion(CKVersion ver)
        {
            // The copy is always writable, even when ver is read-only.
            Major = ver.Major;
            Minor = ver.Minor;
            Patch = ver.Patch;
            Build = ver.Build;
        }

        #region get Properties

        /// <summary>
        /// Property zum erfragen/setzen der 1. Zahl einer Versionsangabe der Syntax Major.Minor.Patch.Build
        /// </summary>
        public uint Major
        {
            get
            {
                return _major;
            }
            set
            {
                if (_readonly)
                {
                    throw new NotSupportedException();
                }
                _major = value;
            }
        }

        /// <summary>
        /// Property zum erfragen/setzen der 2. Zahl einer Versionsangabe der Syntax Major.Minor.Patch.Build
        /// </summary>
        public uint Minor
        {
            get
            {
                return _minor;
            }
            set
            {
                if (_readonly)
                {
                    throw new NotSupportedException();
                }
                _minor = value;
            }
        }

        /// <summary>
        /// Property zum erfragen/setzen der 3. Zahl einer Versionsangabe der Syntax Major.Minor.Patch.Build
        /// </summary>
        public uint Patch
        {
            get
            {
                return _patch;
            }
            set
            {
                if (_readonly)
                {
                    throw new NotSupportedException();
                }
                _patch = value;
            }
        }

        /// <summary>
        /// Property zum erfragen/setzen der 4. Zahl einer Versionsangabe der Syntax Major.Minor.Patch.Build
        /// </summary>
        public uint Build
        {
            get
            {
                return _build;
            }
            set
            {
                if (_readonly)
                {
                    throw new NotSupportedException();
                }
                _build = value;
            }
        }

        #endregion

        /// <summary>
        /// Adds increment to this version in place, part by part within the first "fields" parts
        /// (Major first). Returns true, changing nothing, when a part would pass its maximum.
        /// </summary>
        public bool Increment(CKVersion increment, int fields)
        {
            ulong[] sum = { (ulong)Major + increment.Major, (ulong)Minor + increment.Minor, (ulong)Patch + increment.Patch, (ulong)Build + increment.Build };
            for (int i = 0; i < fields && i < sum.Length; i++)
            {
                if (sum[i] > uint.MaxValue)
                    return true;
            }
            if (fields > 0) Major = (uint)sum[0];
            if (fields > 1) Minor = (uint)sum[1];
            if (fields > 2) Patch = (uint)sum[2];
            if (fields > 3) Build = (uint)sum[3];
            return false;
        }

        /// <summary>
        /// Fragt ab, ob das Versionsobjekt eine höhere Versionsnummer hat als das als Parameter angegebene Objekt.
        /// </summary>
        /// <param name="ver">das Versionsobjekt, zu dem verglichen werden soll</param>
        /// <returns>true wenn das Objekt höher als "ver" ist, false wenn es gleich oder niedriger ist</returns>
        public bool IsHigher(CKVersion ver)
        {
            if (Major > ver.Major)
                return true;
            if (Major < ver.Major)
                return false;

            if (Minor > ver.Minor)
                return true;
            if (Minor < ver.Minor)
                return false;

            if (Patch > ver.Patch)
                return true;
            if (Patch < ver.Patch)
                return false;

            if (Build > ver.Build)
                return true;
            return false;
        }

        /// <summary>
        /// Gibt ein Versionsobjekt mit dem höchsten Wert zurück (uint.MaxValue.uint.MaxValue.uint.MaxValue.uint.MaxValue).
        /// </summary>
        public static CKVersion MaxValue
        { get { return new CKVersion(uint.MaxValue, uint.MaxValue, uint.MaxValue, uint.MaxValue, true); } }

        /// <summary>
        /// Überprüft zwei Versions-Objekte auf Gleichheit.
        /// </summary>
        /// <param name="obj">zu vergleichendes Versions-Objekt</param>
        /// <returns>Gibt 'true' zurück wenn die Versions-Objekte gleich sind.
        /// Ansonsten 'false'.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is CKVersion))
                return false;

            return this.Equals((CKVersion)obj);
        }

        /// <summary>
        /// Überprüft zwei Versions-Objekte auf Gleichheit.
        /// </summary>
        /// <param name="ver">zu vergleichendes Versions-Objekt</param>
        /// <returns>Gibt 'true' zurück wenn die Versions-Objekte gleich sind.
        /// Ansonsten 'false'.</returns>
        public bool Equals(CKVersion ver)
        {
            if (ver == null)
                return false;

            if (Major == ver.Major &&
                Minor == ver.Minor &&
                Patch == ver.Patch &&
                Build == ver.Build)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Vergleichsfunktion zweier Versionen
        /// </summary>
        /// <param name="ver">zu vergleichendes Objekt</param>
        /// <returns>-1 = minor, 0 = gleich, 1 = größer</returns>
        public int CompareTo(CKVersion ver)
        {
            if (ver == null)
            {
                // A null argument throws ArgumentException rather than sorting first.
                throw new ArgumentException();
            }

            if (this.Equals(ver))
            {
                return 0;
            }

            if (this.IsHigher(ver))
            {
                return 1;
            }

            return -1;
        }

        /// <summary>
        /// Vergleichsfunktion zweier Versionen
        /// </summary>
        /// <param name="ver">zu vergleichendes Objekt</param>
        /// <returns>-1 = minor, 0 = gleich, 1 = größer</returns>
        public int CompareTo(object ver)
        {
            if (ver == null || !(ver is CKVersion))
            {
                throw new ArgumentException();
            }

            return this.CompareTo((CKVersion)ver);
        }

        /// <summary>
        /// Ermittelt den Hashcode des Versions-Objektes
        /// </summary>
        /// <returns>Den Hashcode des Versions-Objektes</returns>
        public override int GetHashCode()
        {
            // Equal parts give equal strings, so this agrees with Equals. Changing a part changes
            // the hash code, so an instance should not be changed while it is a dictionary key.
            return this.ToString().GetHashCode();
        }

        /// <summary>
        /// Überprüft, ob gúltige Versionsangaben gemacht worden sind.
        /// </summary>
        /// <returns>Gibt 'false' zurück wenn Versionsangaben mit einem Wert
        /// größer 0 gemacht worden sind. Ansonsten 'true'.</returns>
        public bool IsZero
        {
            get
            {
                if (Major == 0 && Minor == 0 && Patch == 0 && Build == 0)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// konvertiert die Versionsangaben in einen String
        /// </summary>
        /// <returns>Gibt die Versionsangaben in der Form 1.0.1.0 zurück.</returns>
        public override string ToString()
        {
            return string.Concat(this._major, ".", this._minor, ".", this._patch, ".", this._build);
        }

        /// <summary>
        /// Retorniert den Versionsstring des Version-Objektes. Anzahl der Zeichen pro Zahl kann angegeben werden.
        /// </summary>
        /// <param name="charPerValue">Anzahl der Zeichen pro Versionsabschnitt (min=1,max=10)</param>
        /// <returns>den Version-String (z.B. 0001.0124.0159.0000)</returns>
        public string ToString(int charPerValue)
        {
            return ToString(charPerValue, 4);
        }

        /// <summary>
        /// Retorniert den Versionsstring des Version-Objektes. Anzahl der Zeichen pro Zahl kann angegeben werden.
        /// </summary>
        /// <param name="charPerValue">Anzahl der Zeichen pro Versionsabschnitt (min=1,max=10)</param>
        /// <param name="numDisplayedFields">Anzahl der Felder die dargestellt werden sollen</param>
        /// <returns>den Version-String (z.B. 0001.0124.0159.0000)</returns>
        public string ToString(int charPerValue, int numDisplayedFields)
        {
            // Both arguments are clamped: the number of fields to 1..4 and the width to 1..10.
            numDisplayedFields = Math.Max(1, Math.Min(4, numDisplayedFields));
            charPerValue = Math.Max(1, Math.Min(10, charPerValue));

            string value = string.Empty;
            string format = string.Format("{{0:{0}}}", "0000000000".Substring(0, charPerValue));
            value = string.Format(format, _major);

            if (numDisplayedFields >= 2)
            {
                value += "." + string.Format(format, _minor);
            }
            if (numDisplayedFields >= 3)
            {
                value += "." + string.Format(format, _patch);
            }
            if (numDisplayedFields == 4)
            {
                value += "." + string.Format(format, _build);
            }

            return value;
        }

        /// <summary>
        /// Retorniert den Versionsstring des als string übergebenen Version-Objektes.
        /// </summary>
        /// <param name="version">Versions-String im Format Major.Minor.Patch.Build</param>
        /// <returns>den Version-String (z.B. 1.124.159.0)</returns>
        public static string ToString(string version)
        {
            return ToString(version, 1);
        }

        /// <summary>
        /// Retorniert den Versionsstring des als string übergebenen Version-Objektes. Anzahl der Zeichen pro Zahl kann angegeben werden.
        /// </summary>
        /// <param name="version">Versions-String im Format Major.Minor.Patch.Build</param>
        /// <param name="charPerValue">Anzahl der Zeichen pro Versionsabschnitt (min=1,max=10)</param>
        /// <returns>den Version-String (z.B. 0001.0124.0159.0000)</returns>
        public static string ToString(string version, int charPerValue)
        {
            CKVersion size = new CKVersion(version);
            return size.ToString(charPerValue);
        }

        /// <summary>
        /// Retorniert den Versionsstring des als string übergebenen Version-Objektes. Anzahl der Zeichen pro Zahl kann angegeben werden.
        /// </summary>
        /// <param name="version">Versions-String im Format Major.Minor.Patch.Build</param>
        /// <param name="charPerValue">Anzahl der Zeichen pro Versionsabschnitt (min=1,max=10)</param>
        /// <param name="numDisplayedFields">Anzahl der Felder die dargestellt werden sollen</param>
        /// <returns>den Version-String (z.B. 0001.0124.0159.0000)</returns>
        public static string ToString(string version, int charPerValue, int numDisplayedFields)
        {
            CKVersion size = new CKVersion(version);
            return size.ToString(charPerValue, numDisplayedFields);
        }

        #region ICloneable Members

        /// <summary>
        /// Kopieren des Versions-Objektes.
        /// </summary>
        /// <returns>eine Kopie des Versions-Objektes</returns>
        public object Clone()
        {
            // The round trip through the string gives a writable copy, even of Zero or MaxValue.
            return new CKVersion(this.ToString());
        }

        #endregion

        #region overloaded Operators

        /// <summary>
        /// Überprüft, ob 2 Versionsobjekte gleich sind.
        /// </summary>
        /// <param name="a">Versionsobjekt 1 (fürs Gleichheit überprüfen)</param>
        /// <param name="b">Versionsobjekt 2 (fürs Gleichheit überprüfen)</param>
        /// <returns>true wenn die Versionsobjekte gleich sind, ansonsten false.</returns>
        public static bool operator ==(CKVersion a, CKVersion b)
        {
            // This also makes two nulls equal. The casts below avoid calling this operator
            // recursively.
            if (object.ReferenceEquals(a, b))
                return true;

            if (((object)a == null) || ((object)b == null))
                return false;

            return a.Equals(b);
        }

        /// <summary>
        /// Überprüft, ob 2 Versionsobjekte ungleich sind.
        /// </summary>
        /// <param name="a">Versionsobjekt 1 (fürs Ungleichheit überprüfen)</param>
        /// <param name="b">Versionsobjekt 2 (fürs Ungleichheit überprüfen)</param>
        /// <returns>true wenn die Versionsobjekte ungleich sind, ansonsten false.</returns>
        public static bool operator !=(CKVersion a, CKVersion b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Inkrementiert (addiert) 2 Versionsobjekte.
        /// </summary>
        /// <param name="a">Versionsobjekt 1 (zum inkrementieren :) )</param>
        /// <param name="b">Versionsobjekt 2</param>
        /// <returns>das inkrementierte (erhöhte) Versionsobjekt 1</returns>
        public static CKVersion operator +(CKVersion a, CKVersion b) // Add b to a
        {
            // Parts are added one by one into a new writable instance. In the default unchecked
            // context, a sum beyond uint.MaxValue wraps, so 4294967295 + 1 gives 0.
            return new CKVersion(
                a.Major + b.Major,
                a.Minor + b.Minor,
                a.Patch + b.Patch,
                a.Build + b.Build);
        }

        /// <summary>
        /// Fragt ab, ob das Versionsobjekt a eine höhere Versionsnummer hat als das Objekt b.
        /// </summary>
        /// <param name="a">das Versionsobjekt, zu dem verglichen werden soll (Objekt muß auf der linken Seite stehen)</param>
        /// <param name="b">das Versionsobjekt, das zum Vergleich verwendet wird</param>
        /// <returns>true wenn das Objekt höher als "ver" ist, false wenn es gleich oder niedriger ist</returns>
        public static bool operator >(CKVersion a, CKVersion b) // compare the two expressions
        {
            // Unlike ==, all ordering operators throw on null.
            if ((object)a == null || (object)b == null)
                throw new ArgumentNullException();

            return a.IsHigher(b);
        }

        /// <summary>
        /// Fragt ab, ob das Versionsobjekt a eine höhere Versionsnummer hat als das Objekt b.
        /// </summary>
        /// <param name="a">das Versionsobjekt, zu dem verglichen werden soll (Objekt muß auf der linken Seite stehen)</param>
        /// <param name="b">das Versionsobjekt, das zum Vergleich verwendet wird</param>
        /// <returns>true wenn das Objekt höher oder gleich als "ver" ist, false wenn es gleich oder niedriger ist</returns>
        public static bool operator >=(CKVersion a, CKVersion b) // compare the two expressions
        {
            if ((object)a == null || (object)b == null)
                throw new ArgumentNullException();

            // a >= b is defined as "b is not higher than a".
            return !(b.IsHigher(a));
        }

        /// <summary>
        /// Fragt ab, ob das Versionsobjekt a eine niedrigere Versionsnummer hat als das Objekt b.
        /// </summary>
        /// <param name="a">das Versionsobjekt, zu dem verglichen werden soll (Objekt muß auf der linken Seite stehen)</param>
        /// <param name="b">das Versionsobjekt, das zum Vergleich verwendet wird</param>
        /// <returns>true wenn das Objekt niedriger als "ver" ist, false wenn es gleich oder höher ist</returns>
        public static bool operator <(CKVersion a, CKVersion b) // compare the two expressions
        {
            if ((object)a == null || (object)b == null)
                throw new ArgumentNullException();

            return b.IsHigher(a);
        }

        /// <summary>
        /// Fragt ab, ob das Versionsobjekt a eine niedrigere Versionsnummer hat als das Objekt b.
        /// </summary>
        /// <param name="a">das Versionsobjekt, zu dem verglichen werden soll (Objekt muß auf der linken Seite stehen)</param>
        /// <param name="b">das Versionsobjekt, das zum Vergleich verwendet wird</param>
        /// <returns>true wenn das Objekt niedriger oder gleich als "ver" ist, false wenn es höher ist</returns>
        public static bool operator <=(CKVersion a, CKVersion b) // compare the two expressions
        {
            if ((object)a == null || (object)b == null)
                throw new ArgumentNullException();

            // a <= b is defined as "a is not higher than b".
            return !(a.IsHigher(b));
        }

        #endregion

        #region embedded classes

        /// <summary>
        /// Comparer für das Sortieren von Versionsbezeichnungen.
        /// </summary>
        public class AscendingComparer : IComparer
        {
            public AscendingComparer()
            {
            }

            public int Compare(object objA, object objB)
            {
                // Both arguments are parsed from ToString. A null element throws.
                CKVersion verA = new CKVersion(objA.ToString());
                CKVersion verB = new CKVersion(objB.ToString());

                int ret = 0;
                if (verA.IsZero && verB.IsZero) // if both(A and B) are "" (empty strings)
                    return (objA.ToString()).CompareTo(objB.ToString());
                else if (verA.IsZero) // if A is "" (empty string) and B is a Version # string
                    return 1;
                else if (verB.IsZero) // if B is "" (empty string) and A is a Version # string
                    return -1;

                if (verA.Equals(verB))
                    ret = 0;
                else if (verA.IsHigher(verB))
                    ret = 1;
                else
                    ret = -1;
                return ret;
            }
        }

        #endregion
    }
}
