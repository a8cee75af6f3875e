/*
 * Stands in for the certificate trust list part of Windows' crypt32.dll, which these machines
 * lack: built with gcc into libcrypt32.so, which Mono loads for "crypt32.dll".
 *
 * CertCreateCTLContext decodes DER: a PKCS #7 SignedData whose content type is a certificate trust
 * list (1.3.6.1.4.1.311.10.1). Of the list, the version, the list identifier and the trusted
 * subjects' identifiers are decoded into the CTL_CONTEXT, CTL_INFO and CTL_ENTRY that it returns;
 * the subject usage, sequence number, times, algorithm, subject attributes and extensions are read
 * past and left empty, and the signature is not checked. Bad input gives NULL with the error in
 * errno, which Mono reads as the last Win32 error. Contexts count their references and keep their
 * properties. A system store is the folder <root>/<CurrentUser|LocalMachine>/<store name>, the
 * root named by the environment variable CRYPT32_STANDIN_ROOT, holding one encoded trust list a
 * file; opening, enumerating and deleting work on those files.
 */
#include <dirent.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define CRYPT_E_NOT_FOUND ((int)0x80092004)
#define CRYPT_E_ASN1_BADTAG ((int)0x8009310B)
#define CERT_STORE_PROV_SYSTEM_W ((const char *)10)

typedef struct { unsigned int cbData; unsigned char *pbData; } CRYPT_DATA_BLOB;
typedef struct { unsigned int cUsageIdentifier; char **rgpszUsageIdentifier; } CTL_USAGE;
typedef struct { unsigned int dwLowDateTime; unsigned int dwHighDateTime; } FILETIME;
typedef struct { char *pszObjId; CRYPT_DATA_BLOB Parameters; } CRYPT_ALGORITHM_IDENTIFIER;
typedef struct { CRYPT_DATA_BLOB SubjectIdentifier; unsigned int cAttribute; void *rgAttribute; } CTL_ENTRY;

typedef struct
{
    unsigned int dwVersion;
    CTL_USAGE SubjectUsage;
    CRYPT_DATA_BLOB ListIdentifier;
    CRYPT_DATA_BLOB SequenceNumber;
    FILETIME ThisUpdate;
    FILETIME NextUpdate;
    CRYPT_ALGORITHM_IDENTIFIER SubjectAlgorithm;
    unsigned int cCTLEntry;
    CTL_ENTRY *rgCTLEntry;
    unsigned int cExtension;
    void *rgExtension;
} CTL_INFO;

typedef struct
{
    unsigned int dwMsgAndCertEncodingType;
    unsigned char *pbCtlEncoded;
    unsigned int cbCtlEncoded;
    CTL_INFO *pCtlInfo;
    void *hCertStore;
    void *hCryptMsg;
    unsigned char *pbCtlContent;
    unsigned int cbCtlContent;
} CTL_CONTEXT;

typedef struct property
{
    unsigned int id;
    CRYPT_DATA_BLOB value;
    struct property *next;
} property;

typedef struct
{
    char path[4096];
    int refs;
} store;

/* A trust list: the context comes first, so that a context pointer is the trust list's pointer. */
typedef struct
{
    CTL_CONTEXT context;
    CTL_INFO info;
    int refs;
    property *properties;
    char *file;
} ctl;

typedef struct { const unsigned char *p; const unsigned char *end; } der;

static const unsigned char OID_SIGNED_DATA[] = { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x07, 0x02 };
static const unsigned char OID_CTL[] = { 0x2B, 0x06, 0x01, 0x04, 0x01, 0x82, 0x37, 0x0A, 0x01 };

/* Reads the next element of d into tag and its content; 0 when d holds no whole element. */
static int der_next(der *d, unsigned char *tag, der *content)
{
    if (d->end - d->p < 2 || (d->p[0] & 0x1F) == 0x1F)
    {
        return 0;
    }
    unsigned char t = *d->p++;
    size_t length = *d->p++;
    if (length & 0x80)
    {
        int bytes = length & 0x7F;
        if (bytes == 0 || bytes > 4 || d->end - d->p < bytes)
        {
            return 0;
        }
        for (length = 0; bytes > 0; bytes--)
        {
            length = (length << 8) | *d->p++;
        }
    }
    if ((size_t)(d->end - d->p) < length)
    {
        return 0;
    }
    *tag = t;
    content->p = d->p;
    content->end = d->p + length;
    d->p += length;
    return 1;
}

static int der_expect(der *d, unsigned char tag, der *content)
{
    unsigned char t;
    return der_next(d, &t, content) && t == tag;
}

static int der_peek(const der *d)
{
    return d->p < d->end ? d->p[0] : -1;
}

static int der_is(const der *d, const unsigned char *bytes, size_t size)
{
    return (size_t)(d->end - d->p) == size && memcmp(d->p, bytes, size) == 0;
}

static CRYPT_DATA_BLOB blob_of(const der *d)
{
    CRYPT_DATA_BLOB blob = { (unsigned int)(d->end - d->p), (unsigned char *)d->p };
    return blob;
}

static int decode_subjects(ctl *c, der subjects)
{
    der counting = subjects, subject, identifier;
    unsigned char tag;
    unsigned int count = 0;
    while (der_next(&counting, &tag, &subject))
    {
        count++;
    }
    c->info.rgCTLEntry = calloc(count ? count : 1, sizeof(CTL_ENTRY));
    for (unsigned int i = 0; i < count; i++)
    {
        if (!der_expect(&subjects, 0x30, &subject) || !der_expect(&subject, 0x04, &identifier))
        {
            return 0;
        }
        c->info.rgCTLEntry[i].SubjectIdentifier = blob_of(&identifier);
        c->info.cCTLEntry++;
    }
    return 1;
}

static int decode(ctl *c)
{
    der message = { c->context.pbCtlEncoded, c->context.pbCtlEncoded + c->context.cbCtlEncoded };
    der content_info, signed_data, encapsulated, explicit, content, list, field;
    unsigned char tag;
    if (!der_expect(&message, 0x30, &content_info)
        || !der_expect(&content_info, 0x06, &field) || !der_is(&field, OID_SIGNED_DATA, sizeof OID_SIGNED_DATA)
        || !der_expect(&content_info, 0xA0, &explicit) || !der_expect(&explicit, 0x30, &signed_data)
        || !der_expect(&signed_data, 0x02, &field) || !der_expect(&signed_data, 0x31, &field)
        || !der_expect(&signed_data, 0x30, &encapsulated)
        || !der_expect(&encapsulated, 0x06, &field) || !der_is(&field, OID_CTL, sizeof OID_CTL)
        || !der_expect(&encapsulated, 0xA0, &explicit))
    {
        return 0;
    }
    content = explicit;
    if (der_peek(&explicit) == 0x04 && !der_expect(&explicit, 0x04, &content))
    {
        return 0;
    }
    c->context.pbCtlContent = (unsigned char *)content.p;
    c->context.cbCtlContent = (unsigned int)(content.end - content.p);
    if (!der_expect(&content, 0x30, &list))
    {
        return 0;
    }
    if (der_peek(&list) == 0x02)
    {
        der_expect(&list, 0x02, &field);
        c->info.dwVersion = field.end - field.p == 1 ? field.p[0] : 0;
    }
    if (!der_expect(&list, 0x30, &field))
    {
        return 0;
    }
    if (der_peek(&list) == 0x04)
    {
        der_expect(&list, 0x04, &field);
        c->info.ListIdentifier = blob_of(&field);
    }
    if (der_peek(&list) == 0x02 && !der_expect(&list, 0x02, &field))
    {
        return 0;
    }
    if (!der_next(&list, &tag, &field) || (tag != 0x17 && tag != 0x18))
    {
        return 0;
    }
    if ((der_peek(&list) == 0x17 || der_peek(&list) == 0x18) && !der_next(&list, &tag, &field))
    {
        return 0;
    }
    if (!der_expect(&list, 0x30, &field))
    {
        return 0;
    }
    if (der_peek(&list) == 0x30)
    {
        der_expect(&list, 0x30, &field);
        return decode_subjects(c, field);
    }
    return 1;
}

static void release_store(store *s)
{
    if (s != NULL && --s->refs == 0)
    {
        free(s);
    }
}

int CertFreeCTLContext(CTL_CONTEXT *context)
{
    ctl *c = (ctl *)context;
    if (c == NULL || --c->refs > 0)
    {
        return 1;
    }
    while (c->properties != NULL)
    {
        property *next = c->properties->next;
        free(c->properties->value.pbData);
        free(c->properties);
        c->properties = next;
    }
    release_store(c->context.hCertStore);
    free(c->info.rgCTLEntry);
    free(c->context.pbCtlEncoded);
    free(c->file);
    free(c);
    return 1;
}

CTL_CONTEXT *CertCreateCTLContext(unsigned int encoding, const unsigned char *encoded, unsigned int size)
{
    if (encoded == NULL)
    {
        errno = CRYPT_E_ASN1_BADTAG;
        return NULL;
    }
    ctl *c = calloc(1, sizeof(ctl));
    c->refs = 1;
    c->context.dwMsgAndCertEncodingType = encoding;
    c->context.pbCtlEncoded = malloc(size ? size : 1);
    c->context.cbCtlEncoded = size;
    c->context.pCtlInfo = &c->info;
    memcpy(c->context.pbCtlEncoded, encoded, size);
    if (!decode(c))
    {
        CertFreeCTLContext(&c->context);
        errno = CRYPT_E_ASN1_BADTAG;
        return NULL;
    }
    return &c->context;
}

CTL_CONTEXT *CertDuplicateCTLContext(CTL_CONTEXT *context)
{
    if (context != NULL)
    {
        ((ctl *)context)->refs++;
    }
    return context;
}

static property **find_property(ctl *c, unsigned int id)
{
    property **p = &c->properties;
    while (*p != NULL && (*p)->id != id)
    {
        p = &(*p)->next;
    }
    return p;
}

int CertGetCTLContextProperty(CTL_CONTEXT *context, unsigned int id, void *data, unsigned int *size)
{
    property *p = *find_property((ctl *)context, id);
    if (p == NULL)
    {
        errno = CRYPT_E_NOT_FOUND;
        return 0;
    }
    if (data != NULL && *size < p->value.cbData)
    {
        *size = p->value.cbData;
        errno = ERROR_MORE_DATA;
        return 0;
    }
    if (data != NULL)
    {
        memcpy(data, p->value.pbData, p->value.cbData);
    }
    *size = p->value.cbData;
    return 1;
}

int CertSetCTLContextProperty(CTL_CONTEXT *context, unsigned int id, unsigned int flags, const CRYPT_DATA_BLOB *value)
{
    property **slot = find_property((ctl *)context, id);
    property *p = *slot;
    if (p != NULL)
    {
        *slot = p->next;
        free(p->value.pbData);
        free(p);
    }
    if (value != NULL)
    {
        p = calloc(1, sizeof(property));
        p->id = id;
        p->value.cbData = value->cbData;
        p->value.pbData = malloc(value->cbData ? value->cbData : 1);
        memcpy(p->value.pbData, value->pbData, value->cbData);
        p->next = ((ctl *)context)->properties;
        ((ctl *)context)->properties = p;
    }
    return 1;
}

store *CertOpenStore(const char *provider, unsigned int encoding, void *cryptProvider, unsigned int flags, const unsigned short *name)
{
    const char *root = getenv("CRYPT32_STANDIN_ROOT");
    unsigned int location = (flags >> 16) & 0xFF;
    if (provider != CERT_STORE_PROV_SYSTEM_W || name == NULL || (location != 1 && location != 2))
    {
        errno = ERROR_INVALID_PARAMETER;
        return NULL;
    }
    if (root == NULL)
    {
        errno = ERROR_FILE_NOT_FOUND;
        return NULL;
    }
    store *s = calloc(1, sizeof(store));
    s->refs = 1;
    int length = snprintf(s->path, sizeof s->path, "%s/%s", root, location == 1 ? "CurrentUser" : "LocalMachine");
    mkdir(root, 0755);
    mkdir(s->path, 0755);
    s->path[length++] = '/';
    for (; *name != 0 && length < (int)sizeof s->path - 1; name++)
    {
        if (*name == '/' || *name > 0x7F)
        {
            free(s);
            errno = ERROR_INVALID_PARAMETER;
            return NULL;
        }
        s->path[length++] = (char)*name;
    }
    s->path[length] = 0;
    mkdir(s->path, 0755);
    return s;
}

int CertCloseStore(store *s, unsigned int flags)
{
    release_store(s);
    return 1;
}

static CTL_CONTEXT *load(store *s, const char *file)
{
    char path[4400];
    snprintf(path, sizeof path, "%s/%s", s->path, file);
    FILE *f = fopen(path, "rb");
    if (f == NULL)
    {
        return NULL;
    }
    unsigned char *bytes = NULL;
    size_t size = 0, read;
    unsigned char buffer[4096];
    while ((read = fread(buffer, 1, sizeof buffer, f)) > 0)
    {
        bytes = realloc(bytes, size + read);
        memcpy(bytes + size, buffer, read);
        size += read;
    }
    fclose(f);
    CTL_CONTEXT *context = CertCreateCTLContext(0x00010001, bytes, (unsigned int)size);
    free(bytes);
    if (context != NULL)
    {
        ((ctl *)context)->file = strdup(file);
        context->hCertStore = s;
        s->refs++;
    }
    return context;
}

CTL_CONTEXT *CertEnumCTLsInStore(store *s, CTL_CONTEXT *previous)
{
    struct dirent **files;
    CTL_CONTEXT *next = NULL;
    const char *after = previous != NULL ? ((ctl *)previous)->file : NULL;
    int count = scandir(s->path, &files, NULL, alphasort);
    for (int i = 0; i < count; i++)
    {
        if (next == NULL && files[i]->d_name[0] != '.' && (after == NULL || strcmp(files[i]->d_name, after) > 0))
        {
            next = load(s, files[i]->d_name);
        }
        free(files[i]);
    }
    if (count >= 0)
    {
        free(files);
    }
    CertFreeCTLContext(previous);
    if (next == NULL)
    {
        errno = CRYPT_E_NOT_FOUND;
    }
    return next;
}

int CertDeleteCTLFromStore(CTL_CONTEXT *context)
{
    ctl *c = (ctl *)context;
    if (c->file == NULL)
    {
        CertFreeCTLContext(context);
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    char path[4400];
    snprintf(path, sizeof path, "%s/%s", ((store *)context->hCertStore)->path, c->file);
    int deleted = unlink(path) == 0;
    int error = errno;
    CertFreeCTLContext(context);
    errno = error;
    return deleted;
}
