/*
 * Supplies a CSV importer base class with the two pieces it needs for one kind of import: a fixed
 * list of import field definitions and a per-line check. The field list is built lazily by a
 * static helper the first time any instance asks for it. It is then cached in static state shared
 * by every instance, with a lock guarding the one-time build. The line check looks only at the
 * third column: it rejects a line whose value there differs from one expected string, and accepts
 * everything else, including lines with fewer than three columns.
 */
using System.Collections.Generic;
using MelnoTec.Common;

namespace MelnoTec.ERP.Util.DataImport
{
    /// <summary>
    /// Importer Model to import DATEV data of CSV files
    /// </summary>
    public class DatevBPImportModel : DatevCsvDataImporterBase
    {
        #region private members

        /// <summary>
        /// Cached field definitions shared by all instances of this importer; null means the list
        /// has not been built yet. It is assigned exactly once, inside the lock in
        /// GetDatevFieldsInternal. After that assignment every caller receives this same array
        /// object, not a copy. Because arrays are reference types, replacing an element in the
        /// returned array would change what every other instance and later call sees.
        /// </summary>
        private static DataImportField[] _datevFields = null;
        /// <summary>
        /// Lock object guarding the one-time build of the cached field array. It is static so that
        /// all instances, not just one, serialize on it, and it is used for nothing else.
        /// </summary>
        private static object syncRoot = new object();

        #endregion

        #region CTORs

        /// <summary>
        /// Standard CTOR
        /// </summary>
        public DatevBPImportModel()
            : base()
        {
        }

        #endregion

        /// <summary>
        /// Returns a list of Fields, for that data values will be imported.
        /// </summary>
        /// <returns>Array of <see cref="DataImportField"/>, that represents the import fields</returns>
        protected override DataImportField[] GetDatevFields()
        {
            // Delegates to the static helper, so every instance returns the same cached array
            // rather than building its own. The first call on any instance pays the cost of
            // decoding and translating every entry; later calls only take the lock and return the
            // stored reference.
            return GetDatevFieldsInternal();
        }

        /// <summary>
        /// Validates the line before it will be importet.
        /// </summary>
        /// <param name="line">Line of CSV data</param>
        /// <param name="message">Message for specifique error</param>
        /// <returns>Boolean value which determines, if a specifique validation is passed</returns>
        protected override bool Validate(string[] line, out string message)
        {
            // The check applies only when the line has at least three columns (indexes 0, 1 and
            // 2). A line with zero, one or two elements skips it and falls through to the success
            // path, so short lines are accepted here and must be caught elsewhere if they are
            // invalid. A null array is not guarded against: reading Length on it throws a
            // NullReferenceException before any message is set.
            if (line.Length > 2)
            {
                // Compares the third column with the expected value using string inequality, which
                // is an exact, case-sensitive ordinal comparison, with no trimming. For example, a
                // column that differs only by a trailing space or letter case still fails. The
                // expected value is decoded again on every call rather than cached, so each
                // validated line pays for one decode.
                if (line[2] != StringDecryptor.Decode(-301595914))
                {
                    // The failure message is produced by passing a decoded key through
                    // Translator._, so the text the caller sees depends on whatever Translator._
                    // returns at the time of the call. The message describes only this one rule.
                    // Callers cannot tell from it which column failed except by knowing that this
                    // override checks just the third column.
                    message = Translator._(StringDecryptor.Decode(-301596023));
                    // Returns false immediately, so the caller receives the message assigned just
                    // above. No further columns are examined for this line.
                    return false;
                }
            }
            // An out parameter must be assigned on every path before returning, so the success
            // path sets an empty string. Callers can therefore rely on message never being left
            // unassigned, and on it being empty exactly when the method returns true.
            message = string.Empty;
            // Reached both when the third column matches and when the line has fewer than three
            // columns. Both cases report success in the same way.
            return true;
        }

        /// <summary>
        /// Inner method for GetDatevFields()
        /// </summary>
        /// <returns>Array of <see cref="DataImportField"/> represents the import fields</returns>
        private static DataImportField[] GetDatevFieldsInternal()
        {
            // Every call takes the lock, including calls after the array already exists, so
            // concurrent first callers cannot both build and assign the list. Two threads arriving
            // at the same time result in one build; the second waits, then sees a non-null field
            // and returns the same array. The lock statement releases the monitor even if an
            // exception escapes the build.
            lock (syncRoot)
            {
                // The null test is what makes the build happen only once. If decoding or
                // translating any entry throws, the assignment below never runs and the field
                // stays null. The next call then retries the whole build instead of returning a
                // partial list. Translations are fixed at the first successful build: later
                // changes to what Translator._ returns do not affect the cached entries.
                if (_datevFields == null)
                {
                    // Each DataImportField receives a decoded string as its first argument and the
                    // same decoded string passed through Translator._ as its second. The entries
                    // are built in list order, and ToArray is List<T>.ToArray, which copies them
                    // into an array of exactly the same length and order. Several positions are
                    // built from identical arguments, so entries are not unique by their
                    // arguments. Inserting, removing or reordering any entry shifts the index of
                    // every entry after it in the returned array.
                    _datevFields = new List<DataImportField>()
                    {
                        new DataImportField(StringDecryptor.Decode(-301595957), Translator._(StringDecryptor.Decode(-301595957))),
                        new DataImportField(StringDecryptor.Decode(-301595830), Translator._(StringDecryptor.Decode(-301595830))),
                        new DataImportField(StringDecryptor.Decode(-301595805), Translator._(StringDecryptor.Decode(-301595805))),
                        new DataImportField(StringDecryptor.Decode(-301595898), Translator._(StringDecryptor.Decode(-301595898))),
                        new DataImportField(StringDecryptor.Decode(-301595848), Translator._(StringDecryptor.Decode(-301595848))),
                        new DataImportField(StringDecryptor.Decode(-301595665), Translator._(StringDecryptor.Decode(-301595665))),
                        new DataImportField(StringDecryptor.Decode(-301595769), Translator._(StringDecryptor.Decode(-301595769))),
                        new DataImportField(StringDecryptor.Decode(-301595757), Translator._(StringDecryptor.Decode(-301595757))),
                        new DataImportField(StringDecryptor.Decode(-301595719), Translator._(StringDecryptor.Decode(-301595719))),
                        new DataImportField(StringDecryptor.Decode(-301593521), Translator._(StringDecryptor.Decode(-301593521))),
                        new DataImportField(StringDecryptor.Decode(-301593508), Translator._(StringDecryptor.Decode(-301593508))),
                        new DataImportField(StringDecryptor.Decode(-301593517), Translator._(StringDecryptor.Decode(-301593517))),
                        new DataImportField(StringDecryptor.Decode(-301593480), Translator._(StringDecryptor.Decode(-301593480))),
                        new DataImportField(StringDecryptor.Decode(-301593589), Translator._(StringDecryptor.Decode(-301593589))),
                        new DataImportField(StringDecryptor.Decode(-301593577), Translator._(StringDecryptor.Decode(-301593577))),
                        new DataImportField(StringDecryptor.Decode(-301593561), Translator._(StringDecryptor.Decode(-301593561))),
                        new DataImportField(StringDecryptor.Decode(-301593542), Translator._(StringDecryptor.Decode(-301593542))),
                        new DataImportField(StringDecryptor.Decode(-301593397), Translator._(StringDecryptor.Decode(-301593397))),
                        new DataImportField(StringDecryptor.Decode(-301593388), Translator._(StringDecryptor.Decode(-301593388))),
                        new DataImportField(StringDecryptor.Decode(-301593362), Translator._(StringDecryptor.Decode(-301593362))),
                        new DataImportField(StringDecryptor.Decode(-301593373), Translator._(StringDecryptor.Decode(-301593373))),
                        new DataImportField(StringDecryptor.Decode(-301593457), Translator._(StringDecryptor.Decode(-301593457))),
                        new DataImportField(StringDecryptor.Decode(-301593448), Translator._(StringDecryptor.Decode(-301593448))),
                        new DataImportField(StringDecryptor.Decode(-301593437), Translator._(StringDecryptor.Decode(-301593437))),
                        new DataImportField(StringDecryptor.Decode(-301593277), Translator._(StringDecryptor.Decode(-301593277))),
                        new DataImportField(StringDecryptor.Decode(-301593245), Translator._(StringDecryptor.Decode(-301593245))),
                        new DataImportField(StringDecryptor.Decode(-301593315), Translator._(StringDecryptor.Decode(-301593315))),
                        new DataImportField(StringDecryptor.Decode(-301593308), Translator._(StringDecryptor.Decode(-301593308))),
                        new DataImportField(StringDecryptor.Decode(-301593137), Translator._(StringDecryptor.Decode(-301593137))),
                        new DataImportField(StringDecryptor.Decode(-301593123), Translator._(StringDecryptor.Decode(-301593123))),
                        new DataImportField(StringDecryptor.Decode(-301593113), Translator._(StringDecryptor.Decode(-301593113))),
                        new DataImportField(StringDecryptor.Decode(-301593098), Translator._(StringDecryptor.Decode(-301593098))),
                        new DataImportField(StringDecryptor.Decode(-301593195), Translator._(StringDecryptor.Decode(-301593195))),
                        new DataImportField(StringDecryptor.Decode(-301593176), Translator._(StringDecryptor.Decode(-301593176))),
                        new DataImportField(StringDecryptor.Decode(-301593165), Translator._(StringDecryptor.Decode(-301593165))),
                        new DataImportField(StringDecryptor.Decode(-301593024), Translator._(StringDecryptor.Decode(-301593024))),
                        new DataImportField(StringDecryptor.Decode(-301592987), Translator._(StringDecryptor.Decode(-301592987))),
                        new DataImportField(StringDecryptor.Decode(-301592961), Translator._(StringDecryptor.Decode(-301592961))),
                        new DataImportField(StringDecryptor.Decode(-301593083), Translator._(StringDecryptor.Decode(-301593083))),
                        new DataImportField(StringDecryptor.Decode(-301593062), Translator._(StringDecryptor.Decode(-301593062))),
                        new DataImportField(StringDecryptor.Decode(-301593025), Translator._(StringDecryptor.Decode(-301593025))),
                        new DataImportField(StringDecryptor.Decode(-301592886), Translator._(StringDecryptor.Decode(-301592886))),
                        new DataImportField(StringDecryptor.Decode(-301592878), Translator._(StringDecryptor.Decode(-301592878))),
                        new DataImportField(StringDecryptor.Decode(-301592843), Translator._(StringDecryptor.Decode(-301592843))),
                        new DataImportField(StringDecryptor.Decode(-301592929), Translator._(StringDecryptor.Decode(-301592929))),
                        new DataImportField(StringDecryptor.Decode(-301592914), Translator._(StringDecryptor.Decode(-301592914))),
                        new DataImportField(StringDecryptor.Decode(-301592897), Translator._(StringDecryptor.Decode(-301592897))),
                        new DataImportField(StringDecryptor.Decode(-301592760), Translator._(StringDecryptor.Decode(-301592760))),
                        new DataImportField(StringDecryptor.Decode(-301592750), Translator._(StringDecryptor.Decode(-301592750))),
                        new DataImportField(StringDecryptor.Decode(-301592720), Translator._(StringDecryptor.Decode(-301592720))),
                        new DataImportField(StringDecryptor.Decode(-301592809), Translator._(StringDecryptor.Decode(-301592809))),
                        new DataImportField(StringDecryptor.Decode(-301592774), Translator._(StringDecryptor.Decode(-301592774))),
                        new DataImportField(StringDecryptor.Decode(-301592639), Translator._(StringDecryptor.Decode(-301592639))),
                        new DataImportField(StringDecryptor.Decode(-301592599), Translator._(StringDecryptor.Decode(-301592599))),
                        new DataImportField(StringDecryptor.Decode(-301592592), Translator._(StringDecryptor.Decode(-301592592))),
                        new DataImportField(StringDecryptor.Decode(-301592678), Translator._(StringDecryptor.Decode(-301592678))),
                        new DataImportField(StringDecryptor.Decode(-301592914), Translator._(StringDecryptor.Decode(-301592914))),
                        new DataImportField(StringDecryptor.Decode(-301592667), Translator._(StringDecryptor.Decode(-301592667))),
                        new DataImportField(StringDecryptor.Decode(-301592650), Translator._(StringDecryptor.Decode(-301592650))),
                        new DataImportField(StringDecryptor.Decode(-301594536), Translator._(StringDecryptor.Decode(-301594536))),
                        new DataImportField(StringDecryptor.Decode(-301594498), Translator._(StringDecryptor.Decode(-301594498))),
                        new DataImportField(StringDecryptor.Decode(-301594595), Translator._(StringDecryptor.Decode(-301594595))),
                        new DataImportField(StringDecryptor.Decode(-301594592), Translator._(StringDecryptor.Decode(-301594592))),
                        new DataImportField(StringDecryptor.Decode(-301594417), Translator._(StringDecryptor.Decode(-301594417))),
                        new DataImportField(StringDecryptor.Decode(-301594409), Translator._(StringDecryptor.Decode(-301594409))),
                        new DataImportField(StringDecryptor.Decode(-301594370), Translator._(StringDecryptor.Decode(-301594370))),
                        new DataImportField(StringDecryptor.Decode(-301594496), Translator._(StringDecryptor.Decode(-301594496))),
                        new DataImportField(StringDecryptor.Decode(-301592914), Translator._(StringDecryptor.Decode(-301592914))),
                        new DataImportField(StringDecryptor.Decode(-301594477), Translator._(StringDecryptor.Decode(-301594477))),
                        new DataImportField(StringDecryptor.Decode(-301594436), Translator._(StringDecryptor.Decode(-301594436))),
                        new DataImportField(StringDecryptor.Decode(-301594298), Translator._(StringDecryptor.Decode(-301594298))),
                        new DataImportField(StringDecryptor.Decode(-301594268), Translator._(StringDecryptor.Decode(-301594268))),
                        new DataImportField(StringDecryptor.Decode(-301594357), Translator._(StringDecryptor.Decode(-301594357))),
                        new DataImportField(StringDecryptor.Decode(-301594322), Translator._(StringDecryptor.Decode(-301594322))),
                        new DataImportField(StringDecryptor.Decode(-301594315), Translator._(StringDecryptor.Decode(-301594315))),
                        new DataImportField(StringDecryptor.Decode(-301594147), Translator._(StringDecryptor.Decode(-301594147))),
                        new DataImportField(StringDecryptor.Decode(-301594140), Translator._(StringDecryptor.Decode(-301594140))),
                        new DataImportField(StringDecryptor.Decode(-301594226), Translator._(StringDecryptor.Decode(-301594226))),
                        new DataImportField(StringDecryptor.Decode(-301592914), Translator._(StringDecryptor.Decode(-301592914))),
                        new DataImportField(StringDecryptor.Decode(-301594215), Translator._(StringDecryptor.Decode(-301594215))),
                        new DataImportField(StringDecryptor.Decode(-301594198), Translator._(StringDecryptor.Decode(-301594198))),
                        new DataImportField(StringDecryptor.Decode(-301594036), Translator._(StringDecryptor.Decode(-301594036))),
                        new DataImportField(StringDecryptor.Decode(-301594030), Translator._(StringDecryptor.Decode(-301594030))),
                        new DataImportField(StringDecryptor.Decode(-301593999), Translator._(StringDecryptor.Decode(-301593999))),
                        new DataImportField(StringDecryptor.Decode(-301594092), Translator._(StringDecryptor.Decode(-301594092))),
                        new DataImportField(StringDecryptor.Decode(-301594077), Translator._(StringDecryptor.Decode(-301594077))),
                        new DataImportField(StringDecryptor.Decode(-301593909), Translator._(StringDecryptor.Decode(-301593909))),
                        new DataImportField(StringDecryptor.Decode(-301593902), Translator._(StringDecryptor.Decode(-301593902))),
                        new DataImportField(StringDecryptor.Decode(-301593868), Translator._(StringDecryptor.Decode(-301593868))),
                        new DataImportField(StringDecryptor.Decode(-301592914), Translator._(StringDecryptor.Decode(-301592914))),
                        new DataImportField(StringDecryptor.Decode(-301593977), Translator._(StringDecryptor.Decode(-301593977))),
                        new DataImportField(StringDecryptor.Decode(-301593968), Translator._(StringDecryptor.Decode(-301593968))),
                        new DataImportField(StringDecryptor.Decode(-301593926), Translator._(StringDecryptor.Decode(-301593926))),
                        new DataImportField(StringDecryptor.Decode(-301593768), Translator._(StringDecryptor.Decode(-301593768))),
                        new DataImportField(StringDecryptor.Decode(-301593729), Translator._(StringDecryptor.Decode(-301593729))),
                        new DataImportField(StringDecryptor.Decode(-301592914), Translator._(StringDecryptor.Decode(-301592914))),
                        new DataImportField(StringDecryptor.Decode(-301593854), Translator._(StringDecryptor.Decode(-301593854))),
                        new DataImportField(StringDecryptor.Decode(-301593812), Translator._(StringDecryptor.Decode(-301593812))),
                        new DataImportField(StringDecryptor.Decode(-301593793), Translator._(StringDecryptor.Decode(-301593793))),
                        new DataImportField(StringDecryptor.Decode(-301593657), Translator._(StringDecryptor.Decode(-301593657))),
                        new DataImportField(StringDecryptor.Decode(-301593648), Translator._(StringDecryptor.Decode(-301593648))),
                        new DataImportField(StringDecryptor.Decode(-301593626), Translator._(StringDecryptor.Decode(-301593626))),
                        new DataImportField(StringDecryptor.Decode(-301593716), Translator._(StringDecryptor.Decode(-301593716))),
                        new DataImportField(StringDecryptor.Decode(-301593700), Translator._(StringDecryptor.Decode(-301593700))),
                        new DataImportField(StringDecryptor.Decode(-301593685), Translator._(StringDecryptor.Decode(-301593685))),
                        new DataImportField(StringDecryptor.Decode(-301593673), Translator._(StringDecryptor.Decode(-301593673))),
                        new DataImportField(StringDecryptor.Decode(-301591487), Translator._(StringDecryptor.Decode(-301591487))),
                        new DataImportField(StringDecryptor.Decode(-301591447), Translator._(StringDecryptor.Decode(-301591447))),
                        new DataImportField(StringDecryptor.Decode(-301591539), Translator._(StringDecryptor.Decode(-301591539))),
                        new DataImportField(StringDecryptor.Decode(-301591531), Translator._(StringDecryptor.Decode(-301591531))),
                        new DataImportField(StringDecryptor.Decode(-301591503), Translator._(StringDecryptor.Decode(-301591503))),
                        new DataImportField(StringDecryptor.Decode(-301591341), Translator._(StringDecryptor.Decode(-301591341))),
                        new DataImportField(StringDecryptor.Decode(-301591305), Translator._(StringDecryptor.Decode(-301591305))),
                        new DataImportField(StringDecryptor.Decode(-301591397), Translator._(StringDecryptor.Decode(-301591397))),
                        new DataImportField(StringDecryptor.Decode(-301591361), Translator._(StringDecryptor.Decode(-301591361))),
                        new DataImportField(StringDecryptor.Decode(-301591229), Translator._(StringDecryptor.Decode(-301591229))),
                        new DataImportField(StringDecryptor.Decode(-301591172), Translator._(StringDecryptor.Decode(-301591172))),
                        new DataImportField(StringDecryptor.Decode(-301591296), Translator._(StringDecryptor.Decode(-301591296))),
                        new DataImportField(StringDecryptor.Decode(-301591260), Translator._(StringDecryptor.Decode(-301591260))),
                        new DataImportField(StringDecryptor.Decode(-301591096), Translator._(StringDecryptor.Decode(-301591096))),
                        new DataImportField(StringDecryptor.Decode(-301591060), Translator._(StringDecryptor.Decode(-301591060))),
                        new DataImportField(StringDecryptor.Decode(-301591070), Translator._(StringDecryptor.Decode(-301591070))),
                        new DataImportField(StringDecryptor.Decode(-301591156), Translator._(StringDecryptor.Decode(-301591156))),
                        new DataImportField(StringDecryptor.Decode(-301591137), Translator._(StringDecryptor.Decode(-301591137))),
                        new DataImportField(StringDecryptor.Decode(-301591122), Translator._(StringDecryptor.Decode(-301591122))),
                        new DataImportField(StringDecryptor.Decode(-301591111), Translator._(StringDecryptor.Decode(-301591111))),
                        new DataImportField(StringDecryptor.Decode(-301590970), Translator._(StringDecryptor.Decode(-301590970))),
                        new DataImportField(StringDecryptor.Decode(-301590929), Translator._(StringDecryptor.Decode(-301590929))),
                        new DataImportField(StringDecryptor.Decode(-301590919), Translator._(StringDecryptor.Decode(-301590919))),
                        new DataImportField(StringDecryptor.Decode(-301591036), Translator._(StringDecryptor.Decode(-301591036))),
                        new DataImportField(StringDecryptor.Decode(-301591021), Translator._(StringDecryptor.Decode(-301591021))),
                        new DataImportField(StringDecryptor.Decode(-301590978), Translator._(StringDecryptor.Decode(-301590978))),
                        new DataImportField(StringDecryptor.Decode(-301590843), Translator._(StringDecryptor.Decode(-301590843))),
                        new DataImportField(StringDecryptor.Decode(-301592914), Translator._(StringDecryptor.Decode(-301592914))),
                        new DataImportField(StringDecryptor.Decode(-301590825), Translator._(StringDecryptor.Decode(-301590825))),
                        new DataImportField(StringDecryptor.Decode(-301590813), Translator._(StringDecryptor.Decode(-301590813))),
                        new DataImportField(StringDecryptor.Decode(-301590898), Translator._(StringDecryptor.Decode(-301590898))),
                        new DataImportField(StringDecryptor.Decode(-301590886), Translator._(StringDecryptor.Decode(-301590886))),
                        new DataImportField(StringDecryptor.Decode(-301590874), Translator._(StringDecryptor.Decode(-301590874))),
                        new DataImportField(StringDecryptor.Decode(-301590862), Translator._(StringDecryptor.Decode(-301590862))),
                        new DataImportField(StringDecryptor.Decode(-301590690), Translator._(StringDecryptor.Decode(-301590690))),
                        new DataImportField(StringDecryptor.Decode(-301590678), Translator._(StringDecryptor.Decode(-301590678))),
                        new DataImportField(StringDecryptor.Decode(-301590666), Translator._(StringDecryptor.Decode(-301590666))),
                        new DataImportField(StringDecryptor.Decode(-301590782), Translator._(StringDecryptor.Decode(-301590782))),
                        new DataImportField(StringDecryptor.Decode(-301590738), Translator._(StringDecryptor.Decode(-301590738))),
                        new DataImportField(StringDecryptor.Decode(-301590726), Translator._(StringDecryptor.Decode(-301590726))),
                        new DataImportField(StringDecryptor.Decode(-301590591), Translator._(StringDecryptor.Decode(-301590591))),
                        new DataImportField(StringDecryptor.Decode(-301590548), Translator._(StringDecryptor.Decode(-301590548))),
                        new DataImportField(StringDecryptor.Decode(-301590533), Translator._(StringDecryptor.Decode(-301590533))),
                        new DataImportField(StringDecryptor.Decode(-301590650), Translator._(StringDecryptor.Decode(-301590650))),
                        new DataImportField(StringDecryptor.Decode(-301590611), Translator._(StringDecryptor.Decode(-301590611))),
                        new DataImportField(StringDecryptor.Decode(-301590600), Translator._(StringDecryptor.Decode(-301590600))),
                        new DataImportField(StringDecryptor.Decode(-301592468), Translator._(StringDecryptor.Decode(-301592468))),
                        new DataImportField(StringDecryptor.Decode(-301592567), Translator._(StringDecryptor.Decode(-301592567))),
                        new DataImportField(StringDecryptor.Decode(-301592535), Translator._(StringDecryptor.Decode(-301592535))),
                        new DataImportField(StringDecryptor.Decode(-301592373), Translator._(StringDecryptor.Decode(-301592373))),
                        new DataImportField(StringDecryptor.Decode(-301592351), Translator._(StringDecryptor.Decode(-301592351))),
                        new DataImportField(StringDecryptor.Decode(-301592444), Translator._(StringDecryptor.Decode(-301592444))),
                        new DataImportField(StringDecryptor.Decode(-301592406), Translator._(StringDecryptor.Decode(-301592406))),
                        new DataImportField(StringDecryptor.Decode(-301592253), Translator._(StringDecryptor.Decode(-301592253))),
                        new DataImportField(StringDecryptor.Decode(-301592199), Translator._(StringDecryptor.Decode(-301592199))),
                        new DataImportField(StringDecryptor.Decode(-301592278), Translator._(StringDecryptor.Decode(-301592278))),
                        new DataImportField(StringDecryptor.Decode(-301592105), Translator._(StringDecryptor.Decode(-301592105))),
                        new DataImportField(StringDecryptor.Decode(-301592181), Translator._(StringDecryptor.Decode(-301592181))),
                        new DataImportField(StringDecryptor.Decode(-301592129), Translator._(StringDecryptor.Decode(-301592129))),
                        new DataImportField(StringDecryptor.Decode(-301591990), Translator._(StringDecryptor.Decode(-301591990))),
                        new DataImportField(StringDecryptor.Decode(-301591982), Translator._(StringDecryptor.Decode(-301591982))),
                        new DataImportField(StringDecryptor.Decode(-301591947), Translator._(StringDecryptor.Decode(-301591947))),
                        new DataImportField(StringDecryptor.Decode(-301592033), Translator._(StringDecryptor.Decode(-301592033))),
                        new DataImportField(StringDecryptor.Decode(-301592914), Translator._(StringDecryptor.Decode(-301592914))),
                        new DataImportField(StringDecryptor.Decode(-301592018), Translator._(StringDecryptor.Decode(-301592018))),
                        new DataImportField(StringDecryptor.Decode(-301592005), Translator._(StringDecryptor.Decode(-301592005))),
                        new DataImportField(StringDecryptor.Decode(-301591843), Translator._(StringDecryptor.Decode(-301591843))),
                        new DataImportField(StringDecryptor.Decode(-301591837), Translator._(StringDecryptor.Decode(-301591837))),
                        new DataImportField(StringDecryptor.Decode(-301591930), Translator._(StringDecryptor.Decode(-301591930))),
                        new DataImportField(StringDecryptor.Decode(-301591899), Translator._(StringDecryptor.Decode(-301591899))),
                        new DataImportField(StringDecryptor.Decode(-301591888), Translator._(StringDecryptor.Decode(-301591888))),
                        new DataImportField(StringDecryptor.Decode(-301591720), Translator._(StringDecryptor.Decode(-301591720))),
                        new DataImportField(StringDecryptor.Decode(-301591709), Translator._(StringDecryptor.Decode(-301591709))),
                        new DataImportField(StringDecryptor.Decode(-301591803), Translator._(StringDecryptor.Decode(-301591803))),
                        new DataImportField(StringDecryptor.Decode(-301592914), Translator._(StringDecryptor.Decode(-301592914))),
                        new DataImportField(StringDecryptor.Decode(-301591788), Translator._(StringDecryptor.Decode(-301591788))),
                        new DataImportField(StringDecryptor.Decode(-301591775), Translator._(StringDecryptor.Decode(-301591775))),
                        new DataImportField(StringDecryptor.Decode(-301591605), Translator._(StringDecryptor.Decode(-301591605))),
                        new DataImportField(StringDecryptor.Decode(-301591575), Translator._(StringDecryptor.Decode(-301591575))),
                        new DataImportField(StringDecryptor.Decode(-301591668), Translator._(StringDecryptor.Decode(-301591668))),
                        new DataImportField(StringDecryptor.Decode(-301591661), Translator._(StringDecryptor.Decode(-301591661))),
                        new DataImportField(StringDecryptor.Decode(-301591618), Translator._(StringDecryptor.Decode(-301591618))),
                        new DataImportField(StringDecryptor.Decode(-301589434), Translator._(StringDecryptor.Decode(-301589434))),
                        new DataImportField(StringDecryptor.Decode(-301589399), Translator._(StringDecryptor.Decode(-301589399))),
                        new DataImportField(StringDecryptor.Decode(-301589389), Translator._(StringDecryptor.Decode(-301589389))),
                        new DataImportField(StringDecryptor.Decode(-301592914), Translator._(StringDecryptor.Decode(-301592914))),
                        new DataImportField(StringDecryptor.Decode(-301589502), Translator._(StringDecryptor.Decode(-301589502))),
                        new DataImportField(StringDecryptor.Decode(-301589457), Translator._(StringDecryptor.Decode(-301589457))),
                        new DataImportField(StringDecryptor.Decode(-301589455), Translator._(StringDecryptor.Decode(-301589455))),
                        new DataImportField(StringDecryptor.Decode(-301589289), Translator._(StringDecryptor.Decode(-301589289))),
                        new DataImportField(StringDecryptor.Decode(-301589254), Translator._(StringDecryptor.Decode(-301589254))),
                        new DataImportField(StringDecryptor.Decode(-301589351), Translator._(StringDecryptor.Decode(-301589351))),
                        new DataImportField(StringDecryptor.Decode(-301589340), Translator._(StringDecryptor.Decode(-301589340))),
                        new DataImportField(StringDecryptor.Decode(-301589172), Translator._(StringDecryptor.Decode(-301589172))),
                        new DataImportField(StringDecryptor.Decode(-301589161), Translator._(StringDecryptor.Decode(-301589161))),
                        new DataImportField(StringDecryptor.Decode(-301589127), Translator._(StringDecryptor.Decode(-301589127))),
                        new DataImportField(StringDecryptor.Decode(-301592914), Translator._(StringDecryptor.Decode(-301592914))),
                        new DataImportField(StringDecryptor.Decode(-301589240), Translator._(StringDecryptor.Decode(-301589240))),
                        new DataImportField(StringDecryptor.Decode(-301589227), Translator._(StringDecryptor.Decode(-301589227))),
                        new DataImportField(StringDecryptor.Decode(-301589185), Translator._(StringDecryptor.Decode(-301589185))),
                        new DataImportField(StringDecryptor.Decode(-301589027), Translator._(StringDecryptor.Decode(-301589027))),
                        new DataImportField(StringDecryptor.Decode(-301589024), Translator._(StringDecryptor.Decode(-301589024))),
                        new DataImportField(StringDecryptor.Decode(-301589113), Translator._(StringDecryptor.Decode(-301589113))),
                        new DataImportField(StringDecryptor.Decode(-301589075), Translator._(StringDecryptor.Decode(-301589075))),
                        new DataImportField(StringDecryptor.Decode(-301589068), Translator._(StringDecryptor.Decode(-301589068))),
                        new DataImportField(StringDecryptor.Decode(-301588898), Translator._(StringDecryptor.Decode(-301588898))),
                        new DataImportField(StringDecryptor.Decode(-301588893), Translator._(StringDecryptor.Decode(-301588893))),
                        new DataImportField(StringDecryptor.Decode(-301592914), Translator._(StringDecryptor.Decode(-301592914))),
                        new DataImportField(StringDecryptor.Decode(-301588979), Translator._(StringDecryptor.Decode(-301588979))),
                        new DataImportField(StringDecryptor.Decode(-301588967), Translator._(StringDecryptor.Decode(-301588967))),
                        new DataImportField(StringDecryptor.Decode(-301588958), Translator._(StringDecryptor.Decode(-301588958))),
                        new DataImportField(StringDecryptor.Decode(-301588797), Translator._(StringDecryptor.Decode(-301588797))),
                        new DataImportField(StringDecryptor.Decode(-301588767), Translator._(StringDecryptor.Decode(-301588767))),
                        new DataImportField(StringDecryptor.Decode(-301588857), Translator._(StringDecryptor.Decode(-301588857))),
                        new DataImportField(StringDecryptor.Decode(-301588818), Translator._(StringDecryptor.Decode(-301588818))),
                        new DataImportField(StringDecryptor.Decode(-301588802), Translator._(StringDecryptor.Decode(-301588802))),
                        new DataImportField(StringDecryptor.Decode(-301588643), Translator._(StringDecryptor.Decode(-301588643))),
                        new DataImportField(StringDecryptor.Decode(-301588640), Translator._(StringDecryptor.Decode(-301588640))),
                        new DataImportField(StringDecryptor.Decode(-301588729), Translator._(StringDecryptor.Decode(-301588729))),
                        new DataImportField(StringDecryptor.Decode(-301588694), Translator._(StringDecryptor.Decode(-301588694))),
                        new DataImportField(StringDecryptor.Decode(-301588535), Translator._(StringDecryptor.Decode(-301588535))),
                        new DataImportField(StringDecryptor.Decode(-301588500), Translator._(StringDecryptor.Decode(-301588500))),
                        new DataImportField(StringDecryptor.Decode(-301588493), Translator._(StringDecryptor.Decode(-301588493))),
                        new DataImportField(StringDecryptor.Decode(-301588586), Translator._(StringDecryptor.Decode(-301588586))),
                        new DataImportField(StringDecryptor.Decode(-301588555), Translator._(StringDecryptor.Decode(-301588555))),
                        new DataImportField(StringDecryptor.Decode(-301590437), Translator._(StringDecryptor.Decode(-301590437))),
                        new DataImportField(StringDecryptor.Decode(-301590402), Translator._(StringDecryptor.Decode(-301590402))),
                        new DataImportField(StringDecryptor.Decode(-301590523), Translator._(StringDecryptor.Decode(-301590523))),
                        new DataImportField(StringDecryptor.Decode(-301590487), Translator._(StringDecryptor.Decode(-301590487))),
                        new DataImportField(StringDecryptor.Decode(-301590480), Translator._(StringDecryptor.Decode(-301590480))),
                        new DataImportField(StringDecryptor.Decode(-301590309), Translator._(StringDecryptor.Decode(-301590309))),
                        new DataImportField(StringDecryptor.Decode(-301590300), Translator._(StringDecryptor.Decode(-301590300))),
                        new DataImportField(StringDecryptor.Decode(-301590287), Translator._(StringDecryptor.Decode(-301590287))),
                        new DataImportField(StringDecryptor.Decode(-301590398), Translator._(StringDecryptor.Decode(-301590398))),
                        new DataImportField(StringDecryptor.Decode(-301590361), Translator._(StringDecryptor.Decode(-301590361))),
                        new DataImportField(StringDecryptor.Decode(-301590194), Translator._(StringDecryptor.Decode(-301590194))),
                        new DataImportField(StringDecryptor.Decode(-301590191), Translator._(StringDecryptor.Decode(-301590191))),
                        new DataImportField(StringDecryptor.Decode(-301590152), Translator._(StringDecryptor.Decode(-301590152))),
                        new DataImportField(StringDecryptor.Decode(-301590244), Translator._(StringDecryptor.Decode(-301590244))),
                        new DataImportField(StringDecryptor.Decode(-301590253), Translator._(StringDecryptor.Decode(-301590253))),
                        new DataImportField(StringDecryptor.Decode(-301590053), Translator._(StringDecryptor.Decode(-301590053))),
                        new DataImportField(StringDecryptor.Decode(-301590140), Translator._(StringDecryptor.Decode(-301590140))),
                        new DataImportField(StringDecryptor.Decode(-301590096), Translator._(StringDecryptor.Decode(-301590096))),
                        new DataImportField(StringDecryptor.Decode(-301589919), Translator._(StringDecryptor.Decode(-301589919))),
                        new DataImportField(StringDecryptor.Decode(-301590013), Translator._(StringDecryptor.Decode(-301590013))),
                        new DataImportField(StringDecryptor.Decode(-301589971), Translator._(StringDecryptor.Decode(-301589971))),
                        new DataImportField(StringDecryptor.Decode(-301589953), Translator._(StringDecryptor.Decode(-301589953))),
                        new DataImportField(StringDecryptor.Decode(-301589815), Translator._(StringDecryptor.Decode(-301589815))),
                    }.ToArray();
                }
            }
            // Returns the cached shared array; on a first call it is the array just built. Outside
            // the lock the field is only read, after the lock block has completed, so the value
            // returned is the one assigned under the lock.
            return _datevFields;
        }
    }
}
