/*
 * Walks a layout while a stack holds name fragments. PushNameAndCallVisitor pushes a fragment,
 * sets the element's LayoutElementName from the root-first path, runs the visitor and pops; table
 * cells push a row:column fragment around the base visit.
 */
using MelnoTec.SME.SharedTypes.Layout;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit
{
  internal class AssignStableElementNamesVisitor : LayoutVisitorBase
  {
    private Stack<string> _namesPath = new Stack<string>();

    private U PushNameAndCallVisitor<T, U>(T e, string namePathFragment, System.Func<T, U> visitorMethod)
        where T : LayoutElement
    {
      _namesPath.Push(namePathFragment);
      // A Stack enumerates newest first, so Reverse yields root-to-leaf order; pushing "grid" then
      // "cell[1:2)" gives "/layout/grid/cell[1:2)".
      e.LayoutElementName = "/layout/" + string.Join("/", _namesPath.Reverse());
      var retVal = visitorMethod(e);
      _namesPath.Pop();
      return retVal;
    }

    public override LayoutTableCell VisitTableCell(LayoutTableCell elem)
    {
      _namesPath.Push($"cell[{elem.Row}:{elem.Column})");
      var retVal = base.VisitTableCell(elem);
      _namesPath.Pop();
      return retVal;
    }
  }
}
