/*
 * Describes one reference, which Newtonsoft.Json reads from the Rex web API and writes back to it.
 * This includes the file transformation that places a project file. SetFileTransformation converts
 * a Unity position and rotation into the stored form, and Position.ToVector3 and
 * Rotation.ToQuaternion convert them back. The ShouldSerialize methods keep the audit fields,
 * _embedded and _links out of the JSON that is written, while still letting them load on reading.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using UnityEngine;

namespace PelteRel.Rex.Web
{
    public class RexReferenceV2
    {
        [JsonProperty("dateCreated")]
        public string DateCreated { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        [JsonProperty("lastUpdated")]
        public string LastUpdated { get; set; }

        [JsonProperty("updatedBy")]
        public string UpdatedBy { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("address")]
        public Address Address { get; set; }

        [JsonProperty("relativeTransformation")]
        public ReferenceTransformation RelativeTransformation { get; set; }

        [JsonProperty("absoluteTransformation")]
        public ReferenceTransformation AbsoluteTransformation { get; set; }

        [JsonProperty("fileTransformation")]
        public FileTransformation FileTransformation { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("rootReference")]
        public bool RootReference { get; set; }

        [JsonProperty("_embedded")]
        public Embedded Embedded { get; set; }

        [JsonProperty("_links")]
        public RexReferenceV2Links Links { get; set; }

        /// <summary>
        /// JsonIgnore keeps this computed flag out of both reading and writing.
        /// </summary>
        [JsonIgnore]
        public bool HasFileTransformation { get { return FileTransformation != null; } }

        /// <summary>
        /// Replaces any existing file transformation. Position is stored as [x, z, y], so (1, 2, 3)
        /// becomes [1, 3, 2]. Rotation swaps the same axes and negates each angle, so (10, 20, 30)
        /// is stored as X -10, Y -30, Z -20.
        /// </summary>
        public void SetFileTransformation(Vector3 position, Vector3 rotation, float scale)
        {
            FileTransformation = new FileTransformation();
            FileTransformation.Position = new Position { Type = "Point", Coordinates = new float[] { position.x, position.z, position.y } };
            FileTransformation.Rotation = new Rotation { X = -1 * rotation.x, Y = -1 * rotation.z, Z = -1 * rotation.y };
            FileTransformation.Scale = scale;
        }

        /// <summary>
        /// Newtonsoft.Json calls a ShouldSerializeName method to decide whether to write property
        /// Name. Returning false always omits that property on writing but has no effect on
        /// reading.
        /// </summary>
        public bool ShouldSerializeEmbedded() { return false; }
        public bool ShouldSerializeLinks() { return false; }
        public bool ShouldSerializeDateCreated() { return false; }
        public bool ShouldSerializeCreatedBy() { return false; }
        public bool ShouldSerializeLastUpdated() { return false; }
        public bool ShouldSerializeUpdatedBy() { return false; }
    }

    public class Position
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("coordinates")]
        public float[] Coordinates { get; set; }

        public Vector3 ToVector3()
        {
            // Undoes the axis swap in SetFileTransformation: [1, 3, 2] gives (1, 2, 3).
            // Coordinates must hold at least three elements.
            return new Vector3(Coordinates[0], Coordinates[2], Coordinates[1]);
        }
    }

    public class Rotation
    {
        [JsonProperty("x")]
        public float X { get; set; }

        [JsonProperty("y")]
        public float Y { get; set; }

        [JsonProperty("z")]
        public float Z { get; set; }

        public Quaternion ToQuaternion()
        {
            // Undoes the negation and axis swap in SetFileTransformation: X -10, Y -30, Z -20
            // gives Euler angles (10, 20, 30).
            return Quaternion.Euler(-1 * X, -1 * Z, -1 * Y);
        }
    }
}
