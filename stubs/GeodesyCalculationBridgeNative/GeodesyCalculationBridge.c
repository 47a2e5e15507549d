/* Stand-in for the native GeodesyCalculationBridge library that 035 Alvetro.MGeodesy DllImports
 * (ConversionConnectionBridge, TransformationConnectionBridge): projections between geographic
 * and grid coordinates and 7-parameter datum shifts, computed by Debian's PROJ (libproj.so.25).
 * Angles cross the interface in radians, lengths in metres, as the managed side passes them. */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

/* The few PROJ entry points used (PROJ 9 C API; declared here so no -dev package is needed). */
typedef struct PJconsts PJ;
typedef struct pj_ctx PJ_CONTEXT;
typedef union { double v[4]; } PJ_COORD;
typedef struct {
    double meridional_scale, parallel_scale, areal_scale, angular_distortion, meridian_parallel_angle,
        meridian_convergence, tissot_semimajor, tissot_semiminor, dx_dlam, dx_dphi, dy_dlam, dy_dphi;
} PJ_FACTORS;
enum { PJ_INV = -1, PJ_FWD = 1 };
PJ *proj_create(PJ_CONTEXT *ctx, const char *definition);
PJ_COORD proj_trans(PJ *P, int direction, PJ_COORD coord);
PJ_FACTORS proj_factors(PJ *P, PJ_COORD lp);
int proj_errno(const PJ *P);
int proj_errno_reset(const PJ *P);

/* Layouts of the managed structs (sequential, default packing). */
typedef struct {
    double SemiMajorAxis, InverseFlattening;
    unsigned char ProjectionType;
    double OrgScale, FirstParallel, SecondParallel, OrgLambda, OrgPhi, OrgEasting, OrgNorthing;
    unsigned char UTMzone;
    char EllipsoidName[81];
    char ProjectionName[81];
    short EPSG;
} ConversionInformation;

typedef struct {
    unsigned char DatumshiftType;
    char DatumshiftFileName[256];
    double TranslationX, TranslationY, TranslationZ, RotationX, RotationY, RotationZ, ScaleFactor;
    int Direction;
    ConversionInformation source_projection, destination_projection;
    char DatumshiftName[81];
} DatumshiftInfoType;

#define DEG(x) ((x) * 180.0 / M_PI)
#define ARCSEC(x) ((x) * 648000.0 / M_PI)

static int ellipsoid(char *out, size_t n, const ConversionInformation *ci)
{
    if (ci->SemiMajorAxis <= 0) return 0;
    if (ci->InverseFlattening > 0)
        snprintf(out, n, "+a=%.17g +rf=%.17g", ci->SemiMajorAxis, ci->InverseFlattening);
    else
        snprintf(out, n, "+a=%.17g +b=%.17g", ci->SemiMajorAxis, ci->SemiMajorAxis);
    return 1;
}

/* Projection types are AlvetroReferenceSystem.AlvetroProjection.ProjectionTypes. */
EXPORT PJ *CreateConversion(ConversionInformation *ci, int requestedEngine)
{
    char ell[128], def[1024];
    double lat0 = DEG(ci->OrgPhi), lon0 = DEG(ci->OrgLambda), p1 = DEG(ci->FirstParallel), p2 = DEG(ci->SecondParallel);
    double k0 = ci->OrgScale, x0 = ci->OrgEasting, y0 = ci->OrgNorthing;
    (void)requestedEngine;
    if (!ellipsoid(ell, sizeof ell, ci)) return NULL;
    switch (ci->ProjectionType) {
    case 0: case 5: case 6: case 7: /* transverse Mercator, UTM north/south, Gauss-Krueger */
        snprintf(def, sizeof def, "+proj=tmerc +lat_0=%.17g +lon_0=%.17g +k_0=%.17g +x_0=%.17g +y_0=%.17g", lat0, lon0, k0, x0, y0); break;
    case 1: /* Mercator variant B: scale set by the standard parallel */
        snprintf(def, sizeof def, "+proj=merc +lat_ts=%.17g +lon_0=%.17g +x_0=%.17g +y_0=%.17g", p1, lon0, x0, y0); break;
    case 18: /* Mercator variant A */
        snprintf(def, sizeof def, "+proj=merc +lon_0=%.17g +k_0=%.17g +x_0=%.17g +y_0=%.17g", lon0, k0, x0, y0); break;
    case 2: /* polar stereographic */
        snprintf(def, sizeof def, "+proj=stere +lat_0=%d +lon_0=%.17g +k_0=%.17g +x_0=%.17g +y_0=%.17g", lat0 < 0 ? -90 : 90, lon0, k0, x0, y0); break;
    case 4: case 10: /* oblique stereographic */
        snprintf(def, sizeof def, "+proj=sterea +lat_0=%.17g +lon_0=%.17g +k_0=%.17g +x_0=%.17g +y_0=%.17g", lat0, lon0, k0, x0, y0); break;
    case 11: /* Lambert conic conformal, two standard parallels */
        snprintf(def, sizeof def, "+proj=lcc +lat_1=%.17g +lat_2=%.17g +lat_0=%.17g +lon_0=%.17g +x_0=%.17g +y_0=%.17g", p1, p2, lat0, lon0, x0, y0); break;
    case 12: /* Lambert conic conformal, one standard parallel */
        snprintf(def, sizeof def, "+proj=lcc +lat_1=%.17g +lat_0=%.17g +lon_0=%.17g +k_0=%.17g +x_0=%.17g +y_0=%.17g", lat0, lat0, lon0, k0, x0, y0); break;
    case 15: /* American polyconic */
        snprintf(def, sizeof def, "+proj=poly +lat_0=%.17g +lon_0=%.17g +x_0=%.17g +y_0=%.17g", lat0, lon0, x0, y0); break;
    case 16: case 17: /* Hotine oblique Mercator A / B: azimuth and skew angle in the parallel fields */
        snprintf(def, sizeof def, "+proj=omerc %s+lat_0=%.17g +lonc=%.17g +alpha=%.17g +gamma=%.17g +k_0=%.17g +x_0=%.17g +y_0=%.17g",
                 ci->ProjectionType == 16 ? "+no_uoff " : "", lat0, lon0, p1, p2, k0, x0, y0); break;
    default:
        return NULL;
    }
    strncat(def, " ", sizeof def - strlen(def) - 1);
    strncat(def, ell, sizeof def - strlen(def) - 1);
    return proj_create(NULL, def);
}

static PJ_COORD lp(double lon, double lat)
{
    PJ_COORD c = {{lon, lat, 0, 0}};
    return c;
}

EXPORT void LL2EN(PJ *p, double lon, double lat, double *E, double *N)
{
    PJ_COORD r = proj_trans(p, PJ_FWD, lp(lon, lat));
    *E = r.v[0];
    *N = r.v[1];
}

EXPORT void EN2LL(PJ *p, double E, double N, double *lon, double *lat)
{
    PJ_COORD r = proj_trans(p, PJ_INV, lp(E, N));
    *lon = r.v[0];
    *lat = r.v[1];
}

EXPORT double EMeridianConvergence(PJ *p, double lon, double lat)
{
    return proj_factors(p, lp(lon, lat)).meridian_convergence;
}

EXPORT double EPointScaleFactor(PJ *p, double lon, double lat)
{
    return proj_factors(p, lp(lon, lat)).meridional_scale;
}

/* Type 1 (AlvetroDatumShift.Methods.PARAMETERS_7): seven parameters in the coordinate frame
 * convention, rotations in radians and scale as a fraction, from the source to the destination
 * ellipsoid through geocentric coordinates. Other kinds (grid files ...) are not provided. */
EXPORT PJ *CreateDatumShift(DatumshiftInfoType *di, int requestedEngine)
{
    char src[128], dst[128], def[1024];
    (void)requestedEngine;
    if (di->DatumshiftType != 1) return NULL;
    if (!ellipsoid(src, sizeof src, &di->source_projection) || !ellipsoid(dst, sizeof dst, &di->destination_projection)) return NULL;
    snprintf(def, sizeof def,
             "+proj=pipeline +step +proj=cart %s +step +proj=helmert +x=%.17g +y=%.17g +z=%.17g +rx=%.17g +ry=%.17g +rz=%.17g +s=%.17g"
             " +convention=coordinate_frame +step +inv +proj=cart %s",
             src, di->TranslationX, di->TranslationY, di->TranslationZ, ARCSEC(di->RotationX), ARCSEC(di->RotationY),
             ARCSEC(di->RotationZ), di->ScaleFactor * 1e6, dst);
    return proj_create(NULL, def);
}

static void shift(PJ *p, int dir, double *lon, double *lat, double *h, int *status)
{
    PJ_COORD c = {{*lon, *lat, *h, 0}}, r;
    proj_errno_reset(p);
    r = proj_trans(p, dir, c);
    *status = proj_errno(p);
    if (r.v[0] == HUGE_VAL) { if (*status == 0) *status = -1; return; }
    *lon = r.v[0];
    *lat = r.v[1];
    *h = r.v[2];
}

EXPORT void ForwardTransformation(PJ *p, double *lon, double *lat, double *h, int *status)
{
    shift(p, PJ_FWD, lon, lat, h, status);
}

EXPORT void ReverseTransformation(PJ *p, double *lon, double *lat, double *h, int *status)
{
    shift(p, PJ_INV, lon, lat, h, status);
}
