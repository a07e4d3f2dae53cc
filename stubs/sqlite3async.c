/* Stand-in for SQLite's asynchronous I/O module (ext/async), which no registry serves. Unlike it,
   nothing is queued: the "sqlite3async" VFS is a copy of the parent's under that name, so writes
   reach the file at once, and sqlite3async_run only waits until the halt mode is no longer never. */
#include <pthread.h>
#include "sqlite3async.h"

static sqlite3_vfs vfs;
static int halt;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t wake = PTHREAD_COND_INITIALIZER;

int sqlite3async_initialize(const char *zParent, int isDefault) {
    sqlite3_vfs *parent = sqlite3_vfs_find(zParent);
    if (!parent)
        return SQLITE_ERROR;
    vfs = *parent;
    vfs.zName = "sqlite3async";
    return sqlite3_vfs_register(&vfs, isDefault);
}

void sqlite3async_run(void) {
    pthread_mutex_lock(&lock);
    while (halt == SQLITEASYNC_HALT_NEVER)
        pthread_cond_wait(&wake, &lock);
    pthread_mutex_unlock(&lock);
}

int sqlite3async_control(int op, int mode) {
    pthread_mutex_lock(&lock);
    halt = mode;
    pthread_cond_signal(&wake);
    pthread_mutex_unlock(&lock);
    return SQLITE_OK;
}

void sqlite3async_shutdown(void) {
    sqlite3_vfs_unregister(&vfs);
}
