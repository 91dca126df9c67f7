/*
 * Stand-in for the database's native call-level library (libbrinonexcli.so), which cannot be had
 * here. It is linked against unixODBC, so every SQL* entry point the provider calls resolves to
 * unixODBC and from there to PostgreSQL's ODBC driver. It defines three functions itself:
 * - SQLSetStmtAttrW accepts statement attributes 2255 (insert cursor, used by batch insert) and 2262
 *   (automatic large objects) as no-ops, because the driver sends parameter arrays and large values
 *   by itself. 2284 marks a statement that will be attached to a returned cursor and 2285 gives that
 *   cursor's id; the stand-in keeps both. Every other attribute goes on to unixODBC.
 * - SQLPrepareW with null text on the statement that 2284 marked attaches it to the cursor: it runs
 *   FETCH ALL FROM "<id>" on it, so its results are the cursor's rows. PostgreSQL keeps a returned
 *   cursor only until its transaction ends, so such a cursor is read inside a transaction.
 * - SQLPrepareW and SQLExecDirectW send "EXECUTE PROCEDURE f();", the text of a procedure run with
 *   no parameters, as the call escape "{CALL f()}"; every other text goes on unchanged.
 * Build: gcc -shared -fPIC -o libbrinonexcli.so brinonexcli.c -Wl,--no-as-needed -lodbc -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <sql.h>

typedef SQLRETURN (SQL_API *text_fn)(SQLHSTMT, SQLWCHAR *, SQLINTEGER);

static __thread SQLHSTMT _cursorStmt; /* the statement that 2284 marked */
static __thread SQLLEN _cursorId;     /* the cursor id that 2285 gave it */

SQLRETURN SQL_API SQLSetStmtAttrW(SQLHSTMT stmt, SQLINTEGER attr, SQLPOINTER value, SQLINTEGER length)
{
    static SQLRETURN (SQL_API *next)(SQLHSTMT, SQLINTEGER, SQLPOINTER, SQLINTEGER);
    if (attr == 2255 || attr == 2262)
        return SQL_SUCCESS;
    if (attr == 2284)
    {
        _cursorStmt = stmt;
        return SQL_SUCCESS;
    }
    if (attr == 2285 && stmt == _cursorStmt)
    {
        _cursorId = (SQLLEN)value;
        return SQL_SUCCESS;
    }
    if (!next)
        next = (SQLRETURN (SQL_API *)(SQLHSTMT, SQLINTEGER, SQLPOINTER, SQLINTEGER))dlsym(RTLD_NEXT, "SQLSetStmtAttrW");
    return next(stmt, attr, value, length);
}

/* "EXECUTE PROCEDURE f();" as "{CALL f()}" in a new buffer; NULL for any other text. */
static SQLWCHAR *CallEscape(const SQLWCHAR *text, SQLINTEGER length)
{
    static const char prefix[] = "EXECUTE PROCEDURE ";
    const int start = sizeof prefix - 1;
    SQLINTEGER n = 0, i;
    if (!text)
        return NULL;
    if (length == SQL_NTS)
        while (text[n]) n++;
    else
        n = length;
    for (i = 0; i < start; i++)
        if (i >= n || text[i] != (SQLWCHAR)prefix[i])
            return NULL;
    if (text[n - 1] == ';')
        n--;
    SQLWCHAR *call = malloc((n - start + 8) * sizeof(SQLWCHAR)), *p = call;
    for (const char *s = "{CALL "; *s; s++) *p++ = *s;
    for (i = start; i < n; i++) *p++ = text[i];
    *p++ = '}';
    *p = 0;
    return call;
}

static SQLRETURN SendText(const char *name, SQLHSTMT stmt, SQLWCHAR *text, SQLINTEGER length)
{
    SQLWCHAR *call = CallEscape(text, length);
    SQLRETURN retcode = ((text_fn)dlsym(RTLD_NEXT, name))(stmt, call ? call : text, call ? SQL_NTS : length);
    free(call);
    return retcode;
}

SQLRETURN SQL_API SQLExecDirectW(SQLHSTMT stmt, SQLWCHAR *text, SQLINTEGER length)
{
    return SendText("SQLExecDirectW", stmt, text, length);
}

SQLRETURN SQL_API SQLPrepareW(SQLHSTMT stmt, SQLWCHAR *text, SQLINTEGER length)
{
    if (!text && stmt && stmt == _cursorStmt)
    {
        char fetch[64];
        SQLWCHAR wide[64];
        int i = 0;
        _cursorStmt = NULL;
        snprintf(fetch, sizeof fetch, "FETCH ALL FROM \"%ld\"", (long)_cursorId);
        do wide[i] = (unsigned char)fetch[i]; while (fetch[i++]);
        return SQLExecDirectW(stmt, wide, SQL_NTS);
    }
    return SendText("SQLPrepareW", stmt, text, length);
}
