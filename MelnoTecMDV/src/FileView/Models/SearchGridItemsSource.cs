namespace TorroNix.FileView.Models
{
    using MelnoTec.Common;
    using MelnoTec.DMS;
    using MelnoTec.DMS.ClientPlugin.API;
    using MelnoTec.DMS.Connection;
    using MelnoTec.DMS.Connection.REST;
    using MelnoTec.DMS.Connection.Types;
    using static MelnoTec.DMS.SearchExpression;
    using TorroNix.QueryItems;
    using TorroNix.SystemItems;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Windows;

    /// <summary>
    /// This class is a collecton (ObservableCollection to be exact) of SearchGridItems
    /// this collecton is used as the ItemsSource to the SearchGrid. Basicaly it is
    /// the source of the items that are displayed in the Grid. The class is also used
    /// to search and update its contents based on the given connection object and search
    /// expression.
    /// While seraching for stuff the class collects all results in a temporary list
    /// and moves them into the actual collection periodically and once the search
    /// has completed.
    /// Updating stuff on the other hand happens while the collection is active.
    /// Every SearchItem inside this collecton has a tiny HTML page associated with it
    /// that contains all sorts of information about the item (The one that you see
    /// displayed on the INfo tab to the right of the grid).
    /// </summary>
    internal class SearchGridItemsSource : ObservableCollection<SearchGridItem>, IDisposable
    {
        #region MemberVariables

        /// <summary>
        /// Event that is raised once the search is complete and
        /// all results have been retrieved.
        /// </summary>
        private EventHandler<SearchResultInfo> onSearchPerformed;

        /// <summary>
        /// Event that is raised when an item of
        /// the collection has changed.
        /// </summary>
        private EventHandler onUpdateActions;

        /// <summary>
        /// Event that is raised when items were removed from the collection.
        /// </summary>
        private EventHandler<SearchResultInfo> onSearchUpdated;

        /// <summary>
        /// The Expression built from the search string that was given with the
        /// current search.
        /// </summary>
        private SearchExpression searchQuery;

        /// <summary>
        /// Flag that indicates wether there are more search results in the repository
        /// but the last search didn't return them since the results limit per query was set
        /// to low.
        /// </summary>
        private bool hasMore;

        /// <summary>
        /// This is set when the search ended with an error and is reported to subscribers as
        /// HasError.
        /// </summary>
        private bool hasError;

        /// <summary>
        /// The Connection object that was provided to initialize this object
        /// </summary>
        private SystemConnection conn;

        /// <summary>
        /// Dictionary containing all search options that were given with the current search.
        /// </summary>
        private Dictionary<string, string> options;

        /// <summary>
        /// Hashset that contains all searched items (as IDs) for faster lookup
        /// </summary>
        private HashSet<string> searchedItems;

        /// <summary>
        /// Dictionary that maps field IDs to lists of metadata occurances which
        /// are part of the current search expression. Used for highlighting.
        /// </summary>
        private Dictionary<string, List<KeyValuePair<Var, SearchExpression.Operator>>> metaTable;

        /// <summary>
        /// The main application window
        /// </summary>
        private readonly IParentWindow parent;

        /// <summary>
        /// Metadata fields whose value changes are observed by result items
        /// </summary>
        private HashSet<MetadataField> fieldChangedSubcriptions = new HashSet<MetadataField>();

        /// <summary>
        /// Result items that observe value changes of metadata fields
        /// </summary>
        private HashSet<SearchGridItem> resultItemsWithFieldChangedSubcriptions = new HashSet<SearchGridItem>();

        #endregion

        #region CallbackFunctions
        #endregion

        #region Ctor
        #endregion

        /// <summary>
        /// C'stor
        /// </summary>
        /// <param name="pwin">The main application window</param>
        /// <param name="conn">The connectino object on which to initialize this provider</param>
        /// <param name="query">The search expression to be used for the search</param>
        /// <param name="options">Additional search options</param>
        internal SearchGridItemsSource(IParentWindow pwin, SystemConnection conn, SearchExpression query, Dictionary<string, string> options)
        {
            this.parent = pwin;

            // Look for the Connection Object and make the initialisation
            // in case we got the right type
            this.Connection_ToSet(conn);
            this.options = options;

            this.searchQuery = query;
            this.metaTable = new Dictionary<string, List<KeyValuePair<Var, SearchExpression.Operator>>>();

            // Go through the search tree and store all metadata occurances
            this.BuildMetaTable(this.searchQuery, ref this.metaTable);

            // The set exists before the notification handler is attached and before the search
            // thread starts, because both use it.
            this.searchedItems = new HashSet<string>();

            // attach to ItemChanged event
            WeakEventManager<SystemConnection, DMSItemNotificationEventArgs>.AddHandler(this.Connection, "ItemNotification", new EventHandler<DMSItemNotificationEventArgs>(this.HandleItemNotification));

            // Perform the search in a thread
            ThreadPool.QueueUserWorkItem(this.PerformSearch);
        }

        #region Events
        /// <summary>
        /// Event that is raised once the search is complete and
        /// all results have been retrieved.
        /// </summary>
        internal event EventHandler<SearchResultInfo> SearchPerformed
        {
            add { this.onSearchPerformed += value; }
            remove { this.onSearchPerformed -= value; }
        }

        /// <summary>
        /// Event that is raised when an item of
        /// the collection has changed.
        /// </summary>
        internal event EventHandler UpdateActions
        {
            add { this.onUpdateActions += value; }
            remove { this.onUpdateActions -= value; }
        }

        /// <summary>
        /// Event that is raised every time items were removed from the collection.
        /// </summary>
        internal event EventHandler<SearchResultInfo> SearchUpdated
        {
            add { this.onSearchUpdated += value; }
            remove { this.onSearchUpdated -= value; }
        }
        #endregion Events

        #region Properties
        /// <summary>
        /// Gets the Connection object stored in this instance of SearchGridItemSource
        /// </summary>
        internal SystemConnection Connection
        {
            get { return this.conn; }
        }
        #endregion Properties

        #region AccessorFunctions
        /// <summary>
        /// Private helper function to set the connection object
        /// </summary>
        /// <param name="connection">The connection object</param>
        private void Connection_ToSet(SystemConnection connection)
        {
            this.conn = connection;
        }

        /// <summary>
        /// Private helper function to get the main window to the application
        /// </summary>
        /// <returns>The main window object</returns>
        private IParentWindow GetParentWindow()
        {
            return this.parent;
        }

        #endregion

        #region PublicFunctions

        /// <summary>
        /// Dispose method to clean up intenals to ensure garbage cleanup
        /// </summary>
        public void Dispose()
        {
            // Delegates compare equal by target and method, so this new delegate identifies the
            // handler added in the constructor.
            WeakEventManager<SystemConnection, DMSItemNotificationEventArgs>.RemoveHandler(this.Connection, "ItemNotification", new EventHandler<DMSItemNotificationEventArgs>(this.HandleItemNotification));
            // Which item subscribed to which field is not recorded. Therefore every tracked item
            // is unsubscribed from every tracked field.
            foreach (MetadataField f in this.fieldChangedSubcriptions)
            {
                foreach (var item in this.resultItemsWithFieldChangedSubcriptions)
                {
                    WeakEventManager<MetadataField, EventArgs>.RemoveHandler(f, "ValuesChanged", item.FieldChanged);
                }
            }
            this.fieldChangedSubcriptions.Clear();
        }
        #endregion

        #region PrivateFunctions
        /// <summary>
        /// EventListener for Item state changes. Checks if any item changed is
        /// in use by an instance of this class and reloads it then.
        /// </summary>
        /// <param name="sender">Notification sender object (not used)</param>
        /// <param name="e">Notification event arguments, contains all notifications for this event.</param>
        private void HandleItemNotification(object sender, DMSItemNotificationEventArgs e)
        {
            foreach (DMSItemNotification n in e.Notifications)
            {
                switch (n.Type)
                {
                    case DMSItemNotification.NotificationType.ItemVersionUpdated:
                    case DMSItemNotification.NotificationType.ItemVersionWorkflowUpdated:
                        {
                            // Check if this item is in our collection
                            // Items from this collection are never filtered out -> no need to check
                            if (!this.searchedItems.Contains(n.ItemId))
                            {
                                break;
                            }

                            // check if it is an update
                            // if so reload credentials to allow open
                            // refresh item data and cached HTML page
                            List<SearchGridItem> itemsToRemove = new List<SearchGridItem>();
                            foreach (SearchGridItem resultItem in this)
                            {
                                if (resultItem.Id != n.ItemId)
                                {
                                    continue;
                                }

                                // Credentials are refreshed first, so CanOpen reflects the updated
                                // version. Rows that can no longer be opened are removed instead
                                // of reloaded.
                                resultItem.UpdateCredentials();
                                if (!resultItem.CanOpen)
                                {
                                    itemsToRemove.Add(resultItem);
                                    continue;
                                }

                                // The InfoPending check prevents queuing a second reload for an
                                // item that is already reloading.
                                if (resultItem.InfoPending)
                                {
                                    // ignore if we are already updating this item
                                    continue;
                                }

                                resultItem.InfoPending = true;
                                // ForceUpdate marks reloads caused by notifications. The initial
                                // load in GenDetailsHtmlCode sets it to false.
                                resultItem.ForceUpdate = true;
                                ThreadPool.QueueUserWorkItem(this.ReloadItemInformation, resultItem);
                            }

                            if (itemsToRemove.Count > 0)
                            {
                                // All rows for this notification are removed in one UI-thread
                                // call, followed by a single SearchUpdated.
                                this.GetParentWindow().Invoke(delegate
                                    {
                                        foreach (SearchGridItem resultItem in itemsToRemove)
                                        {
                                            this.Remove(resultItem);
                                        }
                                        this.RaiseSearchUpdated();
                                    });
                            }
                        }

                        break;

                    case DMSItemNotification.NotificationType.ItemVersionCreated:
                        if (this.searchedItems.Contains(n.ItemId))
                        {
                            // remove the entry of this item that is no longer current
                            int i = this.Count - 1;
                            while (i >= 0)
                            {
                                if (this[i].Id == n.ItemId)
                                {
                                    // The loop breaks right after queuing this delegate and does
                                    // not change i again, so the delegate removes the row at the
                                    // matched index. The scan runs from the end, and only one
                                    // entry per notification is removed, namely the last row with
                                    // this id.
                                    this.GetParentWindow().Invoke(delegate { this.RemoveItem(i); this.RaiseSearchUpdated(); });
                                    break;
                                }
                                i--;
                            }
                        }

                        // Reload full information for all items that contain this item in their path
                        foreach (SearchGridItem resultItem in this)
                        {
                            // This also matches the item itself when its id appears in its own
                            // GuidPath.
                            if (resultItem.FileInfo.GuidPath.Contains(n.ItemId))
                            {
                                if (resultItem.InfoPending)
                                {
                                    // ignore if we are already updating this item
                                    continue;
                                }

                                resultItem.InfoPending = true;
                                resultItem.ForceUpdate = true;
                                ThreadPool.QueueUserWorkItem(this.ReloadItemInformation, resultItem);
                            }
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Raises the SearchUpdated event with the current result information
        /// </summary>
        private void RaiseSearchUpdated()
        {
            this.onSearchUpdated?.Invoke(this, new SearchResultInfo() { NumResults = this.Count, HasMore = this.hasMore, HasError = this.hasError });
        }

        /// <summary>
        /// Performs the search based on the given options. Inserts the results
        /// and an informational message if so into the query.
        /// </summary>
        /// <param name="state">Not used (parameter needed to execute this method as callback)
        /// Includes nothing.
        /// </param>
        private void PerformSearch(object state)
        {
            this.hasMore = false;
            this.hasError = false;
            // Results are buffered here and moved into the collection on the UI thread in batches.
            // This keeps the bound collection from being changed on the worker thread and from
            // being updated once per result.
            List<SearchGridItem> res = new List<SearchGridItem>();
            Action addResultsAct = () =>
                {
                    foreach (SearchGridItem item in res)
                    {
                        this.Add(item);
                    }
                    res.Clear();
                };

            // Timer to add results after an interval (if results are available)
            Timer addCollectedResultsTimer = new Timer((timerState) =>
                {
                    try
                    {
                        // The lock stays held across the UI invocation. While the UI thread adds
                        // the buffered items and clears res, the search thread therefore blocks
                        // instead of adding to a list being drained.
                        lock (res)
                        {
                            if (res.Any())
                            {
                                this.GetParentWindow().Invoke(addResultsAct);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            // The first flush happens after 100 ms, then every 100 ms, and only if something is
            // buffered.
            addCollectedResultsTimer.Change(100, 100);

            try
            {
                SearchGridItem resItem;
                // A null query is sent as an empty search string.
                foreach (SearchFileResult searchRes in this.Connection.PerformSearch(this.searchQuery == null ? string.Empty : this.searchQuery.ToString(), this.options))
                {
                    // prepare results
                    if (searchRes == null)
                    {
                        // ignore incomplete results
                        this.hasMore = true;
                        // A null entry marks truncated results. It sets HasMore and stops reading,
                        // and the results gathered so far are still shown.
                        break;
                    }

                    // One grid row is created per returned version, so a file can appear more than
                    // once.
                    foreach (SearchFileVersionResult versionRes in searchRes.Versions)
                    {
                        // Make a new result-object to display
                        resItem = new SearchGridItem(this, searchRes.File, versionRes.Version);

                        // add highlightings
                        if (versionRes.Highlights != null)
                        {
                            foreach (KeyValuePair<string, string> highlight in versionRes.Highlights)
                            {
                                // When a highlight key repeats, the later value replaces the
                                // earlier one.
                                resItem.Highlighting[highlight.Key] = highlight.Value;
                            }
                        }

                        lock (res)
                        {
                            res.Add(resItem);
                        }
                        // Ids are only ever added, never removed. The notification handler relies
                        // on this set, and an id stays here after its row is removed.
                        this.searchedItems.Add(resItem.Id);
                    }
                }

                // cancel the timer
                addCollectedResultsTimer.Change(0, Timeout.Infinite);
                addCollectedResultsTimer.Dispose();

                // The final flush runs under the same lock as the timer callback, so it cannot
                // interleave with a timer flush. It also moves whatever the last timer tick left
                // behind; an empty buffer adds nothing.
                lock (res)
                {
                    // Activate and make the Source return our prepared results
                    this.GetParentWindow().Invoke(addResultsAct);
                }

                // Count is read after the final flush, so the message appears only when no row at
                // all was added.
                if (this.Count == 0)
                {
                    Message.Info(this.GetParentWindow(), tr._("Keine Dokumente wurden gefunden."));
                }
            }
            catch (DMSSessionLostException)
            {
                // session was closed and will be notified by the application's main thread
            }
            catch (Exception exc) when (IsThreadAbortException(exc))
            {
                // file handle lost (e.g. openend a new connection before existing finished)
            }
            catch (DMSException exQuery) when (exQuery.Type == RequestResultType.QueryException)
            {
                this.hasError = true;
                Message.Error(this.GetParentWindow(), 70, exQuery, null, tr._("Bei der Suche ist ein Fehler aufgetreten: " + Environment.NewLine + "{0}", QueryExceptionMessageHelper.GetMessage(exQuery.Code, exQuery.SubMessage)));
            }
            catch (ServerRESTException gdqex)
            {
                this.hasError = true;
                // The error dialog is shown only while the connection still reports Connected.
                // Otherwise, only HasError reaches the subscribers.
                if (this.Connection?.Connected == true)
                {
                    Message.Error(this.GetParentWindow(), 70, gdqex, null, tr._("Bei der Suche ist ein Fehler aufgetreten: " + Environment.NewLine + "{0}", gdqex.Message));
                }
            }
            catch (Exception exc)
            {
                this.hasError = true;
                Message.Error(this.GetParentWindow(), 70, exc, null, tr._("Bei der Suche ist ein Fehler aufgetreten: " + Environment.NewLine + "{0}", exc.Unwrap().Message));
            }
            finally
            {
                // This is raised in every case, including errors, session loss and aborts.
                // NumResults is the number of rows currently in the collection.
                this.onSearchPerformed?.Invoke(this, new SearchResultInfo() { NumResults = this.Count, HasMore = this.hasMore, HasError = this.hasError });
            }
        }

        /// <summary>
        /// Update method for items that were changed in the repository
        /// after the initial search finished.
        /// </summary>
        /// <param name="item">The SearchResultItem to update</param>
        private void ReloadItemInformation(object item)
        {
            SearchGridItem res = item as SearchGridItem;
            if (res == null)
            {
                return;
            }

            // Any failure while fetching full info or rebuilding the page is swallowed. This
            // guarantees that InfoPending is cleared and UpdateActions is raised, so the item is
            // not left marked as pending and can be reloaded later.
            try
            {
                res.UpdateToFullInfo();

                this.GenDetailsHtmlCode(res);
            }
            catch
            {
            }

            // InfoPending is reset only after GenDetailsHtmlCode has run, because that method
            // queues a new reload whenever full info is missing and no reload is pending. Clearing
            // the flag earlier would let an item that still lacks full info queue reload after
            // reload.
            res.InfoPending = false;
            this.onUpdateActions?.Invoke(item, null);
        }

        /// <summary>
        /// Function to build a dictionary that maps field identifiers to lists of metadata occurances
        /// included in the given search expression. This is used afterwards to perform highlighting.
        /// </summary>
        /// <param name="e">Root expression on where to search.</param>
        /// <param name="table">Hash table that will be extended with meta data occuraces.</param>
        private void BuildMetaTable(SearchExpression e, ref Dictionary<string, List<KeyValuePair<Var, SearchExpression.Operator>>> table)
        {
            // recurse
            if (e is SearchExpression.And)
            {
                // Terms under And and Or are collected alike. Subtrees under Not are skipped, so
                // negated terms are never highlighted. A null expression matches no branch and
                // adds nothing.
                foreach (SearchExpression sube in (e as SearchExpression.And).Inner)
                {
                    this.BuildMetaTable(sube, ref table);
                }
            }
            else if (e is SearchExpression.Or)
            {
                foreach (SearchExpression sube in (e as SearchExpression.Or).Inner)
                {
                    this.BuildMetaTable(sube, ref table);
                }
            }
            else if (e is SearchExpression.Not)
            {
                // ignore
                return;
            }
            else if (e is SearchExpression.Metadata)
            {
                SearchExpression.Metadata m = e as SearchExpression.Metadata;
                string fieldId = m.Key;
                if (!table.ContainsKey(fieldId))
                {
                    table.Add(fieldId, new List<KeyValuePair<Var, SearchExpression.Operator>>());
                }

                // If the value is not a Var, the key in the pair is null. A field that appears
                // several times in the query gets one entry per occurrence.
                table[fieldId].Add(new KeyValuePair<Var, SearchExpression.Operator>(m.Value as Var, m.Op));
            }
            else if (e is SearchExpression.Var)
            {
                if (!table.ContainsKey(string.Empty))
                {
                    table.Add(string.Empty, new List<KeyValuePair<Var, SearchExpression.Operator>>());
                }

                // Free-text terms, which are not tied to a field, are stored under the empty key
                // and treated as equality.
                table[string.Empty].Add(new KeyValuePair<Var, SearchExpression.Operator>(e as SearchExpression.Var, SearchExpression.Operator.EQU));
            }
        }

        /// <summary>
        /// Generates an HTML page that contains several informations about a search result passed.
        /// The generated source includes all information that is displayed when the Info
        /// tab is used in any search.
        /// </summary>
        /// <param name="res">The search result to use data from. Including meta data!</param>
        internal void GenDetailsHtmlCode(SearchGridItem res)
        {
            // The page is built right away from the data already present. A background reload is
            // queued once per item, and when it finishes it rebuilds the page through
            // ReloadItemInformation.
            if (!res.HasFullInfo && !res.InfoPending)
            {
                res.InfoPending = true;
                res.ForceUpdate = false;
                ThreadPool.QueueUserWorkItem(this.ReloadItemInformation, res);
            }

            // SearchDetailsHtml is replaced as a whole on every call.
            string detailsHTML = Contents.SearchItemFramehtml + this.GenStylesheet(res) + Contents.SearchItemBoddyhtml;
            res.SearchDetailsHtml = detailsHTML;
        }

        /// <summary>
        /// Generates an HTML page that contains the styles and a heading logo
        /// for the Search-Results panel.
        /// </summary>
        /// <param name="res">SearchGridItem to get file infos from.</param>
        /// <returns>A String containing the HTML Page.</returns>
        private string GenStylesheet(SearchGridItem res)
        {
            if (res == null)
            {
                return string.Empty;
            }

            // The extension is used as the background url of the icon, falling back to "." when
            // the name has none. For example, "report.pdf" gives ".pdf" and "README" gives ".".
            string fileextension = ".";

            try
            {
                fileextension = Path.GetExtension(res.FileInfo.Name);
                if (fileextension.Length == 0)
                {
                    fileextension = ".";
                }
            }
            catch
            {
            }

            StringBuilder res_sb = new StringBuilder();

            res_sb.Append("<html>");
            res_sb.Append("<head>");
            res_sb.Append("<style type=\"text/css\">h4 {padding:0;}" +
                                                        ".docIcon {background: url(" + fileextension + ");" +
                                                        "background-repeat:no-repeat;" +
                                                        "background-position:right top;" +
                                                        "display:inline; float:left; height:48px; width:48px; margin:-4px 0 -4px 0px;}" +
                                                        ".searchResHeader { vertical-align:middle; }" +
                                                        ".searchResItemsNamePreCon { height:8px; }" +
                                                        ".searchResItemsName { margin-left:0px; padding-top:2px; height:36px; vertical-align:middle;}" +
                                                        ".headerSearchResItemsName { margin-left:0px; height:32px; font-size: 12px; padding-top:6px; vertical-align:middle; }" +
                                                        ".searchResItemsMetaFirst { font-weight:bold; }" +
                                                        ".searchResItemsHighNameFirst { vertical-align: top}" +
                                                        ".searchResItemsHighFirst { font-weight:bold; font-style: italic }" +
                                                        ".searchResItemsHighName { vertical-align: top }" +
                                                        ".searchResItemsHigh { font-style: italic }" +
                                                        ".fmName { width:30%; }" +
                                                        ".fmValue { border-contents: 0px 0px 0px 0px; border-color: #000000; border-style: solid; table-layout: fixed; width:70%; }" +
                                                        ".fmValueDiv { padding:3px 0px 3px 3px; word-wrap:break-word; }" + /* padding top right bottom left */
                                                        "</style>");

            res_sb.Append("</head>");
            res_sb.Append("<div id=\"docHead\">");
            res_sb.Append("<body>");

            res_sb.Append("<div class=\"searchResHeader\">");
            res_sb.Append("<div class=\"docIcon\" EditAble=\"TRUE\"></div>");
            res_sb.Append("<div class=\"searchResItemsName\" EditAble=\"TRUE\">");
            res_sb.Append("<h4 class=\"headerSearchResItemsName\"> ");
            // MarkSearchString escapes each character of the name itself, so the name is not
            // encoded here.
            res_sb.Append(this.MarkSearchString(res.FileInfo.Name));
            res_sb.Append("</h4>");
            if (res.VersionInfo != null)
            {
                res_sb.Append("<h4 class=\"headerSearchResItemsName\">Version ");
                res_sb.Append(CKVersion.ToString(res.VersionInfo.Version, 1, res.Connection.Configuration.DisplayedVersionFields));
                res_sb.Append("</h4>");
            }

            res_sb.Append("</div>");
            res_sb.Append("</div>");
            res_sb.Append("<div class=\"searchResItemsMetaNameFirst\">");
            res_sb.Append("<h4 >&nbsp;</h4>");
            res_sb.Append("</div>");

            if (res.Highlighting.ContainsKey(Globals.FieldFilenameId) && !string.IsNullOrWhiteSpace(res.Highlighting[Globals.FieldFilenameId]))
            {
                res_sb.Append("<div class=\"searchResItemsHighNameFirst\">");
                res_sb.Append("<h4>" + tr._("Dateiname") + "</h4>");
                res_sb.Append("</div>");
                res_sb.Append("<div class=\"searchResItemsMeta\">");
                res_sb.Append("<h4>" + res.Highlighting[Globals.FieldFilenameId] + "</h4>");
                res_sb.Append("</div>");
                res_sb.Append("<h4>&nbsp;</h4>");
            }

            if (res.Highlighting.ContainsKey(Globals.FieldDocumentContentId) && !string.IsNullOrWhiteSpace(res.Highlighting[Globals.FieldDocumentContentId]))
            {
                res_sb.Append("<div class=\"searchResItemsHighNameFirst\">");
                res_sb.Append("<h4>" + tr._("Inhalt") + "</h4>");
                res_sb.Append("</div>");
                res_sb.Append("<div class=\"searchResItemsMeta\">");
                res_sb.Append("<h4>" + res.Highlighting[Globals.FieldDocumentContentId] + "</h4>");
                res_sb.Append("</div>");
                res_sb.Append("<h4>&nbsp;</h4>");
            }

            IEnumerable<FieldData> fields;
            // Field data of the version takes precedence over field data of the file.
            if (res.VersionInfo != null)
            {
                fields = res.VersionInfo.FieldData;
            }
            else
            {
                fields = res.FileInfo.FieldData;
            }


            if (fields != null && fields.Any())
            {
                res_sb.Append("<div class=\"searchResItemsMetaNameFirst\">");
                res_sb.Append("<h4>" + tr._("Individuelle Felder") + "</h4>");
                res_sb.Append("</div>");

                // add reference to remove the field change subscriptions on dispose
                this.resultItemsWithFieldChangedSubcriptions.Add(res);

                foreach (var field in fields)
                {
                    MetadataField meta = res.Connection.GetField(field.FieldId);

                    // add reference to notify on field changes
                    this.fieldChangedSubcriptions.Add(meta);

                    // The metadata field object is shared through the connection, so the
                    // NeedsValues check and the subscription change are made under a lock on that
                    // object.
                    lock (meta)
                    {
                        if (meta.NeedsValues)
                        {
                            // Fields that use a lookup-directory with many items do not have items, or do not have current items.
                            // In that case we set an event handler that will update the displayed value
                            WeakEventManager<MetadataField, EventArgs>.RemoveHandler(meta, "ValuesChanged", res.FieldChanged);
                            WeakEventManager<MetadataField, EventArgs>.AddHandler(meta, "ValuesChanged", res.FieldChanged);
                            continue;
                        }
                    }

                    res_sb.Append("<div class=\"searchResItemsMetaName\">");
                    res_sb.Append("<h4>" + WebUtility.HtmlEncode(meta.Name) + "</h4>");
                    res_sb.Append("</div>");
                    res_sb.Append("<div class=\"searchResItemsMeta\">");

                    // "\r" and "\n" are each turned into a heading break, so "a\r\nb" becomes
                    // "<h4>a</h4><h4></h4><h4>b</h4>".
                    res_sb.Append("<h4>" + this.TransformMetadataField(FileItem.ToHtmlFieldValue(field.Data), field.FieldId, meta.ServerField).Replace("\r", "</h4><h4>").Replace("\n", "</h4><h4>") + "</h4>");

                    res_sb.Append("</div>");
                }

                res_sb.Append("<div class=\"searchResItemsMetaNameFirst\">");
                res_sb.Append("<h4 >&nbsp;</h4>");
                res_sb.Append("</div>");
            }

            // Version infos
            if (res.VersionInfo != null)
            {
                res_sb.Append("<div class=\"searchResItemsMetaNameFirst\">");
                res_sb.Append("<h4>" + tr._("Versionsinformationen") + "</h4>");
                res_sb.Append("</div>");
                if (res.VersionInfo.Imported.HasValue)
                {
                    res_sb.Append("<div class=\"searchResItemsName\">");
                    res_sb.Append("<h4>" + tr._("Importiert am") + "</h4>");
                    res_sb.Append("</div>");
                    res_sb.Append("<div class=\"searchResItemsMeta\">");
                    res_sb.Append("<h4>" + this.TransformMetadataField(res.VersionInfo.Imported.Value.ToString(Defaults.DefaultDateFormat), "importTime", null) + "</h4>");
                    res_sb.Append("</div>");
                    res_sb.Append("<div class=\"searchResItemsName\">");
                    res_sb.Append("<h4>" + tr._("Importiert von") + "</h4>");
                    res_sb.Append("</div>");
                    res_sb.Append("<div class=\"searchResItemsMeta\">");
                    res_sb.Append("<h4>" + this.TransformMetadataField(WebUtility.HtmlEncode(res.VersionInfo.ImportedBy), "importBy", null) + "</h4>");
                    res_sb.Append("</div>");
                    if (!string.IsNullOrEmpty(res.VersionInfo.ImportedOnBehalfOf))
                    {
                        res_sb.Append("<div class=\"searchResItemsMetaName\">");
                        res_sb.Append("<h4>" + tr._("Stellvertretung von #{0}", WebUtility.HtmlEncode(res.VersionInfo.ImportedOnBehalfOf)) + "</h4>");
                        res_sb.Append("</div>");
                    }
                }

                res_sb.Append("<div class=\"searchResItemsName\">");
                res_sb.Append("<h4>" + tr._("Erstellt am") + "</h4>");
                res_sb.Append("</div>");
                res_sb.Append("<div class=\"searchResItemsMeta\">");
                res_sb.Append("<h4>" + this.TransformMetadataField(res.VersionInfo.Created.ToString(Defaults.DefaultDateFormat), "createTime", null) + "</h4>");
                res_sb.Append("</div>");
                res_sb.Append("<div class=\"searchResItemsName\">");
                res_sb.Append("<h4>" + tr._("Erstellt von") + "</h4>");
                res_sb.Append("</div>");
                res_sb.Append("<div class=\"searchResItemsMeta\">");
                res_sb.Append("<h4>" + this.TransformMetadataField(WebUtility.HtmlEncode(res.VersionInfo.CreatedBy), "createBy", null) + "</h4>");
                res_sb.Append("</div>");
                if (res.VersionInfo.CreatedOnBehalfOf != null)
                {
                    res_sb.Append("<div class=\"searchResItemsMetaName\">");
                    res_sb.Append("<h4>" + tr._("Stellvertretung von #{0}", WebUtility.HtmlEncode(res.VersionInfo.CreatedOnBehalfOf)) + "</h4>");
                    res_sb.Append("</div>");
                }

                res_sb.Append("<h4>&nbsp;</h4>");
            }

            res_sb.Append("<div class=\"searchResItemsMetaNameFirst\">");
            res_sb.Append("<h4>" + tr._("Dateiinformationen") + "</h4>");
            res_sb.Append("</div>");

            if (res.FileInfo.Imported != null && res.FileInfo.Imported.HasValue)
            {
                res_sb.Append("<div class=\"searchResItemsName\">");
                res_sb.Append("<h4>" + tr._("Importiert am") + "</h4>");
                res_sb.Append("</div>");
                res_sb.Append("<div class=\"searchResItemsMeta\">");
                res_sb.Append("<h4>" + this.TransformMetadataField(res.FileInfo.Imported.Value.ToString(Defaults.DefaultDateFormat), "importTime", null) + "</h4>");
                res_sb.Append("</div>");
                res_sb.Append("<div class=\"searchResItemsName\">");
                res_sb.Append("<h4>" + tr._("Importiert von") + "</h4>");
                res_sb.Append("</div>");
                res_sb.Append("<div class=\"searchResItemsMeta\">");
                res_sb.Append("<h4>" + this.TransformMetadataField(WebUtility.HtmlEncode(res.FileInfo.ImportedBy), "importBy", null) + "</h4>");
                res_sb.Append("</div>");
                if (!string.IsNullOrEmpty(res.FileInfo.ImportedOnBehalfOf))
                {
                    res_sb.Append("<div class=\"searchResItemsMetaName\">");
                    res_sb.Append("<h4>" + tr._("Stellvertretung von #{0}", WebUtility.HtmlEncode(res.FileInfo.ImportedOnBehalfOf)) + "</h4>");
                    res_sb.Append("</div>");
                }
            }

            res_sb.Append("<div class=\"searchResItemsName\">");
            res_sb.Append("<h4>" + tr._("Erstellt am") + "</h4>");
            res_sb.Append("</div>");
            res_sb.Append("<div class=\"searchResItemsMeta\">");
            res_sb.Append("<h4>" + this.TransformMetadataField(res.FileInfo.Created.ToString(Defaults.DefaultDateFormat), "createTime", null) + "</h4>");
            res_sb.Append("</div>");
            if (!string.IsNullOrEmpty(res.FileInfo.CreatedBy))
            {
                res_sb.Append("<div class=\"searchResItemsName\">");
                res_sb.Append("<h4>" + tr._("Erstellt von") + "</h4>");
                res_sb.Append("</div>");
                res_sb.Append("<div class=\"searchResItemsMeta\">");
                res_sb.Append("<h4>" + this.TransformMetadataField(WebUtility.HtmlEncode(res.FileInfo.CreatedBy), "createBy", null) + "</h4>");
                res_sb.Append("</div>");
            }
            else
            {
                res_sb.Append("<div class=\"searchResItemsName\">");
                res_sb.Append("<h4>" + tr._("Erstellt von") + "</h4>");
                res_sb.Append("</div>");
                res_sb.Append("<div class=\"searchResItemsMeta\">");
                // When the creator is empty, a translated placeholder is shown instead of an empty
                // value.
                res_sb.Append("<h4>" + tr._("<Unbekannt>") + "</h4>");
                res_sb.Append("</div>");
            }

            if (!string.IsNullOrEmpty(res.FileInfo.CreatedOnBehalfOf))
            {
                res_sb.Append("<div class=\"searchResItemsMetaName\">");
                res_sb.Append("<h4>" + tr._("Stellvertretung von #{0}", WebUtility.HtmlEncode(res.FileInfo.CreatedOnBehalfOf)) + "</h4>");
                res_sb.Append("</div>");
            }

            if (res.FileInfo.Modified != null && res.FileInfo.Modified.HasValue)
            {
                res_sb.Append("<div class=\"searchResItemsName\">");
                res_sb.Append("<h4>" + tr._("Geändert am") + "</h4>");
                res_sb.Append("</div>");
                res_sb.Append("<div class=\"searchResItemsMeta\">");
                res_sb.Append("<h4>" + this.TransformMetadataField(res.FileInfo.Modified.Value.ToString(Defaults.DefaultDateFormat), "modifyTime", null) + "</h4>");
                res_sb.Append("</div>");
                if (!string.IsNullOrEmpty(res.FileInfo.ModifiedBy))
                {
                    res_sb.Append("<div class=\"searchResItemsName\">");
                    res_sb.Append("<h4>" + tr._("Geändert von") + "</h4>");
                    res_sb.Append("</div>");
                    res_sb.Append("<div class=\"searchResItemsMeta\">");
                    res_sb.Append("<h4>" + this.TransformMetadataField(WebUtility.HtmlEncode(res.FileInfo.ModifiedBy), "modifyBy", null) + "</h4>");
                    res_sb.Append("</div>");
                }
                else
                {
                    res_sb.Append("<div class=\"searchResItemsName\">");
                    res_sb.Append("<h4>" + tr._("Geändert von") + "</h4>");
                    res_sb.Append("</div>");
                    res_sb.Append("<div class=\"searchResItemsMeta\">");
                    res_sb.Append("<h4>" + tr._("<Unbekannt>") + "</h4>");
                    res_sb.Append("</div>");
                }

                if (!string.IsNullOrEmpty(res.FileInfo.ModifiedOnBehalfOf))
                {
                    res_sb.Append("<div class=\"searchResItemsMetaName\">");
                    res_sb.Append("<h4>" + tr._("Stellvertretung von #{0}", WebUtility.HtmlEncode(res.FileInfo.ModifiedOnBehalfOf)) + "</h4>");
                    res_sb.Append("</div>");
                }
            }

            if (res.FileInfo.Archived != null && res.FileInfo.Archived.HasValue)
            {
                res_sb.Append("<div class=\"searchResItemsName\">");
                res_sb.Append("<h4>" + tr._("Archiviert am") + "</h4>");
                res_sb.Append("</div>");
                res_sb.Append("<div class=\"searchResItemsMeta\">");
                res_sb.Append("<h4>" + this.TransformMetadataField(res.FileInfo.Archived.Value.ToString(Defaults.DefaultDateFormat), "archiveTime", null) + "</h4>");
                res_sb.Append("</div>");
                res_sb.Append("<div class=\"searchResItemsName\">");
                res_sb.Append("<h4>" + tr._("Archiviert von") + "</h4>");
                res_sb.Append("</div>");
                res_sb.Append("<div class=\"searchResItemsMeta\">");
                res_sb.Append("<h4>" + this.TransformMetadataField(WebUtility.HtmlEncode(res.FileInfo.ArchivedBy), "archiveBy", null) + "</h4>");
                res_sb.Append("</div>");
                if (res.FileInfo.ArchivedOnBehalfOf != null)
                {
                    res_sb.Append("<div class=\"searchResItemsMetaName\">");
                    res_sb.Append("<h4>" + tr._("Stellvertretung von #{0}", WebUtility.HtmlEncode(res.FileInfo.ArchivedOnBehalfOf)) + "</h4>");
                    res_sb.Append("</div>");
                }
            }

            res_sb.Append("<h4>&nbsp;</h4>");
            res_sb.Append("<div class=\"searchResItemsName\">");
            res_sb.Append("<h4>" + tr._("Typ") + "</h4>");
            res_sb.Append("</div>");
            res_sb.Append("<div class=\"searchResItemsMeta\">");
            res_sb.Append("<h4>" + WebUtility.HtmlEncode(FileTypeNames.GetExtensionTypeName(res.FileInfo.Name)) + "</h4>");
            res_sb.Append("</div>");

            res_sb.Append("<div class=\"searchResItemsName\">");
            res_sb.Append("<h4>" + tr._("Pfad") + "</h4>");
            res_sb.Append("</div>");
            res_sb.Append("<div class=\"searchResItemsMeta\">");
            res_sb.Append("<h4>" + WebUtility.HtmlEncode(res.FileInfo.Path) + "</h4>");
            res_sb.Append("</div>");

            if (res.VersionInfo != null)
            {
                res_sb.Append("<div class=\"searchResItemsName\">");
                res_sb.Append("<h4>" + tr._("Größe") + "</h4>");
                res_sb.Append("</div>");
                res_sb.Append("<div class=\"searchResItemsMeta\">");
                // Casting to decimal avoids integer division, and the result is rounded up. For
                // example, 1025 bytes show as 2 KB, 1 byte as 1 KB, and 0 bytes as 0 KB. N0 adds
                // the current culture's group separators.
                res_sb.AppendFormat("<h4>{0:N0} KB</h4>", Math.Ceiling(((decimal)(res.VersionInfo.Size) / 1024)));
                res_sb.Append("</div>");
            }
            else
            {
                res_sb.Append("<div class=\"searchResItemsName\">");
                res_sb.Append("<h4>" + tr._("Größe") + "</h4>");
                res_sb.Append("</div>");
                res_sb.Append("<div class=\"searchResItemsMeta\">");
                res_sb.AppendFormat("<h4>{0:N0} KB</h4>", Math.Ceiling(((decimal)(res.FileInfo.Size) / 1024)));
                res_sb.Append("</div>");
            }

            res_sb.Append("<div class=\"searchResItemsName\">");
            res_sb.Append("<h4>" + tr._("Identifikator") + "</h4>");
            res_sb.Append("</div>");
            res_sb.Append("<div class=\"searchResItemsMeta\">");
            res_sb.Append("<h4>" + WebUtility.HtmlEncode(res.Id) + "</h4>");
            res_sb.Append("</div>");

            res_sb.Append("</body>");
            res_sb.Append("</html>");

            return res_sb.ToString();
        }


        /// <summary>
        /// Encodes a string that it is displayed correctly independent of language-specific treatment of "&lt;"-signs
        /// </summary>
        /// <param name="text">The string to transform</param>
        /// <returns>The string with invalid characters being replaced</returns>
        private string Encode(string text)
        {
            StringInfo si = new StringInfo(text);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < si.LengthInTextElements; i++)
            {
                string el = si.SubstringByTextElements(i, 1);
                if (el.Length > 1)
                {
                    sb.Append('�');
                }
                else
                {
                    // "safe" characters that do not cause any HTML encoding issues
                    sb.Append(el);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Checks whether a char is a word-character independent of the language
        /// </summary>
        /// <param name="c">The character to analyze</param>
        /// <returns>True iff the char is part of a word like 'A' or 'ä' or '3'</returns>
        private bool IsFullChar(char c)
        {
            // ASCII letters and digits always count as word characters.
            if ((c >= 97 && c <= 122) || (c >= 65 && c <= 90) || (c >= 48 && c <= 57))
            {
                // western alphabet
                return true;
            }

            // look for "higer"  bytes
            try
            {
                // Any character whose first byte in Encoding.Default is above 127 also counts, so
                // 'ä' is treated as part of a word. The result depends on the default encoding of
                // the process.
                if (Encoding.Default.GetBytes(new char[] { c })[0] > 127)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // never mind
            }

            return false;
        }

        /// <summary>
        /// Analyzes if the metadata values (in the array) start with the given variable
        /// keys in their order of the variable
        /// (e.g. ["a", "b", "c"] matches "a* wildcard-< & b*" but not "b* a*")
        /// </summary>
        /// <param name="words">The words to analyze. This should be all words that were found in the
        /// field content based on the variable (e.g. + a + 2).</param>
        /// <param name="variable">The variable with it's keys</param>
        /// <returns>True iff all values in the "words" parameter start with the items in
        /// the variable's keys.</returns>
        private bool VariableMatchesWords(string[] words, Var variable)
        {
            if (variable.Keys?.Count <= 0)
            {
                return false;
            }

            bool appliedInfixSearch = TorroNix.QueryItems.Extenstions.SupportsInfixSearch(this.Connection);
            bool match = true;

            // Keys are compared in lower case and without trailing '*', so "Rep*" is compared as
            // "rep". The words passed in must therefore already be lower case.
            var variableKeys = variable.Keys?.Select(p => p.ToLowerInvariant().TrimEnd('*'));
            if (variableKeys.Count() > 1)
            {
                // this is the most "complex" usecase.
                List<string> resultList = new List<string>(words);
                int lastIndex = -1;
                foreach (string key in variableKeys)
                {
                    Predicate<string> searchMatch = (word) => false;
                    if (variable.WordSearch)
                    {
                        searchMatch = (word) => word == key;
                    }
                    else if (appliedInfixSearch)
                    {
                        searchMatch = (word) => word.Contains(key);
                    }
                    else
                    {
                        searchMatch = (word) => word.StartsWith(key);
                    }

                    // Each key must match a later word than the previous key. FindIndex returns -1
                    // when nothing matches, and -1 is never above lastIndex, so a missing key
                    // fails the match. For example, the words ["alpha","beta","gamma"] match "al*
                    // ga*" (indices 0 then 2), but not "ga* al*", because the second search starts
                    // at index 3.
                    var index = resultList.FindIndex(lastIndex + 1, searchMatch);
                    if (index <= lastIndex)
                    {
                        match = false;
                        break;
                    }
                    else
                    {
                        lastIndex = index;
                    }

                    // Infix matching is allowed only for the first key. All later keys need a word
                    // start or, with WordSearch, an exact word.
                    appliedInfixSearch = false;
                }
            }
            else if (variableKeys.Count() == 1)
            {
                // the simple case: only one variable. check if the variable occurs in words
                var rawWord = variableKeys.First();
                if (!variable.WordSearch)
                {
                    if (appliedInfixSearch)
                    {
                        match = words.Any(p => p.Contains(rawWord));
                    }
                    else
                    {
                        match = words.Any(p => p.StartsWith(rawWord));
                    }
                }
                else
                {
                    // With WordSearch, a key must equal a whole word. Otherwise it must start, or
                    // with infix search contain, some word.
                    match = words.Contains(rawWord);
                }
            }

            return match;
        }

        /// <summary>
        /// Highlights a string that contains variables of keys specified in either searchedWords or searchedWordsMetaLists
        /// </summary>
        /// <param name="normalized">Represents a version of a string in which neighboring chars are not important,
        /// e.g. equals 'a' and 'A'. Usually all chars are lowered.</param>
        /// <param name="actual">Represents a version of a string in which chars are important,
        /// e.g. isn't equal for 'a' and 'A'.</param>
        /// <param name="variable">Variable to highlight (e.g. + a + 2)</param>
        private void MarkVariableInString(Var variable, ref string normalized, ref string actual)
        {
            if (variable.Keys?.Count <= 0)
            {
                return;
            }

            bool infixSearchPossible = TorroNix.QueryItems.Extenstions.SupportsInfixSearch(this.Connection);
            // The mask is indexed with positions found in normalized but applied to actual, so
            // both strings must have the same length.
            bool[] textMask = new bool[actual.Length];
            foreach (string keyUnfiltered in variable.Keys.Select(p => p.ToLowerInvariant().TrimEnd('*')))
            {
                // Empty keys, such as a key that was only "*", are skipped.
                if (string.IsNullOrEmpty(keyUnfiltered))
                {
                    continue;
                }

                String key = keyUnfiltered;

                int found = 0;
                while (found >= 0)
                {
                    found = normalized.IndexOf(key, found);
                    if (found == -1)
                    {
                        break;
                    }

                    // When infix search is not supported, a hit directly preceded by a word
                    // character is skipped. As a result, only hits at the start of a word are
                    // highlighted, e.g. "port" highlights inside "port-x" but not inside "report".
                    if (!infixSearchPossible && found > 0 && this.IsFullChar(actual[found - 1]))
                    {
                        // we can not infix search and neighboring char isn't a "dot" char -> search is not satisfied
                        found = found + 1;
                        continue;
                    }

                    for (int i = 0; i < key.Length; i++)
                    {
                        textMask[found + i] = true;
                    }

                    // Stepping by one instead of by the key length also marks overlapping hits.
                    // For example, the key "aa" in "aaa" matches at 0 and 1, so all three
                    // characters are marked.
                    found++;
                }

                // Infix matching applies only to the first key. All later keys must match at a
                // word start.
                infixSearchPossible = false;
            }

            // now that we now which char is a match we can highlight the string
            StringBuilder _actual = new StringBuilder(actual.Length);
            // The same tags are inserted at the same positions in both strings. This keeps
            // normalized and actual the same length, so later calls can keep sharing one index
            // space.
            StringBuilder _normalized = new StringBuilder(actual.Length);
            bool inHighlight = false;
            for (int i = 0; i < actual.Length; i++)
            {
                if (inHighlight != textMask[i])
                {
                    if (inHighlight)
                    {
                        _actual.Append("</e>");
                        _normalized.Append("</e>");
                    }
                    else
                    {
                        _actual.Append("<e>");
                        _normalized.Append("<e>");
                    }

                    inHighlight = !inHighlight;
                }

                _actual.Append(actual[i]);
                _normalized.Append(normalized[i]);
            }

            if (inHighlight)
            {
                _actual.Append("</e>");
                _normalized.Append("</e>");
            }

            actual = _actual.ToString();
            normalized = _normalized.ToString();
        }

        /// <summary>
        /// This adds &lt;e&gt; highlight tags to one displayed value and then formats it by field
        /// type. The value is expected to be HTML-ready already; callers encode user names, and
        /// field data comes through ToHtmlFieldValue. fieldId selects the highlight entries in
        /// metaTable; pseudo ids such as "createTime" stand for the built-in file and version
        /// properties. A null field skips all type-specific handling.
        /// </summary>
        private string TransformMetadataField(string value, string fieldId, MelnoTec.DMS.Connection.Types.MetaField field)
        {
            string kontext = value;
            string kontext_norm = kontext.ToLower();
            // The words are split once from the unmarked lower-case value. Matching decisions
            // therefore do not see the <e> tags that earlier variables insert into kontext_norm.
            string[] kontext_words = MelnoTec.DMS.WordSplitter.Split(kontext_norm);
            // Free-text terms, stored under the empty key, are checked against every field. Terms
            // aimed at this field id are checked afterwards.
            if (this.metaTable.ContainsKey(string.Empty))
            {
                foreach (Var var in this.metaTable[string.Empty].Select(p => p.Key))
                {
                    // check if the values start with the words in the order that they occur in the variables
                    // if so, mark
                    // if not, check if they occur at least in any order, mark them to
                    if (this.VariableMatchesWords(kontext_words, var))
                    {
                        this.MarkVariableInString(var, ref kontext_norm, ref kontext);
                    }
                }
            }

            if (this.metaTable.ContainsKey(fieldId))
            {
                // A field counts as a date field if it is listed in the configuration's date
                // fields or its type is "date". Date and time fields are highlighted by comparing
                // values with the search operator instead of matching words.
                if (Helper.GetDateFields(this.Connection?.Configuration).Contains(fieldId) || field?.Type == "date")
                {
                    // there is special formatting for date fields
                    foreach (KeyValuePair<Var, SearchExpression.Operator> highlight in this.metaTable[fieldId])
                    {
                        this.ApplyDateHighlighting(highlight, ref kontext_norm, ref kontext, "yyyy-MM-dd");
                    }
                }
                else if (field?.Type == "time")
                {
                    // there is special formatting for time fields
                    foreach (KeyValuePair<Var, SearchExpression.Operator> highlight in this.metaTable[fieldId])
                    {
                        this.ApplyDateHighlighting(highlight, ref kontext_norm, ref kontext, Defaults.DefaultDateFormat);
                    }
                }
                else
                {
                    foreach (Var var in this.metaTable[fieldId].Select(p => p.Key))
                    {
                        if (this.VariableMatchesWords(kontext_words, var))
                        {
                            this.MarkVariableInString(var, ref kontext_norm, ref kontext);
                        }
                    }
                }
            }

            if (field?.Type == "bool")
            {
                kontext = Helper.TranslateBoolMetafield(kontext);
            }
            else if (field?.Type == "date" || field?.Type == "time")
            {
                // someone may have mixed up these date formats
                DateTime tmpDateTime;
                // Values in "yyyy-MM-dd" are shown in DefaultDateTimeFormat. Values in
                // "yyyy-MM-ddTHH:mm:ssZ" are reduced to "yyyy-MM-dd". Anything else is left as it
                // is.
                if (DateTime.TryParseExact(kontext, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDateTime))
                {
                    kontext = tmpDateTime.ToString(Defaults.DefaultDateTimeFormat);
                }
                else
                {
                    if (DateTime.TryParseExact(kontext, "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDateTime))
                    {
                        kontext = tmpDateTime.ToString("yyyy-MM-dd");
                    }
                }
            }

            return kontext;
        }

        /// <summary>
        /// Highlights a string that is a date and might be highlighted partially.
        /// If the date is highlighted partially the highlighting is extended to the
        /// whole field, e.g. 2002-09 matches 2002-09 and will be highlighted on the whole string
        /// as all date fields are formatted to yyyy-MM-dd.
        /// </summary>
        /// <param name="operatorPair">The searched value together with its comparison operator</param>
        /// <param name="normalized">Represents a version of a string in which neighboring chars are not important,
        /// e.g. equals 'a' and 'A'. Usually all chars are lowered.</param>
        /// <param name="actual">Represents a version of a string in which chars are important,
        /// e.g. isn't equal for 'a' and 'A'.</param>
        /// <param name="dateFormat">The format in which the dates are compared</param>
        private void ApplyDateHighlighting(KeyValuePair<Var, SearchExpression.Operator> operatorPair, ref string normalized, ref string actual, string dateFormat)
        {
            bool matchesOperator = false;
            try
            {
                // The length of the format string is used as the number of characters to read from
                // both the field and the searched text. This fits only fixed-width formats, such
                // as "yyyy-MM-dd" with 10 characters. If either string is too short or fails to
                // parse, the catch below leaves both strings unchanged.
                int length = dateFormat.Length;
                DateTime dateTimeField = DateTime.ParseExact(normalized.Substring(0, length), dateFormat, CultureInfo.InvariantCulture);
                DateTime dateTimeValue = DateTime.ParseExact(operatorPair.Key.Text.Substring(0, length), dateFormat, CultureInfo.InvariantCulture);

                // An operator not listed here leaves matchesOperator false, so nothing is
                // highlighted.
                switch (operatorPair.Value)
                {
                    case SearchExpression.Operator.EQU:
                        matchesOperator = dateTimeField.CompareTo(dateTimeValue) == 0;
                        break;
                    case SearchExpression.Operator.GEQ:
                        matchesOperator = dateTimeField.CompareTo(dateTimeValue) >= 0;
                        break;
                    case SearchExpression.Operator.GTR:
                        matchesOperator = dateTimeField.CompareTo(dateTimeValue) > 0;
                        break;
                    case SearchExpression.Operator.LEQ:
                        matchesOperator = dateTimeField.CompareTo(dateTimeValue) <= 0;
                        break;
                    case SearchExpression.Operator.LSS:
                        matchesOperator = dateTimeField.CompareTo(dateTimeValue) < 0;
                        break;
                    case SearchExpression.Operator.NOT:
                        matchesOperator = dateTimeField.CompareTo(dateTimeValue) != 0;
                        break;
                }

                if (matchesOperator)
                {
                    // The closing tag is inserted before the opening tag, so the first insert does
                    // not shift the position given to the second. For example, "2002-09-15"
                    // becomes "<e>2002-09-15</e>".
                    normalized = normalized.Insert(length, "</e>");
                    normalized = normalized.Insert(0, "<e>");
                    actual = actual.Insert(length, "</e>");
                    actual = actual.Insert(0, "<e>");
                }
            }
            catch (Exception)
            {
                // if dates are not readable highlight no index part
            }
        }

        /// <summary>
        /// Highlights a string that contains the "index" values.
        /// They are used to highlight the infix "mutation vowels".
        /// For example some chars can have this form: a¨ or o'
        /// </summary>
        /// <param name="indexString">The string in which the variable's keys are searched</param>
        /// <param name="variable">The variable in the search expression in which we search for the index string: +a</param>
        /// <param name="mask">Bool array that contains the highlighting of the characters</param>
        private void MarkIndexInString(string indexString, Var variable, ref bool[] mask)
        {
            // The flag stays true only if every key occurs somewhere in the string. If any key has
            // no hit at all, nothing is marked for this variable.
            bool msw = true;
            Dictionary<int, int> pos = new Dictionary<int, int>(variable.Keys.Count);
            foreach (string key in variable.Keys)
            {
                int found = 0;
                int matchIndex = 0;
                while (matchIndex >= 0)
                {
                    // Keys are trimmed of '*' on both ends and compared case-insensitively using
                    // the current culture.
                    matchIndex = indexString.IndexOf(key.Trim(new char[] {'*'}), found, StringComparison.CurrentCultureIgnoreCase);
                    if (matchIndex == -1)
                    {
                        if (found == 0)
                        {
                            msw = false;
                        }
                    }
                    else if (pos.ContainsKey(matchIndex))
                    {
                        // When two keys start at the same position, the longer one decides how
                        // many characters are marked. For example, with "Report_Report" and the
                        // keys "rep*" and "port", the positions are {0:3, 2:4, 7:3, 9:4}, which
                        // marks "Report" twice.
                        pos[matchIndex] = Math.Max(pos[matchIndex], key.Trim(new char[] {'*'}).Length);
                    }
                    else
                    {
                        pos[matchIndex] = key.Trim(new char[] {'*'}).Length;
                    }

                    // This finds every occurrence of the key, not only the first. When IndexOf
                    // returns -1, found becomes 0 and the loop ends.
                    found = matchIndex + 1;
                }
            }

            if (msw)
            {
                foreach (KeyValuePair<int, int> pp in pos)
                {
                    for (int i = 0; i < pp.Value; i++)
                    {
                        mask[pp.Key + i] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Highlights a string based on the metadata variables in this instance that
        /// are populated with the search expression.
        /// This function means that only this variables are highlighted that have been matched.
        /// For example "<c>+a*</c>" highlights "<c>abc a¨bc abd</c>" but not "<c>cccc cccc</c>"
        /// while index highlighting will highlight "<c>cccc cccc</c>" because ¨ is an index char
        /// without metadata.
        /// </summary>
        /// <param name="s">String to highlight</param>
        /// <returns>String that contains "&lt;e&gt;" tags that highlight searched variables</returns>
        private string MarkSearchString(string s)
        {
            // Null and empty names are returned as they are.
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            else
            {
                bool[] mask = new bool[s.Length];
                for (int i = 0; i < mask.Length; i++)
                {
                    mask[i] = false;
                }

                if (this.metaTable.ContainsKey(string.Empty))
                {
                    foreach (Var var in this.metaTable[string.Empty].Select(p => p.Key))
                    {
                        this.MarkIndexInString(s, var, ref mask);
                    }
                }

                // Besides free-text terms, terms aimed at the "cont" field also highlight the
                // name.
                if (this.metaTable.ContainsKey("cont"))
                {
                    foreach (Var var in this.metaTable["cont"].Select(p => p.Key))
                    {
                        this.MarkIndexInString(s, var, ref mask);
                    }
                }

                StringBuilder res = new StringBuilder();
                bool hit = false;
                for (int i = 0; i < s.Length; i++)
                {
                    // Every character goes through HtmlChar, so the only markup in the result is
                    // the <e> tags. Runs of marked characters share one tag pair.
                    if (mask[i] == hit)
                    {
                        res.Append(HtmlChar(s[i]));
                        continue;
                    }
                    else if (mask[i])
                    {
                        hit = true;
                        res.Append("<e>");
                        res.Append(HtmlChar(s[i]));
                    }
                    else
                    {
                        hit = false;
                        res.Append("</e>");
                        res.Append(HtmlChar(s[i]));
                    }
                }
                if (hit)
                {
                    res.Append("</e>");
                }

                return res.ToString();
            }
        }

        /// <summary>
        /// This escapes the five characters that are significant in HTML text and attributes. All
        /// other characters pass through unchanged.
        /// </summary>
        private static string HtmlChar(char c)
        {
            switch (c)
            {
                case '<': return "&lt;";
                case '>': return "&gt;";
                case '&': return "&amp;";
                case '"': return "&quot;";
                case '\'': return "&#39;";
                default: return c.ToString();
            }
        }

        /// <summary>
        /// The InnerException chain is searched as well, so an abort wrapped in another exception
        /// also matches.
        /// </summary>
        private static bool IsThreadAbortException(Exception exc)
        {
            if (exc is System.Threading.ThreadAbortException)
            {
                return true;
            }

            if (exc.InnerException != null)
            {
                return IsThreadAbortException(exc.InnerException);
            }

            return false;
        }
        #endregion

        #region SubClasses

        /// <summary>
        /// Internal class that is used to transport events to the subscibers that occured in an SearchGridItemsSource instance.
        /// </summary>
        internal class SearchResultInfo : EventArgs
        {
            /// <summary>
            /// Value indicating the number of items for the last search (including history items)
            /// </summary>
            private int numResults;

            /// <summary>
            /// Value indicating if there were more items that can not be shown according to the server fetch limit.
            /// </summary>
            private bool hasMore;

            /// <summary>
            /// Value indiciating whether the connection was closed while performing a search
            /// and no data was displayed
            /// </summary>
            private bool hasError;

            /// <summary>
            /// Initializes a new instance of the <see cref="SearchResultInfo"/> class (C'tor)
            /// </summary>
            public SearchResultInfo()
                : base()
            {
            }

            #region Properties

            /// <summary>
            /// Gets or sets a value indicating whether an error occurred leading to a connection loss
            /// and no data being displayed
            /// </summary>
            internal bool HasError
            {
                get { return this.hasError; }
                set { this.hasError = value; }
            }


            /// <summary>
            /// Gets or sets a value indicating whether there are more search resulst that can not
            /// be displayed according to the server lookup limit
            /// </summary>
            internal bool HasMore
            {
                get { return this.hasMore; }
                set { this.hasMore = value; }
            }

            /// <summary>
            /// Gets or sets a value inidicating the amount of search results
            /// that are currently displayed
            /// </summary>
            internal int NumResults
            {
                get { return this.numResults; }
                set { this.numResults = value; }
            }


            #endregion Properties
        }
        #endregion
    }
}
