/*
 * Carries the outcome of ImapImporter.Import: its status, the collected error text and the number
 * of records created.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.IMAP_Import
{
  class ImapResult
  {
    private ImapImportResult resultType;
    private string error;
    private int count;

    public ImapResult()
    {

    }

    public ImapImportResult ResultType
    {
      get
      {
        return resultType;
      }
      set { resultType = value; }
    }

    public string Error
    {
      get
      {
        return error;
      }
      set { error = value; }
    }

    /// <summary>
    /// Also counts records whose later upload or post-operation steps failed.
    /// </summary>
    public int Count
    {
      get
      {
        return count;
      }
      set { count = value; }
    }
  }
}
