/* Part of the stand-ins for picdb.dll and the picture database's query program
 * (see picdb.c and query.c): the records of picdb.db, one a line, their fields
 * separated by tabs. */
#ifndef STUB_DB_H
#define STUB_DB_H

#define MAXFIELDS 64
#define LINELEN 8192

typedef struct { char **line; int n, cap; } Db;

int db_load(Db *db, const char *path);          /* 0, or 1 if the file is missing */
int db_save(const Db *db, const char *path);
void db_free(Db *db);
void db_add(Db *db, const char *line);
void db_remove(Db *db, int i);
int db_split(const char *line, char *copy, char **f); /* the fields of a line, into copy */
/* the fields of the user record of the name (and password, unless NULL), into copy; 0 if there is none */
int db_user(const Db *db, const char *user, const char *password, char *copy, char **f);
/* the value of "key=value" among the fields of a picture record, or "" */
const char *pic_value(char **f, int n, const char *key);
/* whether a list with the given separator holds the item */
int list_has(const char *list, char sep, const char *item);

#endif
