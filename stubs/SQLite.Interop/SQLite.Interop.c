/* Stand-in for SQLite.Interop.dll, the native half of System.Data.SQLite 1.0.115.5, on the Linux
 * machines for which its package has no build (it has one for x86-64 only). Each function is
 * exported under the entry name that System.Data.SQLite's netstandard2.0 build imports (the
 * comment names its UnsafeNativeMethods member) and hands the work to the system's libsqlite3.
 * Only the functions that the repository reaches are here. As the real interop does, opening a
 * database registers last_rows_affected(), which the EF6 provider's INSERT and UPDATE call. */
#include <string.h>
#include <sqlite3.h>

#define TEXTLEN(s) ((s) ? (int)strlen((const char *)(s)) : 0)

static void last_rows_affected(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
  sqlite3_result_int(ctx, sqlite3_changes(sqlite3_context_db_handle(ctx)));
}

/* library */
int SIa069da76968b7553(int op) /* sqlite3_config_none */ { return sqlite3_config(op); }
int SI00b5de0dbe05adc8(void) /* sqlite3_libversion_number */ { return sqlite3_libversion_number(); }

/* connections */
int SIfcfad09d1b0a60ec(const char *file, const char *vfs, int flags, int extFuncs, sqlite3 **db) /* sqlite3_open_interop */
{
  int rc = sqlite3_open_v2(file, db, flags, vfs);
  if (rc == SQLITE_OK)
    rc = sqlite3_create_function(*db, "last_rows_affected", 0, SQLITE_UTF8, 0, last_rows_affected, 0, 0);
  return rc;
}
int SIa1d7e21a548b910c(sqlite3 *db) /* sqlite3_close_interop */ { return sqlite3_close_v2(db); }
int SI8e33e5864c547f3f(sqlite3 *db, int ms) /* sqlite3_busy_timeout */ { return sqlite3_busy_timeout(db, ms); }
int SI3d45b939740dff51(sqlite3 *db) /* sqlite3_get_autocommit */ { return sqlite3_get_autocommit(db); }
int SI6e6c544c028b2de9(sqlite3 *db) /* sqlite3_changes_interop */ { return sqlite3_changes(db); }
const char *SI9bf461db9bf83c22(sqlite3 *db, int *len) /* sqlite3_errmsg_interop */
{ const char *s = sqlite3_errmsg(db); *len = TEXTLEN(s); return s; }

/* hooks, which System.Data.SQLite clears when it closes a connection */
void *SIea4313bfab0cfe57(sqlite3 *db, void (*f)(void *), void *p) /* sqlite3_rollback_hook */ { return sqlite3_rollback_hook(db, f, p); }
void *SIfd52d1389825aac4(sqlite3 *db, int (*f)(void *), void *p) /* sqlite3_commit_hook */ { return sqlite3_commit_hook(db, f, p); }
void *SI546abd8b90c0f48d(sqlite3 *db, void (*f)(void *, int, const char *, const char *, sqlite3_int64), void *p) /* sqlite3_update_hook */
{ return sqlite3_update_hook(db, f, p); }
int SI3f8b1cdb4dc92eff(sqlite3 *db, unsigned mask, int (*f)(unsigned, void *, void *, void *), void *p) /* sqlite3_trace_v2 */
{ return sqlite3_trace_v2(db, mask, f, p); }
int SI2c7820fd77bf7594(sqlite3 *db, int (*f)(void *, int, const char *, const char *, const char *, const char *), void *p) /* sqlite3_set_authorizer */
{ return sqlite3_set_authorizer(db, f, p); }
int SI4ceb9ee614df7639(sqlite3 *db, int (*f)(void *, int), void *p) /* sqlite3_busy_handler */ { return sqlite3_busy_handler(db, f, p); }
void SI0a8f1a0337a9feb7(sqlite3 *db, int n, int (*f)(void *), void *p) /* sqlite3_progress_handler */ { sqlite3_progress_handler(db, n, f, p); }

/* statements */
int SIdca7c218fe9393fb(sqlite3 *db, const char *sql, int n, sqlite3_stmt **stmt, const char **tail, int *ntail) /* sqlite3_prepare_interop */
{ int rc = sqlite3_prepare_v2(db, sql, n, stmt, tail); *ntail = TEXTLEN(*tail); return rc; }
int SI9c6d7cd7b7d38055(sqlite3_stmt *stmt) /* sqlite3_step */ { return sqlite3_step(stmt); }
int SI7a4943591207dd14(sqlite3_stmt *stmt) /* sqlite3_reset_interop */ { return sqlite3_reset(stmt); }
int SIdbbe1b52f304f379(sqlite3_stmt *stmt) /* sqlite3_finalize_interop */ { return sqlite3_finalize(stmt); }

/* parameters */
int SI31a566678d8c54ab(sqlite3_stmt *stmt) /* sqlite3_bind_parameter_count */ { return sqlite3_bind_parameter_count(stmt); }
const char *SIa9b758d3ae2e9aea(sqlite3_stmt *stmt, int i, int *len) /* sqlite3_bind_parameter_name_interop */
{ const char *s = sqlite3_bind_parameter_name(stmt, i); *len = TEXTLEN(s); return s; }
int SIa618e7f1e95b5c32(sqlite3_stmt *stmt, int i) /* sqlite3_bind_null */ { return sqlite3_bind_null(stmt, i); }
int SI46481015c7f49c68(sqlite3_stmt *stmt, int i, sqlite3_int64 v) /* sqlite3_bind_int64 */ { return sqlite3_bind_int64(stmt, i, v); }
int SI2bc16556d60ccfcd(sqlite3_stmt *stmt, int i, const char *v, int n, void (*d)(void *)) /* sqlite3_bind_text */
{ return sqlite3_bind_text(stmt, i, v, n, d); }

/* result columns */
int SIf8ee6276be88ce12(sqlite3_stmt *stmt) /* sqlite3_column_count */ { return sqlite3_column_count(stmt); }
const char *SI64119fb980b7e962(sqlite3_stmt *stmt, int i, int *len) /* sqlite3_column_name_interop */
{ const char *s = sqlite3_column_name(stmt, i); *len = TEXTLEN(s); return s; }
const char *SI8dd2c969f2a6a31e(sqlite3_stmt *stmt, int i, int *len) /* sqlite3_column_decltype_interop */
{ const char *s = sqlite3_column_decltype(stmt, i); *len = TEXTLEN(s); return s; }
int SI4983499b64278231(sqlite3_stmt *stmt, int i) /* sqlite3_column_type */ { return sqlite3_column_type(stmt, i); }
sqlite3_int64 SIf8364af380546f2d(sqlite3_stmt *stmt, int i) /* sqlite3_column_int64 */ { return sqlite3_column_int64(stmt, i); }
const unsigned char *SIe2cb515ade8c0235(sqlite3_stmt *stmt, int i, int *len) /* sqlite3_column_text_interop */
{ const unsigned char *s = sqlite3_column_text(stmt, i); *len = s ? sqlite3_column_bytes(stmt, i) : 0; return s; }
