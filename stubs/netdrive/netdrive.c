/* Stand-in for a network drive, a device this machine lacks. Preloaded (LD_PRELOAD), it makes
   statfs report NFS's magic for any path under the mount point that LK_NETWORK_MOUNT names, so
   that Mono's DriveInfo calls that mount point a Network drive. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>
#include <sys/vfs.h>

#define NFS_MAGIC 0x6969

static int under_network_mount(const char *path)
{
    const char *mount = getenv("LK_NETWORK_MOUNT");
    size_t length = mount ? strlen(mount) : 0;
    return length > 0 && strncmp(path, mount, length) == 0 && (path[length] == '\0' || path[length] == '/');
}

int statfs(const char *path, struct statfs *buf)
{
    int (*real_statfs)(const char *, struct statfs *) = dlsym(RTLD_NEXT, "statfs");
    int result = real_statfs(path, buf);
    if (result == 0 && under_network_mount(path))
        buf->f_type = NFS_MAGIC;
    return result;
}

int statfs64(const char *path, struct statfs64 *buf)
{
    int (*real_statfs64)(const char *, struct statfs64 *) = dlsym(RTLD_NEXT, "statfs64");
    int result = real_statfs64(path, buf);
    if (result == 0 && under_network_mount(path))
        buf->f_type = NFS_MAGIC;
    return result;
}
