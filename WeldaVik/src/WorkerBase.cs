/*
 * Abstract base for a session. Begin, Commit and Dispose must be supplied by subclasses. Every
 * capability query returns false unless overridden, while HasChanges defaults to true.
 */
using System;

public abstract class WorkerBase : IDmsSession, IDisposable
{
    public abstract void Begin();

    public abstract void Commit();

    public abstract void Dispose();

    protected WorkerBase()
    {
    }

    public virtual bool IsConnected()
    {
        return false;
    }

    public virtual bool CanRead()
    {
        return false;
    }

    public virtual bool CanWrite()
    {
        return false;
    }

    public virtual bool IsAuthenticated()
    {
        return false;
    }

    public virtual bool HasChanges()
    {
        return true;
    }
}
