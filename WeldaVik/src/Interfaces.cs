/*
 * Declares the contracts of the import pipeline. A source enumerates file entries and maps results
 * to an exit code. A processor turns entries into results. Both results and entries stay tied to a
 * file handle. Also declares cursors, DMS session contracts and a provider of field names.
 */
using System;
using System.Collections.Generic;
using MelnoTec.Common.Expression;
using MelnoTec.ERP.Util;

internal interface IImportSource
{
  IFileLock GetFileLock();

  IEnumerable<IFileEntry> EnumerateItems(EvaluationVars vars);

  /// <summary>
  /// ImportJobBase.Run calls this once per pass with that pass's results, and keeps the highest
  /// value returned.
  /// </summary>
  int GetExitCode(IEnumerable<IImportResult> results);

  void Close();
}

internal interface ICursor
{
  bool MoveNext();

  object Current();

  void Reset();
}

public delegate IDmsSession SessionFactory();

public interface IDmsSession : IDisposable
{
  void Begin();

  void Commit();

  bool IsConnected();

  bool CanRead();

  bool CanWrite();

  bool IsAuthenticated();

  bool HasChanges();
}

internal interface ITypedCursor<T0> : ICursor, IFinishable
{
  /// <summary>
  /// Hides ICursor.Current with a typed return, so which method runs depends on the static type
  /// used at the call site.
  /// </summary>
  T0 Current();
}

internal interface IEvaluableRow : EntryBase, IFileEntry
{
  EvaluationVars GetVariables();

  IList<TextSanitizer> GetColumns();
}

internal interface IGroupResolver
{
  Dictionary<string, Dictionary<string, EvaluationVars>> GroupVariables(
    Dictionary<string, EvaluationVars> variables);

  bool HasData();
}

internal interface IImportResult : IFileEntry
{
  int StatusCode();

  string Text();

  System.Exception Error();
}

internal interface IFileEntry
{
  FileHandle GetFile();
}

/// <summary>
/// An item that a processor takes in; it stays tied to the file it came from.
/// </summary>
internal interface EntryBase : IFileEntry
{
}

internal interface IImportProcessor
{
  IEnumerable<IImportResult> ProcessEntries(IEnumerable<EntryBase> entries);
}

internal interface IVariableHolder : IFileEntry
{
  /// <summary>
  /// Run copies its evaluation variables into these only for keys not already present.
  /// </summary>
  EvaluationVars GetVariables();
}

internal interface IImportFieldSource : IImportProcessor
{
  IEnumerable<string> FieldNames();
}

internal interface ICursorProvider
{
  ICursor GetCursor();
}

internal interface ITypedCursorProvider<T0> : ICursorProvider
{
  ITypedCursor<T0> GetEnumerator();
}

internal interface IFinishable
{
  void Finish();
}
