using MelnoTec.Common;
using MelnoTec.Common.Expression;
using System;

/// <summary>
/// Base class for handlers that run in the processing mode given by the configuration.
/// </summary>
internal abstract class ImportModeHandler
{
    private MailProtocolBase m_Owner;
    private ProcessingMode m_Mode;

    protected abstract void ExecuteCore(IConfig config, EvaluationVars vars);

    protected ImportModeHandler()
    {
    }

    public MailProtocolBase GetOwner()
    {
        return m_Owner;
    }

    public void SetOwner(MailProtocolBase owner)
    {
        m_Owner = owner;
    }

    public ProcessingMode GetMode()
    {
        return m_Mode;
    }

    public void SetMode(ProcessingMode mode)
    {
        m_Mode = mode;
    }

    /// <summary>
    /// Reads the processing mode from the configuration and runs the handler.
    /// </summary>
    public void Start(IConfig config, EvaluationVars vars)
    {
        ProcessingMode mode;
        // The setting is lowercased before comparing, so the expected mode strings must be
        // lowercase; a missing setting gives an empty string and throws.
        string value = config.GetStringSetting(CkCfg.PROCESSINGMODE, string.Empty).ToLowerInvariant();
        if (value == Strings.ProcessingMode_Keep)
            mode = ProcessingMode.Keep;
        else if (value == Strings.ProcessingMode_Delete)
            mode = ProcessingMode.Delete;
        else
            throw new Exception(tr._(Strings.ProcessingMode_Invalid));

        SetMode(mode);
        // The mode is stored before ExecuteCore runs, so derived handlers can read it through
        // GetMode.
        ExecuteCore(config, vars);
    }
}
