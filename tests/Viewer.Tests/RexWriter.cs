/*
 * Builds Rex files in memory for tests. Box and Pyramid produce meshes as vertex and index arrays.
 * Write turns meshes, materials and an optional text note into blocks, each rendered to bytes by
 * Body, and puts a 64-byte file header and a coordinate-system section in front of them.
 * WithWrongMagic and CutOff damage a finished file so tests can check how a reader reacts to it.
 * BinaryWriter writes every number little-endian, and strings go out as a 16-bit byte count
 * followed by UTF-8 bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Viewer.Tests
{
    /// <summary>
    /// Writes small Rex files (see shared/rex-format.md): named meshes in Rex axes (z up) and
    /// standard materials, optionally a text block the viewer must skip; and broken variants.
    /// </summary>
    public static class RexWriter
    {
        /// <summary>
        /// Triangles holds three vertex indices per triangle. MaterialId refers to the Id of a
        /// RexMaterial passed to Write in the same call.
        /// </summary>
        public record RexMesh(string Name, (float X, float Y, float Z)[] Vertices, int[] Triangles, ulong MaterialId = 0);

        public record RexMaterial(ulong Id, float R, float G, float B, float Alpha = 1f);

        /// <summary>An axis-aligned box from (x0, y0, z0) to (x1, y1, z1), faces wound counter-clockwise seen from outside (right-handed, z up).</summary>
        public static RexMesh Box(string name, float x0, float y0, float z0, float x1, float y1, float z1, ulong materialId = 0)
        {
            var v = new[] { (x0, y0, z0), (x1, y0, z0), (x1, y1, z0), (x0, y1, z0), (x0, y0, z1), (x1, y0, z1), (x1, y1, z1), (x0, y1, z1) };
            // 36 indices, two triangles per face: bottom, top, then the sides at y0, x1, y1 and
            // x0. For example, 0, 2, 1 is the bottom seen from below.
            int[] t = { 0, 2, 1, 0, 3, 2, 4, 5, 6, 4, 6, 7, 0, 1, 5, 0, 5, 4, 1, 2, 6, 1, 6, 5, 2, 3, 7, 2, 7, 6, 3, 0, 4, 3, 4, 7 };
            return new RexMesh(name, v, t, materialId);
        }

        /// <summary>A four-sided pyramid on the rectangle (x0, y0)–(x1, y1) at height z0, apex at z1.</summary>
        public static RexMesh Pyramid(string name, float x0, float y0, float x1, float y1, float z0, float z1, ulong materialId = 0)
        {
            // The apex sits above the centre of the base, so a base from (0, 0) to (2, 4) puts the
            // apex at x 1, y 2.
            var v = new[] { (x0, y0, z0), (x1, y0, z0), (x1, y1, z0), (x0, y1, z0), ((x0 + x1) / 2, (y0 + y1) / 2, z1) };
            // Two base triangles facing down, then one side per base edge up to the apex at index
            // 4: 18 indices, 6 triangles.
            int[] t = { 0, 2, 1, 0, 3, 2, 0, 1, 4, 1, 2, 4, 2, 3, 4, 3, 0, 4 };
            return new RexMesh(name, v, t, materialId);
        }

        public static byte[] Write(IEnumerable<RexMesh> meshes, IEnumerable<RexMaterial> materials = null, string note = null)
        {
            // Blocks are written after the header in the order they are added here: materials,
            // then the note, then meshes.
            var blocks = new List<(ushort Type, ulong Id, byte[] Body)>();
            foreach (RexMaterial m in materials ?? Enumerable.Empty<RexMaterial>())
            {
                // A type 5 block keyed by the material's own Id. Its body is three colour groups
                // of 12 + 8 bytes plus two floats, 68 bytes in all.
                blocks.Add((5, m.Id, Body(w =>
                {
                    // Ambient is a fifth of the diffuse colour. Each colour triple is followed by
                    // eight zero bytes.
                    Floats(w, m.R * 0.2f, m.G * 0.2f, m.B * 0.2f); w.Write(0UL); // Ka
                    Floats(w, m.R, m.G, m.B); w.Write(0UL);                         // Kd
                    Floats(w, 0.1f, 0.1f, 0.1f); w.Write(0UL);                      // Ks
                    Floats(w, 10f, m.Alpha);                                        // Ns, alpha
                })));
            }

            if (note != null)
            {
                // A type 1 block with the fixed Id 9000, holding only the length-prefixed note
                // text.
                blocks.Add((1, 9000, Body(w => String(w, note))));
            }

            // Meshes get block Ids 1000, 1001 and so on in the order given. These Ids are separate
            // from material Ids.
            ulong meshId = 1000;
            foreach (RexMesh mesh in meshes)
            {
                blocks.Add((3, meshId++, MeshBody(mesh)));
            }

            // A zero uint, the length-prefixed name "local" and three zero floats: 4 + 7 + 12 = 23
            // bytes.
            byte[] coordinateSystem = Body(w => { w.Write(0u); String(w, "local"); Floats(w, 0f, 0f, 0f); });
            return Body(w =>
            {
                w.Write(Encoding.ASCII.GetBytes("REX1"));
                w.Write((ushort)1);
                w.Write(0u); // crc32, not checked by the viewer
                w.Write((ushort)blocks.Count);
                // The header size counts the fixed 64 bytes (4 magic, 2, 4, 2, 2, 8 and 42 bytes
                // of padding) plus the coordinate-system section, so 87 here.
                w.Write((ushort)(64 + coordinateSystem.Length));
                // The size of all blocks together, each a 16-byte block header (type, version 1,
                // body length, Id) plus its body.
                w.Write((ulong)blocks.Sum(b => 16 + b.Body.Length));
                w.Write(new byte[42]);
                w.Write(coordinateSystem);
                foreach (var b in blocks)
                {
                    w.Write(b.Type); w.Write((ushort)1); w.Write((uint)b.Body.Length); w.Write(b.Id);
                    w.Write(b.Body);
                }
            });
        }

        /// <summary>The file with its magic replaced by "REX0".</summary>
        public static byte[] WithWrongMagic(byte[] file)
        {
            // Clone leaves the caller's array unchanged. Index 3 is the last character of the
            // magic.
            byte[] copy = (byte[])file.Clone();
            copy[3] = (byte)'0';
            return copy;
        }

        /// <summary>The file without its last <paramref name="bytes"/> bytes.</summary>
        public static byte[] CutOff(byte[] file, int bytes) => file.Take(file.Length - bytes).ToArray();

        private static byte[] MeshBody(RexMesh mesh)
        {
            byte[] name = Encoding.UTF8.GetBytes(mesh.Name);
            // Offsets are relative to the mesh body: 52 fixed bytes (two ushorts, five counts,
            // five offsets and the material Id), then the 2-byte name length and the name's UTF-8
            // bytes. A mesh named "a" with 8 vertices gets vertexStart 55 and triangleStart 55 +
            // 96 = 151.
            uint vertexStart = (uint)(52 + 2 + name.Length);
            uint triangleStart = vertexStart + (uint)mesh.Vertices.Length * 12;
            return Body(w =>
            {
                w.Write((ushort)0); w.Write((ushort)0); // level of detail, maximal level of detail
                // Vertex count, three zero counts, then the triangle count as index count / 3.
                // Integer division drops any remainder when Triangles' length is not a multiple of
                // 3.
                w.Write((uint)mesh.Vertices.Length); w.Write(0u); w.Write(0u); w.Write(0u); w.Write((uint)(mesh.Triangles.Length / 3));
                // The offsets follow the same order as the counts: vertices, three zeros,
                // triangles.
                w.Write(vertexStart); w.Write(0u); w.Write(0u); w.Write(0u); w.Write(triangleStart);
                w.Write(mesh.MaterialId);
                w.Write((ushort)name.Length); w.Write(name);
                foreach (var v in mesh.Vertices)
                {
                    Floats(w, v.X, v.Y, v.Z);
                }

                foreach (int index in mesh.Triangles)
                {
                    // Each index is written as a 4-byte uint.
                    w.Write((uint)index);
                }
            });
        }

        /// <summary>
        /// The writer is disposed before ToArray so that everything written has reached the stream.
        /// MemoryStream still returns its contents after being closed.
        /// </summary>
        private static byte[] Body(Action<BinaryWriter> write)
        {
            using var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                write(writer);
            }

            return stream.ToArray();
        }

        private static void Floats(BinaryWriter w, params float[] values)
        {
            foreach (float f in values)
            {
                w.Write(f);
            }
        }

        private static void String(BinaryWriter w, string s)
        {
            // The prefix counts UTF-8 bytes, not characters.
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            w.Write((ushort)bytes.Length);
            w.Write(bytes);
        }
    }
}
