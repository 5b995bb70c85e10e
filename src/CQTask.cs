using System;

/// <summary>
/// A named unit of work for the shared pool (CQExecutorService). CQConnectorInterface.ExecuteTask
/// calls Prerun and then hands the task to the pool, which calls run on a worker thread. The static
/// counter counts tasks that were handed over and have not finished yet, so exitExecutor can wait
/// until no task is left that might still queue follow-up tasks.
/// </summary>
public abstract class CQTask : java.lang.Object, java.lang.Runnable
{
    private static readonly java.util.concurrent.atomic.AtomicInteger m_concurrentTasks = new java.util.concurrent.atomic.AtomicInteger(0);

    private readonly string name;

    public CQTask(string name)
    {
        this.name = name;
    }

    /// <summary>
    /// The work of the task. Exceptions that escape are logged by run.
    /// </summary>
    public abstract void RunInternal();

    /// <summary>
    /// Counts the task as running. Called once, just before the task is handed to the pool.
    /// </summary>
    public virtual void Prerun()
    {
        m_concurrentTasks.incrementAndGet();
    }

    /// <summary>
    /// Runs RunInternal, logs whatever it throws, and always takes the task off the counter that
    /// Prerun raised.
    /// </summary>
    public virtual void run()
    {
        try
        {
            RunInternal();
        }
        catch (Exception e)
        {
            // The task name goes in the entry's path field, so the log shows which task failed.
            CQConnectorUtil.WriteStackToLog(e, "CQTask " + name);
        }
        finally
        {
            m_concurrentTasks.decrementAndGet();
        }
    }

    /// <summary>
    /// Number of tasks handed to the pool that have not finished yet.
    /// </summary>
    public static java.util.concurrent.atomic.AtomicInteger getConcurrentTasks()
    {
        return m_concurrentTasks;
    }

    /// <summary>
    /// Called from the static constructors of the derived tasks (IKVM's trigger for the base
    /// class's static initialiser); the counter is set up by its field initialiser, so there is
    /// nothing else to do.
    /// </summary>
    public static void EnsureInitialized()
    {
    }
}
