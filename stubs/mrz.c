/*
 * Stand-in for the document reader device's native SDK, written for this project so that the
 * wrapper's own DllImport declarations load it unchanged; it is not the device.
 *
 * mrz.c: the stand-in's "OCR". The text of a NAME.mrz file is the zone itself; this parses it by
 * the ICAO 9303 positions of TD1 (3 x 30), TD2 (2 x 36) and TD3 (2 x 44) into the wrapper's
 * CodelineData layout, with the 7-3-1 check digits.
 */
#define _GNU_SOURCE
#include <stdio.h>
#include <string.h>
#include <time.h>
#include "reader.h"

/* Copies n chars of src into a 40-byte field (or any dst of size dn), dropping the '<' filler
 * at both ends; with spaces set, each run of '<' inside becomes one space. */
static void field(char *dst, size_t dn, const char *src, int n, int spaces)
{
    int a = 0, b = n, k = 0;
    while (a < b && src[a] == '<') a++;
    while (b > a && src[b - 1] == '<') b--;
    for (int i = a; i < b && k + 1 < (int)dn; i++) {
        if (src[i] != '<') dst[k++] = src[i];
        else if (spaces && src[i - 1] != '<') dst[k++] = ' ';
    }
    dst[k] = 0;
}

static int char_value(char c)
{
    if (c >= '0' && c <= '9') return c - '0';
    if (c >= 'A' && c <= 'Z') return c - 'A' + 10;
    return 0; /* '<' */
}

/* The check digit of the given (line, from, to) spans; positions are 1-based and inclusive. */
static char check_digit(const rdr_document *d, const int spans[][3], int count)
{
    static const int weights[3] = { 7, 3, 1 };
    int sum = 0, w = 0;
    for (int s = 0; s < count; s++)
        for (int p = spans[s][1]; p <= spans[s][2]; p++)
            sum += char_value(d->lines[spans[s][0] - 1][p - 1]) * weights[w++ % 3];
    return (char)('0' + sum % 10);
}

/* Adds a check digit entry for the spans, read at (line, pos); returns 1 when it holds. */
static int add_check(rdr_document *d, int type, int line, int pos, const int spans[][3], int count)
{
    rdr_codeline_data *c = &d->data;
    rdr_check_digit *e = &c->CheckDigitDataList[c->CheckDigitDataListCount++];
    e->type = type;
    e->line = line;
    e->pos = pos;
    e->expected = check_digit(d, spans, count);
    e->read = d->lines[line - 1][pos - 1];
    /* ICAO 9303: an unused optional data field may carry '<' instead of the check digit 0. */
    int filler = type == CDT_OptionalData && e->read == '<' && e->expected == '0';
    e->result = (e->read == e->expected || filler) ? CDR_Valid : CDR_Invalid;
    return e->result == CDR_Valid;
}

static int two_digits(const char *s)
{
    return (s[0] >= '0' && s[0] <= '9' && s[1] >= '0' && s[1] <= '9')
        ? (s[0] - '0') * 10 + (s[1] - '0') : -1;
}

/* YYMMDD into Day, Month and two-digit Year, -1 for a part that is not two digits (e.g. '<'). */
static rdr_date date(const char *s)
{
    rdr_date d = { two_digits(s + 4), two_digits(s + 2), two_digits(s) };
    return d;
}

/* The name field: primary identifier, "<<", secondary identifier (given names). */
static void names(rdr_codeline_data *c, const char *s, int n)
{
    const char *sep = memmem(s, n, "<<", 2);
    int surname_len = sep ? (int)(sep - s) : n;
    field(c->Surname, sizeof c->Surname, s, surname_len, 1);
    if (!sep) return;
    const char *given = sep + 2;
    int given_len = n - (int)(given - s);
    field(c->Forenames, sizeof c->Forenames, given, given_len, 1);
    char first[40] = "", second[40] = "";
    sscanf(c->Forenames, "%39s %39s", first, second);
    strcpy(c->Forename, first);
    strcpy(c->SecondName, second);
}

int rdr_parse_zone(const char *text, rdr_document *d, char *why, size_t why_size)
{
    /* Lines end with '\n'; trailing '\r', spaces and tabs and trailing empty lines are ignored. */
    int lens[4] = { 0 }, count = 0, index = 0;
    memset(d->lines, 0, sizeof d->lines);
    for (const char *p = text; *p; index++) {
        const char *end = strchr(p, '\n');
        int n = end ? (int)(end - p) : (int)strlen(p), m = n;
        while (m > 0 && (p[m - 1] == '\r' || p[m - 1] == ' ' || p[m - 1] == '\t')) m--;
        if (index < 3) memcpy(d->lines[index], p, m < 44 ? m : 44);
        if (index < 4) lens[index] = m;
        if (m > 0) count = index + 1;
        p = end ? end + 1 : p + n;
    }
    int len = lens[0];
    for (int i = 1; i < count && i < 4; i++)
        if (lens[i] != len) len = -1;
    if (!((count == 3 && len == 30) || (count == 2 && (len == 36 || len == 44)))) {
        snprintf(why, why_size, "%d line(s) of lengths %d/%d/%d is not a TD1 (3 x 30), "
                 "TD2 (2 x 36) or TD3 (2 x 44) zone", count, lens[0], lens[1], lens[2]);
        return -1;
    }
    for (int i = 0; i < count; i++)
        for (int j = 0; j < len; j++) {
            char c = d->lines[i][j];
            if (!((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || c == '<')) {
                snprintf(why, why_size, "line %d position %d holds '%c', not 0-9, A-Z or '<'",
                         i + 1, j + 1, c);
                return -1;
            }
        }

    d->line_count = count;
    d->line_len = len;
    d->zone_len = snprintf(d->zone, sizeof d->zone, "%s\n%s%s%s", d->lines[0], d->lines[1],
                           count == 3 ? "\n" : "", count == 3 ? d->lines[2] : "");

    rdr_codeline_data *c = &d->data;
    memset(c, 0, sizeof *c);
    snprintf(c->Data, sizeof c->Data, "%s", d->zone);
    c->LineCount = count;
    strcpy(c->Line1, d->lines[0]);
    strcpy(c->Line2, d->lines[1]);
    strcpy(c->Line3, d->lines[2]);

    const char *l1 = d->lines[0], *l2 = d->lines[1];
    field(c->DocType, sizeof c->DocType, l1, 2, 0);
    field(c->IssuingState, sizeof c->IssuingState, l1 + 2, 3, 0);
    int ok = 1;
    const char *dob, *expiry, *sex, *nationality;
    if (count == 3) {                                     /* TD1 */
        field(c->DocNumber, sizeof c->DocNumber, l1 + 5, 9, 0);
        field(c->OptionalData1, sizeof c->OptionalData1, l1 + 15, 15, 0);
        field(c->OptionalData2, sizeof c->OptionalData2, l2 + 18, 11, 0);
        dob = l2; sex = l2 + 7; expiry = l2 + 8; nationality = l2 + 15;
        names(c, d->lines[2], 30);
        static const int num[][3] = { { 1, 6, 14 } }, birth[][3] = { { 2, 1, 6 } },
            exp[][3] = { { 2, 9, 14 } },
            all[][3] = { { 1, 6, 30 }, { 2, 1, 7 }, { 2, 9, 15 }, { 2, 19, 29 } };
        ok &= add_check(d, CDT_DocID, 1, 15, num, 1);
        ok &= add_check(d, CDT_DOB, 2, 7, birth, 1);
        ok &= add_check(d, CDT_Expiry, 2, 15, exp, 1);
        ok &= add_check(d, CDT_Overall, 2, 30, all, 4);
    } else {                                              /* TD2 and TD3 share line 2 */
        int td3 = len == 44;
        field(c->DocNumber, sizeof c->DocNumber, l2, 9, 0);
        field(c->OptionalData1, sizeof c->OptionalData1, l2 + 28, td3 ? 14 : 7, 0);
        nationality = l2 + 10; dob = l2 + 13; sex = l2 + 20; expiry = l2 + 21;
        names(c, l1 + 5, len - 5);
        static const int num[][3] = { { 2, 1, 9 } }, birth[][3] = { { 2, 14, 19 } },
            exp[][3] = { { 2, 22, 27 } }, opt[][3] = { { 2, 29, 42 } },
            all2[][3] = { { 2, 1, 10 }, { 2, 14, 20 }, { 2, 22, 35 } },
            all3[][3] = { { 2, 1, 10 }, { 2, 14, 20 }, { 2, 22, 43 } };
        ok &= add_check(d, CDT_DocID, 2, 10, num, 1);
        ok &= add_check(d, CDT_DOB, 2, 20, birth, 1);
        ok &= add_check(d, CDT_Expiry, 2, 28, exp, 1);
        if (td3) ok &= add_check(d, CDT_OptionalData, 2, 43, opt, 1);
        ok &= add_check(d, CDT_Overall, 2, len, td3 ? all3 : all2, 3);
    }
    field(c->Nationality, sizeof c->Nationality, nationality, 3, 0);
    c->DateOfBirth = date(dob);
    c->ExpiryDate = date(expiry);
    c->Sex[0] = *sex;
    c->ShortSex = (unsigned char)*sex;
    c->CodelineValidationResult = ok ? CDR_Valid : CDR_Invalid;

    /* Expired when the expiry date, taken as 20yy, is before today. */
    rdr_date e = c->ExpiryDate;
    if (e.Day >= 0 && e.Month >= 0 && e.Year >= 0) {
        time_t now = time(NULL);
        struct tm t;
        localtime_r(&now, &t);
        long expiry_key = (2000L + e.Year) * 10000 + e.Month * 100 + e.Day;
        long today_key = (1900L + t.tm_year) * 10000 + (t.tm_mon + 1) * 100 + t.tm_mday;
        c->ExpiredDocumentFlag = expiry_key < today_key;
    }
    return 0;
}
