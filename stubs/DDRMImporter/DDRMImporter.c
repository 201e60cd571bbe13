/* Stand-in for DDRMImporter.exe, the imaging application's console importer, see README: the
 * real one can't be had here. Built as a native program into SyncServicesControl's folder.
 *   -C [UNREGISTER]             the imaging application is idle: exit 0
 *   -I "<folder>/DICOMDIR" [-NOCLOSE]
 *                               takes a second, as an import does, then appends the import to
 *                               DDRMImporter.log beside itself and exits 0 when that DICOMDIR
 *                               exists, else 1 */
#include <stdio.h>
#include <string.h>
#include <unistd.h>
#include <libgen.h>
#include <limits.h>

int main(int argc, char **argv)
{
	if (argc > 1 && strcmp(argv[1], "-C") == 0)
		return 0;
	if (argc < 3 || strcmp(argv[1], "-I") != 0)
		return 2;

	/* the caller may hand over a Windows path: read it with forward slashes */
	char dicomdir[PATH_MAX];
	snprintf(dicomdir, sizeof(dicomdir), "%s", argv[2]);
	for (char *p = dicomdir; *p; p++)
		if (*p == '\\')
			*p = '/';
	sleep(1);
	if (access(dicomdir, R_OK) != 0)
		return 1;

	char exe[PATH_MAX], log[PATH_MAX + 20];
	ssize_t n = readlink("/proc/self/exe", exe, sizeof(exe) - 1);
	if (n < 0)
		return 1;
	exe[n] = 0;
	snprintf(log, sizeof(log), "%s/DDRMImporter.log", dirname(exe));
	FILE *f = fopen(log, "a");
	if (!f)
		return 1;
	fprintf(f, "import: %s%s\n", dicomdir, argc > 3 && strcmp(argv[3], "-NOCLOSE") == 0 ? " -NOCLOSE" : "");
	fclose(f);
	return 0;
}
