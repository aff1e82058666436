/*
 * Stand-in for shell32's SHFileOperation (Windows), which FileUtilities.SHDeleteFile calls to
 * delete a file to the recycle bin. Only FO_DELETE is carried out: each path of the list in pFrom
 * (UTF-16, each path ended by a null, the list by a second null) is moved to the desktop's trash
 * as the freedesktop.org trash specification lays it out: the file goes to
 * $XDG_DATA_HOME/Trash/files (by default ~/.local/share/Trash/files), and a .trashinfo file of the
 * same name in Trash/info records its old path and the deletion time, so the desktop's trash can
 * show and restore it. Returns 0 when every path was moved, as the shell does; any other value
 * makes the caller delete the file itself.
 */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define FO_DELETE 3

/* The SHFILEOPSTRUCT as the caller marshals it: fields in order, natural alignment. */
typedef struct {
	void *hwnd;
	uint32_t wFunc;
	const uint16_t *pFrom;
	const uint16_t *pTo;
	uint16_t fFlags;
	int32_t fAnyOperationsAborted;
	void *hNameMappings;
	const uint16_t *lpszProgressTitle;
} SHFILEOPSTRUCT;

/* Converts one null-ended UTF-16 path to UTF-8; returns a malloc'd string and sets *next to the
 * code unit after its null. */
static char *to_utf8(const uint16_t *s, const uint16_t **next)
{
	size_t n = 0;
	while (s[n])
		n++;
	char *out = malloc(n * 3 + 1), *o = out;
	for (size_t i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80)
			*o++ = c;
		else if (c < 0x800) {
			*o++ = 0xC0 | c >> 6;
			*o++ = 0x80 | (c & 0x3F);
		} else if (c < 0x10000) {
			*o++ = 0xE0 | c >> 12;
			*o++ = 0x80 | (c >> 6 & 0x3F);
			*o++ = 0x80 | (c & 0x3F);
		} else {
			*o++ = 0xF0 | c >> 18;
			*o++ = 0x80 | (c >> 12 & 0x3F);
			*o++ = 0x80 | (c >> 6 & 0x3F);
			*o++ = 0x80 | (c & 0x3F);
		}
	}
	*o = 0;
	*next = s + n + 1;
	return out;
}

/* Makes the folder and any missing parents. */
static void make_dirs(char *path)
{
	for (char *p = path + 1; *p; p++)
		if (*p == '/') {
			*p = 0;
			mkdir(path, 0700);
			*p = '/';
		}
	mkdir(path, 0700);
}

/* Writes the path with every byte other than letters, digits, "-._~/" as %XX, as the
 * specification's Path key asks. */
static void write_escaped(FILE *f, const char *path)
{
	for (const unsigned char *p = (const unsigned char *)path; *p; p++)
		if ((*p >= 'a' && *p <= 'z') || (*p >= 'A' && *p <= 'Z') || (*p >= '0' && *p <= '9') || strchr("-._~/", *p))
			fputc(*p, f);
		else
			fprintf(f, "%%%02X", *p);
}

/* Moves one file to the trash; returns 0 or an errno value. */
static int trash(const char *path)
{
	char base[4096], files[4096], info[4096], full[4096], name[4096];
	const char *data = getenv("XDG_DATA_HOME");
	if (data && *data)
		snprintf(base, sizeof base, "%s/Trash", data);
	else
		snprintf(base, sizeof base, "%s/.local/share/Trash", getenv("HOME") ? getenv("HOME") : "");
	snprintf(files, sizeof files, "%s/files", base);
	snprintf(info, sizeof info, "%s/info", base);
	make_dirs(files);
	make_dirs(info);

	if (path[0] == '/')
		snprintf(full, sizeof full, "%s", path);
	else {
		char cwd[2048];
		snprintf(full, sizeof full, "%s/%s", getcwd(cwd, sizeof cwd) ? cwd : "", path);
	}
	const char *slash = strrchr(full, '/');
	const char *leaf = slash ? slash + 1 : full;

	/* The .trashinfo file is made first, with O_EXCL, so it reserves the name in the trash; a
	 * name already taken gets ".2", ".3" and so on. */
	int fd = -1;
	for (int i = 1; fd < 0; i++) {
		if (i == 1)
			snprintf(name, sizeof name, "%s", leaf);
		else
			snprintf(name, sizeof name, "%s.%d", leaf, i);
		char infoPath[8300];
		snprintf(infoPath, sizeof infoPath, "%s/%s.trashinfo", info, name);
		fd = open(infoPath, O_WRONLY | O_CREAT | O_EXCL, 0600);
		if (fd < 0 && errno != EEXIST)
			return errno;
	}
	char date[32];
	time_t now = time(NULL);
	strftime(date, sizeof date, "%Y-%m-%dT%H:%M:%S", localtime(&now));
	FILE *f = fdopen(fd, "w");
	fprintf(f, "[Trash Info]\nPath=");
	write_escaped(f, full);
	fprintf(f, "\nDeletionDate=%s\n", date);
	fclose(f);

	char dest[8300];
	snprintf(dest, sizeof dest, "%s/%s", files, name);
	if (rename(full, dest) != 0) {
		int err = errno;
		char infoPath[8300];
		snprintf(infoPath, sizeof infoPath, "%s/%s.trashinfo", info, name);
		unlink(infoPath);
		return err;
	}
	return 0;
}

int SHFileOperation(SHFILEOPSTRUCT *op)
{
	if (op->wFunc != FO_DELETE)
		return EINVAL;
	const uint16_t *p = op->pFrom;
	while (*p) {
		const uint16_t *next;
		char *path = to_utf8(p, &next);
		int err = trash(path);
		free(path);
		if (err)
			return err;
		p = next;
	}
	return 0;
}
