/*
 * Configuration step that passes only in Import mode and throws a translated error in any other
 * mode.
 */
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using System;

internal sealed class ModeValidationStep : ImportModeHandler
{
  public ModeValidationStep()
  {
  }

  protected override void ExecuteCore(IConfig config, EvaluationVars vars)
  {
    if (this.GetMode() != ProcessingMode.Import)
      throw new Exception(tr._(StringTable.yf(-1086281043), (object[]) Array.Empty<object>()));
  }
}
