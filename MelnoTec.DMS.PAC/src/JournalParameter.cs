/*
 * Pairs one journal parameter name with its value as text.
 */
using MelnoTec.DMS.PAC;

internal struct JournalParameter
{
  /// <summary>
  /// A default instance holds OldPath here, because OldPath is the first, zero-valued member.
  /// </summary>
  public PacJournalParameterName ParameterName;
  public string ParameterValue;
}
