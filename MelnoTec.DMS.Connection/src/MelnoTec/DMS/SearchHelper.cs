/*
 * Evaluates a SearchExpression tree into a stream of per-Guid VersionList results. Var and
 * Metadata leaves go to the caller's performSearch delegate. Or and And combine their children's
 * streams with merge loops that assume each stream is in ascending Guid order; entries with the
 * same Guid are paired and their version sets combined through VersionList.Or, And and AndNot. Not
 * is only subtracted inside And, which sorts its children so negations come last. The method is an
 * iterator, so no search runs and no Tag is cleared until the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS
{
    internal class SearchHelper
    {
        /// <summary>
        /// Receives the keys of a Var, the metadata field (null for a plain Var), the operator and
        /// the passed-through param. The merges below need its results in ascending Guid order.
        /// </summary>
        public delegate IEnumerable<VersionList> PerformSearchDelegate(List<string> keys, string field, SearchExpression.Operator op, object[] param);
        public static IEnumerable<VersionList> PerformExpressionSearch(SearchExpression expr, PerformSearchDelegate performSearch, object[] param = null)
        {
            if (expr is SearchExpression.Var)
            {
                SearchExpression.Var v = (SearchExpression.Var)expr;
                // Tag is cleared on each node this method evaluates; the And sort reads Tag as an
                // int cost when it is set.
                expr.Tag = null;

                // A plain Var is searched as an equality match with no field.
                foreach(VersionList vl in performSearch(v.Keys, null, SearchExpression.Operator.EQU, param))
                {
                    yield return vl;
                }
            }

            if (expr is SearchExpression.Metadata)
            {
                SearchExpression.Metadata m = (SearchExpression.Metadata)expr;
                expr.Tag = null;

                // A Metadata node must carry a Var value; anything else, including null, throws
                // SearchException.
                if (m.Value != null && m.Value is SearchExpression.Var)
                {
                    SearchExpression.Var v = m.Value as SearchExpression.Var;

                    IEnumerable<VersionList> sr = performSearch(v.Keys, m.Key, m.Op, param);
                    
                    foreach (VersionList vl in sr)
                    {
                        yield return vl;
                    }
                }
                else
                    throw new SearchException(-212);
            }

            if(expr is SearchExpression.Not)
            {
                SearchExpression.Not n = (SearchExpression.Not)expr;
                n.Tag = null;

                // Not yields its inner matches unchanged; the subtraction happens in the And
                // branch, which pairs them with AndNot.
                IEnumerable<VersionList> enm = PerformExpressionSearch(n.Inner, performSearch, param);

                foreach(VersionList vl in enm)
                {
                    yield return vl;
                }
            }

            if(expr is SearchExpression.Or)
            {
                SearchExpression.Or o = (SearchExpression.Or)expr;
                o.Tag = null;

                // The first child's results seed the list, and each further child is merged in as
                // a sorted union.
                List<VersionList> rtn = new List<VersionList>();
                bool first = true;

                foreach(SearchExpression sexpr in o.Inner)
                {
                    if(first)
                    {
                        rtn.AddRange(PerformExpressionSearch(sexpr, performSearch, param));
                        first = false;
                    }
                    else
                    {
                        List<VersionList> newRtn = new List<VersionList>();
                        using(IEnumerator<VersionList> enm1 = rtn.GetEnumerator())
                        using(IEnumerator<VersionList> enm2 = PerformExpressionSearch(sexpr, performSearch, param).GetEnumerator())
                        {
                            bool b1 = enm1.MoveNext();
                            bool b2 = enm2.MoveNext();

                            // Union merge: the smaller Guid is copied over, and equal Guids are
                            // combined with VersionList.Or. When one stream runs out, the rest of
                            // the other is copied. For example, [A, C] and [B, C] give [A, B, C],
                            // with the C entry holding both version sets.
                            while(b1 || b2)
                            {
                                if(!b1)
                                {
                                    newRtn.Add(enm2.Current);
                                    b2 = enm2.MoveNext();
                                    continue;
                                }
                                if(!b2)
                                {
                                    newRtn.Add(enm1.Current);
                                    b1 = enm1.MoveNext();
                                    continue;
                                }

                                int c = enm1.Current.CompareTo(enm2.Current);

                                if(c < 0)
                                {
                                    newRtn.Add(enm1.Current);
                                    b1 = enm1.MoveNext();
                                    continue;
                                }
                                else if(c > 0)
                                {
                                    newRtn.Add(enm2.Current);
                                    b2 = enm2.MoveNext();
                                    continue;
                                }
                                else
                                {
                                    newRtn.Add(VersionList.Or(enm1.Current, enm2.Current));
                                    b1 = enm1.MoveNext();
                                    b2 = enm2.MoveNext();
                                }
                            }
                        }

                        rtn = newRtn;
                    }
                }

                foreach(VersionList vl in rtn)
                    yield return vl;
            }

            if(expr is SearchExpression.And)
            {
                List<SearchExpression> exprlist = new List<SearchExpression>(((SearchExpression.And)expr).Inner);

                // Orders children for evaluation: non-Not nodes come first by Tag cost, lowest
                // first, with a missing Tag counting as Int32.MaxValue and ties ordered by
                // GetHashCode; Not nodes go last. For example, Tags 5 and null plus a Not give the
                // order 5, null, Not.
                exprlist.Sort((a, b) =>
                {
                    if (a is SearchExpression.Not && b is SearchExpression.Not)
                    {
                        return a.GetHashCode().CompareTo(
                                b.GetHashCode() /* Make cost equal, but still give some order (increasing) */
                            );
                    }

                    if (a is SearchExpression.Not)
                        return 1;
                    if (b is SearchExpression.Not)
                        return -1;

                    int c1 = a.Tag == null ? Int32.MaxValue : (int)a.Tag;
                    int c2 = b.Tag == null ? Int32.MaxValue : (int)b.Tag;

                    int cmp = c1.CompareTo(c2);

                    return cmp == 0 ? a.GetHashCode().CompareTo(b.GetHashCode()) : cmp;
                });

                if (exprlist.Count == 0)
                    yield break;

                // After the sort, a leading Not means every child is a Not, so there is no
                // positive set to subtract from and nothing is yielded.
                if (exprlist[0] is SearchExpression.Not)
                {
                    yield break; /* Should not happen */
                }

                List<VersionList> rtn = new List<VersionList>();

                foreach(VersionList vl in PerformExpressionSearch(exprlist[0], performSearch, param))
                {
                    rtn.Add(vl);
                }

                for (int i = 1; i < exprlist.Count; i++)
                {
                    List<VersionList> newRtn = new List<VersionList>(rtn.Count);

                    // Once the running intersection is empty, later children can't add anything,
                    // so they are not evaluated.
                    if (rtn.Count == 0)
                        break;

                    // For a negated child, rtn entries whose Guid has no match are kept whole. On
                    // a match, AndNot removes the child's versions, and the entry is dropped if
                    // nothing is left.
                    if(exprlist[i] is SearchExpression.Not)
                    {
                        using(IEnumerator<VersionList> enm1 = rtn.GetEnumerator())
                        using(IEnumerator<VersionList> enm2 = PerformExpressionSearch(exprlist[i], performSearch, param).GetEnumerator())
                        {
                            bool b1 = enm1.MoveNext();
                            bool b2 = enm2.MoveNext();

                            while(b1)
                            {
                                if(!b2)
                                {
                                    newRtn.Add(enm1.Current);
                                    b1 = enm1.MoveNext();
                                    continue;
                                }

                                int c = enm1.Current.CompareTo(enm2.Current);

                                if(c < 0)
                                {
                                    newRtn.Add(enm1.Current);
                                    b1 = enm1.MoveNext();
                                }
                                else if(c > 0)
                                {
                                    b2 = enm2.MoveNext();
                                }
                                else
                                {
                                    VersionList vl = VersionList.AndNot(enm1.Current, enm2.Current);

                                    if (!vl.IsNull)
                                        newRtn.Add(vl);

                                    b1 = enm1.MoveNext();
                                }
                            }
                        }
                    }
                    else
                    {
                        using(IEnumerator<VersionList> enm1 = rtn.GetEnumerator())
                        using(IEnumerator<VersionList> enm2 = PerformExpressionSearch(exprlist[i], performSearch, param).GetEnumerator())
                        {
                            bool b1 = enm1.MoveNext();
                            bool b2 = enm2.MoveNext();

                            // Intersection merge: unmatched Guids on either side are skipped, and
                            // matches are combined with VersionList.And and kept only if some
                            // version survives. The loop ends when either stream is exhausted.
                            while(b1 && b2)
                            {
                                int c = enm1.Current.CompareTo(enm2.Current);

                                if(c < 0)
                                {
                                    b1 = enm1.MoveNext();
                                }
                                else if(c > 0)
                                {
                                    b2 = enm2.MoveNext();
                                }
                                else
                                {
                                    VersionList vl = VersionList.And(enm1.Current, enm2.Current);

                                    if (!vl.IsNull)
                                        newRtn.Add(vl);
                                    b1 = enm1.MoveNext();
                                    b2 = enm2.MoveNext();
                                }
                            }
                        }
                    }

                    rtn = newRtn;
                }

                foreach(VersionList vl in rtn)
                    yield return vl;
            }
        }
    }
}
