/*
 * Stand-in for the native PathPlanner library (PathPlanner.dll), which is not to be had.
 * It keeps the waypoints, geofences and corridors it is given and "plans" the plainest path:
 * the first waypoint, every corridor point in corridor order, the last waypoint, each at the
 * clearance altitude. It plans nothing when the first or last waypoint is inside an exclusion
 * fence or outside all inclusion fences. Fences: a circle when its radius is above 0, else a
 * polygon of the vertices pushed under one id and inclusion flag.
 */
#include <math.h>
#include <stdlib.h>
#include <string.h>

typedef struct { double lat, lng, alt, radius; int id, inclusion; } Point;
typedef struct { Point *items; int count, capacity; } PointList;

typedef struct
{
    PointList waypoints, fences, corridors;
    double clearance;
    double *lats, *lngs, *alts;
} Planner;

static void push(PointList *list, Point p)
{
    if (list->count == list->capacity)
    {
        list->capacity = list->capacity ? list->capacity * 2 : 16;
        list->items = realloc(list->items, list->capacity * sizeof(Point));
    }
    list->items[list->count++] = p;
}

static double distance_m(double lat1, double lng1, double lat2, double lng2)
{
    double r = M_PI / 180.0;
    double a = pow(sin((lat2 - lat1) * r / 2), 2) + cos(lat1 * r) * cos(lat2 * r) * pow(sin((lng2 - lng1) * r / 2), 2);
    return 2 * 6378137.0 * asin(fmin(1.0, sqrt(a)));
}

/* does the ray from p toward growing longitude cross the edge u-v */
static int crosses(const Point *u, const Point *v, const Point *p)
{
    return (u->lat > p->lat) != (v->lat > p->lat) &&
        p->lng < (v->lng - u->lng) * (p->lat - u->lat) / (v->lat - u->lat) + u->lng;
}

/* is p inside the fence starting at list index `first` (a circle, or the polygon of its id and flag) */
static int inside_fence(const PointList *fences, int first, const Point *p)
{
    const Point *f = &fences->items[first];
    if (f->radius > 0)
        return distance_m(f->lat, f->lng, p->lat, p->lng) <= f->radius;
    int inside = 0, prev = first;
    for (int i = first + 1; i < fences->count; i++)
    {
        const Point *v = &fences->items[i];
        if (v->radius > 0 || v->id != f->id || v->inclusion != f->inclusion)
            continue;
        if (crosses(&fences->items[prev], v, p))
            inside = !inside;
        prev = i;
    }
    /* closing edge from the last vertex back to the first */
    if (prev != first && crosses(&fences->items[prev], f, p))
        inside = !inside;
    return inside;
}

/* is this the first entry of its fence (each circle is a fence of its own) */
static int fence_start(const PointList *fences, int index)
{
    const Point *f = &fences->items[index];
    if (f->radius > 0)
        return 1;
    for (int i = 0; i < index; i++)
    {
        const Point *g = &fences->items[i];
        if (g->radius <= 0 && g->id == f->id && g->inclusion == f->inclusion)
            return 0;
    }
    return 1;
}

static int allowed(const Planner *p, const Point *point)
{
    int inclusions = 0, included = 0;
    for (int i = 0; i < p->fences.count; i++)
    {
        if (!fence_start(&p->fences, i))
            continue;
        int in = inside_fence(&p->fences, i, point);
        if (p->fences.items[i].inclusion)
        {
            inclusions++;
            included |= in;
        }
        else if (in)
            return 0;
    }
    return inclusions == 0 || included;
}

static void free_result(Planner *p)
{
    free(p->lats);
    free(p->lngs);
    free(p->alts);
    p->lats = p->lngs = p->alts = NULL;
}

void *p_initInstance(const char *srtmPath)
{
    (void)srtmPath;
    return calloc(1, sizeof(Planner));
}

void p_cleanup(Planner *p)
{
    p->waypoints.count = p->fences.count = p->corridors.count = 0;
    free_result(p);
}

void p_deleteInstance(Planner *p)
{
    p_cleanup(p);
    free(p->waypoints.items);
    free(p->fences.items);
    free(p->corridors.items);
    free(p);
}

void *p_addWaypoint(Planner *p, double x, double y, double z)
{
    push(&p->waypoints, (Point){ x, y, z, 0, 0, 0 });
    return NULL;
}

void *p_addFence(Planner *p, double x, double y, double z, int id, double radius, int inclusion)
{
    push(&p->fences, (Point){ x, y, z, radius, id, inclusion != 0 });
    return NULL;
}

void *p_addCorridor(Planner *p, double x, double y, double z, int id)
{
    push(&p->corridors, (Point){ x, y, z, 0, id, 0 });
    return NULL;
}

void *p_setPathType(Planner *p, int type, double clearence, double max_agl, int m_it, int step_size)
{
    (void)type; (void)max_agl; (void)m_it; (void)step_size;
    p->clearance = clearence;
    return NULL;
}

void *p_getPoints(Planner *p, int *length, double **lats, double **lngs, double **alts)
{
    free_result(p);
    int n = 0, max = p->corridors.count + 2;
    /* never NULL, even when nothing is planned: the caller copies from them */
    p->lats = malloc(max * sizeof(double));
    p->lngs = malloc(max * sizeof(double));
    p->alts = malloc(max * sizeof(double));
    if (p->waypoints.count >= 2 && allowed(p, &p->waypoints.items[0]) &&
        allowed(p, &p->waypoints.items[p->waypoints.count - 1]))
    {
        Point *first = &p->waypoints.items[0];
        p->lats[n] = first->lat; p->lngs[n] = first->lng; p->alts[n++] = p->clearance;
        int maxId = -1;
        for (int i = 0; i < p->corridors.count; i++)
            if (p->corridors.items[i].id > maxId)
                maxId = p->corridors.items[i].id;
        for (int id = 0; id <= maxId; id++)
            for (int i = 0; i < p->corridors.count; i++)
                if (p->corridors.items[i].id == id)
                {
                    p->lats[n] = p->corridors.items[i].lat; p->lngs[n] = p->corridors.items[i].lng; p->alts[n++] = p->clearance;
                }
        Point *last = &p->waypoints.items[p->waypoints.count - 1];
        p->lats[n] = last->lat; p->lngs[n] = last->lng; p->alts[n++] = p->clearance;
    }
    *length = n;
    *lats = p->lats;
    *lngs = p->lngs;
    *alts = p->alts;
    return NULL;
}
