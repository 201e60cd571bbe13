/* Stand-in for the imaging application (Sidexis4), see README: the real host program can't be
 * had here. It appends each start and its arguments to Sidexis4.log beside itself and exits.
 * Native on purpose, so that a process lookup by the name "Sidexis4" finds it. */
#include <stdio.h>
#include <string.h>
#include <unistd.h>
#include <libgen.h>
#include <limits.h>

int main(int argc, char **argv)
{
	char exe[PATH_MAX], log[PATH_MAX + 16];
	ssize_t n = readlink("/proc/self/exe", exe, sizeof(exe) - 1);
	if (n < 0)
		return 1;
	exe[n] = 0;
	snprintf(log, sizeof(log), "%s/Sidexis4.log", dirname(exe));
	FILE *f = fopen(log, "a");
	if (!f)
		return 1;
	fputs("start:", f);
	for (int i = 1; i < argc; i++)
		fprintf(f, " %s", argv[i]);
	fputs("\n", f);
	fclose(f);
	return 0;
}
