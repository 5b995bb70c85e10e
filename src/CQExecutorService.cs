using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// The shared pool that runs CQTasks, together with the result state of the current operation:
/// task (error) messages, the missing-file list and the internal-error flag, each kept for the
/// whole operation and per local path, plus the task status that successful tasks set.
/// initCQExecutor builds a fresh pool of CQConnectorInterface.MYTHREADS workers for every
/// operation; shutdown lets the workers finish what is queued and end. All members may be called
/// from any worker thread.
/// </summary>
public class CQExecutorService : java.lang.Object
{
    private readonly object m_poolLock = new object();
    private Pool m_pool;

    private readonly object m_stateLock = new object();
    private readonly List<string> m_taskMessages = new List<string>();
    private readonly Dictionary<string, List<string>> m_taskMessagesByPath = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
    private readonly List<string> m_missingFiles = new List<string>();
    private readonly Dictionary<string, List<string>> m_missingFilesByPath = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
    private bool m_internalError;
    private readonly HashSet<string> m_internalErrorPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    private volatile bool m_taskStatus;

    /// <summary>
    /// Starts a new pool for the next operation. A pool left over from an operation that never
    /// reached exitExecutor is shut down, so its workers finish their queue and end.
    /// </summary>
    public virtual void initCQExecutor()
    {
        Pool old;
        lock (m_poolLock)
        {
            old = m_pool;
            m_pool = new Pool(CQConnectorInterface.MYTHREADS);
        }
        if (old != null)
        {
            old.shutdown();
        }
    }

    /// <summary>
    /// Queues the task on the current pool.
    /// </summary>
    public virtual void execute(CQTask task)
    {
        lock (m_poolLock)
        {
            m_pool.execute(task);
        }
    }

    /// <summary>
    /// Accepts no more tasks; queued tasks still run.
    /// </summary>
    public virtual void shutdown()
    {
        Pool pool;
        lock (m_poolLock)
        {
            pool = m_pool;
        }
        pool.shutdown();
    }

    /// <summary>
    /// True once shutdown was called and every worker has ended.
    /// </summary>
    public virtual bool isTerminated()
    {
        Pool pool;
        lock (m_poolLock)
        {
            pool = m_pool;
        }
        return pool.isTerminated();
    }

    /// <summary>
    /// Waits up to the timeout for the workers to end after shutdown. Returns isTerminated().
    /// </summary>
    /// <exception cref="java.lang.InterruptedException">The waiting thread was interrupted.</exception>
    public virtual bool awaitTermination(long timeout, java.util.concurrent.TimeUnit unit)
    {
        Pool pool;
        lock (m_poolLock)
        {
            pool = m_pool;
        }
        try
        {
            return pool.awaitTermination(unit.toMillis(timeout));
        }
        catch (ThreadInterruptedException)
        {
            throw new java.lang.InterruptedException();
        }
    }

    /// <summary>
    /// Marks the operation as having an internal error.
    /// </summary>
    public virtual void InternalError()
    {
        lock (m_stateLock)
        {
            m_internalError = true;
        }
    }

    /// <summary>
    /// Marks an internal error for one local path; it counts for the whole operation too.
    /// </summary>
    public virtual void InternalError(string nodeLocalPath)
    {
        lock (m_stateLock)
        {
            m_internalError = true;
            m_internalErrorPaths.Add(nodeLocalPath);
        }
    }

    /// <summary>
    /// Sets the operation's internal-error flag (non-zero = error). 0, which ClearOperationState
    /// passes, also clears the per-path flags.
    /// </summary>
    public virtual void SetInternalError(int value)
    {
        lock (m_stateLock)
        {
            m_internalError = value != 0;
            if (value == 0)
            {
                m_internalErrorPaths.Clear();
            }
        }
    }

    public virtual bool GetInternalError()
    {
        lock (m_stateLock)
        {
            return m_internalError;
        }
    }

    public virtual bool GetInternalError(string localFilePath)
    {
        lock (m_stateLock)
        {
            return m_internalErrorPaths.Contains(localFilePath);
        }
    }

    /// <summary>
    /// Empties the missing-file list, for the operation and for every local path.
    /// </summary>
    public virtual void ClearMissingFileList()
    {
        lock (m_stateLock)
        {
            m_missingFiles.Clear();
            m_missingFilesByPath.Clear();
        }
    }

    /// <summary>
    /// Empties the task messages, for the operation and for every local path.
    /// </summary>
    public virtual void ClearTaskMessage()
    {
        lock (m_stateLock)
        {
            m_taskMessages.Clear();
            m_taskMessagesByPath.Clear();
        }
    }

    /// <summary>
    /// Resets the per-operation outcome. ClearOperationState runs this at the start of every
    /// operation, so this is where the task status goes back to false: an operation that fails
    /// before its tasks run (even before initExecutor) then reports false, not the status of the
    /// previous operation.
    /// </summary>
    public virtual void ClearTaskStatus()
    {
        m_taskStatus = false;
    }

    /// <summary>
    /// Adds an entry (callers end it with "\n") to the operation's missing-file list.
    /// </summary>
    public virtual void AddToMissingFileList(string entry)
    {
        lock (m_stateLock)
        {
            m_missingFiles.Add(entry);
        }
    }

    /// <summary>
    /// Adds an entry for one local path; it is also part of the operation's list.
    /// </summary>
    public virtual void AddToMissingFileList(string entry, string nodeLocalPath)
    {
        lock (m_stateLock)
        {
            m_missingFiles.Add(entry);
            AddByPath(m_missingFilesByPath, nodeLocalPath, entry);
        }
    }

    /// <summary>
    /// Adds a message to the operation's task messages.
    /// </summary>
    public virtual void AddTaskMessage(string errMsg)
    {
        lock (m_stateLock)
        {
            m_taskMessages.Add(errMsg);
        }
    }

    /// <summary>
    /// Adds a message for one local path; it is also part of the operation's messages.
    /// </summary>
    public virtual void AddTaskMessage(string errMsg, string nodeLocalPath)
    {
        lock (m_stateLock)
        {
            m_taskMessages.Add(errMsg);
            AddByPath(m_taskMessagesByPath, nodeLocalPath, errMsg);
        }
    }

    /// <summary>
    /// The operation's messages, one per line, in the order they were added; "" when none.
    /// </summary>
    public virtual string GetTaskMessage()
    {
        lock (m_stateLock)
        {
            return string.Join("\n", m_taskMessages);
        }
    }

    public virtual string GetTaskMessage(string nodeLocalPath)
    {
        lock (m_stateLock)
        {
            List<string> messages = GetByPath(m_taskMessagesByPath, nodeLocalPath);
            return messages == null ? "" : string.Join("\n", messages);
        }
    }

    public virtual bool IsMissingFileListEmpty()
    {
        lock (m_stateLock)
        {
            return m_missingFiles.Count == 0;
        }
    }

    public virtual bool IsMissingFileListEmpty(string nodeLocalPath)
    {
        lock (m_stateLock)
        {
            return GetByPath(m_missingFilesByPath, nodeLocalPath) == null;
        }
    }

    /// <summary>
    /// The operation's missing-file entries as one string, each entry ending in "\n"; "" when
    /// none.
    /// </summary>
    public virtual string GetMissingFileList()
    {
        lock (m_stateLock)
        {
            return JoinLines(m_missingFiles);
        }
    }

    public virtual string GetMissingFileList(string nodeLocalPath)
    {
        lock (m_stateLock)
        {
            return JoinLines(GetByPath(m_missingFilesByPath, nodeLocalPath));
        }
    }

    /// <summary>
    /// True when at least one task of the operation reported success (see ClearTaskStatus).
    /// </summary>
    public virtual bool GetTaskStatus()
    {
        return m_taskStatus;
    }

    public virtual void SetTaskStatus(bool status)
    {
        m_taskStatus = status;
    }

    // Callers hold m_stateLock. A null path has no per-path list; the entry then only counts for
    // the whole operation.
    private static void AddByPath(Dictionary<string, List<string>> map, string path, string entry)
    {
        if (path == null)
        {
            return;
        }
        List<string> entries;
        if (!map.TryGetValue(path, out entries))
        {
            entries = new List<string>();
            map.Add(path, entries);
        }
        entries.Add(entry);
    }

    private static List<string> GetByPath(Dictionary<string, List<string>> map, string path)
    {
        List<string> entries;
        if (path == null || !map.TryGetValue(path, out entries))
        {
            return null;
        }
        return entries;
    }

    // Entries carry their own "\n".
    private static string JoinLines(List<string> entries)
    {
        return entries == null ? "" : string.Concat(entries);
    }

    /// <summary>
    /// One pool: a queue and up to size worker threads, started one per queued task until size is
    /// reached, as Java's fixed thread pool does. After shutdown the workers drain the queue and
    /// end.
    /// </summary>
    private sealed class Pool
    {
        private readonly int size;
        private readonly BlockingCollection<CQTask> queue = new BlockingCollection<CQTask>();
        private readonly List<Thread> workers = new List<Thread>();
        private bool closed;

        internal Pool(int size)
        {
            this.size = size;
        }

        // A pool already shut down refuses the task (queue.Add throws).
        internal void execute(CQTask task)
        {
            lock (this)
            {
                queue.Add(task);
                if (workers.Count < size)
                {
                    Thread worker = new Thread(Work);
                    worker.IsBackground = true;
                    worker.Name = "CQExecutor-" + (workers.Count + 1);
                    workers.Add(worker);
                    worker.Start();
                }
            }
        }

        internal void shutdown()
        {
            lock (this)
            {
                if (!closed)
                {
                    closed = true;
                    queue.CompleteAdding();
                }
            }
        }

        internal bool isTerminated()
        {
            lock (this)
            {
                if (!closed)
                {
                    return false;
                }
                foreach (Thread worker in workers)
                {
                    if (worker.IsAlive)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        internal bool awaitTermination(long millis)
        {
            Thread[] snapshot;
            lock (this)
            {
                snapshot = workers.ToArray();
            }
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(millis);
            foreach (Thread worker in snapshot)
            {
                TimeSpan left = deadline - DateTime.UtcNow;
                if (left < TimeSpan.Zero || !worker.Join(left))
                {
                    break;
                }
            }
            return isTerminated();
        }

        private void Work()
        {
            foreach (CQTask task in queue.GetConsumingEnumerable())
            {
                task.run();
            }
        }
    }
}
