/*
 * Runs a caller's delegate while holding a ReaderWriterLockSlim in read, write or upgradeable-read
 * mode, with a plain and a value-returning form for each mode. Every method enters the lock, calls
 * the delegate and exits the same mode in a finally block, so the lock is released even when the
 * delegate throws.
 */
namespace PRIRONOR.Threaded
{
  using System;
  using System.Threading;

  public static class ReadWriteLockSlimExtend
  {
    public static void PerformUsingReadLock(this ReaderWriterLockSlim readerWriterLockSlim, Action action)
    {
      try
      {
        readerWriterLockSlim.EnterReadLock();
        action();
      }
      finally
      {
        readerWriterLockSlim.ExitReadLock();
      }
    }

    /// <summary>
    /// The delegate's result is computed while the lock is held, and the finally block releases the
    /// lock before the value reaches the caller.
    /// </summary>
    public static T PerformUsingReadLock<T>(this ReaderWriterLockSlim readerWriterLockSlim, Func<T> action)
    {
      try
      {
        readerWriterLockSlim.EnterReadLock();
        return action();
      }
      finally
      {
        readerWriterLockSlim.ExitReadLock();
      }
    }

    public static void PerformUsingWriteLock(this ReaderWriterLockSlim readerWriterLockSlim, Action action)
    {
      try
      {
        readerWriterLockSlim.EnterWriteLock();
        action();
      }
      finally
      {
        readerWriterLockSlim.ExitWriteLock();
      }
    }

    public static T PerformUsingWriteLock<T>(this ReaderWriterLockSlim readerWriterLockSlim, Func<T> action) 
    {
      try
      {
        readerWriterLockSlim.EnterWriteLock();
        return action();
      }
      finally
      {
        readerWriterLockSlim.ExitWriteLock();
      }
    }

    /// <summary>
    /// Only one thread at a time can hold the upgradeable read lock, so the delegate may call
    /// EnterWriteLock on the same lock to upgrade, provided it exits the write lock before
    /// returning.
    /// </summary>
    public static void PerformUsingUpgradeableReadLock(this ReaderWriterLockSlim readerWriterLockSlim, Action action)
    {
      try
      {
        readerWriterLockSlim.EnterUpgradeableReadLock();
        action();
      }
      finally
      {
        readerWriterLockSlim.ExitUpgradeableReadLock();
      }
    }

    public static T PerformUsingUpgradeableReadLock<T>(this ReaderWriterLockSlim readerWriterLockSlim, Func<T> action)
    {
      try
      {
        readerWriterLockSlim.EnterUpgradeableReadLock();
        return action();
      }
      finally
      {
        readerWriterLockSlim.ExitUpgradeableReadLock();
      }
    }
  }
}
