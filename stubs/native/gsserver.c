/* Stand-in for the server side of the native library CVGEVServer, which can't be had here: the
 * server object and its node map, the interface list, and a plain stand-in for the device on the
 * network, answering a small subset of GVCP (READREG, WRITEREG) and sending images as GVSP. */
#define _GNU_SOURCE
#include <errno.h>
#include <poll.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <arpa/inet.h>
#include <ifaddrs.h>
#include <linux/if_packet.h>
#include <netinet/in.h>
#include <sys/socket.h>
#include "gs.h"

enum { EV_CONNECTED, EV_DISCONNECTED, EV_ACQUISITIONSTART, EV_ACQUISITIONSTOP, EV_IMAGESNAPPED, EV_COUNT };
enum { GVCP_PORT = 3956, REG_CCP = 0x0A00, REG_STREAM_PORT = 0x0D00, GVSP_CHUNK = 1400 };
enum { ST_NOT_IMPLEMENTED = 0x8001, ST_INVALID_ADDRESS = 0x8003, ST_ACCESS_DENIED = 0x8006 };

/* ---- lock, errors, texts, callbacks ---- */

static pthread_mutex_t lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static __thread char last_error[512];

void gs_lock(void) { pthread_mutex_lock(&lock); }
void gs_unlock(void) { pthread_mutex_unlock(&lock); }

int gs_fail(const char *fmt, ...)
{
    va_list args;
    va_start(args, fmt);
    vsnprintf(last_error, sizeof last_error, fmt, args);
    va_end(args);
    return -1;
}

int gs_text_out(const char *text, char *buffer, size_t *size)
{
    if (size == NULL) return gs_fail("No size given");
    size_t needed = strlen(text) + 1;
    if (buffer != NULL)
    {
        if (*size < needed) return gs_fail("The buffer of %zu bytes is too small for %zu", *size, needed);
        memcpy(buffer, text, needed);
    }
    *size = needed;
    return 0;
}

int GSGetLastErrorString(char *buffer, size_t *size)
{
    return gs_text_out(last_error, buffer, size);
}

int gs_callbacks_add(GSCallbacks *c, int event, GSEventCallback cb, void *priv, intptr_t *id)
{
    if (cb == NULL || id == NULL) return gs_fail("No callback given");
    c->items = realloc(c->items, (c->count + 1) * sizeof *c->items);
    c->items[c->count].id = *id = ++c->next_id;
    c->items[c->count].event = event;
    c->items[c->count].cb = cb;
    c->items[c->count].priv = priv;
    c->count++;
    return 0;
}

int gs_callbacks_remove(GSCallbacks *c, int event, intptr_t id)
{
    for (size_t i = 0; i < c->count; i++)
    {
        if (c->items[i].id == id && c->items[i].event == event)
        {
            memmove(c->items + i, c->items + i + 1, (--c->count - i) * sizeof *c->items);
            return 0;
        }
    }
    return gs_fail("No callback %ld for event %d", (long)id, event);
}

void gs_callbacks_fire(GSCallbacks *c, int event)
{
    gs_lock();
    size_t count = 0;
    GSEventCallback cbs[c->count + 1];
    void *privs[c->count + 1];
    for (size_t i = 0; i < c->count; i++)
    {
        if (c->items[i].event != event) continue;
        cbs[count] = c->items[i].cb;
        privs[count++] = c->items[i].priv;
    }
    gs_unlock();
    for (size_t i = 0; i < count; i++) cbs[i](privs[i]);
}

/* ---- interface list ---- */

typedef struct GSInterfaces
{
    CVObject obj;
    size_t count;
    struct { uint32_t ip, mask; unsigned char mac[6]; } *items;
} GSInterfaces;

static void destroy_interfaces(CVObject *obj)
{
    free(((GSInterfaces *)obj)->items);
    free(obj);
}

void *CreateInterfaceList(void)
{
    struct ifaddrs *all;
    if (getifaddrs(&all) != 0)
    {
        gs_fail("getifaddrs failed: %s", strerror(errno));
        return NULL;
    }
    GSInterfaces *list = calloc(1, sizeof *list);
    cv_init(&list->obj, CV_INTERFACES, destroy_interfaces);
    for (struct ifaddrs *a = all; a != NULL; a = a->ifa_next)
    {
        if (a->ifa_addr == NULL || a->ifa_addr->sa_family != AF_INET) continue;
        list->items = realloc(list->items, (list->count + 1) * sizeof *list->items);
        memset(&list->items[list->count], 0, sizeof *list->items);
        list->items[list->count].ip = ntohl(((struct sockaddr_in *)a->ifa_addr)->sin_addr.s_addr);
        if (a->ifa_netmask != NULL) list->items[list->count].mask = ntohl(((struct sockaddr_in *)a->ifa_netmask)->sin_addr.s_addr);
        for (struct ifaddrs *p = all; p != NULL; p = p->ifa_next)
        {
            struct sockaddr_ll *ll = (struct sockaddr_ll *)p->ifa_addr;
            if (ll != NULL && ll->sll_family == AF_PACKET && ll->sll_halen == 6 && strcmp(p->ifa_name, a->ifa_name) == 0)
                memcpy(list->items[list->count].mac, ll->sll_addr, 6);
        }
        list->count++;
    }
    freeifaddrs(all);
    return list;
}

static GSInterfaces *interface_at(void *handle, intptr_t index)
{
    GSInterfaces *list = cv_as(handle, CV_INTERFACES);
    if (list == NULL) gs_fail("The handle is not an interface list");
    else if (index < 0 || (size_t)index >= list->count) gs_fail("The interface index %ld is out of range", (long)index);
    else return list;
    return NULL;
}

intptr_t ILCount(void *handle)
{
    GSInterfaces *list = cv_as(handle, CV_INTERFACES);
    return list != NULL ? (intptr_t)list->count : gs_fail("The handle is not an interface list");
}

int ILIPv4Address(void *handle, intptr_t index, uint32_t *ip)
{
    GSInterfaces *list = interface_at(handle, index);
    if (list == NULL) return -1;
    *ip = list->items[index].ip;
    return 0;
}

int ILIPv4SubnetMask(void *handle, intptr_t index, uint32_t *mask)
{
    GSInterfaces *list = interface_at(handle, index);
    if (list == NULL) return -1;
    *mask = list->items[index].mask;
    return 0;
}

int ILMACAddress(void *handle, intptr_t index, unsigned char *mac)
{
    GSInterfaces *list = interface_at(handle, index);
    if (list == NULL) return -1;
    memcpy(mac, list->items[index].mac, 6);
    return 0;
}

/* ---- server ---- */

typedef struct GSServer
{
    CVObject obj;
    int64_t xmlVersion[3];
    char *userVersion;
    int acquisitionMode;
    CVImage *image;
    GSCallbacks events;
    GSNodes nodes;
    int fd;                   /* the bound socket while started, else -1 */
    int running;              /* the network thread goes on while set */
    pthread_t thread;
    uint32_t localIP, remoteIP;
    uint16_t localPort, remotePort; /* remotePort is 0 while no client is in control */
    uint16_t streamPort;            /* 0 while the client isn't acquiring */
    uint16_t blockID;
} GSServer;

static int stop(GSServer *server);

static void destroy_server(CVObject *obj)
{
    GSServer *server = (GSServer *)obj;
    stop(server);
    cv_release(server->image);
    gs_list_clear(&server->nodes);
    free(server->events.items);
    free(server->userVersion);
    free(server);
}

static GSServer *as_server(void *handle)
{
    GSServer *server = cv_as(handle, CV_SERVER);
    if (server == NULL) gs_fail("The handle is not a server");
    return server;
}

void *CreateGevServerEx(int driverType)
{
    if (driverType == 1)
    {
        gs_fail("The filter driver is not present on this machine; use the socket driver");
        return NULL;
    }
    if (driverType != 0)
    {
        gs_fail("Unknown driver type %d", driverType);
        return NULL;
    }
    GSServer *server = calloc(1, sizeof *server);
    cv_init(&server->obj, CV_SERVER, destroy_server);
    server->xmlVersion[0] = 1;
    server->userVersion = strdup("");
    server->fd = -1;
    return server;
}

void *CreateGevServer(void) { return CreateGevServerEx(0); }

int GSDriverTypePresent(int driverType) { return driverType == 0; }

int GSDriverType(void *handle, int *driverType)
{
    if (as_server(handle) == NULL) return -1;
    *driverType = 0;
    return 0;
}

static int get_info_as_integer(void *handle, int cmd, int64_t *info)
{
    GSServer *server = as_server(handle);
    if (server == NULL) return -1;
    if (cmd < 0 || cmd > 2) return gs_fail("The server info %d is not an integer", cmd);
    *info = server->xmlVersion[cmd];
    return 0;
}

int GSGetInfoAsInteger(void *handle, int cmd, int64_t *info) { LOCKED(get_info_as_integer(handle, cmd, info)); }

static int set_info_as_integer(void *handle, int cmd, int64_t info)
{
    GSServer *server = as_server(handle);
    if (server == NULL) return -1;
    if (cmd < 0 || cmd > 2) return gs_fail("The server info %d is not an integer", cmd);
    server->xmlVersion[cmd] = info;
    return 0;
}

int GSSetInfoAsInteger(void *handle, int cmd, int64_t info) { LOCKED(set_info_as_integer(handle, cmd, info)); }

static int get_info_as_string(void *handle, int cmd, char *buffer, size_t *size)
{
    GSServer *server = as_server(handle);
    if (server == NULL) return -1;
    if (cmd != 3) return gs_fail("The server info %d is not a text", cmd);
    return gs_text_out(server->userVersion, buffer, size);
}

int GSGetInfoAsString(void *handle, int cmd, char *buffer, size_t *size) { LOCKED(get_info_as_string(handle, cmd, buffer, size)); }

static int set_info_as_string(void *handle, int cmd, const char *info)
{
    GSServer *server = as_server(handle);
    if (server == NULL) return -1;
    if (cmd != 3) return gs_fail("The server info %d is not a text", cmd);
    free(server->userVersion);
    server->userVersion = strdup(info != NULL ? info : "");
    return 0;
}

int GSSetInfoAsString(void *handle, int cmd, const char *info) { LOCKED(set_info_as_string(handle, cmd, info)); }

static int get_acquisition_mode(void *handle, int *mode)
{
    GSServer *server = as_server(handle);
    if (server == NULL) return -1;
    *mode = server->acquisitionMode;
    return 0;
}

int GSGetAcquisitionMode(void *handle, int *mode) { LOCKED(get_acquisition_mode(handle, mode)); }

static int set_acquisition_mode(void *handle, int mode)
{
    GSServer *server = as_server(handle);
    if (server == NULL) return -1;
    if (mode != 0 && mode != 1) return gs_fail("Unknown acquisition mode %d", mode);
    server->acquisitionMode = mode;
    return 0;
}

int GSSetAcquisitionMode(void *handle, int mode) { LOCKED(set_acquisition_mode(handle, mode)); }

static int get_image(void *handle, void **image)
{
    GSServer *server = as_server(handle);
    if (server == NULL) return -1;
    *image = server->image;
    return 0;
}

int GSGetImage(void *handle, void **image) { LOCKED(get_image(handle, image)); }

static int set_image(void *handle, void *image)
{
    GSServer *server = as_server(handle);
    if (server == NULL) return -1;
    if (image != NULL && cv_as(image, CV_IMAGE) == NULL) return gs_fail("The handle is not an image");
    cv_retain(image);
    cv_release(server->image);
    server->image = image;
    return 0;
}

int GSSetImage(void *handle, void *image) { LOCKED(set_image(handle, image)); }

static int register_event(void *handle, int id, GSEventCallback callback, void *pPrivate, intptr_t *callbackID)
{
    GSServer *server = as_server(handle);
    if (server == NULL) return -1;
    if (id < 0 || id >= EV_COUNT) return gs_fail("Unknown server event %d", id);
    return gs_callbacks_add(&server->events, id, callback, pPrivate, callbackID);
}

int GSRegisterEvent(void *handle, int id, GSEventCallback callback, void *pPrivate, intptr_t *callbackID)
{
    LOCKED(register_event(handle, id, callback, pPrivate, callbackID));
}

static int unregister_event(void *handle, int id, intptr_t callbackID)
{
    GSServer *server = as_server(handle);
    return server == NULL ? -1 : gs_callbacks_remove(&server->events, id, callbackID);
}

int GSUnregisterEvent(void *handle, int id, intptr_t callbackID) { LOCKED(unregister_event(handle, id, callbackID)); }

static int get_endpoint(void *handle, int remote, uint32_t *ip, uint16_t *port)
{
    GSServer *server = as_server(handle);
    if (server == NULL) return -1;
    *ip = server->fd < 0 ? 0 : remote ? server->remoteIP : server->localIP;
    *port = server->fd < 0 ? 0 : remote ? server->remotePort : server->localPort;
    return 0;
}

int GSGetLocalIPv4(void *handle, uint32_t *ip, uint16_t *port) { LOCKED(get_endpoint(handle, 0, ip, port)); }
int GSGetRemoteIPv4(void *handle, uint32_t *ip, uint16_t *port) { LOCKED(get_endpoint(handle, 1, ip, port)); }

/* ---- node map ---- */

static int is_register(GSNode *node)
{
    return node->type == T_INTREG || node->type == T_STRINGREG;
}

static int add_node(void *handle, void *nodeHandle)
{
    GSServer *server = as_server(handle);
    GSNode *node = gs_node(nodeHandle);
    if (server == NULL || node == NULL) return -1;
    if (gs_list_find_key(&server->nodes, gs_node_name(node)) >= 0)
        return gs_fail("The server already has a node named %s", gs_node_name(node));
    if (is_register(node) && node->info[I_REGISTERADDRESS] == -1)
    {
        /* The next free address, 4-byte aligned, from 0x10000 up. */
        int64_t next = 0x10000;
        for (size_t i = 0; i < server->nodes.count; i++)
        {
            GSNode *other = server->nodes.nodes[i];
            int64_t end = other->info[I_REGISTERADDRESS] + other->info[I_REGISTERLENGTH];
            if (is_register(other) && other->info[I_REGISTERADDRESS] >= 0x10000 && end > next) next = end;
        }
        node->info[I_REGISTERADDRESS] = (next + 3) & ~(int64_t)3;
    }
    return gs_list_add(&server->nodes, gs_node_name(node), node);
}

int GSAddNode(void *handle, void *node) { LOCKED(add_node(handle, node)); }

static int remove_node(void *handle, void *node)
{
    GSServer *server = as_server(handle);
    if (server == NULL) return -1;
    for (size_t i = 0; i < server->nodes.count; i++)
    {
        if (server->nodes.nodes[i] == node)
        {
            gs_list_remove_at(&server->nodes, i);
            return 0;
        }
    }
    return gs_fail("The node is not in the server's node map");
}

int GSRemoveNode(void *handle, void *node) { LOCKED(remove_node(handle, node)); }

static int get_node(void *handle, const char *name, void **node)
{
    GSServer *server = as_server(handle);
    if (server == NULL) return -1;
    int i = name != NULL ? gs_list_find_key(&server->nodes, name) : -1;
    if (i < 0) return gs_fail("The server has no node named %s", name != NULL ? name : "");
    *node = cv_retain(server->nodes.nodes[i]);
    return 0;
}

int GSGetNode(void *handle, const char *name, void **node) { LOCKED(get_node(handle, name, node)); }

static int node_count(void *handle, size_t *count)
{
    GSServer *server = as_server(handle);
    if (server == NULL) return -1;
    *count = server->nodes.count;
    return 0;
}

int GSNodeCount(void *handle, size_t *count) { LOCKED(node_count(handle, count)); }

static int node_list(void *handle, intptr_t index, char *buffer, size_t *size)
{
    GSServer *server = as_server(handle);
    if (server == NULL) return -1;
    if (index < 0 || (size_t)index >= server->nodes.count) return gs_fail("The node index %ld is out of range", (long)index);
    return gs_text_out(server->nodes.keys[index], buffer, size);
}

int GSNodeList(void *handle, intptr_t index, char *buffer, size_t *size) { LOCKED(node_list(handle, index, buffer, size)); }

/* ---- network: images as GVSP ---- */

static unsigned char *put16(unsigned char *p, uint16_t v)
{
    p[0] = v >> 8;
    p[1] = v;
    return p + 2;
}

static unsigned char *put32(unsigned char *p, uint32_t v)
{
    return put16(put16(p, v >> 16), v);
}

static uint32_t get32(const unsigned char *p)
{
    return (uint32_t)p[0] << 24 | p[1] << 16 | p[2] << 8 | p[3];
}

static void send_packet(GSServer *server, uint8_t format, uint32_t packetID, const unsigned char *payload, size_t size)
{
    unsigned char packet[8 + GVSP_CHUNK];
    unsigned char *p = put16(put16(packet, 0), server->blockID);
    p = put32(p, (uint32_t)format << 24 | (packetID & 0xFFFFFF));
    memcpy(p, payload, size);
    struct sockaddr_in to = { .sin_family = AF_INET, .sin_port = htons(server->streamPort), .sin_addr.s_addr = htonl(server->remoteIP) };
    sendto(server->fd, packet, 8 + size, 0, (struct sockaddr *)&to, sizeof to);
}

static int send_image(GSServer *server, CVImage *image)
{
    if (server->fd < 0 || server->remotePort == 0 || server->streamPort == 0) return gs_fail("No client is acquiring");
    if (image == NULL) return gs_fail("There is no image to send");
    if (++server->blockID == 0) server->blockID = 1;
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    uint64_t timestamp = (uint64_t)now.tv_sec * 1000000000u + now.tv_nsec;
    unsigned char leader[36];
    unsigned char *p = put16(put16(leader, 0), 1);
    p = put32(put32(p, timestamp >> 32), (uint32_t)timestamp);
    p = put32(put32(put32(p, 0x01080001), image->width), image->height);
    put16(put16(put32(put32(p, 0), 0), 0), 0);
    send_packet(server, 1, 0, leader, sizeof leader);
    uint32_t packetID = 1;
    size_t size = (size_t)image->width * image->height;
    for (size_t offset = 0; offset < size; offset += GVSP_CHUNK)
        send_packet(server, 3, packetID++, image->pixels + offset, size - offset < GVSP_CHUNK ? size - offset : GVSP_CHUNK);
    unsigned char trailer[8];
    put32(put16(put16(trailer, 0), 1), image->height);
    send_packet(server, 2, packetID, trailer, sizeof trailer);
    return 0;
}

static int send_server_image(void *handle, void *image)
{
    GSServer *server = as_server(handle);
    if (server == NULL) return -1;
    if (image != NULL && cv_as(image, CV_IMAGE) == NULL) return gs_fail("The handle is not an image");
    return send_image(server, image);
}

int GSSendImage(void *handle, void *image) { LOCKED(send_server_image(handle, image)); }

int GSSendCurrentImage(void *handle)
{
    gs_lock();
    GSServer *server = as_server(handle);
    int res = server == NULL ? -1 : send_image(server, server->image);
    gs_unlock();
    return res;
}

/* ---- network: GVCP ---- */

/* The 4-byte integer register of the server's map at the given address, or NULL. */
static GSNode *register_at(GSServer *server, uint32_t address)
{
    for (size_t i = 0; i < server->nodes.count; i++)
    {
        GSNode *node = server->nodes.nodes[i];
        int64_t a;
        if (node->type == T_INTREG && node->info[I_REGISTERLENGTH] == 4 && gs_node_info(node, I_REGISTERADDRESS, &a) == 0 && a == address)
            return node;
    }
    return NULL;
}

/* Ends acquisition and then the client's control, firing their events; the lock is not held. */
static void drop_client(GSServer *server, int control)
{
    gs_lock();
    int acquiring = server->streamPort != 0;
    server->streamPort = 0;
    gs_unlock();
    if (acquiring) gs_callbacks_fire(&server->events, EV_ACQUISITIONSTOP);
    if (!control) return;
    gs_lock();
    int connected = server->remotePort != 0;
    server->remoteIP = server->remotePort = 0;
    gs_unlock();
    if (connected) gs_callbacks_fire(&server->events, EV_DISCONNECTED);
}

static uint16_t read_register(GSServer *server, uint32_t address, uint32_t *value)
{
    gs_lock();
    GSNode *node = address == REG_CCP || address == REG_STREAM_PORT ? NULL : cv_retain(register_at(server, address));
    *value = address == REG_CCP ? (server->remotePort != 0 ? 2 : 0) : server->streamPort;
    gs_unlock();
    if (address == REG_CCP || address == REG_STREAM_PORT) return 0;
    if (node == NULL) return ST_INVALID_ADDRESS;
    gs_callbacks_fire(&node->events, 0);
    int64_t v = 0;
    gs_lock();
    gs_node_value(node, &v);
    gs_unlock();
    cv_release(node);
    *value = (uint32_t)v;
    return 0;
}

static uint16_t write_register(GSServer *server, uint32_t ip, uint16_t port, uint32_t address, uint32_t value)
{
    gs_lock();
    int vacant = server->remotePort == 0;
    int control = !vacant && server->remoteIP == ip && server->remotePort == port;
    if (!control && !(vacant && address == REG_CCP))
    {
        gs_unlock();
        return ST_ACCESS_DENIED;
    }
    if (address == REG_CCP)
    {
        if (vacant && value != 0)
        {
            server->remoteIP = ip;
            server->remotePort = port;
        }
        gs_unlock();
        if (vacant && value != 0) gs_callbacks_fire(&server->events, EV_CONNECTED);
        if (control && value == 0) drop_client(server, 1);
        return 0;
    }
    if (address == REG_STREAM_PORT)
    {
        int start = value != 0 && server->streamPort == 0;
        if (value != 0) server->streamPort = value;
        gs_unlock();
        if (value == 0) drop_client(server, 0);
        if (!start) return 0;
        gs_callbacks_fire(&server->events, EV_ACQUISITIONSTART);
        if (server->acquisitionMode == 0) GSSendCurrentImage(server);
        gs_callbacks_fire(&server->events, EV_IMAGESNAPPED);
        return 0;
    }
    GSNode *node = cv_retain(register_at(server, address));
    if (node != NULL) gs_node_set_value(node, (int64_t)value);
    gs_unlock();
    if (node == NULL) return ST_INVALID_ADDRESS;
    gs_callbacks_fire(&node->events, 1);
    cv_release(node);
    return 0;
}

static void answer(GSServer *server, const unsigned char *in, size_t size, const struct sockaddr_in *from)
{
    uint16_t command = in[2] << 8 | in[3], length = in[4] << 8 | in[5];
    uint32_t ip = ntohl(from->sin_addr.s_addr);
    uint16_t port = ntohs(from->sin_port), status = 0;
    const unsigned char *payload = in + 8;
    unsigned char ack[8 + 540];
    size_t ackLength = 0;
    if (length > size - 8) length = size - 8;
    if (command == 0x0080)
    {
        for (size_t i = 0; i + 4 <= length && ackLength < 540 && status == 0; i += 4, ackLength += 4)
        {
            uint32_t value;
            status = read_register(server, get32(payload + i), &value);
            put32(ack + 8 + ackLength, value);
        }
        if (status != 0) ackLength = 0;
    }
    else if (command == 0x0082)
    {
        uint16_t written = 0;
        for (size_t i = 0; i + 8 <= length && status == 0; i += 8)
        {
            status = write_register(server, ip, port, get32(payload + i), get32(payload + i + 4));
            if (status == 0) written++;
        }
        put16(put16(ack + 8, 0), written);
        ackLength = 4;
    }
    else
    {
        status = ST_NOT_IMPLEMENTED;
    }
    put16(put16(put16(put16(ack, status), command + 1), ackLength), in[6] << 8 | in[7]);
    sendto(server->fd, ack, 8 + ackLength, 0, (const struct sockaddr *)from, sizeof *from);
}

static void *serve(void *arg)
{
    GSServer *server = arg;
    unsigned char in[576];
    while (__atomic_load_n(&server->running, __ATOMIC_SEQ_CST))
    {
        struct pollfd pfd = { .fd = server->fd, .events = POLLIN };
        if (poll(&pfd, 1, 50) <= 0) continue;
        struct sockaddr_in from;
        socklen_t fromLength = sizeof from;
        ssize_t n = recvfrom(server->fd, in, sizeof in, 0, (struct sockaddr *)&from, &fromLength);
        if (n >= 8 && in[0] == 0x42) answer(server, in, (size_t)n, &from);
    }
    return NULL;
}

static int start(void *handle, uint32_t ip, uint16_t port)
{
    GSServer *server = as_server(handle);
    if (server == NULL) return -1;
    if (server->fd >= 0) return gs_fail("The server is already started");
    if (port == 0) port = GVCP_PORT;
    int fd = socket(AF_INET, SOCK_DGRAM, 0);
    struct sockaddr_in at = { .sin_family = AF_INET, .sin_port = htons(port), .sin_addr.s_addr = htonl(ip) };
    if (fd < 0 || bind(fd, (struct sockaddr *)&at, sizeof at) != 0)
    {
        gs_fail("Can't bind %u.%u.%u.%u:%u: %s", ip >> 24, ip >> 16 & 255, ip >> 8 & 255, ip & 255, port, strerror(errno));
        if (fd >= 0) close(fd);
        return -1;
    }
    server->fd = fd;
    server->localIP = ip;
    server->localPort = port;
    server->running = 1;
    pthread_create(&server->thread, NULL, serve, server);
    return 0;
}

int GSStartIPv4Ex(void *handle, uint32_t ip, uint16_t port) { LOCKED(start(handle, ip, port)); }
int GSStartIPv4(void *handle, uint32_t ip) { return GSStartIPv4Ex(handle, ip, GVCP_PORT); }

/* Stops the network thread, drops the client and closes the socket; the lock is not held. */
static int stop(GSServer *server)
{
    gs_lock();
    int started = server->fd >= 0;
    __atomic_store_n(&server->running, 0, __ATOMIC_SEQ_CST);
    gs_unlock();
    if (!started) return 0;
    if (pthread_equal(pthread_self(), server->thread)) pthread_detach(server->thread);
    else pthread_join(server->thread, NULL);
    drop_client(server, 1);
    gs_lock();
    close(server->fd);
    server->fd = -1;
    gs_unlock();
    return 0;
}

int GSStop(void *handle)
{
    gs_lock();
    GSServer *server = as_server(handle);
    gs_unlock();
    return server == NULL ? -1 : stop(server);
}
