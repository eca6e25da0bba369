/*
 * Evaluates an XPath expression against a wrapped navigator and returns the first match's text.
 */
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using System;
using System.Xml.XPath;

#nullable disable
namespace WeldaVik.Imports.FileImport;

internal class XMLWrapper
{
    private XPathNavigator m_navigator;

    public XMLWrapper(XPathNavigator navigator) => this.m_navigator = navigator;

    public string Evaluate(string path)
    {
        try
        {
            // Yields an empty string when the navigator is null or nothing matches. A bad
            // expression is rethrown as an ExpressionException with the original error inside.
            return this.m_navigator?.SelectSingleNode(path)?.ToString() ?? string.Empty;
        }
        catch (Exception ex)
        {
            throw new ExpressionException(StringTable.yf(-1086288726) + ex.Message, ex);
        }
    }
}
