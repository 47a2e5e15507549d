#!/usr/bin/env python3
# Stand-in for the native Fast DDS wrapper libraries: writes entries.inc, the table of generic
# entry points (field get/set, child access, type supports) for the wrapped classes listed in
# classes.txt, from the DllImport declarations of the two wrapper modules.
# Run from this folder: python3 gen_entries.py
import re, sys, glob, os
here = os.path.dirname(os.path.abspath(__file__))
root = os.path.dirname(os.path.dirname(here))
out = os.path.join(here, 'entries.inc')
core = ''.join(open(f).read() for f in glob.glob(os.path.join(here, '*.cpp')))
defined = set(re.findall(r'CSharp_(\w+)\(', core)) | set(re.findall(r'NOOP\d\((\w+)\)', core))
prefixes = [l.strip() for l in open(os.path.join(here, 'classes.txt')) if l.strip() and not l.startswith('#')]
H = 'global::System.Runtime.InteropServices.HandleRef'
P = 'global::System.IntPtr'
ents = []
for f in [os.path.join(root, 'FastDDS/src/fastddsPINVOKE.cs')] + glob.glob(os.path.join(root, 'IDL/src/csharp_fastdds_idlPINVOKE*.cs')):
    for m in re.finditer(r'EntryPoint="CSharp_(\w+)"\)\]\s*public static extern (\S+) (\w+)\(([^)]*)\);', open(f).read()):
        args = [a.rsplit(' ', 1)[0].strip() for a in m.group(4).split(',') if a.strip()]
        ents.append((m.group(1), m.group(2), args))
CT = {'int': 'int32_t', 'uint': 'uint32_t', 'short': 'int16_t', 'ushort': 'uint16_t', 'long': 'int64_t',
      'ulong': 'uint64_t', 'byte': 'uint8_t', 'sbyte': 'int8_t', 'bool': 'uint32_t', 'double': 'double',
      'float': 'float', 'char': 'uint16_t'}
lines = []
def cls_of(name):
    best = None
    for p in prefixes:
        for cand in (p, 'new_' + p, 'delete_' + p):
            if name == cand or name.startswith(cand + '_'):
                if best is None or len(p) > len(best): best = p
    return best
seen = set()
for name, ret, args in ents:
    if name in defined or name in seen: continue
    seen.add(name)
    c = cls_of(name)
    if not c: continue
    if name.startswith('delete_'):
        lines.append(f'DEL({name})' if not c.endswith('PubSubType') else f'DELTYPE({name})'); continue
    if name.endswith('_SWIGUpcast'):
        lines.append(f'UPCAST({name})'); continue
    if name.startswith('new_'):
        if c.endswith('PubSubType'):
            tn = None
            for cs in glob.glob(os.path.join(root, 'IDL/src/**/*.cs'), recursive=True):
                src = open(cs, encoding='utf-8-sig').read()
                if 'new_' + c + '()' in src and 'PINVOKE' not in cs:
                    ns = re.search(r'namespace\s+([\w.]+)', src).group(1)
                    cl = re.search(r'class\s+(\w+)PubSubType\b', src).group(1)
                    tn = '::'.join(ns.split('.')[1:] + [cl])
            lines.append(f'NEWTYPE({name}, "{tn}")')
        elif not args: lines.append(f'NEW({name})')
        elif args == [H]: lines.append(f'COPY({name})')
        continue
    member = name[len(c) + 1:]
    member = re.sub(r'__SWIG_\d+$', '', member)
    if c.endswith('PubSubType'):
        continue
    field = re.sub(r'_(set|get)$', '', member)
    if len(args) == 2 and args[0] == H and ret == 'void':
        t = args[1]
        if t in CT: lines.append(f'SETV({name}, "{field}", {CT[t]})')
        elif t == 'string': lines.append(f'SETS({name}, "{field}")')
        elif t == H: lines.append(f'SETKID({name}, "{field}")')
        continue
    if len(args) == 1 and args[0] == H:
        if ret in CT: lines.append(f'GETV({name}, "{field}", {CT[ret]})')
        elif ret == 'string': lines.append(f'GETS({name}, "{field}")')
        elif ret == P: lines.append(f'KID({name}, "{field}")')
        continue
open(out, 'w').write('// Stand-in for the native Fast DDS wrapper libraries: one generic entry point per wrapped member\n// of the classes in classes.txt (made by gen_entries.py).\n' + '\n'.join(lines) + '\n')
print(len(lines), 'entries')
