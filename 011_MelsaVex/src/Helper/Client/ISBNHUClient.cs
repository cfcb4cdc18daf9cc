using System;
using MelsaVex.Helper.Utility;

namespace MelsaVex.Helper.Client
{
    /// <summary>
    /// This machine as an ITD client.
    /// </summary>
    public static class ISBNHUClient
    {
        /// <summary>The client id: the system UUID as text.</summary>
        public static string GetID()
        {
            Guid uuid = ISBNHUUtility.GetLocalSystemUUID();
            return (uuid == Guid.Empty) ? string.Empty : uuid.ToString();
        }
    }
}
