/*
 * Converts a finished UnityWebRequest's HTTP status into a RexApiResponseCode by direct numeric
 * cast, returning GenericError if reading or converting it throws.
 */
using System;
using UnityEngine.Networking;

namespace PelteRel.Rex.Web
{
    public static class Utils
    {
        public static RexApiResponseCode GetResponseCode(UnityWebRequest request)
        {
            try
            {
                return (RexApiResponseCode)request.responseCode;
            }
            catch(Exception)
            {
                return RexApiResponseCode.GenericError;
            }
        }
    }
}
