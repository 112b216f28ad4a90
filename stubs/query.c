/* Stand-in for the picture database's query program (miveniaQuery.exe), which
 * cannot be had here. Core starts it in its current directory with
 *     /USER:name /PASSWORD:password /QUERY:query [/P1:value ... /P9:value]
 * It reads the committed picdb.db there, selects the pictures that match the
 * query, writes their ids to picdb.marks (read by the picdb.dll stand-in) and
 * the report "<home>/mivenia/queryresult.txt": a header line, then a line a hit
 * as "id|file|keywords".
 *
 * The grammar:
 *     query     := [ condition { " AND " condition } ]     no condition selects every picture
 *     condition := field "=" value
 *     field     := "keyword" | "category" | "location" | "person"   (a person as "Pre,Last")
 * A value may hold "%1" to "%9", replaced by the parameters /P1 to /P9. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include "db.h"

static const char *argument(int argc, char **argv, const char *name)
{
    size_t k = strlen(name);
    for (int i = 1; i < argc; i++)
        if (strncmp(argv[i], name, k) == 0)
            return argv[i] + k;
    return NULL;
}

/* the query with %1 .. %9 replaced by the parameters */
static void substitute(const char *query, int argc, char **argv, char *out, size_t size)
{
    size_t len = 0;
    for (const char *p = query; *p && len < size - 1; p++) {
        char name[8];
        const char *value;
        if (p[0] == '%' && p[1] >= '1' && p[1] <= '9') {
            snprintf(name, sizeof name, "/P%c:", p[1]);
            if ((value = argument(argc, argv, name))) {
                len += snprintf(out + len, size - len, "%s", value);
                p++;
                continue;
            }
        }
        out[len++] = *p;
    }
    out[len < size ? len : size - 1] = 0;
}

/* whether the picture record matches every condition of the query */
static int matches(char **f, int n, char *query)
{
    static const char *fields[][3] = { { "keyword", "keywords", "," }, { "category", "categories", "," },
        { "location", "locations", "," }, { "person", "personen", ";" } };
    char copy[LINELEN];
    strcpy(copy, query);
    for (char *c = copy, *next; c && *c; c = next) {
        char *eq = strchr(c, '=');
        int known = 0;
        if ((next = strstr(c, " AND ")))
            *next = 0, next += 5;
        if (!eq) {
            fprintf(stderr, "no '=' in the condition: %s\n", c);
            exit(2);
        }
        *eq = 0;
        for (size_t i = 0; i < sizeof fields / sizeof *fields; i++)
            if (strcmp(c, fields[i][0]) == 0) {
                known = 1;
                if (!list_has(pic_value(f, n, fields[i][1]), fields[i][2][0], eq + 1))
                    return 0;
            }
        if (!known) {
            fprintf(stderr, "unknown field: %s\n", c);
            exit(2);
        }
    }
    return 1;
}

int main(int argc, char **argv)
{
    Db db = { 0 };
    char copy[LINELEN], *f[MAXFIELDS], query[LINELEN], path[4096];
    const char *user = argument(argc, argv, "/USER:"), *password = argument(argc, argv, "/PASSWORD:");
    const char *home = getenv("HOME");
    FILE *marks, *report;

    if (!user || !password || !argument(argc, argv, "/QUERY:")) {
        fprintf(stderr, "usage: %s /USER:name /PASSWORD:password /QUERY:query [/P1:value ...]\n", argv[0]);
        return 2;
    }
    if (db_load(&db, "picdb.db") != 0) {
        fprintf(stderr, "no picdb.db in the current directory\n");
        return 1;
    }
    if (!db_user(&db, user, password, copy, f)) {
        fprintf(stderr, "the user %s may not query the database\n", user);
        return 1;
    }
    substitute(argument(argc, argv, "/QUERY:"), argc, argv, query, sizeof query);

    snprintf(path, sizeof path, "%s/mivenia", home ? home : ".");
    mkdir(path, 0777);
    strcat(path, "/queryresult.txt");
    marks = fopen("picdb.marks", "w");
    report = fopen(path, "w");
    if (!marks || !report) {
        fprintf(stderr, "cannot write the marks or the report %s\n", path);
        return 1;
    }
    fprintf(report, "id|file|keywords\n");
    for (int i = 0; i < db.n; i++) {
        int n = db_split(db.line[i], copy, f);
        if (strcmp(f[0], "F") != 0 || n < 3 || !matches(f, n, query))
            continue;
        fprintf(marks, "%s\n", f[1]);
        fprintf(report, "%s|%s|%s\n", f[1], f[2], pic_value(f, n, "keywords"));
    }
    fclose(marks);
    return fclose(report) != 0;
}
