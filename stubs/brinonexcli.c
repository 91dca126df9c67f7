/*
 * Stand-in for the database's native call-level library (libbrinonexcli.so), which cannot be had
 * here. It is linked against unixODBC, so every SQL* entry point the provider calls resolves to
 * unixODBC and from there to PostgreSQL's ODBC driver. It defines one function itself:
 * SQLSetStmtAttrW accepts statement attributes 2255 (insert cursor, used by batch insert) and 2262
 * (automatic large objects) as no-ops, because the driver sends parameter arrays and large values
 * by itself; every other attribute goes on to unixODBC.
 * Build: gcc -shared -fPIC -o libbrinonexcli.so brinonexcli.c -Wl,--no-as-needed -lodbc -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <sql.h>

SQLRETURN SQL_API SQLSetStmtAttrW(SQLHSTMT stmt, SQLINTEGER attr, SQLPOINTER value, SQLINTEGER length)
{
    static SQLRETURN (SQL_API *next)(SQLHSTMT, SQLINTEGER, SQLPOINTER, SQLINTEGER);
    if (attr == 2255 || attr == 2262)
        return SQL_SUCCESS;
    if (!next)
        next = (SQLRETURN (SQL_API *)(SQLHSTMT, SQLINTEGER, SQLPOINTER, SQLINTEGER))dlsym(RTLD_NEXT, "SQLSetStmtAttrW");
    return next(stmt, attr, value, length);
}
