#!/usr/bin/env python3
"""Writes the game's placeholder art into src/Frag_Your_Friends/Content: solid-colour PNG textures,
and, as XNB files in the formats MonoGame 3.8.3's readers read, silent sounds, the song "dance",
plain box models and the effect "effects" (GLSL). MGCB's importers for these don't run on these
machines. The silent dance.ogg comes from vorbis-tools: head -c 44100 /dev/zero | oggenc -r -R 22050 -C 1 -B 16 -o dance.ogg -"""
import os, struct, zlib

OUT = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "src", "Frag_Your_Friends", "Content")

def png(name, rgb):
    raw = b"".join(b"\0" + bytes(rgb) * 4 for _ in range(4))
    chunk = lambda t, d: struct.pack(">I", len(d)) + t + d + struct.pack(">I", zlib.crc32(t + d))
    data = b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", 4, 4, 8, 2, 0, 0, 0)) \
        + chunk(b"IDAT", zlib.compress(raw)) + chunk(b"IEND", b"")
    open(os.path.join(OUT, name + ".png"), "wb").write(data)

def s(text):  # .NET BinaryWriter string: 7-bit encoded length, UTF-8
    b, n, out = text.encode(), len(text.encode()), b""
    while n >= 0x80:
        out += bytes([n & 0x7F | 0x80]); n >>= 7
    return out + bytes([n]) + b

def xnb(name, readers, body, shared=0):
    content = bytes([len(readers)]) + b"".join(s(r) + struct.pack("<i", 0) for r in readers) + bytes([shared]) + body
    open(os.path.join(OUT, name + ".xnb"), "wb").write(b"XNBd\x05\x00" + struct.pack("<I", len(content) + 10) + content)

R = "Microsoft.Xna.Framework.Content."

def sound(name):
    header = struct.pack("<hhiihhh", 1, 1, 22050, 44100, 2, 16, 0)
    xnb(name, [R + "SoundEffectReader"], bytes([1]) + struct.pack("<i", len(header)) + header
        + struct.pack("<i", 4410) + bytes(4410) + struct.pack("<iii", 0, 0, 100))

def song(name):
    xnb(name, [R + "SongReader", R + "Int32Reader"], bytes([1]) + s(name + ".ogg") + bytes([2]) + struct.pack("<i", 1000))

def face(center, u, v, toward):  # a quad, wound clockwise as seen from the side "toward" points to
    corners = [[center[i] + su * u[i] + sv * v[i] for i in range(3)] for su, sv in ((-1, -1), (1, -1), (1, 1), (-1, 1))]
    cross = [u[1] * v[2] - u[2] * v[1], u[2] * v[0] - u[0] * v[2], u[0] * v[1] - u[1] * v[0]]
    order = [0, 1, 2, 0, 2, 3] if sum(a * b for a, b in zip(cross, toward)) < 0 else [0, 2, 1, 0, 3, 2]
    verts = [struct.pack("<8f", *corners[k], *toward, (k in (1, 2)) * 1.0, (k in (2, 3)) * 1.0) for k in range(4)]
    return verts, order

def box_faces(hx, hy, hz, inside=False):
    faces = []
    for axis, h in ((0, hx), (1, hy), (2, hz)):
        for sign in (1, -1):
            out = [0, 0, 0]; out[axis] = sign
            a, b = [i for i in range(3) if i != axis]
            u = [0, 0, 0]; u[a] = (hx, hy, hz)[a]
            v = [0, 0, 0]; v[b] = (hx, hy, hz)[b]
            c = [0, 0, 0]; c[axis] = sign * h
            faces.append(face(c, u, v, [-t for t in out] if inside else out))
    return faces

def model(name, meshes, radius):
    """meshes: list of (vertices, indices); one part, one BasicEffect each, all under the root bone."""
    readers = [R + "ModelReader", R + "VertexBufferReader", R + "VertexDeclarationReader", R + "IndexBufferReader",
               R + "BasicEffectReader", R + "StringReader"]
    ident = struct.pack("<16f", 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1)
    body = bytes([1]) + struct.pack("<I", 1) + bytes([6]) + s("Root") + ident + bytes([0]) + struct.pack("<I", 0)
    body += struct.pack("<i", len(meshes))
    for i, (verts, idx) in enumerate(meshes):
        body += bytes([6]) + s("Mesh%d" % i) + bytes([1]) + struct.pack("<4f", 0, 0, 0, radius) + bytes([0])
        body += struct.pack("<i", 1) + struct.pack("<4i", 0, len(verts), 0, len(idx) // 3) + bytes([0])
        body += bytes([3 * i + 1, 3 * i + 2, 3 * i + 3])  # shared resources, 1-based
    body += bytes([1]) + bytes([0])  # root bone, tag
    shared = b""
    decl = struct.pack("<ii", 32, 3) + struct.pack("<4i", 0, 2, 0, 0) + struct.pack("<4i", 12, 2, 3, 0) + struct.pack("<4i", 24, 1, 2, 0)
    for verts, idx in meshes:
        shared += bytes([2]) + decl + struct.pack("<I", len(verts)) + b"".join(verts)
        shared += bytes([4]) + bytes([1]) + struct.pack("<i", 2 * len(idx)) + struct.pack("<%dH" % len(idx), *idx)
        shared += bytes([5]) + s("") + struct.pack("<9f", 1, 1, 1, 0, 0, 0, 0, 0, 0) + struct.pack("<ff", 16, 1) + bytes([0])
    xnb(name, readers, body + shared, len(meshes) * 3)

def box(name, hx, hy, hz):
    verts, idx = [], []
    for v, o in box_faces(hx, hy, hz):
        idx += [len(verts) + k for k in o]; verts += v
    model(name, [(verts, idx)], (hx * hx + hy * hy + hz * hz) ** 0.5)

VERTEX = """uniform vec4 vs_uniforms_vec4[12];
uniform vec4 posFixup;
attribute vec4 vs_v0;
attribute vec4 vs_v1;
varying vec4 vTexCoord0;
vec4 times(vec4 p, int m) { return vec4(dot(p, vs_uniforms_vec4[m]), dot(p, vs_uniforms_vec4[m + 1]), dot(p, vs_uniforms_vec4[m + 2]), dot(p, vs_uniforms_vec4[m + 3])); }
void main()
{
	gl_Position = times(times(times(vs_v0, 0), 4), 8);
	vTexCoord0 = vs_v1;
	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
"""
PIXEL = """#ifdef GL_ES
precision mediump float;
#endif
uniform sampler2D ps_s0;
varying vec4 vTexCoord0;
void main()
{
	gl_FragColor = texture2D(ps_s0, vTexCoord0.xy);
}
"""

def effect(name):
    """Technique "Textured": xWorld, xView, xProjection transform the position, xTexture colours it."""
    m = b"MGFX" + bytes([10, 0]) + struct.pack("<i", 0x41697257)
    m += struct.pack("<i", 1) + s("vs_uniforms_vec4") + struct.pack("<hi", 192, 3) + b"".join(struct.pack("<iH", i, 64 * i) for i in range(3))
    m += struct.pack("<i", 2)
    m += bytes([1]) + struct.pack("<i", len(VERTEX)) + VERTEX.encode() + bytes([0, 1, 0, 2])
    m += s("vs_v0") + bytes([0, 0]) + struct.pack("<h", 0) + s("vs_v1") + bytes([2, 0]) + struct.pack("<h", 0)
    m += bytes([0]) + struct.pack("<i", len(PIXEL)) + PIXEL.encode() + bytes([1, 0, 0, 0, 0]) + s("ps_s0") + bytes([3, 0, 0])
    m += struct.pack("<i", 4)
    for p in ("xWorld", "xView", "xProjection"):
        m += bytes([2, 3]) + s(p) + s("") + struct.pack("<i", 0) + bytes([4, 4]) + struct.pack("<ii", 0, 0) + struct.pack("<16f", *([0] * 16))
    m += bytes([3, 7]) + s("xTexture") + s("") + struct.pack("<i", 0) + bytes([0, 0]) + struct.pack("<ii", 0, 0)
    m += struct.pack("<i", 1) + s("Textured") + struct.pack("<i", 0) + struct.pack("<i", 1) + s("Pass0") + struct.pack("<i", 0)
    m += struct.pack("<ii", 0, 1) + bytes([0, 0, 0]) + b"MGFX"
    xnb(name, [R + "EffectReader"], bytes([1]) + struct.pack("<i", len(m)) + m)

if __name__ == "__main__":
    os.makedirs(os.path.join(OUT, "Models"), exist_ok=True)
    colours = {"white": (255, 255, 255), "sle": (128, 128, 128),
               "night_top": (10, 10, 40), "night_right": (15, 15, 50), "night_left": (15, 15, 50),
               "night_front": (20, 20, 60), "night_back": (20, 20, 60), "night_down": (5, 5, 20),
               "Models/flash": (255, 255, 200), "Models/red": (255, 0, 0), "Models/yellow": (255, 255, 0),
               "Models/purple": (160, 32, 240), "Models/ship_image": (150, 150, 160), "Models/ship2_image": (60, 140, 60),
               "Models/ship3_image": (110, 40, 140), "Models/cannon_image": (90, 90, 90), "Models/grass_image": (40, 150, 40),
               "Models/brick": (150, 60, 40), "Models/robot_image": (120, 130, 140), "Models/blue_block": (0, 0, 255),
               "Models/green_block": (0, 200, 0), "Models/orange_block": (255, 140, 0), "Models/red_block": (220, 0, 0),
               "Models/yellow_block": (240, 220, 0), "Models/orange": (255, 165, 0)}
    for n, c in colours.items():
        png(n, c)
    for n in ("warning", "shot_sound", "kaboom", "hit", "pop"):
        sound(n)
    song("dance")
    box("Models/blocks", 1, 1, 1)
    box("Models/ship", 1.2, 0.25, 0.8)
    box("Models/ship2", 1.2, 0.3, 1.0)
    box("Models/ship3", 1.4, 0.3, 1.2)
    box("Models/cannon", 0.8, 0.8, 0.8)
    box("Models/laser", 0.05, 0.05, 0.5)
    box("Models/debris", 0.2, 0.2, 0.2)
    box("Models/front", 0.6, 0.08, 0.3)
    # skybox: six meshes, one face each, seen from inside: top, right, left, front, back, down
    faces = box_faces(50, 50, 50, inside=True)
    model("skybox", [faces[i] for i in (2, 0, 1, 4, 5, 3)], 87)
    effect("effects")
