/*
 * Records one downloaded translation file: its id, the hash the server reported when it was
 * fetched, and the local path. Opt-in serialization limits JSON to these three properties.
 * TranslationCache compares the hash and checks that the file exists before reusing it.
 */
using Newtonsoft.Json;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
  [JsonObject(MemberSerialization.OptIn)]
  public class TranslationInfo
  {
    private string _hash;
    private string _translationId;
    private string _file;

    public TranslationInfo() : base()
    {
    }

    [JsonProperty]
    public string Hash
    {
      get
      {
        return this._hash;
      }
      set
      {
        this._hash = value;
      }
    }

    [JsonProperty]
    public string TranslationId
    {
      get
      {
        return this._translationId;
      }
      set
      {
        this._translationId = value;
      }
    }

    [JsonProperty]
    public string File
    {
      get
      {
        return this._file;
      }
      set
      {
        this._file = value;
      }
    }
  }
}
