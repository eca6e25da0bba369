/*
 * Holds a source path with the created and updated entry results, through plain getters and
 * setters. Each field stays null until its setter is called.
 */
using MelnoTec.DMS.Connection.Types;

internal sealed class EntriesSnapshot
{
  private string sourcePath;
  private EntriesResult createdEntries;
  private EntriesResult updatedEntries;

  public EntriesSnapshot()
  {
  }

  public string GetSourcePath()
  {
    return this.sourcePath;
  }

  public void SetSourcePath(string value)
  {
    this.sourcePath = value;
  }

  public EntriesResult GetCreatedEntries()
  {
    return this.createdEntries;
  }

  public void SetCreatedEntries(EntriesResult value)
  {
    this.createdEntries = value;
  }

  public EntriesResult GetUpdatedEntries()
  {
    return this.updatedEntries;
  }

  public void SetUpdatedEntries(EntriesResult value)
  {
    this.updatedEntries = value;
  }
}
