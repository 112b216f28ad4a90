/* Stand-in for picdb.dll, the native library of the picture database, which
 * cannot be had here. It keeps the database in the text file picdb.db of the
 * current directory (see the README for its records): read at WebConnectToDB,
 * written at commitChanges, read again at rollbackChanges. Every call returns 0
 * for success and 1 for an error; nothing works before a connect.
 * Strings are handed back as the .NET runtime frees an AnsiBStr on 64-bit Unix. */
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include "db.h"

#define S(x) ((x) ? (x) : "")

static Db db;
static char dbPath[PATH_MAX], marksPath[PATH_MAX];
static int connected, ignoreMax;
static char currentUser[256];

/* ---- helpers ---- */

static void bstr(char **out, const char *s)
{
    size_t n = strlen(s);
    char *b = malloc(8 + n + 1);
    uint32_t len = (uint32_t)n;
    if (*out)
        free(*out - 8);
    memcpy(b + 4, &len, 4);
    memcpy(b + 8, s, n + 1);
    *out = b + 8;
}

/* a field value as stored: tabs and line breaks would split the record */
static const char *clean(const char *s, char *buf)
{
    size_t i = 0;
    for (s = S(s); *s && i < LINELEN / 4 - 1; s++)
        buf[i++] = (*s == '\t' || *s == '\n' || *s == '\r') ? ' ' : *s;
    buf[i] = 0;
    return buf;
}

static const char *trimmed(const char *s, char *buf)
{
    size_t n;
    s = S(s);
    while (*s == ' ')
        s++;
    clean(s, buf);
    n = strlen(buf);
    while (n > 0 && buf[n - 1] == ' ')
        buf[--n] = 0;
    return buf;
}

static const char *personKey(const char *pre, const char *last, char *buf)
{
    char p[LINELEN / 4], l[LINELEN / 4];
    snprintf(buf, LINELEN / 2, "%s,%s", trimmed(pre, p), trimmed(last, l));
    return buf;
}

/* index of the first line starting with the prefix, or -1 */
static int findPrefix(const char *prefix)
{
    size_t k = strlen(prefix);
    for (int i = 0; i < db.n; i++)
        if (strncmp(db.line[i], prefix, k) == 0)
            return i;
    return -1;
}

static int findLine(const char *line)
{
    for (int i = 0; i < db.n; i++)
        if (strcmp(db.line[i], line) == 0)
            return i;
    return -1;
}

static void addOnce(const char *line)
{
    if (findLine(line) < 0)
        db_add(&db, line);
}

/* replaces the lines starting with the prefix by prefix + value */
static void put(const char *prefix, const char *value)
{
    char line[LINELEN];
    int i;
    while ((i = findPrefix(prefix)) >= 0)
        db_remove(&db, i);
    snprintf(line, sizeof line, "%s%s", prefix, value);
    db_add(&db, line);
}

static int exists(char kind, const char *name)
{
    char line[LINELEN];
    snprintf(line, sizeof line, "%c\t%s", kind, S(name));
    return findLine(line) >= 0;
}

static const char *setting(const char *name)
{
    char prefix[64];
    int i;
    snprintf(prefix, sizeof prefix, "%s\t", name);
    i = findPrefix(prefix);
    return i < 0 ? "" : db.line[i] + strlen(prefix);
}

/* "Pre,Last" as the lists hand it: "Last,Pre" where the database sorts by last name */
static const char *listedPerson(const char *key, char *buf)
{
    const char *comma = strchr(key, ',');
    if (!comma || atoi(setting("sort")) == 0)
        return strcpy(buf, key);
    sprintf(buf, "%s,%.*s", comma + 1, (int)(comma - key), key);
    return buf;
}

/* fields of the kind's records that hold an entity name: the first, and the second of links */
static int namesAt(char **f, int n, char kind, int i)
{
    return f[0][0] == kind && i < n && (i == 1 || (i == 2 && strchr("LSB", f[0][1]) && f[0][1]));
}

static int insertEntity(char kind, const char *name)
{
    char buf[LINELEN / 4], line[LINELEN];
    if (!connected || !*trimmed(name, buf))
        return 1;
    snprintf(line, sizeof line, "%c\t%s", kind, buf);
    addOnce(line);
    return 0;
}

static int linkEntities(char kind, char type, const char *a, const char *b)
{
    char line[LINELEN];
    if (!connected || !exists(kind, a) || !exists(kind, b))
        return 1;
    snprintf(line, sizeof line, "%c%c\t%s\t%s", kind, type, a, b);
    addOnce(line);
    return 0;
}

static int renameEntity(char kind, const char *oldName, const char *newName)
{
    char copy[LINELEN], line[LINELEN], buf[LINELEN / 4], *f[MAXFIELDS];
    if (!connected || !exists(kind, oldName) || !*trimmed(newName, buf) || exists(kind, buf))
        return 1;
    for (int i = 0; i < db.n; i++) {
        int n = db_split(db.line[i], copy, f), len = 0;
        for (int j = 0; j < n; j++)
            len += snprintf(line + len, sizeof line - len, "%s%s", j ? "\t" : "",
                            namesAt(f, n, kind, j) && strcmp(f[j], oldName) == 0 ? buf : f[j]);
        free(db.line[i]);
        db.line[i] = strdup(line);
    }
    return 0;
}

static int deleteEntity(char kind, const char *name)
{
    char copy[LINELEN], *f[MAXFIELDS];
    if (!connected || !exists(kind, name))
        return 1;
    for (int i = db.n - 1; i >= 0; i--) {
        int n = db_split(db.line[i], copy, f);
        if ((namesAt(f, n, kind, 1) && strcmp(f[1], name) == 0) || (namesAt(f, n, kind, 2) && strcmp(f[2], name) == 0))
            db_remove(&db, i);
    }
    return 0;
}

/* the names of the kind joined by '~': all, the top-level ones (no parent), or the children of a parent */
enum { ALL, TOP, CHILDREN };
static int list(char kind, int which, const char *arg, char **result)
{
    char copy[LINELEN], prefix[LINELEN], name[LINELEN], *f[MAXFIELDS];
    char *out = calloc(1, 1);
    size_t len = 0;
    int count = 0, max = atoi(setting("maxlist"));
    if (!connected)
        return free(out), 1;
    for (int i = 0; i < db.n; i++) {
        int n = db_split(db.line[i], copy, f);
        const char *item = NULL;
        if (which == CHILDREN) {
            if (f[0][0] == kind && f[0][1] == 'L' && n == 3 && strcmp(f[2], S(arg)) == 0)
                item = f[1];
        } else if (f[0][0] == kind && f[0][1] == 0 && n == 2 && strstr(f[1], S(arg))) {
            snprintf(prefix, sizeof prefix, "%cL\t%s\t", kind, f[1]);
            if (which == ALL || findPrefix(prefix) < 0)
                item = kind == 'P' ? listedPerson(f[1], name) : f[1];
        }
        if (!item || (max > 0 && !ignoreMax && count >= max))
            continue;
        out = realloc(out, len + strlen(item) + 2);
        len += sprintf(out + len, "%s%s", count++ ? "~" : "", item);
    }
    bstr(result, out);
    free(out);
    return 0;
}

static int setAttribute(char kind, const char *owner, const char *attr, const char *index, const char *data)
{
    char prefix[LINELEN], a[LINELEN / 4], d[LINELEN / 4];
    if (!connected || !exists(kind, owner))
        return 1;
    if (index)
        snprintf(prefix, sizeof prefix, "%cI\t%s\t%s\t%s\t", kind, owner, clean(attr, a), index);
    else
        snprintf(prefix, sizeof prefix, "%cA\t%s\t%s\t", kind, owner, clean(attr, a));
    put(prefix, clean(data, d));
    return 0;
}

static int getAttribute(char kind, const char *owner, const char *attr, char **data)
{
    char prefix[LINELEN];
    int i;
    snprintf(prefix, sizeof prefix, "%cA\t%s\t%s\t", kind, S(owner), S(attr));
    if (!connected || (i = findPrefix(prefix)) < 0)
        return 1;
    bstr(data, db.line[i] + strlen(prefix));
    return 0;
}

/* the picture record of an id, split into f */
static int picture(unsigned id, char *copy, char **f)
{
    char prefix[32];
    int i;
    snprintf(prefix, sizeof prefix, "F\t%u\t", id);
    if (!connected || (i = findPrefix(prefix)) < 0)
        return 0;
    return db_split(db.line[i], copy, f);
}

/* the picture id of a file name "x<id>.<extension>", with or without a folder */
static unsigned pictureId(const char *fileName)
{
    const char *base = strrchr(S(fileName), '/');
    base = base ? base + 1 : S(fileName);
    return (base[0] == 'x' || base[0] == 'X') ? (unsigned)strtoul(base + 1, NULL, 10) : 0;
}

static const char *extension(const char *file)
{
    const char *dot = strrchr(file, '.');
    return dot ? dot + 1 : "";
}

static int copyFile(const char *from, const char *to)
{
    char path[PATH_MAX], buf[4096];
    size_t n;
    FILE *in, *out;
    snprintf(path, sizeof path, "%.*s%s", (int)(strrchr(dbPath, '/') + 1 - dbPath), dbPath, from);
    if (!(in = fopen(path, "rb")))
        return 1;
    if (!(out = fopen(to, "wb")))
        return fclose(in), 1;
    while ((n = fread(buf, 1, sizeof buf, in)) > 0)
        fwrite(buf, 1, n, out);
    fclose(in);
    return fclose(out) != 0;
}

static char *formatDouble(double d, char *buf)
{
    snprintf(buf, 64, "%.15g", d);
    for (char *p = buf; *p; p++)
        if (*p == ',')
            *p = '.';
    return buf;
}

/* ---- connection, rights, transactions ---- */

int WebConnectToDB(const char *user, const char *password)
{
    char copy[LINELEN], *f[MAXFIELDS];
    connected = 0;
    if (!getcwd(dbPath, sizeof dbPath - 16))
        return 1;
    snprintf(marksPath, sizeof marksPath, "%s/picdb.marks", dbPath);
    strcat(dbPath, "/picdb.db");
    if (db_load(&db, dbPath) != 0)
        return 1;
    if (!db_user(&db, S(user), S(password), copy, f)) {
        db_free(&db);
        return 1;
    }
    snprintf(currentUser, sizeof currentUser, "%s", f[1]);
    connected = 1;
    return 0;
}

int VBgetPicdbVersion(char **version)
{
    if (!connected)
        return 1;
    bstr(version, setting("version"));
    return 0;
}

int commitChanges(void) { return !connected || db_save(&db, dbPath); }

int rollbackChanges(void) { return !connected || db_load(&db, dbPath); }

int hasCurrentUserRight(const char *right)
{
    char copy[LINELEN], *f[MAXFIELDS];
    return !connected || db_user(&db, currentUser, NULL, copy, f) < 4 || !list_has(f[3], ',', S(right));
}

void ignoreMaxListLen(int ignore) { ignoreMax = ignore; }

int NachNachnamenSortieren(void) { return connected && atoi(setting("sort")) != 0; }

/* ---- keywords, categories, locations, persons ---- */

int insertWort(const char *word) { return insertEntity('W', word); }
int insertKategorie(const char *category) { return insertEntity('K', category); }
int insertOrt(const char *location) { return insertEntity('O', location); }

int insertPerson(const char *preName, const char *lastName)
{
    char key[LINELEN / 2];
    return strcmp(personKey(preName, lastName, key), ",") == 0 ? 1 : insertEntity('P', key);
}

int changeWort(const char *word, const char *parent) { return linkEntities('W', 'L', word, parent); }
int changeKategorie(const char *category, const char *parent) { return linkEntities('K', 'L', category, parent); }
int changeOrt(const char *location, const char *parent) { return linkEntities('O', 'L', location, parent); }

int ConnectSchlagwortSchlagwort(const char *basis, const char *synonym) { return linkEntities('W', 'S', basis, synonym); }
int ConnectKategorieKategorie(const char *basis, const char *synonym) { return linkEntities('K', 'S', basis, synonym); }
int ConnectOrtOrt(const char *basis, const char *synonym) { return linkEntities('O', 'S', basis, synonym); }

int RenameKeyword(const char *oldName, const char *newName) { return renameEntity('W', oldName, newName); }
int RenameKategorie(const char *oldName, const char *newName) { return renameEntity('K', oldName, newName); }
int RenameOrt(const char *oldName, const char *newName) { return renameEntity('O', oldName, newName); }
int RenamePerson(const char *oldName, const char *newName) { return renameEntity('P', oldName, newName); }

int delSchlagwortSilent(const char *word) { return deleteEntity('W', word); }
int delKategorieSilent(const char *category) { return deleteEntity('K', category); }
int delOrtSilent(const char *location) { return deleteEntity('O', location); }
int delPersonSilent(const char *person) { return deleteEntity('P', person); }

int getWortList(char **result, const char *filter) { return list('W', ALL, filter, result); }
int getTopWortList(char **result, const char *filter) { return list('W', TOP, filter, result); }
int getKategorienListFlat(char **result, const char *filter) { return list('K', ALL, filter, result); }
int getKategorienList(char **result, const char *filter) { return list('K', TOP, filter, result); }
int getOrtList(char **result, const char *filter) { return list('O', ALL, filter, result); }
int getTopOrtList(char **result, const char *filter) { return list('O', TOP, filter, result); }
int getPersonList(char **result, const char *filter) { return list('P', ALL, filter, result); }

int getWortbaum(char **result, const char *parent) { return list('W', CHILDREN, parent, result); }
int getKategoriebaum(char **result, const char *parent) { return list('K', CHILDREN, parent, result); }
int getOrtbaum(char **result, const char *parent) { return list('O', CHILDREN, parent, result); }

/* ---- persons: life data, events, residences, relationships, attributes ---- */

int updatePerson(const char *preName, const char *lastName, int sex, const char *birth, const char *death)
{
    char key[LINELEN / 2], prefix[LINELEN], value[LINELEN], b[LINELEN / 4], d[LINELEN / 4];
    if (!connected || !exists('P', personKey(preName, lastName, key)))
        return 1;
    snprintf(prefix, sizeof prefix, "PU\t%s\t", key);
    snprintf(value, sizeof value, "%d\t%s\t%s", sex, clean(birth, b), clean(death, d));
    put(prefix, value);
    return 0;
}

int insertPersonEreignis(const char *preName, const char *lastName, const char *type, const char *location,
                         const char *date, const char *note)
{
    char key[LINELEN / 2], line[LINELEN], t[LINELEN / 4], l[LINELEN / 4], d[LINELEN / 4], n[LINELEN / 4];
    if (!connected || !exists('P', personKey(preName, lastName, key)))
        return 1;
    snprintf(line, sizeof line, "PE\t%s\t%s\t%s\t%s\t%s", key, clean(type, t), clean(location, l), clean(date, d), clean(note, n));
    addOnce(line);
    return 0;
}

int insertPersonWohnort(const char *preName, const char *lastName, const char *location, const char *movedIn)
{
    char key[LINELEN / 2], line[LINELEN], l[LINELEN / 4], m[LINELEN / 4];
    if (!connected || !exists('P', personKey(preName, lastName, key)))
        return 1;
    snprintf(line, sizeof line, "PW\t%s\t%s\t%s", key, clean(location, l), clean(movedIn, m));
    addOnce(line);
    return 0;
}

/* ego and alter must both be persons of the database */
int insertPersonBeziehung(const char *egoPre, const char *egoLast, const char *alterPre, const char *alterLast,
                          const char *relation, const char *role, int consanguine, int degree, int step, int half, int ex)
{
    char ego[LINELEN / 2], alter[LINELEN / 2], line[LINELEN], r[LINELEN / 4], k[LINELEN / 4];
    if (!connected || !exists('P', personKey(egoPre, egoLast, ego)) || !exists('P', personKey(alterPre, alterLast, alter)))
        return 1;
    snprintf(line, sizeof line, "PB\t%s\t%s\t%s\t%s\t%d\t%d\t%d\t%d\t%d", ego, alter, clean(relation, r), clean(role, k),
             consanguine, degree, step, half, ex);
    addOnce(line);
    return 0;
}

int insertPersonAttribut(const char *person, const char *attr, const char *data)
{
    return setAttribute('P', person, attr, NULL, data);
}

int insertPersonAttribute(const char *person, const char *attr, int index, const char *data)
{
    char i[16];
    snprintf(i, sizeof i, "%d", index);
    return setAttribute('P', person, attr, i, data);
}

int getPersonAttribut(const char *person, const char *attr, char **data) { return getAttribute('P', person, attr, data); }

/* ---- locations: attributes and coordinates ---- */

int insertOrtAttribut(const char *location, const char *attr, const char *data)
{
    return setAttribute('O', location, attr, NULL, data);
}

int insertOrtAttribute(const char *location, const char *attr, int index, const char *data)
{
    char i[16];
    snprintf(i, sizeof i, "%d", index);
    return setAttribute('O', location, attr, i, data);
}

int getOrtAttribut(const char *location, const char *attr, char **data) { return getAttribute('O', location, attr, data); }

int addOrtCoord(const char *location, double latitude, double longitude, double altitude, double neLatitude,
                double neLongitude, double swLatitude, double swLongitude)
{
    double v[7] = { latitude, longitude, altitude, neLatitude, neLongitude, swLatitude, swLongitude };
    char prefix[LINELEN], value[512], num[64];
    if (!connected || !exists('O', location))
        return 1;
    value[0] = 0;
    for (int i = 0; i < 7; i++)
        sprintf(value + strlen(value), "%s%s", i ? "\t" : "", formatDouble(v[i], num));
    snprintf(prefix, sizeof prefix, "OC\t%s\t", location);
    put(prefix, value);
    return 0;
}

/* latitude, longitude, altitude, north-east and south-west corner */
int getLocationCoords(const char *location, char **lat1, char **lng1, char **alt1, char **lat2, char **lng2,
                      char **lat3, char **lng3)
{
    char prefix[LINELEN], copy[LINELEN], *f[MAXFIELDS];
    char **out[7] = { lat1, lng1, alt1, lat2, lng2, lat3, lng3 };
    int i;
    snprintf(prefix, sizeof prefix, "OC\t%s\t", S(location));
    if (!connected || (i = findPrefix(prefix)) < 0 || db_split(db.line[i], copy, f) < 9)
        return 1;
    for (i = 0; i < 7; i++)
        bstr(out[i], f[i + 2]);
    return 0;
}

/* ---- pictures and the marks of the query program ---- */

int clearTempMarks(void) { return !connected || (unlink(marksPath) != 0 && access(marksPath, F_OK) == 0); }

/* the ids of the marked pictures, as the query program wrote them */
static int marks(unsigned *ids, int max)
{
    int n = 0;
    FILE *f = fopen(marksPath, "r");
    if (!f)
        return 0;
    while (n < max && fscanf(f, "%u", &ids[n]) == 1)
        n++;
    fclose(f);
    return n;
}

int getCountTMarked(unsigned *count)
{
    unsigned ids[4096];
    if (!connected)
        return 1;
    *count = (unsigned)marks(ids, 4096);
    return 0;
}

/* hands the file name of the index-th marked picture and puts its thumbnail "tx<id>" into the cache folder */
int SelectMarked3(unsigned index, unsigned *state, unsigned *id, char **fileName)
{
    unsigned ids[4096];
    char copy[LINELEN], *f[MAXFIELDS], name[512], thumb[64];
    if (!connected || index >= (unsigned)marks(ids, 4096) || picture(ids[index], copy, f) < 3)
        return 1;
    snprintf(thumb, sizeof thumb, "tx%u", ids[index]);
    if (copyFile(f[2], thumb) != 0)
        return 1;
    snprintf(name, sizeof name, "x%u.%s", ids[index], extension(f[2]));
    *state = 0;
    *id = ids[index];
    bstr(fileName, name);
    return 0;
}

/* copies the stored file of the picture to the path asked for */
int getPic(const char *fileName, unsigned flags)
{
    char copy[LINELEN], *f[MAXFIELDS];
    (void)flags;
    return picture(pictureId(fileName), copy, f) < 3 || copyFile(f[2], fileName);
}

int getIPTCCoords(unsigned id, char **lat, char **lng, char **alt)
{
    char copy[LINELEN], *f[MAXFIELDS];
    int n = picture(id, copy, f);
    if (n < 3)
        return 1;
    bstr(lat, pic_value(f, n, "iptclat"));
    bstr(lng, pic_value(f, n, "iptclng"));
    bstr(alt, pic_value(f, n, "iptcalt"));
    return 0;
}

/* the attributes of a picture, each from the field "<parameter name>=value" of its record;
 * name, extension and ImageID come from the record's id and stored file */
int getPicAttr(const char *filename, char **keywords, char **categories, char **locations, char **personen,
               char **createdate, char **descr, char **authorname, char **artist, char **arttitle, char **artdate,
               char **inserted, unsigned *flash, unsigned *iscol, char **cameraname, char **cameramodel,
               char **dateformat, char **blende, char **focus, char **belichtungszeit, char **brennweite,
               char **extensionOut, char **imagesize, char **iptcAutor, char **iptcCaption, char **iptcInfos,
               char **iptcAutorname, char **iptcTitel, char **iptcRights, char **iptcSource, char **iptcObjectname,
               char **iptcCity, char **iptcState, char **iptcCounty, char **iptcCode, char **iptcCopyright,
               char **name, char **iso, unsigned *iptcUrgency, unsigned *size, unsigned *imageId, unsigned *type,
               unsigned *albumNumber, unsigned *albumPosition, unsigned *ismark, unsigned *reserved1,
               unsigned *reserved2, unsigned *reserved3, unsigned *israw, unsigned *groupId, unsigned *isspecial,
               unsigned *ranking, unsigned *reserved4)
{
    static const char *stringKeys[] = { "keywords", "categories", "locations", "createdate", "descr", "authorname",
        "artist", "arttitle", "artdate", "inserted", "cameraname", "cameramodel", "dateformat", "blende", "focus",
        "belichtungszeit", "brennweite", "imagesize", "iptcAutor", "iptcCaption", "iptcInfos", "iptcAutorname",
        "iptcTitel", "iptcRights", "iptcSource", "iptcObjectname", "iptcCity", "iptcState", "iptcCounty", "iptcCode",
        "iptcCopyright", "iso" };
    char **strings[] = { keywords, categories, locations, createdate, descr, authorname, artist, arttitle, artdate,
        inserted, cameraname, cameramodel, dateformat, blende, focus, belichtungszeit, brennweite, imagesize,
        iptcAutor, iptcCaption, iptcInfos, iptcAutorname, iptcTitel, iptcRights, iptcSource, iptcObjectname,
        iptcCity, iptcState, iptcCounty, iptcCode, iptcCopyright, iso };
    static const char *numberKeys[] = { "flash", "iscol", "iptcUrgency", "size", "type", "albumNumber",
        "albumPosition", "ismark", "reserved1", "reserved2", "reserved3", "israw", "groupID", "isspecial", "ranking",
        "reserved4" };
    unsigned *numbers[] = { flash, iscol, iptcUrgency, size, type, albumNumber, albumPosition, ismark, reserved1,
        reserved2, reserved3, israw, groupId, isspecial, ranking, reserved4 };
    char copy[LINELEN], *f[MAXFIELDS], persons[LINELEN], person[LINELEN / 4], file[512];
    unsigned id = pictureId(filename);
    int n = picture(id, copy, f);
    size_t len = 0;
    if (n < 3)
        return 1;
    for (size_t i = 0; i < sizeof strings / sizeof *strings; i++)
        bstr(strings[i], pic_value(f, n, stringKeys[i]));
    for (size_t i = 0; i < sizeof numbers / sizeof *numbers; i++)
        *numbers[i] = (unsigned)strtoul(pic_value(f, n, numberKeys[i]), NULL, 10);
    /* pictured persons "Pre,Last;Pre,Last" in the order of the person list */
    persons[0] = 0;
    for (char *p = strtok((char *)pic_value(f, n, "personen"), ";"); p; p = strtok(NULL, ";"))
        len += snprintf(persons + len, sizeof persons - len, "%s%s", len ? ";" : "", listedPerson(p, person));
    bstr(personen, persons);
    snprintf(file, sizeof file, "x%u.%s", id, extension(f[2]));
    bstr(name, file);
    bstr(extensionOut, extension(f[2]));
    *imageId = id;
    return 0;
}
