/* Stand-in for the native image library CVCImg, which can't be had here: ReleaseObject for every
 * native object, and CreateImage for 8-bit mono images. */
#include <stdlib.h>
#include <string.h>
#include "cvobject.h"

/* Drops one reference of *obj and clears the caller's handle. */
int ReleaseObject(void **obj)
{
    if (obj == NULL || *obj == NULL) return -1;
    cv_release(*obj);
    *obj = NULL;
    return 0;
}

static void destroy_image(CVObject *obj)
{
    free(((CVImage *)obj)->pixels);
    free(obj);
}

/* Copies width * height bytes of 8-bit mono pixels into a new image. */
void *CreateImage(int width, int height, const unsigned char *pixels)
{
    if (width <= 0 || height <= 0 || pixels == NULL) return NULL;
    CVImage *img = calloc(1, sizeof(CVImage));
    if (img == NULL) return NULL;
    img->pixels = malloc((size_t)width * height);
    if (img->pixels == NULL)
    {
        free(img);
        return NULL;
    }
    memcpy(img->pixels, pixels, (size_t)width * height);
    img->width = width;
    img->height = height;
    cv_init(&img->obj, CV_IMAGE, destroy_image);
    return img;
}
