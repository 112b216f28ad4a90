/* Part of the stand-ins for picdb.dll and the picture database's query program:
 * reads and writes the records of picdb.db. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "db.h"

void db_add(Db *db, const char *line)
{
    if (db->n == db->cap) {
        db->cap = db->cap ? 2 * db->cap : 64;
        db->line = realloc(db->line, db->cap * sizeof(char *));
    }
    db->line[db->n++] = strdup(line);
}

void db_remove(Db *db, int i)
{
    free(db->line[i]);
    memmove(db->line + i, db->line + i + 1, (db->n - i - 1) * sizeof(char *));
    db->n--;
}

void db_free(Db *db)
{
    while (db->n > 0)
        free(db->line[--db->n]);
}

int db_load(Db *db, const char *path)
{
    char buf[LINELEN];
    FILE *f = fopen(path, "r");
    if (!f)
        return 1;
    db_free(db);
    while (fgets(buf, sizeof buf, f)) {
        buf[strcspn(buf, "\r\n")] = 0;
        if (buf[0] && buf[0] != '#')
            db_add(db, buf);
    }
    fclose(f);
    return 0;
}

int db_save(const Db *db, const char *path)
{
    FILE *f = fopen(path, "w");
    if (!f)
        return 1;
    for (int i = 0; i < db->n; i++)
        fprintf(f, "%s\n", db->line[i]);
    return fclose(f) != 0;
}

int db_split(const char *line, char *copy, char **f)
{
    int n = 0;
    strcpy(copy, line);
    f[n++] = copy;
    for (char *p = copy; *p && n < MAXFIELDS; p++)
        if (*p == '\t') {
            *p = 0;
            f[n++] = p + 1;
        }
    return n;
}

int db_user(const Db *db, const char *user, const char *password, char *copy, char **f)
{
    for (int i = 0; i < db->n; i++) {
        int n = db_split(db->line[i], copy, f);
        if (n >= 3 && strcmp(f[0], "user") == 0 && strcmp(f[1], user) == 0 && (!password || strcmp(f[2], password) == 0))
            return n;
    }
    return 0;
}

const char *pic_value(char **f, int n, const char *key)
{
    size_t k = strlen(key);
    for (int i = 3; i < n; i++)
        if (strncmp(f[i], key, k) == 0 && f[i][k] == '=')
            return f[i] + k + 1;
    return "";
}

int list_has(const char *list, char sep, const char *item)
{
    size_t k = strlen(item);
    for (const char *p = list; *p; ) {
        const char *e = strchr(p, sep);
        size_t len = e ? (size_t)(e - p) : strlen(p);
        if (len == k && strncmp(p, item, k) == 0)
            return 1;
        if (!e)
            break;
        p = e + 1;
    }
    return 0;
}
