/* Stands in for the native bed-removal library (Removed_CTImgBed, Removed_CTImgBed_GetMask). A plain
   stand-in, no clinical algorithm: in each slice the body is the largest 4-connected region of body
   voxels. The pixel sizes, bed and body indices and reconstruction diameter are read and not used.
   dst points to the caller's buffer pointer; the result is written into *dst. */
#include <stdlib.h>

#define BODY_ABOVE (-500) /* the body HU window of shared/STANDINS.md (StandIn.BodyAbove in C#) */
#define OUTSIDE (-1024)   /* StandIn.Outside */

/* Writes 1 into keep (w*h) on the largest 4-connected region of body voxels of slice s, else 0. */
static void largest_body(const short *s, int w, int h, unsigned char *keep)
{
    int n = w * h, label = 0, best = 0, bestLabel = 0;
    int *lab = calloc(n, sizeof(int)), *stack = malloc(n * sizeof(int));
    for (int i = 0; i < n; i++) {
        if (s[i] <= BODY_ABOVE || lab[i]) continue;
        int top = 0, size = 0;
        lab[i] = ++label; stack[top++] = i;
        while (top) {
            int j = stack[--top], x = j % w, y = j / w;
            int nb[4] = { x > 0 ? j - 1 : -1, x < w - 1 ? j + 1 : -1, y > 0 ? j - w : -1, y < h - 1 ? j + w : -1 };
            size++;
            for (int k = 0; k < 4; k++)
                if (nb[k] >= 0 && !lab[nb[k]] && s[nb[k]] > BODY_ABOVE) { lab[nb[k]] = label; stack[top++] = nb[k]; }
        }
        if (size > best) { best = size; bestLabel = label; }
    }
    for (int i = 0; i < n; i++) keep[i] = bestLabel && lab[i] == bestLabel;
    free(lab); free(stack);
}

static void body_mask(const short *src, int w, int h, int n, unsigned char *mask)
{
    for (int z = 0; z < n; z++) largest_body(src + (size_t)z * w * h, w, h, mask + (size_t)z * w * h);
}

int Removed_CTImgBed(short *src, int w, int h, int n, float px, float py, float pz,
                     int bedIndex, int bodyIndex, float reconDiameter, short **dst)
{
    size_t all = (size_t)w * h * n;
    unsigned char *mask = malloc(all);
    body_mask(src, w, h, n, mask);
    for (size_t i = 0; i < all; i++) (*dst)[i] = mask[i] ? src[i] : OUTSIDE;
    free(mask);
    return 0;
}

int Removed_CTImgBed_GetMask(short *src, int w, int h, int n, float px, float py, float pz,
                             int bedIndex, int bodyIndex, float reconDiameter, unsigned char **dst)
{
    body_mask(src, w, h, n, *dst);
    return 0;
}
