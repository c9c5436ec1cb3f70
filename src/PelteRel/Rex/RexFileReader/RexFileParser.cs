using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace PelteRel.Rex.RexFileReader
{
    /// <summary>
    /// Reads the parts of a Rex file the viewer shows: its meshes, already in Unity's axes, with the
    /// colour of their standard material. Touches no Unity object, so it may run on any thread.
    /// </summary>
    internal static class RexFileParser
    {
        internal sealed class MeshData
        {
            public string Name;
            public Vector3[] Vertices;
            public Vector3[] Normals;
            public int[] Triangles;
            public ulong MaterialId;
            public Color Color;
        }

        private sealed class BadRexDataException : Exception
        {
            public BadRexDataException(string message) : base(message) { }
        }

        private const int HeaderSize = 64, BlockHeaderSize = 16, MeshHeaderSize = 52, MaterialSize = 68;
        private const int MeshType = 3, MaterialType = 5;
        private static readonly Color DefaultColor = new Color(0.8f, 0.8f, 0.8f, 1f);

        /// <summary>Returns the meshes, or null when the data is not a readable Rex file.</summary>
        public static List<MeshData> Parse(byte[] data)
        {
            try
            {
                return ParseOrThrow(data ?? throw new BadRexDataException("no data"));
            }
            catch (BadRexDataException e)
            {
                Debug.LogWarning("Bad Rex data: " + e.Message);
                return null;
            }
        }

        private static List<MeshData> ParseOrThrow(byte[] d)
        {
            Need(d.Length, 0, HeaderSize, "header");
            if (d[0] != 'R' || d[1] != 'E' || d[2] != 'X' || d[3] != '1')
            {
                throw new BadRexDataException("wrong magic");
            }

            int blockCount = U16(d, 10);
            // The coordinate system block lies between the header and the first data block; the
            // viewer does not use it and starts at the first data block.
            long pos = U16(d, 12);
            if (pos < HeaderSize)
            {
                throw new BadRexDataException("first data block inside the header");
            }

            var meshes = new List<MeshData>();
            var colors = new Dictionary<ulong, Color>();
            for (int i = 0; i < blockCount; i++)
            {
                Need(d.Length, pos, BlockHeaderSize, "block header");
                int type = U16(d, pos);
                long size = U32(d, pos + 4);
                ulong id = U64(d, pos + 8);
                long body = pos + BlockHeaderSize;
                Need(d.Length, body, size, "block");

                if (type == MeshType)
                {
                    meshes.Add(ReadMesh(d, body, body + size));
                }
                else if (type == MaterialType)
                {
                    Need(body + size, body, MaterialSize, "material");
                    colors[id] = new Color(F32(d, body + 20), F32(d, body + 24), F32(d, body + 28), F32(d, body + 64));
                }

                pos = body + size;
            }

            if (meshes.Count == 0)
            {
                throw new BadRexDataException("no mesh");
            }

            foreach (MeshData mesh in meshes)
            {
                mesh.Color = colors.TryGetValue(mesh.MaterialId, out Color color) ? color : DefaultColor;
            }

            return meshes;
        }

        private static MeshData ReadMesh(byte[] d, long body, long end)
        {
            Need(end, body, MeshHeaderSize + 2, "mesh header");
            long vertexCount = U32(d, body + 4), normalCount = U32(d, body + 8);
            long triangleCount = U32(d, body + 20);
            long vertexStart = body + U32(d, body + 24), normalStart = body + U32(d, body + 28);
            long triangleStart = body + U32(d, body + 40);
            // Every array, used or not, must lie inside the block: vertices, normals, texture
            // coordinates, colours, triangles.
            int[] strides = { 12, 12, 8, 12, 12 };
            for (int i = 0; i < strides.Length; i++)
            {
                Need(end, body + U32(d, body + 24 + 4 * i), U32(d, body + 4 + 4 * i) * strides[i], "mesh array");
            }

            int nameLength = U16(d, body + MeshHeaderSize);
            Need(end, body + MeshHeaderSize + 2, nameLength, "mesh name");
            var mesh = new MeshData
            {
                MaterialId = U64(d, body + 44),
                Name = Encoding.UTF8.GetString(d, (int)body + MeshHeaderSize + 2, nameLength),
                Vertices = new Vector3[vertexCount],
                Triangles = new int[triangleCount * 3],
            };

            for (long v = 0; v < vertexCount; v++)
            {
                mesh.Vertices[v] = ToUnity(d, vertexStart + 12 * v);
            }

            // Normals are optional; a count other than the vertex count is not usable.
            if (normalCount > 0 && normalCount == vertexCount)
            {
                mesh.Normals = new Vector3[vertexCount];
                for (long n = 0; n < normalCount; n++)
                {
                    mesh.Normals[n] = ToUnity(d, normalStart + 12 * n);
                }
            }

            for (long t = 0; t < triangleCount; t++)
            {
                long p = triangleStart + 12 * t;
                long v0 = U32(d, p), v1 = U32(d, p + 4), v2 = U32(d, p + 8);
                if (v0 >= vertexCount || v1 >= vertexCount || v2 >= vertexCount)
                {
                    throw new BadRexDataException("triangle index past the vertex count in mesh " + mesh.Name);
                }

                // Swapping y and z mirrors the mesh, so the winding is reversed to keep faces outward.
                mesh.Triangles[3 * t] = (int)v0;
                mesh.Triangles[3 * t + 1] = (int)v2;
                mesh.Triangles[3 * t + 2] = (int)v1;
            }

            return mesh;
        }

        /// <summary>Rex (x, y, z), z up, to Unity (x, z, y), y up.</summary>
        private static Vector3 ToUnity(byte[] d, long p) => new Vector3(F32(d, p), F32(d, p + 8), F32(d, p + 4));

        private static void Need(long end, long pos, long length, string what)
        {
            if (pos < 0 || length < 0 || pos + length > end)
            {
                throw new BadRexDataException(what + " runs past the end of the data");
            }
        }

        private static int U16(byte[] d, long p) => BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan((int)p, 2));
        private static long U32(byte[] d, long p) => BinaryPrimitives.ReadUInt32LittleEndian(d.AsSpan((int)p, 4));
        private static ulong U64(byte[] d, long p) => BinaryPrimitives.ReadUInt64LittleEndian(d.AsSpan((int)p, 8));
        private static float F32(byte[] d, long p) => BinaryPrimitives.ReadSingleLittleEndian(d.AsSpan((int)p, 4));
    }
}
