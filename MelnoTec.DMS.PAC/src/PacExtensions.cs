/*
 * Builds field records (id, text, flags) for files and file versions from their stored FieldData
 * plus values derived from their metadata, and turns DateTime values into microsecond Unix
 * timestamps. Field ids and the date format string are never literals; each comes from
 * StringResolver.Lookup with one of the key constants. The public enumerators either return every
 * field (null id) or only the fields with one id, and they fall back to the private builders for
 * derived values. ToMonotonicMicroseconds keeps a static last value behind a lock so that its
 * results across all callers keep increasing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.DMS.PAC;

internal static class PacExtensions
{
    /// <summary>
    /// Each key is passed to StringResolver.Lookup, and ids are matched as looked-up strings, so a
    /// builder and the enumerator branch that selects it must use the same key.
    /// </summary>
    private const int DateFormatKey = 1067619965;
    private const int StatusFieldKey = 1067620336;
    private const int CreationDateFieldKey = 1067619657;
    private const int CreatorFieldKey = 1067619403;
    private const int ModificationDateFieldKey = 1067619644;
    private const int ModifyingUserFieldKey = 1067619390;
    private const int ArchivalDateFieldKey = 1067619607;
    private const int ArchivingUserFieldKey = 1067619345;
    private const int ExpirationDateFieldKey = 1067619728;
    private const int VersionCreationDateFieldKey = 1067619786;
    private const int VersionCreatorFieldKey = 1067619524;

    /// <summary>
    /// Last value returned by ToMonotonicMicroseconds, shared by every caller in the process; it
    /// starts at zero and only grows.
    /// </summary>
    private static ulong lastUnixTimestamp = 0;
    private static object lockObject = new object();
    /// <summary>
    /// Konvertiert ein C#-DateTime in die UNIX-Format Zeitanzeige (Timestamp since Jan. 01 1970 in Microseconds)
    /// </summary>
    public static UInt64 ToUnixMicroseconds(this DateTime p)
    {
        var unixTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // TotalMilliseconds times 1000 gives microseconds as a double, and Convert.ToUInt64 rounds
        // it to the nearest whole number; a date well before 1970 gives a negative value, which
        // makes Convert.ToUInt64 throw an OverflowException.
        return Convert.ToUInt64((p.ToUniversalTime() - unixTime).TotalMilliseconds * 1000);
    }

    /// <summary>
    /// Konvertiert ein C#-DateTime in die UNIX-Format Zeitanzeige (Timestamp since Jan. 01 1970 in Microseconds)
    /// </summary>
    public static UInt64 ToMonotonicMicroseconds(this DateTime p, UInt64 startAt)
    {
        UInt64 result;

        result = p.ToUnixMicroseconds();

        // The clamp, the comparison and the store run under one lock, so two threads cannot read
        // the same lastUnixTimestamp and both return the same value.
        lock (lockObject)
        {
            // Example: startAt 1000, clock 900 and lastUnixTimestamp 0 give 1000; a second call
            // with the same input then gives 1001 because of the next check.
            if (result < startAt)
                result = startAt;

            if (result <= lastUnixTimestamp)
                result = lastUnixTimestamp + 1;

            lastUnixTimestamp = result;
        }

        return result;
    }

    /// <summary>
    /// This is an iterator, so nothing runs until the result is enumerated, and the status is
    /// computed against DateTime.Now at that time. An id that matches no stored entry and no branch
    /// below yields an empty sequence.
    /// </summary>
    public static IEnumerable<PacFieldData> EnumerateFileFieldData(this PacFileInfo p, string fieldId)
    {
        if (fieldId == null)
        {
            foreach (var pair in p.CreateFileFieldData())
            {
                // The status field is left out only when all fields are listed; asking for the
                // status id explicitly still yields it through the last branch.
                if (pair.FieldId == StringResolver.Lookup(StatusFieldKey))
                    continue;

                yield return pair;
            }
            yield break;
        }

        // Stored entries shadow derived ones. If FieldData already holds the creator id, only
        // those entries are returned and Creator() is not built.
        if (p.FieldData != null && p.FieldData.Any(x => x.FieldId == fieldId))
        {
            foreach (var pair in p.FieldData.Where(x => x.FieldId == fieldId))
                yield return pair;
            yield break;
        }

        if (fieldId == StringResolver.Lookup(ArchivingUserFieldKey))
        {
            // Only Archived is checked, so the returned Data is null when ArchivedBy is unset.
            if (p.Archived != null)
                yield return p.ArchivingUser();
        }
        else if (fieldId == StringResolver.Lookup(ArchivalDateFieldKey))
        {
            if (p.Archived != null)
                yield return p.ArchivalDate();
        }
        else if (fieldId == StringResolver.Lookup(CreatorFieldKey))
        {
            if (p.CreatedBy != null)
                yield return p.Creator();
        }
        else if (fieldId == StringResolver.Lookup(CreationDateFieldKey))
        {
            // Created needs no guard because it is formatted directly with ToString(format), which
            // means it is a plain DateTime and not a nullable.
            yield return p.CreationDate();
        }
        else if (fieldId == StringResolver.Lookup(ModifyingUserFieldKey))
        {
            // This needs both values, which matches the nested checks in CreateFileFieldData.
            if (p.Modified != null && p.ModifiedBy != null)
                yield return p.ModifyingUser();
        }
        else if (fieldId == StringResolver.Lookup(ModificationDateFieldKey))
        {
            if (p.Modified != null)
                yield return p.ModificationDate();
        }
        else if (fieldId == StringResolver.Lookup(ExpirationDateFieldKey))
        {
            if (p.ExpirationDate != null)
                yield return p.ExpirationDateField();
        }
        else if (fieldId == StringResolver.Lookup(StatusFieldKey))
        {
            yield return p.StatusField();
        }
    }

    /// <summary>
    /// Erstellt die Feldinformtionen (FieldId & Data) der übergebenen Datei
    /// </summary>
    private static IEnumerable<PacFieldData> CreateFileFieldData(this PacFileInfo p)
    {
        //Get existing Fields
        List<PacFieldData> fieldData = new List<PacFieldData>();
        // Stored entries come first and derived ones are appended without removing duplicates, so
        // a stored id can appear next to the derived field that has the same id.
        if (p.FieldData != null)
            fieldData.AddRange(p.FieldData);

        //Create
        fieldData.Add(p.CreationDate());
        if (p.CreatedBy != null)
            fieldData.Add(p.Creator());

        //Last Modification
        if (p.Modified != null)
        {
            fieldData.Add(p.ModificationDate());
            if (p.ModifiedBy != null)
                fieldData.Add(p.ModifyingUser());
        }

        //Archival
        if (p.Archived != null)
        {
            fieldData.Add(p.ArchivalDate());
            fieldData.Add(p.ArchivingUser());
        }

        //ExpirationDate
        if (p.ExpirationDate != null)
            fieldData.Add(p.ExpirationDateField());

        //Status
        fieldData.Add(p.StatusField());

        // The list is built eagerly, so every derived value is computed when this method is
        // called, not as the caller enumerates.
        return fieldData;
    }

    /// <summary>
    /// A null ExpirationDate also makes the third comparison false, so an archived file with no
    /// expiration date falls through to the later checks.
    /// </summary>
    private static String StatusText(this PacFileInfo p)
    {
        // The checks run in order and the first match wins, so reordering changes the status text.
        // The final branch does not match when ExpirationDate is null, so the status text is then
        // empty.
        if (p.Modified == null && p.OnLastVersion == false)
            return StringResolver.Lookup(1067620267);
        else if (p.Modified != null && p.OnLastVersion == false)
            return StringResolver.Lookup(1067620281);
        else if (p.Archived != null && p.ExpirationDate > DateTime.Now)
            return StringResolver.Lookup(1067620232);
        else if (p.Archived == null && p.OnLastVersion == true)
            return StringResolver.Lookup(1067620255);
        else if (p.ExpirationDate <= DateTime.Now)
            return StringResolver.Lookup(1067619951);
        return string.Empty;
    }

    /// <summary>
    /// Every file-level builder sets FileField together with Internal; the version builders below
    /// set Internal only.
    /// </summary>
    private static PacFieldData StatusField(this PacFileInfo p)
    {
        return new PacFieldData()
        {
            FieldId = StringResolver.Lookup(StatusFieldKey),
            Data = p.StatusText(),
            Flags = PacFieldDataFlags.FileField | PacFieldDataFlags.Internal
        };
    }

    /// <summary>
    /// The date is formatted with the looked-up format string under the current culture.
    /// </summary>
    private static PacFieldData CreationDate(this PacFileInfo p)
    {
        return new PacFieldData()
        {
            FieldId = StringResolver.Lookup(CreationDateFieldKey),
            Data = p.Created.ToString(StringResolver.Lookup(DateFormatKey)),
            Flags = PacFieldDataFlags.FileField | PacFieldDataFlags.Internal
        };
    }

    private static PacFieldData Creator(this PacFileInfo p)
    {
        return new PacFieldData()
        {
            FieldId = StringResolver.Lookup(CreatorFieldKey),
            Data = p.CreatedBy,
            Flags = PacFieldDataFlags.FileField | PacFieldDataFlags.Internal
        };
    }

    /// <summary>
    /// Modified.Value throws when Modified is null; callers check Modified before they call this
    /// method.
    /// </summary>
    private static PacFieldData ModificationDate(this PacFileInfo p)
    {
        return new PacFieldData()
        {
            FieldId = StringResolver.Lookup(ModificationDateFieldKey),
            Data = p.Modified.Value.ToString(StringResolver.Lookup(DateFormatKey)),
            Flags = PacFieldDataFlags.FileField | PacFieldDataFlags.Internal
        };
    }

    private static PacFieldData ModifyingUser(this PacFileInfo p)
    {
        return new PacFieldData()
        {
            FieldId = StringResolver.Lookup(ModifyingUserFieldKey),
            Data = p.ModifiedBy,
            Flags = PacFieldDataFlags.FileField | PacFieldDataFlags.Internal
        };
    }

    private static PacFieldData ArchivalDate(this PacFileInfo p)
    {
        return new PacFieldData()
        {
            FieldId = StringResolver.Lookup(ArchivalDateFieldKey),
            Data = p.Archived.Value.ToString(StringResolver.Lookup(DateFormatKey)),
            Flags = PacFieldDataFlags.FileField | PacFieldDataFlags.Internal
        };
    }

    private static PacFieldData ArchivingUser(this PacFileInfo p)
    {
        return new PacFieldData()
        {
            FieldId = StringResolver.Lookup(ArchivingUserFieldKey),
            Data = p.ArchivedBy,
            Flags = PacFieldDataFlags.FileField | PacFieldDataFlags.Internal
        };

    }

    private static PacFieldData ExpirationDateField(this PacFileInfo p)
    {
        return new PacFieldData()
        {
            FieldId = StringResolver.Lookup(ExpirationDateFieldKey),
            Data = p.ExpirationDate.Value.ToString(StringResolver.Lookup(DateFormatKey)),
            Flags = PacFieldDataFlags.FileField | PacFieldDataFlags.Internal
        };
    }

    /// <summary>
    /// Only the Internal flag is set, which marks this as a version field and not a file field.
    /// </summary>
    private static PacFieldData CreationDateVersion(this PacVersionInfo p)
    {
        return new PacFieldData()
        {
            FieldId = StringResolver.Lookup(VersionCreationDateFieldKey),
            Data = p.Created.ToString(StringResolver.Lookup(DateFormatKey)),
            Flags = PacFieldDataFlags.Internal
        };
    }

    private static PacFieldData CreatorVersion(this PacVersionInfo p)
    {
        return new PacFieldData()
        {
            FieldId = StringResolver.Lookup(VersionCreatorFieldKey),
            Data = p.CreatedBy,
            Flags = PacFieldDataFlags.Internal
        };
    }

    /// <summary>
    /// The null-id case adds nothing to and removes nothing from what CreateVersionFieldData
    /// returns.
    /// </summary>
    public static IEnumerable<PacFieldData> EnumerateVersionFieldData(this PacVersionInfo p, string fieldId)
    {
        if (fieldId == null)
        {
            foreach (var pair in p.CreateVersionFieldData())
                yield return pair;
            yield break;
        }

        // Unlike the file variant, there is no yield break here: stored entries with a matching id
        // are returned, and then the branch below still appends the derived creator or
        // creation-date field.
        if (p.FieldData != null && p.FieldData.Any(x => x.FieldId == fieldId))
        {
            foreach (var pair in p.FieldData.Where(x => x.FieldId == fieldId))
                yield return pair;
        }

        // Any id other than these two keys yields only the stored matches from above.
        if (fieldId == StringResolver.Lookup(VersionCreatorFieldKey))
            yield return p.CreatorVersion();
        else if (fieldId == StringResolver.Lookup(VersionCreationDateFieldKey))
            yield return p.CreationDateVersion();
    }

    /// <summary>
    /// Erstellt die Felddaten der übergebenen Dateiversion
    /// </summary>
    private static IEnumerable<PacFieldData> CreateVersionFieldData(this PacVersionInfo p)
    {
        //Get existing Fields
        List<PacFieldData> fieldData = new List<PacFieldData>();
        // The layering is the same as for files: stored entries first, then the two derived
        // version fields, with no removal of duplicates.
        if (p.FieldData != null)
            fieldData.AddRange(p.FieldData);

        fieldData.Add(p.CreatorVersion());
        fieldData.Add(p.CreationDateVersion());

        return fieldData;
    }
}
