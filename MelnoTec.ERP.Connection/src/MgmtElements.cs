/*
 * Gathers the management elements into one object: the root properties plus arrays of
 * applications, tables, interfaces, dialogs, view groups and views. Every member reads and writes
 * through the base class's GetProperty and SetProperty, so changes go through the same property
 * store as the elements themselves.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace MelnoTec.ERP.Connection
{
  public class MgmtElements : BindableClass
  {
    public MgmtRootProperties RootProps { get => GetProperty<MgmtRootProperties>(); set => SetProperty(value); }

    public MgmtApplication[] Applications { get => GetProperty<MgmtApplication[]>(); set => SetProperty(value); }

    public MgmtTable[] Tables { get => GetProperty<MgmtTable[]>(); set => SetProperty(value); }

    public MgmtInterface[] Interfaces { get => GetProperty<MgmtInterface[]>(); set => SetProperty(value); }

    public MgmtDialog[] Dialogs { get => GetProperty<MgmtDialog[]>(); set => SetProperty(value); }

    public MgmtViewGroup[] ViewGroups { get => GetProperty<MgmtViewGroup[]>(); set => SetProperty(value); }

    public MgmtView[] Views { get => GetProperty<MgmtView[]>(); set => SetProperty(value); }
  }
}
