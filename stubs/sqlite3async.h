/* Stand-in for the header of SQLite's asynchronous I/O module: only what interop.c uses. */
#include <sqlite3.h>

#define SQLITEASYNC_HALT 1
#define SQLITEASYNC_HALT_NEVER 0
#define SQLITEASYNC_HALT_IDLE 2

int sqlite3async_initialize(const char *zParent, int isDefault);
void sqlite3async_run(void);
int sqlite3async_control(int op, int mode);
void sqlite3async_shutdown(void);
