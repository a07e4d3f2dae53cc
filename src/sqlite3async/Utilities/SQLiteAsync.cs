/*
 * Manages the lifetime of a native asynchronous SQLite VFS through four native entry points.
 * Initialize registers the VFS and starts its worker thread, Flush asks the worker to flush, and
 * Shutdown stops it. The initialized and presentIsDefault flags are shared by all three calls and
 * guarded by one reader-writer lock. Initialize and Shutdown take the writer lock, while Flush
 * only reads state, so concurrent flushes may overlap. Flush and Shutdown do nothing until
 * Initialize has succeeded.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Security;

namespace System.Data.SQLite.Vfs.Async {
    public static class SQLiteAsync {
        private static ReaderWriterLock initilization_lock = new ReaderWriterLock();
        private static bool initialized = false;
        private static bool presentIsDefault;

        public static void Initialize(bool isDefault) {
            try {
                initilization_lock.AcquireWriterLock(Timeout.Infinite);

                if (!isDefault) {
                    throw new NotSupportedException("isDefault=false - This needs support adding to system.data.sqlite to work");
                }

                // A repeated call in the same mode returns without touching native code.
                if (initialized) {
                    if (isDefault != presentIsDefault)
                        throw new InvalidOperationException("Already Initialized with a different default mode");

                    return;
                }

                // The native layer reports success as 0; any other value is passed on as an error
                // code.
                int result = UnsafeNativeMethods.sqlite3async_initialize_noparent_interop(isDefault ? 1 : 0);
                if (result != 0) {
                    throw new InvalidOperationException("Failed to initialize async vfs, error: " + result);
                }

                result = UnsafeNativeMethods.sqlite3async_start_interop();
                if (result != 0) {
                    // Undoes the registration before throwing, and its result is ignored. Because
                    // initialized stays false, a later Initialize starts again from scratch.
                    UnsafeNativeMethods.sqlite3async_shutdown_interop();
                    throw new InvalidOperationException("Failed to start worker thread, error: " + result);
                }

                // State is recorded only after both native steps succeed.
                presentIsDefault = isDefault;
                initialized = true;
            } finally {
                initilization_lock.ReleaseWriterLock();
            }
        }

        public static void Flush() {
            try {
                initilization_lock.AcquireReaderLock(Timeout.Infinite);

                if (!initialized)
                    return;

                int result = UnsafeNativeMethods.sqlite3async_flush_interop();
                if (result != 0) {
                    throw new InvalidOperationException("Failed to flush, error: " + result);
                }
            } finally {
                initilization_lock.ReleaseReaderLock();
            }
        }

        public static void Shutdown() {
            try {
                initilization_lock.AcquireWriterLock(Timeout.Infinite);

                if (!initialized)
                    return;

                // If this fails, initialized remains true, so Shutdown can be retried.
                int result = UnsafeNativeMethods.sqlite3async_shutdown_interop();
                if (result != 0) {
                    throw new InvalidOperationException("Failed to shutdown, error: " + result);
                }

                // After this, Initialize runs the native setup again rather than returning early.
                initialized = false;
            } finally {
                initilization_lock.ReleaseWriterLock();
            }
        }

        #region UnsafeNativeMethods
        /// <summary>
        /// Skips the runtime's permission stack walk on each native call.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        private static class UnsafeNativeMethods {
            public const string SQLITEASYNC_VFSNAME = "sqlite3async";
            const string SQLITE_DLL = "System.Data.SQLite.Vfs.Async.DLL";

            [DllImport(SQLITE_DLL)]
            public static extern int sqlite3async_initialize_noparent_interop(int isDefault);
        
            [DllImport(SQLITE_DLL)]
            public static extern int sqlite3async_start_interop();

            [DllImport(SQLITE_DLL)]
            public static extern int sqlite3async_flush_interop();
            
            [DllImport(SQLITE_DLL)]
            public static extern int sqlite3async_shutdown_interop();
        }
        #endregion
    }
}
