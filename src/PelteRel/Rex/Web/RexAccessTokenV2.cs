/*
 * Holds the Rex web service's token response and decodes its access token as a JWT, once and only
 * when needed, to answer licence questions. Newtonsoft.Json fills the public fields from the
 * response. The first call to CanSaveFileTransform runs EnsureJWTisDecoded, which parses
 * AccessToken into the private claim classes. It caches both the claims and an admin flag in
 * instance fields. CheckForLicenceItem then grants a feature to admins outright, and to other
 * users only when a matching licence item carries a true boolean. AccessToken must therefore be
 * set before any licence check runs.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using JWT.Builder;
using JWT.Algorithms;

namespace PelteRel.Rex.Web
{
    public class RexAccessTokenV2
    {
        /// <summary>
        /// Claim set read from the access token's payload; the JSON keys are the claim names, and
        /// ati and jti must parse as GUIDs.
        /// </summary>
        private class RexJsonWebTokenV2
        {
            [JsonProperty("complex_authorities")]
            public ComplexAuthorities ComplexAuthorities { get; set; }

            [JsonProperty("user_id")]
            public string UserId { get; set; }

            [JsonProperty("user_name")]
            public string UserName { get; set; }

            [JsonProperty("scope")]
            public string[] Scope { get; set; }

            [JsonProperty("ati")]
            public Guid Ati { get; set; }

            [JsonProperty("exp")]
            public long Exp { get; set; }

            [JsonProperty("authorities")]
            public string[] Authorities { get; set; }

            [JsonProperty("jti")]
            public Guid Jti { get; set; }

            [JsonProperty("client_id")]
            public string ClientId { get; set; }
        }

        private class ComplexAuthorities
        {
            [JsonProperty("max_models")]
            public Max MaxModels { get; set; }

            [JsonProperty("max_storage")]
            public Max MaxStorage { get; set; }

            [JsonProperty("max_area")]
            public Max MaxArea { get; set; }

            /// <summary>
            /// Reuses the CrowdSimulation shape because this claim is also an object holding a
            /// single boolean value.
            /// </summary>
            [JsonProperty("save_model_geometry")]
            public CrowdSimulation SaveModelGeometry { get; set; }

            [JsonProperty("crowd_simulation")]
            public CrowdSimulation CrowdSimulation { get; set; }

            [JsonProperty("license_items")]
            public LicenseItem[] LicenseItems { get; set; }
        }

        private class CrowdSimulation
        {
            [JsonProperty("value")]
            public bool Value { get; set; }
        }

        /// <summary>
        /// One licence entry; a value absent from the claim leaves its property null rather than
        /// false or zero.
        /// </summary>
        private class LicenseItem
        {
            [JsonProperty("key")]
            public string Key { get; set; }

            [JsonProperty("valueBoolean", NullValueHandling = NullValueHandling.Ignore)]
            public bool? ValueBoolean { get; set; }

            [JsonProperty("valueLong", NullValueHandling = NullValueHandling.Ignore)]
            public long? ValueLong { get; set; }
        }

        private class Max
        {
            [JsonProperty("value")]
            public long Value { get; set; }
        }

        #region data
        /// <summary>
        /// Decoded claims, cached after the first decode; null means the token has not been decoded
        /// yet.
        /// </summary>
        private RexJsonWebTokenV2 rexUserJWT = null;
        /// <summary>
        /// Only meaningful after EnsureJWTisDecoded has run.
        /// </summary>
        private bool isAdmin = false;

        private const string nameRoleAdmin = "ROLE_ADMIN";

        private const string keyPositionProjectFile = "positionProjectFile";

        [JsonProperty("access_token")]
        public string AccessToken;

        [JsonProperty("token_type")]
        public string TokenType;

        [JsonProperty("refresh_token")]
        public string RefreshToken;

        [JsonProperty("expires_in")]
        public int ExpiresIn;

        [JsonProperty("scope")]
        public string Scope;

        [JsonProperty("user_id")]
        public string UserId;

        [JsonProperty("user_name")]
        public string UserName;

        [JsonProperty("jti")]
        public string Jti;
        #endregion data

        #region Convenience
        /// <summary>
        /// Reports whether the token's licence allows saving the project file position, by checking
        /// the positionProjectFile licence item.
        /// </summary>
        public bool CanSaveFileTransform
        {
            get
            {
                return CheckForLicenceItem(keyPositionProjectFile);
            }
        }
        #endregion Convenience

        #region Private

        /// <summary>
        /// Decodes at most once per instance: later calls return early, so assigning a new
        /// AccessToken afterwards does not change the cached claims or admin flag.
        /// </summary>
        private void EnsureJWTisDecoded()
        {
            if (rexUserJWT != null) return;

            // Decodes the payload with the JWT library's builder configured for HMAC-SHA256 and
            // maps it onto RexJsonWebTokenV2.
            rexUserJWT = new JwtBuilder().WithAlgorithm(new HMACSHA256Algorithm()).Decode<RexJsonWebTokenV2>(AccessToken);

            // Admins get unlimited access
            isAdmin = false;
            // Any authority equal to ROLE_ADMIN, compared case-sensitively, marks the user as
            // admin; the scan stops at the first match.
            foreach (string authority in rexUserJWT.Authorities)
            {
                if (authority.Equals(nameRoleAdmin))
                {
                    isAdmin = true;
                    break;
                }
            }
        }

        private bool CheckForLicenceItem(string licenseItemKey)
        {
            bool trueValue = true;
            EnsureJWTisDecoded();

            if (isAdmin) return true;

            if (rexUserJWT.ComplexAuthorities != null)
            {
                foreach (LicenseItem licenseItem in rexUserJWT.ComplexAuthorities.LicenseItems)
                {
                    // ValueBoolean is a nullable bool, so an item with the right key but a false
                    // or missing value does not match and the scan continues.
                    if (licenseItem.Key.Equals(licenseItemKey) && licenseItem.ValueBoolean == trueValue)
                    {
                        return true;
                    }
                }
            }

            // Also reached when the token carries no complex_authorities at all.
            return false;
        }

        #endregion Private
    }
}
