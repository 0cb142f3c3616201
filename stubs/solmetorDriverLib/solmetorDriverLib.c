/*
 * Stand-in for the native driver library solmetorDriverLib.dll (used by LanviNo). It holds
 * network adapters and USB3 hosts with their cameras in memory, and the GigE filter driver and
 * USB3 driver state that the install and remove calls change. Return values are
 * SOLMETOR_DRIVER_ERROR codes. Only the functions LanviNo imports are here.
 */
#include <arpa/inet.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERR_OK 0x0000
#define ERR_NOT_INITIALIZED 0x0605
#define ERR_NOT_FOUND 0x0019
#define ERR_NOT_SUPPORTED 0x001a
#define ERR_BUFFER_TOO_SMALL 0x0004
#define ERR_INVALID_PARAMETER 0x4001

#define MAX_IPS 8

typedef struct { int available; uint32_t def, min, max, value; } Buffers;

typedef struct {
    const char *name, *uniqueId, *connectionId;
    unsigned char mac[6];
    int jumboAvailable, jumboEnabled, driverEnabled, rebootNeeded;
    Buffers receive, transmit;
    uint32_t ipCount;
    char ips[MAX_IPS][INET_ADDRSTRLEN], subnets[MAX_IPS][INET_ADDRSTRLEN];
} Adapter;

typedef struct { int host; const char *instanceId; int enabled; } U3VDevice;

static Adapter adapters[] = {
    { "Ethernet", "PCI\\VEN_8086&DEV_1533\\0001", "{6A1C0E20-5B7D-4F3A-9C11-2B8E4D0A7F01}",
      { 0x00, 0x1B, 0x21, 0x3A, 0x4C, 0x5E }, 1, 0, 0, 0,
      { 1, 512, 80, 2048, 512 }, { 1, 512, 80, 2048, 512 },
      1, { "192.168.100.10" }, { "255.255.255.0" } },
    { "Ethernet 2", "PCI\\VEN_10EC&DEV_8168\\0002", "{0F3B9D62-71A4-4C55-8E2D-9A6B3C1E5D02}",
      { 0x00, 0xE0, 0x4C, 0x68, 0x01, 0x02 }, 0, 0, 0, 0,
      { 0, 0, 0, 0, 0 }, { 0, 0, 0, 0, 0 },
      1, { "169.254.1.2" }, { "255.255.0.0" } },
};
#define ADAPTER_COUNT (sizeof(adapters) / sizeof(adapters[0]))

static const char *hosts[] = { "USB 3.0 eXtensible Host Controller", "USB 3.1 eXtensible Host Controller" };
#define HOST_COUNT (sizeof(hosts) / sizeof(hosts[0]))

static U3VDevice devices[] = {
    { 0, "USB\\VID_2B5A&PID_0101\\SN00000001", 0 },
    { 0, "USB\\VID_2B5A&PID_0101\\SN00000002", 0 },
    { 1, "USB\\VID_2B5A&PID_0102\\SN00000003", 0 },
};
#define DEVICE_COUNT (sizeof(devices) / sizeof(devices[0]))

static int initialized, filterInstalled, u3vInstalled;

#define CHECK_INIT() do { if (initialized == 0) return ERR_NOT_INITIALIZED; } while (0)
/* Declares `a` for an adapter pointer handed out by GetNetworkAdapter, or returns an error. */
#define ADAPTER(p) Adapter *a = (Adapter *)(p); CHECK_INIT(); \
    if (a < adapters || a >= adapters + ADAPTER_COUNT) return ERR_NOT_FOUND

/* Copies s without its terminator; *size is the capacity in and the byte count out. */
static int put_string(const char *s, unsigned char *buf, uint32_t *size)
{
    uint32_t len = (uint32_t)strlen(s);
    if (buf == NULL || size == NULL) return ERR_INVALID_PARAMETER;
    if (len > *size) { *size = len; return ERR_BUFFER_TOO_SMALL; }
    memcpy(buf, s, len);
    *size = len;
    return ERR_OK;
}

static int valid_ip(const char *s)
{
    struct in_addr addr;
    return s != NULL && strlen(s) < INET_ADDRSTRLEN && inet_pton(AF_INET, s, &addr) == 1;
}

int InitializeDriverLib(void) { initialized++; return ERR_OK; }

int UninitializeDriverLib(void)
{
    CHECK_INIT();
    initialized--;
    return ERR_OK;
}

/* ---- Drivers ---- */

int IsFilterDriverInstalled(int32_t *installed) { CHECK_INIT(); *installed = filterInstalled; return ERR_OK; }

/* Installing binds the filter driver to every adapter; both changes need a reboot. */
static int set_filter_driver(int installed)
{
    CHECK_INIT();
    filterInstalled = installed;
    for (size_t i = 0; i < ADAPTER_COUNT; i++) {
        adapters[i].driverEnabled = installed;
        adapters[i].rebootNeeded = 1;
    }
    return ERR_OK;
}

int InstallFilterDriver(void) { return set_filter_driver(1); }
int RemoveFilterDriver(void) { return set_filter_driver(0); }

int IsU3VDriverInstalled(int32_t *installed) { CHECK_INIT(); *installed = u3vInstalled; return ERR_OK; }
int InstallU3VDriver(void) { CHECK_INIT(); u3vInstalled = 1; return ERR_OK; }

int RemoveU3VDriver(void)
{
    CHECK_INIT();
    u3vInstalled = 0;
    for (size_t i = 0; i < DEVICE_COUNT; i++) devices[i].enabled = 0;
    return ERR_OK;
}

/* Puts the USB3 driver on the camera with this instance ID. */
int UpdateU3VDriver(const char *instanceId)
{
    CHECK_INIT();
    if (!u3vInstalled) return ERR_NOT_INITIALIZED;
    for (size_t i = 0; i < DEVICE_COUNT; i++) {
        if (instanceId != NULL && strcmp(devices[i].instanceId, instanceId) == 0) {
            devices[i].enabled = 1;
            return ERR_OK;
        }
    }
    return ERR_NOT_FOUND;
}

/* ---- Enumeration ---- */

int GetNetworkAdapterCount(uint32_t *count) { CHECK_INIT(); *count = ADAPTER_COUNT; return ERR_OK; }

int GetNetworkAdapter(uint32_t index, void **adapter)
{
    CHECK_INIT();
    if (index >= ADAPTER_COUNT) return ERR_NOT_FOUND;
    *adapter = &adapters[index];
    return ERR_OK;
}

int GetUSBHostCount(uint32_t *count) { CHECK_INIT(); *count = HOST_COUNT; return ERR_OK; }

int GetUSBHostName(uint32_t host, unsigned char *name, uint32_t *size)
{
    CHECK_INIT();
    if (host >= HOST_COUNT) return ERR_NOT_FOUND;
    return put_string(hosts[host], name, size);
}

/* Finds the index-th camera on a host, or NULL. */
static U3VDevice *find_device(uint32_t host, uint32_t index)
{
    for (size_t i = 0; i < DEVICE_COUNT; i++)
        if (devices[i].host == (int)host && index-- == 0) return &devices[i];
    return NULL;
}

int GetU3VDeviceCount(uint32_t host, uint32_t *count)
{
    CHECK_INIT();
    if (host >= HOST_COUNT) return ERR_NOT_FOUND;
    *count = 0;
    while (find_device(host, *count) != NULL) (*count)++;
    return ERR_OK;
}

int GetU3VDeviceInfo(uint32_t host, uint32_t index, unsigned char *instanceId, uint32_t *size, int32_t *enabled)
{
    CHECK_INIT();
    U3VDevice *d = find_device(host, index);
    if (d == NULL) return ERR_NOT_FOUND;
    *enabled = d->enabled;
    return put_string(d->instanceId, instanceId, size);
}

/* ---- Network adapter information ---- */

int GetNetworkAdapterName(void *p, unsigned char *name, uint32_t *size) { ADAPTER(p); return put_string(a->name, name, size); }
int GetNetworkAdapterUniqueId(void *p, unsigned char *id, uint32_t *size) { ADAPTER(p); return put_string(a->uniqueId, id, size); }
int GetNetworkAdapterConnectionID(void *p, unsigned char *id, uint32_t *size) { ADAPTER(p); return put_string(a->connectionId, id, size); }

int GetNetworkAdapterMACAddress(void *p, unsigned char *mac, uint32_t *size)
{
    char text[18];
    ADAPTER(p);
    snprintf(text, sizeof text, "%02X-%02X-%02X-%02X-%02X-%02X",
             a->mac[0], a->mac[1], a->mac[2], a->mac[3], a->mac[4], a->mac[5]);
    return put_string(text, mac, size);
}

int IsNetworkAdapterRebootNeeded(void *p, int32_t *needed) { ADAPTER(p); *needed = a->rebootNeeded; return ERR_OK; }
int IsEBusDriverInstalled(void *p, int32_t *installed) { ADAPTER(p); *installed = filterInstalled; return ERR_OK; }

int SetDriverEnabled(void *p, int32_t enable)
{
    ADAPTER(p);
    if (!filterInstalled) return ERR_NOT_INITIALIZED;
    a->driverEnabled = enable != 0;
    return ERR_OK;
}

int GetDriverEnabled(void *p, int32_t *enable) { ADAPTER(p); *enable = filterInstalled && a->driverEnabled; return ERR_OK; }

/* The Windows property sheets have no counterpart here. */
int ShowDevicePropertiesDialog(void *p, void *parent) { ADAPTER(p); return ERR_NOT_SUPPORTED; }
int ShowIPv4PropertiesDialog(void *p, void *parent) { ADAPTER(p); return ERR_NOT_SUPPORTED; }

/* ---- IP addresses ---- */

/* Without a DHCP server the adapter takes a link-local address made from its MAC. */
int SetDynamicIpAddress(void *p)
{
    ADAPTER(p);
    snprintf(a->ips[0], INET_ADDRSTRLEN, "169.254.%u.%u", a->mac[4], a->mac[5]);
    strcpy(a->subnets[0], "255.255.0.0");
    a->ipCount = 1;
    return ERR_OK;
}

int SetStaticIpAddresses(void *p, const char **ipList, const char **subnetList, uint32_t count)
{
    ADAPTER(p);
    if (count == 0 || count > MAX_IPS || ipList == NULL || subnetList == NULL) return ERR_INVALID_PARAMETER;
    for (uint32_t i = 0; i < count; i++)
        if (!valid_ip(ipList[i]) || !valid_ip(subnetList[i])) return ERR_INVALID_PARAMETER;
    for (uint32_t i = 0; i < count; i++) {
        strcpy(a->ips[i], ipList[i]);
        strcpy(a->subnets[i], subnetList[i]);
    }
    a->ipCount = count;
    return ERR_OK;
}

int SetStaticIpAddress(void *p, const char *ip, const char *subnet) { return SetStaticIpAddresses(p, &ip, &subnet, 1); }

/* With both list pointers NULL only the count is given. Otherwise the lists are new arrays
 * (malloc'd, freed by the caller: Marshal.FreeHGlobal is free() under Mono) of pointers into the
 * adapter's own strings. */
int GetIpAddresses(void *p, char ***ipList, char ***subnetList, uint32_t *count)
{
    ADAPTER(p);
    *count = a->ipCount;
    if (ipList == NULL || subnetList == NULL) return ERR_OK;
    *ipList = malloc(sizeof(char *) * a->ipCount);
    *subnetList = malloc(sizeof(char *) * a->ipCount);
    for (uint32_t i = 0; i < a->ipCount; i++) {
        (*ipList)[i] = a->ips[i];
        (*subnetList)[i] = a->subnets[i];
    }
    return ERR_OK;
}

/* ---- Jumbo packets ---- */

int IsJumboPacketAvailable(void *p, int32_t *available) { ADAPTER(p); *available = a->jumboAvailable; return ERR_OK; }
int GetJumboPacketEnabled(void *p, int32_t *enabled) { ADAPTER(p); *enabled = a->jumboEnabled; return ERR_OK; }

int SetJumboPacketEnabled(void *p, int32_t enabled)
{
    ADAPTER(p);
    if (!a->jumboAvailable) return ERR_NOT_SUPPORTED;
    a->jumboEnabled = enabled != 0;
    return ERR_OK;
}

/* The frame size in bytes the adapter accepts. */
int GetJumboPacketValue(void *p, uint32_t *value) { ADAPTER(p); *value = a->jumboEnabled ? 9014 : 1514; return ERR_OK; }

/* ---- Receive and transmit buffers ---- */

static int buffers_values(Buffers *b, uint32_t *def, uint32_t *min, uint32_t *max)
{
    if (!b->available) return ERR_NOT_SUPPORTED;
    *def = b->def; *min = b->min; *max = b->max;
    return ERR_OK;
}

static int buffers_set(Buffers *b, uint32_t value)
{
    if (!b->available) return ERR_NOT_SUPPORTED;
    if (value < b->min || value > b->max) return ERR_INVALID_PARAMETER;
    b->value = value;
    return ERR_OK;
}

static int buffers_get(Buffers *b, uint32_t *value)
{
    if (!b->available) return ERR_NOT_SUPPORTED;
    *value = b->value;
    return ERR_OK;
}

int IsReceiveBuffersAvailable(void *p, int32_t *available) { ADAPTER(p); *available = a->receive.available; return ERR_OK; }
int GetReceiveBuffersValues(void *p, uint32_t *def, uint32_t *min, uint32_t *max) { ADAPTER(p); return buffers_values(&a->receive, def, min, max); }
int SetReceiveBuffersValue(void *p, uint32_t value) { ADAPTER(p); return buffers_set(&a->receive, value); }
int GetReceiveBuffersValue(void *p, uint32_t *value) { ADAPTER(p); return buffers_get(&a->receive, value); }

int IsTransmitBuffersAvailable(void *p, int32_t *available) { ADAPTER(p); *available = a->transmit.available; return ERR_OK; }
int GetTransmitBuffersValues(void *p, uint32_t *def, uint32_t *min, uint32_t *max) { ADAPTER(p); return buffers_values(&a->transmit, def, min, max); }
int SetTransmitBuffersValue(void *p, uint32_t value) { ADAPTER(p); return buffers_set(&a->transmit, value); }
int GetTransmitBuffersValue(void *p, uint32_t *value) { ADAPTER(p); return buffers_get(&a->transmit, value); }
