/*
 * Stand-in for the Windows service control manager in advapi32.dll, built as libadvapi32.so for
 * SimInst's SC class. Only the entry points SC calls are exported. Each service is one record
 * file, services/<name>, in the stand-ins' state folder ($SIMINST_STUBS, by default
 * /tmp/siminst-stubs), holding its name, display name, start type, binary path and
 * dependencies. Nothing is started or stopped: ControlService reports the service stopped.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define SERVICE_STOPPED 1

typedef struct {
	char path[4096];
} Handle;

typedef struct {
	int serviceType, currentState, controlsAccepted, win32ExitCode, serviceSpecificExitCode, checkPoint, waitHint;
} ServiceStatus;

static const char *state_dir(void)
{
	const char *dir = getenv("SIMINST_STUBS");
	return dir == NULL || *dir == '\0' ? "/tmp/siminst-stubs" : dir;
}

static Handle *new_handle(const char *name)
{
	Handle *h = calloc(1, sizeof(Handle));
	snprintf(h->path, sizeof(h->path), "%s/services%s%s", state_dir(), name ? "/" : "", name ? name : "");
	return h;
}

void *OpenSCManagerA(const char *machine, const char *database, int desiredAccess)
{
	Handle *h = new_handle(NULL);
	mkdir(state_dir(), 0755);
	mkdir(h->path, 0755);
	if (access(h->path, W_OK) != 0) {
		free(h);
		return NULL;
	}
	return h;
}

void *CreateServiceA(void *manager, const char *name, const char *displayName, int desiredAccess, int serviceType,
	int startType, int errorControl, const char *binaryPath, const char *loadOrderGroup, void *tagId,
	const char *dependencies, const char *startName, const char *password)
{
	Handle *h = new_handle(name);
	FILE *f;
	if (access(h->path, F_OK) == 0 || (f = fopen(h->path, "w")) == NULL) {
		free(h);
		return NULL;
	}
	fprintf(f, "ServiceName=%s\nDisplayName=%s\nStartType=%d\nBinaryPath=%s\nDependencies=%s\n",
		name, displayName ? displayName : "", startType, binaryPath ? binaryPath : "", dependencies ? dependencies : "");
	fclose(f);
	return h;
}

void *OpenServiceA(void *manager, const char *name, int desiredAccess)
{
	Handle *h = new_handle(name);
	if (access(h->path, F_OK) != 0) {
		free(h);
		return NULL;
	}
	return h;
}

int ControlService(void *service, int control, ServiceStatus *status)
{
	memset(status, 0, sizeof(*status));
	status->currentState = SERVICE_STOPPED;
	return 1;
}

int DeleteService(void *service)
{
	return unlink(((Handle *)service)->path) == 0;
}

int CloseServiceHandle(void *handle)
{
	free(handle);
	return 1;
}
