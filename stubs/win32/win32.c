/*
 * Stand-in for the Windows DLLs Spider.exe calls (kernel32 and later others) under Mono on Linux.
 * Spider.exe.config's <dllmap> entries send those DLLs' P/Invoke calls to this library
 * (libwin32stub.so, built by Spider.csproj with gcc beside Spider.exe). Each function does the
 * real work with the Linux call that matches it.
 */
#include <sys/statvfs.h>
#include <stdint.h>

/*
 * kernel32 GetDiskFreeSpace as FreeSpace.DiskFreeSpace declares it: a path and four `ref long`
 * (64-bit) outputs; returns a Win32 BOOL. One "cluster" is one statvfs fragment of f_frsize
 * bytes; free clusters are those the caller may use (f_bavail), as on Windows.
 */
int GetDiskFreeSpace(const char *rootPathName, int64_t *sectorsPerCluster, int64_t *bytesPerSector,
	int64_t *numberOfFreeClusters, int64_t *totalNumberOfClusters)
{
	struct statvfs st;

	if (rootPathName == 0 || statvfs(rootPathName, &st) != 0)
		return 0;
	*sectorsPerCluster = 1;
	*bytesPerSector = (int64_t)st.f_frsize;
	*numberOfFreeClusters = (int64_t)st.f_bavail;
	*totalNumberOfClusters = (int64_t)st.f_blocks;
	return 1;
}
