namespace MelnoTec.SME.SharedTypes.Layout
{
    /// <summary>
    /// Walks a layout tree. Each Visit method returns the element that takes the visited one's
    /// place, so a visitor may replace elements; the base methods visit the children and return the
    /// element itself.
    /// </summary>
    public abstract class LayoutVisitorBase
    {
        public LayoutElement Process(LayoutElement elem)
        {
            // The root may be replaced as well, so callers must use the returned element.
            return Visit(elem);
        }

        public virtual LayoutElement Visit(LayoutElement elem)
        {
            // The first matching case wins. Unknown kinds come back unchanged, and their children
            // are not visited.
            switch (elem)
            {
                case LayoutTable table: return VisitTable(table);
                case LayoutTabControl tabs: return VisitTabControl(tabs);
                case LayoutField field: return VisitField(field);
                case LayoutLabel label: return VisitLabel(label);
                case LayoutButton button: return VisitButton(button);
                case LayoutSpacer spacer: return VisitSpacer(spacer);
                default: return elem;
            }
        }

        public virtual LayoutElement VisitTable(LayoutTable elem)
        {
            // This loops by index because assigning to the list inside a foreach would throw. The
            // list must be writable.
            for (int i = 0; i < elem.Content.Count; i++)
                elem.Content[i] = VisitTableCell(elem.Content[i]);
            return elem;
        }

        public virtual LayoutTableCell VisitTableCell(LayoutTableCell elem)
        {
            // Null content falls to the default case and stays null.
            elem.Content = Visit(elem.Content);
            return elem;
        }

        public virtual LayoutElement VisitTabControl(LayoutTabControl elem)
        {
            for (int i = 0; i < elem.Tabs.Count; i++)
                elem.Tabs[i] = VisitTab(i, elem.Tabs[i]);
            return elem;
        }

        /// <summary>
        /// The tab's position is passed so that an override can tell the tabs apart.
        /// </summary>
        public virtual LayoutTab VisitTab(int index, LayoutTab elem)
        {
            elem.Content = Visit(elem.Content);
            return elem;
        }

        public virtual LayoutElement VisitField(LayoutField elem) => elem;

        public virtual LayoutElement VisitLabel(LayoutLabel elem) => elem;

        public virtual LayoutElement VisitButton(LayoutButton elem) => elem;

        public virtual LayoutElement VisitSpacer(LayoutSpacer elem) => elem;
    }
}
