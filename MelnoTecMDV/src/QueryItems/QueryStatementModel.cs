/*
 * Models one condition row of a query editor: a field, an operator and a value held either as text
 * or as a date, with change notifications for a bound view. The field decides the query type, and
 * the query type decides which operators are offered, how Value is formatted and which input
 * control the factory builds. Changing Field drops the cached operator table. The next read of
 * Operators rebuilds it and, if the type category changed since the last build, resets Op to that
 * table's first entry. Convert builds a row from a parsed search expression, mapping its operator
 * and negation onto this class's Operator values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.DMS;

namespace TorroNix.QueryItems
{
    internal class QueryStatementModel : INotifyPropertyChanged, QuerySon
    {
        /// <summary>
        /// Operators a row can hold. Each has a complement under Not, and the Operators table
        /// exposes only a subset of them for each query type.
        /// </summary>
        public enum Operator
        {
            CONTAINS,
            IS,
            CONTAINS_NOT,
            IS_NOT,
            EQUALS,
            NOT,
            LESS,
            LESS_EQUAL,
            GREATER,
            GREATER_EQUAL,
        }

        #region Attributes

        /// <summary>
        /// Builds input controls and keeps a registry of them; InputControl removes this row's old
        /// control from it before registering a new one.
        /// </summary>
        private InputControlFactory m_ctrlFactory;
        private SearchExpressionVersion m_Version;
        private QueryGroupModel m_parent;
        /// <summary>
        /// Cached operator table for the current query type. Null means it is rebuilt on the next
        /// read of Operators, and the Field setter always sets it to null.
        /// </summary>
        private Dictionary<Operator, string> m_Operators;
        /// <summary>
        /// Holds the construction time until a date is assigned, so an untouched date row shows the
        /// current moment.
        /// </summary>
        private DateTime m_date = DateTime.Now;

        /// <summary>
        /// Category name of the last built operator table. It is null until the first build, which
        /// lets an operator assigned before that build survive it.
        /// </summary>
        private string lastOpState;

        private Operator m_op;
        private QueryField m_field;
        private string m_text;

        /// <summary>
        /// Control cached by InputControl and the field it was built for; a different Field forces
        /// a new control.
        /// </summary>
        private FrameworkElement m_currentControl;
        private QueryField m_currentField;

        #endregion

        #region Constructor

        /// <summary>
        /// Field is assigned through its setter, so the operator cache starts empty and change
        /// events already fire here; IsInitialTime starts true because Date has not been assigned
        /// yet.
        /// </summary>
        public QueryStatementModel(SearchExpressionVersion version, QueryGroupModel parent, QueryField field, InputControlFactory ctrlFactory)
        {
            m_Version = version;
            this.Parent = parent;
            this.Field = field;
            m_ctrlFactory = ctrlFactory;
            this.IsInitialTime = true;
        }

        #endregion

        #region INotifyPropertyChangedImplementation

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot leave a null handler to invoke.
            var handler = PropertyChanged;
            if(handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region Properties

        public QueryGroupModel Parent
        {
            get { return m_parent; }
            set
            {
                m_parent = value;
                OnPropertyChanged("Parent");
                // should be called by parent, but would cause an infinite loop
                OnPropertyChanged("Width");
            }
        }

        /// <summary>
        /// Indentation comes from the parent group's ChildOffset; a row without a parent reports 0.
        /// </summary>
        public int Width
        {
            get
            {
                if(this.Parent != null)
                {
                    return Parent.ChildOffset;
                }
                return 0;
            }
        }

        /// <summary>
        /// The checks run in order and the first match wins. A field listed in Globals.DateFields
        /// is Date on any version, while fields typed "date" or "datetime" count as dates only when
        /// the version supports date-time comparison; otherwise they fall through to Default. For
        /// example, ID "o_state" with type "selection" yields State, because the ID test comes
        /// first.
        /// </summary>
        public QueryStatementQueryType QueryType
        {
            get
            {
                if (Globals.DateFields.Contains(Field.ID) || m_Version.SupportsDateTimeComparison() && Field.Type == "date")
                {
                    return QueryStatementQueryType.Date;
                }
                if (m_Version.SupportsDateTimeComparison() && Field.Type == "datetime")
                {
                    return QueryStatementQueryType.DateTime;
                }
                if ("o_state" == Field.ID)
                {
                    return QueryStatementQueryType.State;
                }
                if (Field.Type == "selection" || Field.Type == "color")
                {
                    return QueryStatementQueryType.Selection;
                }
                if (Field.Type == "yesno")
                {
                    return QueryStatementQueryType.YesNo;
                }
                return QueryStatementQueryType.Default;
            }
        }

        /// <summary>
        /// DateTime rows may always take a future moment. Date rows may unless the field is in
        /// Globals.DateFields, with "o_datemodified" allowed anyway. Every other query type returns
        /// false.
        /// </summary>
        public bool CanDateBeInFuture
        {
            get
            {
                switch (this.QueryType)
                {
                    case QueryStatementQueryType.DateTime:
                        return true;
                    case QueryStatementQueryType.Date:
                        return !Globals.DateFields.Contains(Field.ID) || Field.ID == "o_datemodified";
                }
                return false;
            }
        }

        public string Type
        {
            get
            {
                return "Statement";
            }
        }

        /// <summary>
        /// Built lazily from QueryType and cached until Field changes. The first key added is the
        /// fallback operator: EQUALS for date, state and yes/no rows, IS for selection rows and
        /// CONTAINS for default rows. Example: when a row's field changes from a text field to a
        /// date field, the rebuild has category "date" rather than the stored "default", so Op
        /// becomes EQUALS.
        /// </summary>
        public Dictionary<Operator, string> Operators
        {
            get
            {
                if (m_Operators == null)
                {
                    string state = null;

                    QueryStatementQueryType qsqt = this.QueryType;

                    m_Operators = new Dictionary<Operator, string>();
                    if (qsqt == QueryStatementQueryType.Date || qsqt == QueryStatementQueryType.DateTime)
                    {
                        state = "date";
                        m_Operators.Add(Operator.EQUALS, "ist");
                        m_Operators.Add(Operator.NOT, "≠");
                        m_Operators.Add(Operator.LESS, "vor");
                        m_Operators.Add(Operator.LESS_EQUAL, "≤");
                        m_Operators.Add(Operator.GREATER, "nach");
                        m_Operators.Add(Operator.GREATER_EQUAL, "≥");
                    }
                    else if (qsqt == QueryStatementQueryType.State)
                    {
                        state = "state";
                        m_Operators.Add(Operator.EQUALS, "ist");
                        m_Operators.Add(Operator.NOT, "≠");
                    }
                    else if (qsqt == QueryStatementQueryType.Selection)
                    {
                        state = "selection";
                        // in case of selection, CONTAINTS and IS are equal since it is not possible to enter a word
                        m_Operators.Add(Operator.IS, tr._("ist"));
                        // Infix-search support changes only the labels of CONTAINS and
                        // CONTAINS_NOT; the keys stay the same either way.
                        if (m_Version.SupportsInfixSearch())
                        {
                            m_Operators.Add(Operator.CONTAINS, tr._("enthält"));
                        }
                        else
                        {
                            m_Operators.Add(Operator.CONTAINS, tr._("wortweise"));
                        }
                        // in case of selection, this should be ok most of the time
                        m_Operators.Add(Operator.IS_NOT, tr._("ist nicht"));
                        if (m_Version.SupportsInfixSearch())
                        {
                            m_Operators.Add(Operator.CONTAINS_NOT, tr._("enthält kein Wort"));
                        }
                        else
                        {
                            m_Operators.Add(Operator.CONTAINS_NOT, tr._("alle Wörter außer"));
                        }
                    }
                    else if (qsqt == QueryStatementQueryType.YesNo)
                    {
                        state = "yesno";
                        m_Operators.Add(Operator.EQUALS, "ist");
                        m_Operators.Add(Operator.NOT, "≠");
                    }
                    else
                    {
                        state = "default";
                        if (m_Version.SupportsInfixSearch())
                        {
                            m_Operators.Add(Operator.CONTAINS, tr._("enthält"));
                        }
                        else
                        {
                            m_Operators.Add(Operator.CONTAINS, tr._("wortweise"));
                        }
                        m_Operators.Add(Operator.IS, tr._("ist"));

                        if (m_Version.SupportsInfixSearch())
                        {
                            m_Operators.Add(Operator.CONTAINS_NOT, tr._("enthält nicht"));
                        }
                        else
                        {
                            m_Operators.Add(Operator.CONTAINS_NOT, tr._("enthält kein Wort"));

                        }
                        m_Operators.Add(Operator.IS_NOT, tr._("ist nicht"));
                    }

                    // If the query type changed, set the operator to a "compatible" value
                    if (state != lastOpState)
                    {
                        if(lastOpState != null)
                        {
                            this.Op = m_Operators.First().Key;
                        }
                        lastOpState = state;
                    }
                }
                return m_Operators;
            }
        }

        public Operator Op
        {
            get { return m_op; }
            set
            {
                m_op = value;
                OnPropertyChanged("Op");
            }
        }

        /// <summary>
        /// Clearing m_Operators makes the next Operators read rebuild for the new field. The extra
        /// notifications let bound views re-read values that depend on the field.
        /// </summary>
        public QueryField Field
        {
            get
            {
                return m_field;
            }
            set
            {
                m_field = value;
                m_Operators = null;
                OnPropertyChanged("Field");
                OnPropertyChanged("Text");
                OnPropertyChanged("QueryType");
                OnPropertyChanged("Op");
            }
        }

        /// <summary>
        /// Date rows format Date with the same invariant patterns that checkDate in
        /// SearchExpressionHelper parses, with or without hours and minutes. All other query types
        /// return Text unchanged.
        /// </summary>
        public string Value
        {
            get
            {
                switch (this.QueryType)
                {
                    case QueryStatementQueryType.Date:
                        return Date.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    case QueryStatementQueryType.DateTime:
                        return Date.ToString("dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                }
                return Text;
            }
        }

        public string Text
        {
            get
            {
                return this.m_text;
            }
            set
            {
                m_text = value;
                OnPropertyChanged("Text");
            }
        }

        /// <summary>
        /// In a "Time" control, this is the time the user has picked or 'Now' on load
        /// </summary>
        public DateTime Date
        {
            get
            {
                return m_date;
            }
            set
            {
                // Any assignment, even of an unchanged value, marks the date as picked.
                IsInitialTime = false;
                m_date = value;
                OnPropertyChanged("Date");
            }
        }

        /// <summary>
        /// If no time was picked yet, this is true
        /// </summary>
        public bool IsInitialTime { get; private set; }

        /// <summary>
        /// Creates, stores and returns the control needed to display this specific part of the query
        /// </summary>
        public FrameworkElement InputControl
        {
            // A control is created on the first read and again whenever Field differs from the
            // field it was built for. The old control is removed from the factory registry first,
            // so only one control per row stays registered.
            get
            {
                if (m_currentField != Field || m_currentControl == null)
                {
                    m_currentField = Field;
                    if (m_currentControl != null)
                    {
                        m_ctrlFactory.RemoveEntry(m_currentControl);
                    }

                    m_currentControl = m_ctrlFactory.GetControl(this);
                    m_ctrlFactory.AddEntry(m_currentControl);
                }
                return m_currentControl;
            }
        }

        #endregion

        #region Methods

        public QueryGroupModel GetParent()
        {
            return this.Parent;
        }

        public void SetParent(QueryGroupModel qgm)
        {
            // Going through the Parent setter makes the Parent and Width notifications fire.
            this.Parent = qgm;
        }

        /// <summary>
        /// Maps an expression operator to a row operator, then complements it when isNot is set.
        /// EQU depends on the query type: date, state and yes/no rows get EQUALS, and the others
        /// get IS for word searches and CONTAINS otherwise. Any other expression operator keeps the
        /// starting IS. Example: a Default row with EQU, wordSearch false and isNot true gives
        /// CONTAINS, then CONTAINS_NOT.
        /// </summary>
        private static Operator GetOperator(bool isNot, bool wordSearch, MelnoTec.DMS.SearchExpression.Operator op, QueryStatementQueryType queryType)
        {
            Operator qscOp = Operator.IS;
            switch (op)
            {
                case MelnoTec.DMS.SearchExpression.Operator.GEQ:
                    qscOp = Operator.GREATER_EQUAL;
                    break;
                case MelnoTec.DMS.SearchExpression.Operator.GTR:
                    qscOp = Operator.GREATER;
                    break;
                case MelnoTec.DMS.SearchExpression.Operator.LEQ:
                    qscOp = Operator.LESS_EQUAL;
                    break;
                case MelnoTec.DMS.SearchExpression.Operator.LSS:
                    qscOp = Operator.LESS;
                    break;
                case MelnoTec.DMS.SearchExpression.Operator.EQU:
                    switch (queryType)
                    {
                        case QueryStatementQueryType.Date:
                        case QueryStatementQueryType.DateTime:
                        case QueryStatementQueryType.State:
                        case QueryStatementQueryType.YesNo:
                            qscOp = Operator.EQUALS;
                            break;
                        default:
                            qscOp = wordSearch ? Operator.IS : Operator.CONTAINS;
                            break;
                    }
                    break;
            }
            if (isNot)
            {
                qscOp = Not(qscOp);
            }
            return qscOp;
        }

        /// <summary>
        /// Returns the logical complement, so two applications restore the input. Ordered
        /// comparisons move the boundary: GREATER becomes LESS_EQUAL, not LESS. Every declared
        /// Operator value has a case.
        /// </summary>
        private static Operator Not(Operator qscOp)
        {
            switch (qscOp)
            {
                case Operator.CONTAINS:
                    return Operator.CONTAINS_NOT;
                case Operator.CONTAINS_NOT:
                    return Operator.CONTAINS;
                case Operator.EQUALS:
                    return Operator.NOT;
                case Operator.NOT:
                    return Operator.EQUALS;
                case Operator.GREATER:
                    return Operator.LESS_EQUAL;
                case Operator.LESS_EQUAL:
                    return Operator.GREATER;
                case Operator.GREATER_EQUAL:
                    return Operator.LESS;
                case Operator.LESS:
                    return Operator.GREATER_EQUAL;
                case Operator.IS:
                    return Operator.IS_NOT;
                case Operator.IS_NOT:
                    return Operator.IS;
            }
            return qscOp;
        }

        /// <summary>
        /// Expects fields to hold a fallback entry under the empty key, and searchExpr to be a
        /// Metadata node or a Var. A bare Var always uses the fallback field with EQU. The text
        /// loses every "&lt;" and "*" before the operator is mapped.
        /// </summary>
        public static QueryStatementModel Convert(SearchExpressionVersion version, QueryGroupModel parent, Dictionary<string, QueryField> fields, MelnoTec.DMS.SearchExpression searchExpr, bool isNot, Dictionary<string, string> fieldNames, InputControlFactory ctrlFactory)
        {
            QueryStatementModel qscNew = new QueryStatementModel(version, parent, fields[string.Empty], ctrlFactory);
            MelnoTec.DMS.SearchExpression.Operator exOp = MelnoTec.DMS.SearchExpression.Operator.EQU;
            MelnoTec.DMS.SearchExpression.Var exVar = null;
            if (searchExpr is SearchExpression.Metadata)
            {
                var meta = (SearchExpression.Metadata)searchExpr;
                exVar = (SearchExpression.Var)meta.Value;
                try
                {
                    // The indexer throws for an unknown key, and the catch turns that into the
                    // fallback field.
                    qscNew.Field = fields[meta.Key];
                }
                catch (Exception)
                {
                    qscNew.Field = fields[string.Empty];
                }
                exOp = meta.Op;
            }
            if (exVar == null)
            {
                qscNew.Field = fields[String.Empty];
                exVar = (SearchExpression.Var)searchExpr;
            }
            bool wordSearch = exVar.WordSearch;
            qscNew.Text = exVar.Text;
            qscNew.Text = qscNew.Text.Replace("<", string.Empty);
            qscNew.Text = qscNew.Text.Replace("*", string.Empty);
            // QueryType is read only once Field is final, because EQU maps differently for date,
            // state and yes/no fields.
            qscNew.Op = GetOperator(isNot, wordSearch, exOp, qscNew.QueryType);
            return qscNew;
        }

        #endregion
    }
}
