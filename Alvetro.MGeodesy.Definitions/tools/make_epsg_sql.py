#!/usr/bin/env python3
"""Makes 036's EPSG data (src/Resources/EPSG.sql) from the EPSG registry as PROJ's database holds it
(Debian's proj-data: /usr/share/proj/proj.db), in the epsg_* tables and columns that GeodesyEngine reads.

Kept: the geographic 2D systems on a Greenwich datum, the projected systems on them whose axes are in metres
and whose conversion method 036 computes (transverse Mercator, Lambert 1SP/2SP, Mercator A/B/C, Hotine A/B),
and the datum transformations between kept geographic systems whose method it computes (geocentric
translations, position vector, geographic 2D offsets). Deprecated entries are left out.

    python3 tools/make_epsg_sql.py [/usr/share/proj/proj.db] > src/Resources/EPSG.sql
"""
import sqlite3
import sys

db = sqlite3.connect(sys.argv[1] if len(sys.argv) > 1 else '/usr/share/proj/proj.db')
q = lambda sql, *a: db.execute(sql, a).fetchall()
meta = dict(q("SELECT key, value FROM metadata"))
DATE = meta['EPSG.DATE']
PROJECTIONS = (9807, 9801, 9802, 9804, 9805, 1044, 9812, 9815)
TRANSFORMATIONS = (9603, 9606, 9619)
AXIS_NAME_CODES = {'Geodetic latitude': 9901, 'Geodetic longitude': 9902, 'Easting': 9906, 'Northing': 9907,
                   'Westing': 9908, 'Southing': 9909}


def lit(v):
    if v is None:
        return 'Null'
    if isinstance(v, str):
        return "'" + v.replace("'", "''").replace('\r', '').replace('\n', '\u00b6') + "'"
    if isinstance(v, float):
        return repr(v) if v != int(v) or abs(v) >= 1e15 else str(int(v))
    return str(v)


out = []


def row(table, *values):
    out.append('INSERT INTO %s VALUES (%s);' % (table, ', '.join(lit(v) for v in values)))


def usage(table, code):
    """The extent and scope of an object (the first usage PROJ lists)."""
    r = q("""SELECT u.extent_code, s.scope FROM usage u LEFT JOIN scope s ON s.auth_name = u.scope_auth_name
             AND s.code = u.scope_code WHERE u.object_table_name = ? AND u.object_auth_name = 'EPSG'
             AND u.object_code = ? AND u.extent_auth_name = 'EPSG' ORDER BY u.code LIMIT 1""", table, code)
    return (int(r[0][0]), r[0][1] or '') if r else (1262, '')


# ---- what is kept ----
metre_cs = {c for (c,) in q("""SELECT coordinate_system_code FROM axis WHERE coordinate_system_auth_name = 'EPSG'
                               GROUP BY 1 HAVING min(uom_code) = 9001 AND max(uom_code) = 9001 AND count(*) = 2""")}
degree_cs = {c for (c,) in q("""SELECT coordinate_system_code FROM axis WHERE coordinate_system_auth_name = 'EPSG'
                                GROUP BY 1 HAVING min(uom_code) IN (9122, 9102) AND max(uom_code) IN (9122, 9102)
                                AND count(*) = 2""")}
geog = q("""SELECT c.code, c.name, c.coordinate_system_code, c.datum_code, c.description FROM geodetic_crs c
            JOIN geodetic_datum d ON d.auth_name = c.datum_auth_name AND d.code = c.datum_code
            WHERE c.auth_name = 'EPSG' AND c.type = 'geographic 2D' AND c.deprecated = 0
            AND d.prime_meridian_auth_name = 'EPSG' AND d.prime_meridian_code = 8901
            AND c.coordinate_system_auth_name = 'EPSG' ORDER BY CAST(c.code AS INTEGER)""")
geog = [g for g in geog if g[2] in degree_cs]
geog_codes = {g[0] for g in geog}
proj = q("""SELECT p.code, p.name, p.coordinate_system_code, p.geodetic_crs_code, p.conversion_code, p.description
            FROM projected_crs p JOIN conversion_table v ON v.auth_name = p.conversion_auth_name
            AND v.code = p.conversion_code WHERE p.auth_name = 'EPSG' AND p.deprecated = 0
            AND p.geodetic_crs_auth_name = 'EPSG' AND v.method_auth_name = 'EPSG'
            AND v.method_code IN (%s) ORDER BY CAST(p.code AS INTEGER)""" % ','.join(str(m) for m in PROJECTIONS))
proj = [p for p in proj if p[3] in geog_codes and p[2] in metre_cs]
helmert = q("""SELECT * FROM helmert_transformation WHERE auth_name = 'EPSG' AND deprecated = 0
               AND method_code IN (9603, 9606) AND source_crs_auth_name = 'EPSG' AND target_crs_auth_name = 'EPSG'
               ORDER BY CAST(code AS INTEGER)""")
hcols = [d[0] for d in db.execute("SELECT * FROM helmert_transformation LIMIT 0").description]
helmert = [dict(zip(hcols, h)) for h in helmert]
helmert = [h for h in helmert if h['source_crs_code'] in geog_codes and h['target_crs_code'] in geog_codes]
other = q("""SELECT * FROM other_transformation WHERE auth_name = 'EPSG' AND deprecated = 0 AND method_code = 9619
             AND source_crs_auth_name = 'EPSG' AND target_crs_auth_name = 'EPSG' ORDER BY CAST(code AS INTEGER)""")
ocols = [d[0] for d in db.execute("SELECT * FROM other_transformation LIMIT 0").description]
other = [dict(zip(ocols, o)) for o in other]
other = [o for o in other if o['source_crs_code'] in geog_codes and o['target_crs_code'] in geog_codes]

conversions = {}
for p in proj:
    conversions[p[4]] = None
ccols = [d[0] for d in db.execute("SELECT * FROM conversion LIMIT 0").description]
for c in q("SELECT * FROM conversion WHERE auth_name = 'EPSG' AND code IN (%s)" % ','.join(str(k) for k in conversions)):
    c = dict(zip(ccols, c))
    conversions[c['code']] = c

# parameters of each kept operation: (op code, method code, [(param code, name, value, uom code)])
operations = []
for code in sorted(conversions):
    c = conversions[code]
    pars = [(int(c['param%d_code' % i]), c['param%d_name' % i], c['param%d_value' % i], int(c['param%d_uom_code' % i]))
            for i in range(1, 8) if c['param%d_code' % i]]
    operations.append((int(code), int(c['method_code']), c['method_name'], pars))
HELMERT_PARAMS = [('tx', 8605, 'X-axis translation', 'translation'), ('ty', 8606, 'Y-axis translation', 'translation'),
                  ('tz', 8607, 'Z-axis translation', 'translation'), ('rx', 8608, 'X-axis rotation', 'rotation'),
                  ('ry', 8609, 'Y-axis rotation', 'rotation'), ('rz', 8610, 'Z-axis rotation', 'rotation'),
                  ('scale_difference', 8611, 'Scale difference', 'scale_difference')]
for h in helmert:
    n = 3 if h['method_code'] == 9603 else 7
    pars = [(pc, pn, h[col], int(h[unit + '_uom_code'])) for col, pc, pn, unit in HELMERT_PARAMS[:n]]
    operations.append((int(h['code']), int(h['method_code']), h['method_name'], pars))
for o in other:
    pars = [(int(o['param%d_code' % i]), o['param%d_name' % i], o['param%d_value' % i], int(o['param%d_uom_code' % i]))
            for i in range(1, 8) if o['param%d_code' % i]]
    operations.append((int(o['code']), int(o['method_code']), o['method_name'], pars))

datums = sorted({g[3] for g in geog}, key=int)
dinfo = {d[0]: d for d in q("SELECT code, name, description, ellipsoid_code, anchor FROM geodetic_datum WHERE auth_name = 'EPSG'")}
ellipsoids = sorted({dinfo[d][3] for d in datums}, key=int)
systems = sorted({g[2] for g in geog} | {p[2] for p in proj}, key=int)
axes = q("""SELECT code, coordinate_system_code, name, abbrev, orientation, uom_code, coordinate_system_order FROM axis
            WHERE coordinate_system_auth_name = 'EPSG' AND coordinate_system_code IN (%s)
            ORDER BY CAST(coordinate_system_code AS INTEGER), coordinate_system_order""" % ','.join(str(s) for s in systems))

uoms = {int(a[5]) for a in axes} | {p[3] for op in operations for p in op[3]} | {9001, 9101, 9102, 9110, 9201}
uoms |= {int(u) for (u,) in q("SELECT uom_code FROM ellipsoid WHERE auth_name = 'EPSG' AND code IN (%s)"
                              % ','.join(str(e) for e in ellipsoids))}

# ---- the rows, in the order GeodesyEngine reads them ----
BASE = {'length': 9001, 'angle': 9101, 'scale': 9201}
for (code, name, kind, factor) in q("SELECT CAST(code AS INTEGER), name, type, conv_factor FROM unit_of_measure "
                                    "WHERE auth_name = 'EPSG' ORDER BY 1"):
    if code in uoms:
        row('epsg_unitofmeasure', code, name, kind, BASE.get(kind, code), factor, None if factor is None else 1,
            '', None, 'EPSG', DATE, None, 0)

usages = {}
for g in geog:
    usages[('geodetic_crs', g[0])] = usage('geodetic_crs', g[0])
for p in proj:
    usages[('projected_crs', p[0])] = usage('projected_crs', p[0])
for d in datums:
    usages[('geodetic_datum', d)] = usage('geodetic_datum', d)
for op in operations:
    table = 'conversion' if op[0] in conversions else (
        'helmert_transformation' if op[1] in (9603, 9606) else 'other_transformation')
    usages[('op', op[0])] = usage(table, op[0])
extents = sorted({u[0] for u in usages.values()})
for (code, name, desc, s, n, w, e) in q("SELECT CAST(code AS INTEGER), name, description, south_lat, north_lat, west_lon, "
                                        "east_lon FROM extent WHERE auth_name = 'EPSG' ORDER BY 1"):
    if code in extents:
        row('epsg_area', code, name, desc or name, s, n, w, e, None, None, None, None, '', None, 'EPSG', DATE, None, 0)

for (code, kind, dim) in q("SELECT code, type, dimension FROM coordinate_system WHERE auth_name = 'EPSG' AND code IN (%s) "
                           "ORDER BY CAST(code AS INTEGER)" % ','.join(str(s) for s in systems)):
    names = [a for a in axes if a[1] == code]
    title = '%s %dD CS. Axes: %s (%s).' % (kind.capitalize(), dim, ', '.join(a[2].lower() for a in names),
                                          ','.join(a[3] for a in names))
    row('epsg_coordinatesystem', int(code), title, kind, dim, '', None, 'EPSG', DATE, None, 0)
for a in axes:
    row('epsg_coordinateaxis', int(a[0]), int(a[1]), AXIS_NAME_CODES.get(a[2], 0), a[4], a[3], int(a[5]), a[6])

for d in datums:
    _, name, desc, ell, anchor = dinfo[d]
    area, scope = usages[('geodetic_datum', d)]
    row('epsg_datum', int(d), name, 'geodetic', anchor, None, int(ell), 8901, area, scope, desc or '', None,
        'EPSG', DATE, None, 0)
for (code, name, a, uom, invf, b) in q("SELECT CAST(code AS INTEGER), name, semi_major_axis, CAST(uom_code AS INTEGER), "
                                        "inv_flattening, semi_minor_axis FROM ellipsoid WHERE auth_name = 'EPSG' AND code IN (%s) "
                                        "ORDER BY 1" % ','.join(str(e) for e in ellipsoids)):
    row('epsg_ellipsoid', code, name, a, uom, invf or None, b, 1, '', None, 'EPSG', DATE, None, 0)

crs_names = {g[0]: g[1] for g in geog}
for op in operations:
    code, method, method_name, pars = op
    area, scope = usages[('op', code)]
    if code in conversions:
        row('epsg_coordoperation', code, conversions[code]['name'], 'conversion', None, None, None, None, area, scope,
            None, method, None, None, '', None, 'EPSG', DATE, None, 1, 0)
    else:
        t = next(x for x in helmert + other if int(x['code']) == code)
        row('epsg_coordoperation', code, t['name'], 'transformation', int(t['source_crs_code']), int(t['target_crs_code']),
            t['operation_version'], None, area, scope, t['accuracy'], method, None, None, t['description'] or '', None,
            'EPSG', DATE, None, 1, 0)

methods = {}
for op in operations:
    methods.setdefault(op[1], (op[2], [p[:2] for p in op[3]]))
for m in sorted(methods):
    row('epsg_coordoperationmethod', m, methods[m][0], 1, None, None, '', None, 'EPSG', DATE, None, 0)
for op in operations:
    for (pc, pn, value, uom) in op[3]:
        row('epsg_coordoperationparamvalue', op[0], op[1], pc, value, None, uom)

for g in geog:
    area, scope = usages[('geodetic_crs', g[0])]
    row('epsg_coordinatereferencesystem', int(g[0]), g[1], area, 'geographic 2D', int(g[2]), int(g[3]), None, None,
        None, None, scope, g[4] or '', None, 'EPSG', DATE, None, 1, 0)
for p in proj:
    area, scope = usages[('projected_crs', p[0])]
    row('epsg_coordinatereferencesystem', int(p[0]), p[1], area, 'projected', int(p[2]), None, int(p[3]), int(p[4]),
        None, None, scope, p[5] or '', None, 'EPSG', DATE, None, 1, 0)

params = {}
for m in methods.values():
    for pc, pn in m[1]:
        params[pc] = pn
for pc in sorted(params):
    row('epsg_coordoperationparam', pc, params[pc], None, None, 'EPSG', DATE, None, 0)
for m in sorted(methods):
    for i, (pc, pn) in enumerate(methods[m][1]):
        row('epsg_coordoperationparamusage', m, pc, i + 1, 'Yes' if m in TRANSFORMATIONS else 'No')

sys.stdout.write('\r\n'.join(out) + '\r\n')
sys.stderr.write('EPSG %s (%s): %d geographic, %d projected systems, %d transformations, %d rows\n'
                 % (meta['EPSG.VERSION'], DATE, len(geog), len(proj), len(helmert) + len(other), len(out)))
