/* Stand-in for the native GigE Vision server library CVGEVServer, which can't be had here: what
 * its two parts (gsnode.c, the feature nodes; gsserver.c, the server and its network side) share. */
#ifndef GS_H
#define GS_H

#include <stdint.h>
#include <pthread.h>
#include "cvobject.h"

/* Numbers as in the managed Node.NodeType, Node.NodeInfo and NodeList. */
enum { T_INVALID = -1, T_UNKNOWN, T_CATEGORY, T_INTREG, T_STRINGREG, T_INTEGER, T_BOOLEAN, T_COMMAND,
       T_ENUMERATION, T_ENUMENTRY, T_INTSWISSKNIFE };
enum { I_NAME, I_DISPLAYNAME, I_ACCESSMODE, I_MAX, I_MIN, I_INCREMENT, I_NUMENUMENTRIES, I_STREAMABLE,
       I_CACHINGMODE, I_TOOLTIP, I_DESCRIPTION, I_VISIBILITY, I_POLLINGTIME, I_EVENTID, I_NAMESPACE,
       I_REGISTERLENGTH, I_REGISTERADDRESS, I_REPRESENTATION, I_VALUE, I_ONVALUE, I_OFFVALUE, I_FORMULA,
       I_IMPOSEDACCESSMODE, I_ISIMPLEMENTED, I_ISAVAILABLE, I_ISLOCKED, I_ALIAS, I_SIGN, I_COUNT };
enum { L_CHILD, L_SELECTED, L_INVALIDATOR, L_ADDRESSES, L_COUNT };

typedef void (*GSEventCallback)(void *pPrivate);

/* Callbacks kept for an object, each under an event number and an id. */
typedef struct GSCallbacks
{
    struct { intptr_t id; int event; GSEventCallback cb; void *priv; } *items;
    size_t count;
    intptr_t next_id;
} GSCallbacks;

/* A list of referenced nodes, each with a key. */
typedef struct GSNodes
{
    struct GSNode **nodes;
    char **keys;
    size_t count;
} GSNodes;

typedef struct GSNode
{
    CVObject obj;
    int type;
    int64_t info[I_COUNT];
    char *text[I_COUNT];
    struct GSNode *link[I_COUNT];
    GSNodes lists[L_COUNT];
    uint64_t reg;     /* an integer register's bytes */
    char *string;     /* a string register's text */
    GSCallbacks events;
} GSNode;

/* The library's one lock; recursive, so that an event handler may call back in. */
void gs_lock(void);
void gs_unlock(void);

/* Returns the result of a call made under the lock. */
#define LOCKED(call) do { gs_lock(); int res_ = (call); gs_unlock(); return res_; } while (0)

/* Sets the calling thread's last error message and returns -1. */
int gs_fail(const char *fmt, ...);

/* Copies a text out in the two-call way: with a NULL buffer only *size is set. */
int gs_text_out(const char *text, char *buffer, size_t *size);

GSNode *gs_node(void *handle);
int gs_node_value(GSNode *node, int64_t *value);
int gs_node_set_value(GSNode *node, int64_t value);
int gs_node_info(GSNode *node, int cmd, int64_t *value);
const char *gs_node_name(GSNode *node);

int gs_list_find_key(GSNodes *list, const char *key);
int gs_list_add(GSNodes *list, const char *key, GSNode *node);
void gs_list_remove_at(GSNodes *list, size_t index);
void gs_list_clear(GSNodes *list);

int gs_callbacks_add(GSCallbacks *c, int event, GSEventCallback cb, void *priv, intptr_t *id);
int gs_callbacks_remove(GSCallbacks *c, int event, intptr_t id);
/* Calls the callbacks of an event; the caller must not hold the lock. */
void gs_callbacks_fire(GSCallbacks *c, int event);

#endif
