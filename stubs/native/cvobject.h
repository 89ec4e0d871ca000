/* Stand-in for the object model shared by the native libraries CVCImg and CVGEVServer, which
 * can't be had here: reference-counted objects that ReleaseObject frees, and the 8-bit mono image
 * that CreateImage makes. */
#ifndef CVOBJECT_H
#define CVOBJECT_H

#include <stddef.h>

/* Kinds of objects, so that a wrong handle is refused instead of used. */
enum
{
    CV_IMAGE = 0x43564931,
    CV_SERVER = 0x43565331,
    CV_NODE = 0x43564e31,
    CV_INTERFACES = 0x43564c31,
};

typedef struct CVObject
{
    unsigned kind;
    int refs;
    void (*destroy)(struct CVObject *obj);
} CVObject;

typedef struct CVImage
{
    CVObject obj;
    int width;
    int height;
    unsigned char *pixels;
} CVImage;

/* Sets up a new object with one reference. */
static inline void cv_init(CVObject *obj, unsigned kind, void (*destroy)(CVObject *))
{
    obj->kind = kind;
    obj->refs = 1;
    obj->destroy = destroy;
}

/* The object as the given kind, or NULL. */
static inline void *cv_as(void *obj, unsigned kind)
{
    return (obj != NULL && ((CVObject *)obj)->kind == kind) ? obj : NULL;
}

static inline void *cv_retain(void *obj)
{
    if (obj != NULL) __atomic_add_fetch(&((CVObject *)obj)->refs, 1, __ATOMIC_SEQ_CST);
    return obj;
}

static inline void cv_release(void *obj)
{
    CVObject *o = obj;
    if (o != NULL && __atomic_sub_fetch(&o->refs, 1, __ATOMIC_SEQ_CST) == 0)
    {
        o->kind = 0;
        o->destroy(o);
    }
}

#endif
