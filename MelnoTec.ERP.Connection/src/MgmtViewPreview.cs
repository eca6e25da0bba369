/*
 * Adds view columns to a QueryableResult; the constructor hands its release delegate and arguments
 * to the base, and Columns is settable only within the assembly.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace MelnoTec.ERP.Connection
{
  public class MgmtViewPreview : QueryableResult
  {
    public MgmtViewPreview(Delegate releaseFunc, params object[] args) : base(releaseFunc, args) { }

    public MgmtViewColumn[] Columns { get; internal set; }
  }
}
