/*
 * Tests RexConverter, which turns Rex bytes built by RexWriter into Unity objects and reports back
 * through a callback on a later frame. Convert runs the engine until that callback fires and
 * returns what it was given. Each test builds its converter after Engine.Reset. The cases cover a
 * valid file, several broken ones and cancellation.
 */
using PelteRel.Rex.RexFileReader;
using UnityEngine;
using Xunit;
using static Viewer.Tests.RexWriter;

namespace Viewer.Tests
{
    [Collection("Engine")]
    public class RexConverterTests
    {
        /// <summary>
        /// Built once and shared by the tests. The Floor box refers to material 7, whose colour the
        /// first test checks.
        /// </summary>
        private static readonly byte[] TwoMeshes = Write(
            new[] { Box("Floor", 0, 0, 0, 4, 2, 0.1f, 7), Pyramid("Roof", 1, 0.5f, 3, 1.5f, 0.1f, 3) },
            new[] { new RexMaterial(7, 0.2f, 0.4f, 0.6f, 0.5f) },
            note: "skipped");

        private static RexConverter NewConverter()
        {
            Engine.Reset();
            return new GameObject("RexConverter").AddComponent<RexConverter>();
        }

        private static (bool called, bool success, LoadedObjects objects) Convert(byte[] data)
        {
            (bool called, bool success, LoadedObjects objects) result = default;
            RexConverter.Instance.ConvertFromRex(data, (success, objects) => result = (true, success, objects));
            Assert.False(result.called); // never in the same frame
            Assert.True(Engine.RunUntil(() => result.called, 5f));
            return result;
        }

        [Fact]
        public void TwoMeshesBecomeTwoColouredObjectsWithUnityAxesBounds()
        {
            NewConverter();
            var (_, success, objects) = Convert(TwoMeshes);

            Assert.True(success);
            Assert.Equal(new[] { "Floor", "Roof" }, objects.AllGameObjects.ConvertAll(o => o.name));
            Mesh floor = objects.AllGameObjects[0].GetComponent<MeshFilter>().sharedMesh;
            // Rex y and z are swapped into Unity's y-up axes. Swapping two axes mirrors the mesh,
            // which is why the triangle order is reversed.
            Assert.Equal(8, floor.vertices.Length);
            Assert.Equal(new Vector3(4, 0.1f, 2), floor.vertices[6]); // Rex (4, 2, 0.1)
            Assert.Equal(new[] { 0, 1, 2 }, floor.triangles[..3]);   // Rex (0, 2, 1) reversed
            Assert.Equal(5, objects.AllGameObjects[1].GetComponent<MeshFilter>().sharedMesh.vertices.Length);
            Assert.Equal(new Color(0.2f, 0.4f, 0.6f, 0.5f), objects.AllGameObjects[0].GetComponent<MeshRenderer>().sharedMaterial.color);
            Assert.Equal(new Vector3(2, 1.5f, 1), objects.Bounds.center);
            Assert.Equal(new Vector3(4, 3, 2), objects.Bounds.size);
        }

        [Fact]
        public void BadDataReportsFalseAndBuildsNothing()
        {
            NewConverter();
            byte[] badIndex = Write(new[] { new RexMesh("Bad", new[] { (0f, 0f, 0f), (1f, 0f, 0f), (0f, 1f, 0f) }, new[] { 0, 1, 3 }) });
            // The broken inputs are a wrong magic, a file cut after 10 bytes, a file cut 20 bytes
            // before its end, index 3 into three vertices, materials with no mesh, no bytes, and
            // null. Each must fail without building anything.
            byte[][] cases =
            {
                WithWrongMagic(TwoMeshes), CutOff(TwoMeshes, 10), CutOff(TwoMeshes, TwoMeshes.Length - 20),
                badIndex, Write(new RexMesh[0], new[] { new RexMaterial(1, 1, 1, 1) }), new byte[0], null,
            };

            foreach (byte[] data in cases)
            {
                var (_, success, objects) = Convert(data);
                Assert.False(success);
                Assert.Null(objects);
            }
        }

        [Fact]
        public void CancelledConversionNeverCallsBack()
        {
            RexConverter converter = NewConverter();
            bool called = false;
            converter.ConvertFromRex(TwoMeshes, (_, _) => called = true);
            converter.CancelAllConversions();

            // The engine runs for half a second. The return value is ignored because the callback
            // is expected never to fire.
            Engine.RunUntil(() => called, 0.5f);
            Assert.False(called);
        }
    }
}
