/* Stand-in for the feature nodes of the native library CVGEVServer, which can't be had here. Each
 * node keeps its infos, lists and value for real; formulas are evaluated by Aravis's ArvEvaluator. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <arv.h>
#include "gs.h"

/* ---- lists ---- */

int gs_list_find_key(GSNodes *list, const char *key)
{
    for (size_t i = 0; i < list->count; i++)
        if (strcmp(list->keys[i], key) == 0) return (int)i;
    return -1;
}

int gs_list_add(GSNodes *list, const char *key, GSNode *node)
{
    if (gs_list_find_key(list, key) >= 0) return gs_fail("The key %s is already in the list", key);
    list->nodes = realloc(list->nodes, (list->count + 1) * sizeof *list->nodes);
    list->keys = realloc(list->keys, (list->count + 1) * sizeof *list->keys);
    list->nodes[list->count] = cv_retain(node);
    list->keys[list->count] = strdup(key);
    list->count++;
    return 0;
}

void gs_list_remove_at(GSNodes *list, size_t index)
{
    cv_release(list->nodes[index]);
    free(list->keys[index]);
    list->count--;
    memmove(list->nodes + index, list->nodes + index + 1, (list->count - index) * sizeof *list->nodes);
    memmove(list->keys + index, list->keys + index + 1, (list->count - index) * sizeof *list->keys);
}

void gs_list_clear(GSNodes *list)
{
    while (list->count > 0) gs_list_remove_at(list, list->count - 1);
    free(list->nodes);
    free(list->keys);
}

/* ---- creation ---- */

static void destroy_node(CVObject *obj)
{
    GSNode *node = (GSNode *)obj;
    for (int i = 0; i < I_COUNT; i++)
    {
        free(node->text[i]);
        cv_release(node->link[i]);
    }
    for (int l = 0; l < L_COUNT; l++) gs_list_clear(&node->lists[l]);
    free(node->string);
    free(node->events.items);
    free(node);
}

static GSNode *create_node(const char *name, int nameSpace, int type)
{
    if (name == NULL || *name == 0)
    {
        gs_fail("A node needs a name");
        return NULL;
    }
    GSNode *node = calloc(1, sizeof *node);
    cv_init(&node->obj, CV_NODE, destroy_node);
    node->type = type;
    node->text[I_NAME] = strdup(name);
    node->info[I_NAMESPACE] = nameSpace;
    node->info[I_ACCESSMODE] = node->info[I_IMPOSEDACCESSMODE] = 4;
    node->info[I_MIN] = INT64_MIN;
    node->info[I_MAX] = INT64_MAX;
    node->info[I_INCREMENT] = 1;
    node->info[I_ONVALUE] = 1;
    return node;
}

static GSNode *create_register(const char *name, int nameSpace, int type, int64_t address, int64_t length)
{
    GSNode *node = create_node(name, nameSpace, type);
    if (node == NULL) return NULL;
    node->info[I_REGISTERADDRESS] = address;
    node->info[I_REGISTERLENGTH] = length;
    if (type == T_STRINGREG) node->string = strdup("");
    return node;
}

void *CreateGSIntegerNode(const char *name, int nameSpace) { return create_node(name, nameSpace, T_INTEGER); }
void *CreateGSBooleanNode(const char *name, int nameSpace) { return create_node(name, nameSpace, T_BOOLEAN); }
void *CreateGSCommandNode(const char *name, int nameSpace) { return create_node(name, nameSpace, T_COMMAND); }
void *CreateGSCategoryNode(const char *name, int nameSpace) { return create_node(name, nameSpace, T_CATEGORY); }
void *CreateGSEnumerationNode(const char *name, int nameSpace) { return create_node(name, nameSpace, T_ENUMERATION); }
void *CreateGSEnumEntryNode(const char *name, int nameSpace) { return create_node(name, nameSpace, T_ENUMENTRY); }
void *CreateGSIntSwissKnifeNode(const char *name, int nameSpace) { return create_node(name, nameSpace, T_INTSWISSKNIFE); }

void *CreateGSInt32Node(const char *name, int nameSpace, int64_t address)
{
    return create_register(name, nameSpace, T_INTREG, address, 4);
}

void *CreateGSInt64Node(const char *name, int nameSpace, int64_t address)
{
    return create_register(name, nameSpace, T_INTREG, address, 8);
}

void *CreateGSStringNode(const char *name, int nameSpace, int64_t address, int64_t length)
{
    return create_register(name, nameSpace, T_STRINGREG, address, length);
}

/* ---- values ---- */

GSNode *gs_node(void *handle)
{
    GSNode *node = cv_as(handle, CV_NODE);
    if (node == NULL) gs_fail("The handle is not a node");
    return node;
}

const char *gs_node_name(GSNode *node)
{
    return node->text[I_NAME];
}

static const char *text_of(GSNode *node, int cmd)
{
    return node->text[cmd] != NULL ? node->text[cmd] : "";
}

/* An enumeration entry's symbolic name: its Value text, or its name while none is set. */
static const char *symbolic(GSNode *entry)
{
    return *text_of(entry, I_VALUE) ? text_of(entry, I_VALUE) : gs_node_name(entry);
}

static int64_t register_bits(GSNode *node)
{
    int64_t bits = node->info[I_REGISTERLENGTH] * 8;
    return bits > 0 && bits < 64 ? bits : 64;
}

static int evaluate(GSNode *node, int64_t *value)
{
    GSNodes *vars = &node->lists[L_CHILD];
    ArvEvaluator *evaluator = arv_evaluator_new(text_of(node, I_FORMULA));
    for (size_t i = 0; i < vars->count; i++)
    {
        int64_t v;
        if (gs_node_value(vars->nodes[i], &v) < 0)
        {
            g_object_unref(evaluator);
            return -1;
        }
        arv_evaluator_set_int64_variable(evaluator, vars->keys[i], v);
    }
    GError *error = NULL;
    int64_t result = arv_evaluator_evaluate_as_int64(evaluator, &error);
    g_object_unref(evaluator);
    if (error != NULL)
    {
        gs_fail("The formula of %s doesn't evaluate: %s", gs_node_name(node), error->message);
        g_error_free(error);
        return -1;
    }
    *value = result;
    return 0;
}

int gs_node_value(GSNode *node, int64_t *value)
{
    switch (node->type)
    {
    case T_INTEGER:
    case T_ENUMERATION:
    case T_BOOLEAN:
    case T_COMMAND:
        return gs_node_info(node, I_VALUE, value);
    case T_INTREG:
    {
        int64_t bits = register_bits(node);
        uint64_t reg = node->reg;
        if (bits < 64)
        {
            uint64_t mask = (UINT64_C(1) << bits) - 1;
            reg &= mask;
            if (node->info[I_SIGN] == 1 && (reg >> (bits - 1)) & 1) reg |= ~mask;
        }
        *value = (int64_t)reg;
        return 0;
    }
    case T_INTSWISSKNIFE:
        return evaluate(node, value);
    default:
        return gs_fail("The node %s has no integer value", gs_node_name(node));
    }
}

int gs_node_set_value(GSNode *node, int64_t value)
{
    switch (node->type)
    {
    case T_INTEGER:
    case T_ENUMERATION:
    case T_BOOLEAN:
    case T_COMMAND:
        if (node->link[I_VALUE] != NULL) return gs_node_set_value(node->link[I_VALUE], value);
        node->info[I_VALUE] = value;
        return 0;
    case T_INTREG:
        node->reg = (uint64_t)value;
        return 0;
    case T_INTSWISSKNIFE:
        return gs_fail("The node %s is computed by its formula and can't be set", gs_node_name(node));
    default:
        return gs_fail("The node %s has no integer value", gs_node_name(node));
    }
}

int gs_node_info(GSNode *node, int cmd, int64_t *value)
{
    if (cmd < 0 || cmd >= I_COUNT) return gs_fail("Unknown node info %d", cmd);
    if (node->type == T_INTREG && (cmd == I_MIN || cmd == I_MAX))
    {
        int64_t bits = register_bits(node);
        int sign = node->info[I_SIGN] == 1;
        if (bits == 64) *value = cmd == I_MAX ? INT64_MAX : sign ? INT64_MIN : 0;
        else if (sign) *value = cmd == I_MAX ? (INT64_C(1) << (bits - 1)) - 1 : -(INT64_C(1) << (bits - 1));
        else *value = cmd == I_MAX ? (INT64_C(1) << bits) - 1 : 0;
        return 0;
    }
    if (cmd == I_REGISTERADDRESS)
    {
        int64_t address = node->info[cmd];
        GSNodes *addresses = &node->lists[L_ADDRESSES];
        for (size_t i = 0; i < addresses->count; i++)
        {
            int64_t v;
            if (gs_node_value(addresses->nodes[i], &v) < 0) return -1;
            address += v;
        }
        *value = address;
        return 0;
    }
    if (node->link[cmd] != NULL) return gs_node_value(node->link[cmd], value);
    *value = node->info[cmd];
    return 0;
}

/* The entry of an enumeration whose Value is the given number, or NULL. */
static GSNode *entry_by_value(GSNode *node, int64_t value)
{
    GSNodes *entries = &node->lists[L_CHILD];
    for (size_t i = 0; i < entries->count; i++)
        if (entries->nodes[i]->info[I_VALUE] == value) return entries->nodes[i];
    return NULL;
}

/* ---- exported node calls ---- */

int GSNType(void *handle, int *type)
{
    GSNode *node = cv_as(handle, CV_NODE);
    *type = node != NULL ? node->type : T_INVALID;
    return node != NULL ? 0 : gs_fail("The handle is not a node");
}

static int get_info_as_integer(void *handle, int cmd, int64_t *info)
{
    GSNode *node = gs_node(handle);
    return node == NULL ? -1 : gs_node_info(node, cmd, info);
}

int GSNGetInfoAsInteger(void *handle, int cmd, int64_t *info) { LOCKED(get_info_as_integer(handle, cmd, info)); }

static int set_info_as_integer(void *handle, int cmd, int64_t info)
{
    GSNode *node = gs_node(handle);
    if (node == NULL) return -1;
    if (cmd < 0 || cmd >= I_COUNT) return gs_fail("Unknown node info %d", cmd);
    cv_release(node->link[cmd]);
    node->link[cmd] = NULL;
    node->info[cmd] = info;
    return 0;
}

int GSNSetInfoAsInteger(void *handle, int cmd, int64_t info) { LOCKED(set_info_as_integer(handle, cmd, info)); }

static int get_info_as_string(void *handle, int cmd, char *buffer, size_t *size)
{
    GSNode *node = gs_node(handle);
    if (node == NULL) return -1;
    if (cmd < 0 || cmd >= I_COUNT) return gs_fail("Unknown node info %d", cmd);
    return gs_text_out(text_of(node, cmd), buffer, size);
}

int GSNGetInfoAsString(void *handle, int cmd, char *buffer, size_t *size) { LOCKED(get_info_as_string(handle, cmd, buffer, size)); }

static int set_info_as_string(void *handle, int cmd, const char *info)
{
    GSNode *node = gs_node(handle);
    if (node == NULL) return -1;
    if (cmd < 0 || cmd >= I_COUNT) return gs_fail("Unknown node info %d", cmd);
    free(node->text[cmd]);
    node->text[cmd] = strdup(info != NULL ? info : "");
    return 0;
}

int GSNSetInfoAsString(void *handle, int cmd, const char *info) { LOCKED(set_info_as_string(handle, cmd, info)); }

static int get_info_as_node(void *handle, int cmd, void **valueNode)
{
    GSNode *node = gs_node(handle);
    if (node == NULL) return -1;
    if (cmd < 0 || cmd >= I_COUNT) return gs_fail("Unknown node info %d", cmd);
    *valueNode = cv_retain(node->link[cmd]);
    return 0;
}

int GSNGetInfoAsNode(void *handle, int cmd, void **valueNode) { LOCKED(get_info_as_node(handle, cmd, valueNode)); }

static int set_info_as_node(void *handle, int cmd, void *valueNode)
{
    GSNode *node = gs_node(handle);
    if (node == NULL) return -1;
    if (cmd < 0 || cmd >= I_COUNT) return gs_fail("Unknown node info %d", cmd);
    if (valueNode != NULL && gs_node(valueNode) == NULL) return -1;
    cv_retain(valueNode);
    cv_release(node->link[cmd]);
    node->link[cmd] = valueNode;
    return 0;
}

int GSNSetInfoAsNode(void *handle, int cmd, void *valueNode) { LOCKED(set_info_as_node(handle, cmd, valueNode)); }

static int get_as_integer(void *handle, int64_t *value)
{
    GSNode *node = gs_node(handle);
    return node == NULL ? -1 : gs_node_value(node, value);
}

int GSNGetAsInteger(void *handle, int64_t *value) { LOCKED(get_as_integer(handle, value)); }

static int set_as_integer(void *handle, int64_t value)
{
    GSNode *node = gs_node(handle);
    if (node == NULL) return -1;
    if (node->type == T_ENUMERATION && entry_by_value(node, value) == NULL)
        return gs_fail("The enumeration %s has no entry of value %lld", gs_node_name(node), (long long)value);
    return gs_node_set_value(node, value);
}

int GSNSetAsInteger(void *handle, int64_t value) { LOCKED(set_as_integer(handle, value)); }

static int get_as_string(void *handle, char *buffer, size_t *size)
{
    GSNode *node = gs_node(handle);
    if (node == NULL) return -1;
    if (node->type == T_STRINGREG) return gs_text_out(node->string, buffer, size);
    if (node->type != T_ENUMERATION) return gs_fail("The node %s has no text value", gs_node_name(node));
    int64_t value;
    if (gs_node_value(node, &value) < 0) return -1;
    GSNode *entry = entry_by_value(node, value);
    if (entry == NULL) return gs_fail("The enumeration %s has no entry of value %lld", gs_node_name(node), (long long)value);
    return gs_text_out(symbolic(entry), buffer, size);
}

int GSNGetAsString(void *handle, char *buffer, size_t *size) { LOCKED(get_as_string(handle, buffer, size)); }

static int set_as_string(void *handle, const char *value)
{
    GSNode *node = gs_node(handle);
    if (node == NULL) return -1;
    if (value == NULL) value = "";
    if (node->type == T_STRINGREG)
    {
        if ((int64_t)strlen(value) > node->info[I_REGISTERLENGTH])
            return gs_fail("The text is longer than the %lld characters of %s", (long long)node->info[I_REGISTERLENGTH], gs_node_name(node));
        free(node->string);
        node->string = strdup(value);
        return 0;
    }
    if (node->type != T_ENUMERATION) return gs_fail("The node %s has no text value", gs_node_name(node));
    GSNodes *entries = &node->lists[L_CHILD];
    for (size_t i = 0; i < entries->count; i++)
        if (strcmp(symbolic(entries->nodes[i]), value) == 0) return gs_node_set_value(node, entries->nodes[i]->info[I_VALUE]);
    return gs_fail("The enumeration %s has no entry %s", gs_node_name(node), value);
}

int GSNSetAsString(void *handle, const char *value) { LOCKED(set_as_string(handle, value)); }

static int get_as_boolean(void *handle, int *value)
{
    GSNode *node = gs_node(handle);
    if (node == NULL) return -1;
    if (node->type != T_BOOLEAN && node->type != T_COMMAND) return gs_fail("The node %s is not a boolean", gs_node_name(node));
    int64_t v, on;
    if (gs_node_value(node, &v) < 0 || gs_node_info(node, I_ONVALUE, &on) < 0) return -1;
    /* A boolean is true at its OnValue; a command is done while its value differs from the command value. */
    *value = node->type == T_BOOLEAN ? v == on : v != on;
    return 0;
}

int GSNGetAsBoolean(void *handle, int *value) { LOCKED(get_as_boolean(handle, value)); }

static int set_as_boolean(void *handle, int value)
{
    GSNode *node = gs_node(handle);
    if (node == NULL) return -1;
    if (node->type != T_BOOLEAN && node->type != T_COMMAND) return gs_fail("The node %s is not a boolean", gs_node_name(node));
    if (node->type == T_COMMAND && !value) return 0;
    int64_t v;
    if (gs_node_info(node, value ? I_ONVALUE : I_OFFVALUE, &v) < 0) return -1;
    return gs_node_set_value(node, v);
}

int GSNSetAsBoolean(void *handle, int value) { LOCKED(set_as_boolean(handle, value)); }

static int register_event(void *handle, int eventID, GSEventCallback callback, void *pPrivate, intptr_t *callbackID)
{
    GSNode *node = gs_node(handle);
    if (node == NULL) return -1;
    if (eventID != 0 && eventID != 1) return gs_fail("Unknown node event %d", eventID);
    return gs_callbacks_add(&node->events, eventID, callback, pPrivate, callbackID);
}

int GSNRegisterEvent(void *handle, int eventID, GSEventCallback callback, void *pPrivate, intptr_t *callbackID)
{
    LOCKED(register_event(handle, eventID, callback, pPrivate, callbackID));
}

static int unregister_event(void *handle, int eventID, intptr_t callbackID)
{
    GSNode *node = gs_node(handle);
    return node == NULL ? -1 : gs_callbacks_remove(&node->events, eventID, callbackID);
}

int GSNUnregisterEvent(void *handle, int eventID, intptr_t callbackID) { LOCKED(unregister_event(handle, eventID, callbackID)); }

/* ---- node lists ---- */

static GSNodes *node_list(void *handle, int list)
{
    GSNode *node = gs_node(handle);
    if (node == NULL) return NULL;
    if (list < 0 || list >= L_COUNT)
    {
        gs_fail("Unknown node list %d", list);
        return NULL;
    }
    return &node->lists[list];
}

static int add_node(void *handle, int list, const char *key, void *toAdd)
{
    GSNodes *l = node_list(handle, list);
    GSNode *child = gs_node(toAdd);
    if (l == NULL || child == NULL) return -1;
    return gs_list_add(l, key != NULL ? key : gs_node_name(child), child);
}

int GSNAddNode(void *handle, int list, void *toAdd) { LOCKED(add_node(handle, list, NULL, toAdd)); }
int GSNAddNodeEx(void *handle, int list, const char *key, void *toAdd) { LOCKED(add_node(handle, list, key, toAdd)); }

static int remove_node(void *handle, int list, const char *key, void *toRemove)
{
    GSNodes *l = node_list(handle, list);
    if (l == NULL) return -1;
    for (size_t i = 0; i < l->count; i++)
    {
        if (key != NULL ? strcmp(l->keys[i], key) == 0 : l->nodes[i] == toRemove)
        {
            gs_list_remove_at(l, i);
            return 0;
        }
    }
    return gs_fail("The node is not in the list");
}

int GSNRemoveNode(void *handle, int list, void *toRemove) { LOCKED(remove_node(handle, list, NULL, toRemove)); }
int GSNRemoveNodeEx(void *handle, int list, const char *key) { LOCKED(remove_node(handle, list, key != NULL ? key : "", NULL)); }

static int get_node(void *handle, int list, const char *name, void **child)
{
    GSNodes *l = node_list(handle, list);
    if (l == NULL) return -1;
    for (size_t i = 0; i < l->count; i++)
    {
        if (name != NULL && strcmp(gs_node_name(l->nodes[i]), name) == 0)
        {
            *child = cv_retain(l->nodes[i]);
            return 0;
        }
    }
    return gs_fail("The node %s is not in the list", name != NULL ? name : "");
}

int GSNGetNode(void *handle, int list, const char *name, void **child) { LOCKED(get_node(handle, list, name, child)); }

static int list_count(void *handle, int list, size_t *count)
{
    GSNodes *l = node_list(handle, list);
    if (l == NULL) return -1;
    *count = l->count;
    return 0;
}

int GSNListCount(void *handle, int list, size_t *count) { LOCKED(list_count(handle, list, count)); }

static int list_entry(void *handle, int list, intptr_t index, char *name, size_t *nameSize, char *key, size_t *keySize)
{
    GSNodes *l = node_list(handle, list);
    if (l == NULL) return -1;
    if (index < 0 || (size_t)index >= l->count) return gs_fail("The index %ld is out of range", (long)index);
    if (gs_text_out(gs_node_name(l->nodes[index]), name, nameSize) < 0) return -1;
    return keySize == NULL ? 0 : gs_text_out(l->keys[index], key, keySize);
}

int GSNList(void *handle, int list, intptr_t index, char *buffer, size_t *size)
{
    LOCKED(list_entry(handle, list, index, buffer, size, NULL, NULL));
}

int GSNListEx(void *handle, int list, intptr_t index, char *name, size_t *nameSize, char *key, size_t *keySize)
{
    LOCKED(list_entry(handle, list, index, name, nameSize, key, keySize));
}
