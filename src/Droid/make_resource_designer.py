#!/usr/bin/env python3
"""Writes Resources/Resource.designer.cs (the app's R) from the files and ids under Resources/.

aapt wants lower-case file names while the code names resources in mixed case: the casing of each
name is taken from the code's Resource.<Kind>.<Name> references. Run: python3 make_resource_designer.py
"""
import os, re, glob
from xml.etree import ElementTree

HERE = os.path.dirname(os.path.abspath(__file__))
RES = os.path.join(HERE, "Resources")
ANDROID = "{http://schemas.android.com/apk/res/android}"
# Resources of the support library that Xamarin merges into the app's R; the device stand-in supplies them.
LIBRARY = {"Drawable": ["abc_ic_ab_back_material"]}
KINDS = ["Color", "Drawable", "Id", "Layout", "Menu", "Mipmap", "String", "Style"]

names = {k: set(LIBRARY.get(k, [])) for k in KINDS}
for kind, folder in (("Layout", "layout"), ("Drawable", "drawable"), ("Mipmap", "mipmap"), ("Menu", "menu")):
    for f in glob.glob(os.path.join(RES, folder, "*")):
        names[kind].add(os.path.basename(f).split(".")[0])
for f in glob.glob(os.path.join(RES, "layout", "*.xml")) + glob.glob(os.path.join(RES, "menu", "*.xml")):
    for e in ElementTree.parse(f).iter():
        ref = e.get(ANDROID + "id")
        if ref and ref.startswith("@+id/"):
            names["Id"].add(ref[5:])
for f in glob.glob(os.path.join(RES, "values", "*.xml")):
    for e in ElementTree.parse(f).getroot():
        kind = {"color": "Color", "string": "String", "style": "Style"}.get(e.tag)
        if kind:
            names[kind].add(e.get("name").replace(".", "_"))

cased = {}
for f in glob.glob(os.path.join(HERE, "..", "**", "*.cs"), recursive=True):
    for kind, name in re.findall(r"\bResource\.(\w+)\.(\w+)", open(f, encoding="utf-8").read()):
        cased[(kind, name.lower())] = name

out = ["#pragma warning disable 1591",
       "// Made by make_resource_designer.py from the files and ids under Resources/, as aapt makes R.",
       "namespace ZenneTia.TordaBex.Optimize.Droid", "{",
       "    public partial class Resource", "    {"]
for number, kind in enumerate(KINDS):
    out += ["        public partial class " + kind, "        {"]
    for index, name in enumerate(sorted(names[kind], key=str.lower)):
        field = cased.get((kind, name.lower()), name)
        out.append("            public const int %s = %d;" % (field, 0x7f000000 + ((number + 1) << 16) + index))
    out += ["        }", ""]
out[-1:] = ["    }", "}", ""]
open(os.path.join(RES, "Resource.designer.cs"), "w").write("\n".join(out))
