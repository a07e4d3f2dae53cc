/* The exports of System.Data.SQLite.Vfs.Async.DLL: the asynchronous I/O VFS and its writer thread. */
#include <pthread.h>
#include "sqlite3async.h"

static pthread_t writer;
static pthread_mutex_t flushing = PTHREAD_MUTEX_INITIALIZER;

static void *run(void *arg) {
    sqlite3async_run();
    return arg;
}

static int stop(void) {
    int rc = sqlite3async_control(SQLITEASYNC_HALT, SQLITEASYNC_HALT_IDLE);
    return rc ? rc : pthread_join(writer, NULL);
}

int sqlite3async_initialize_noparent_interop(int isDefault) {
    return sqlite3async_initialize(NULL, isDefault);
}

int sqlite3async_start_interop(void) {
    int rc = sqlite3async_control(SQLITEASYNC_HALT, SQLITEASYNC_HALT_NEVER);
    return rc ? rc : pthread_create(&writer, NULL, run, NULL);
}

int sqlite3async_flush_interop(void) {
    pthread_mutex_lock(&flushing);
    int rc = stop();
    if (!rc)
        rc = sqlite3async_start_interop();
    pthread_mutex_unlock(&flushing);
    return rc;
}

int sqlite3async_shutdown_interop(void) {
    int rc = stop();
    if (!rc)
        sqlite3async_shutdown();
    return rc;
}
