/*
 * Plain data holders for a device's auto-lock state and for certificate files, their headers, send
 * progress and timestamps. Only the lock status has logic, deriving a group count, a logged-in
 * flag and a membership test from its access-group array.
 */
using System;

namespace Velsavo.Enapi.Models
{
    public class EnapiAutoLockStatus
    {
        public EnapiAutoLock AutoLock { get; set; }
        public byte[] AccessGroups { get; set; }

        /// <summary>
        /// A null AccessGroups array counts as zero groups, so callers never need their own null
        /// check.
        /// </summary>
        public int NbrOfAccessGroups
        {
            get
            {
                if (AccessGroups != null)
                {
                    return AccessGroups.Length;
                }

                return 0;
            }
        }

        /// <summary>
        /// Both conditions must hold, so an Unlocked state with no access groups still reports
        /// false.
        /// </summary>
        public bool IsLoggedIn
        {
            get
            {
                return AutoLock == EnapiAutoLock.Unlocked && NbrOfAccessGroups > 0;
            }

        }

        /// <summary>
        /// Linear scan that stops at the first match, and a null array yields false. For groups {2,
        /// 5}, asking for 5 returns true after two comparisons.
        /// </summary>
        public bool HasAccessGroup(byte accessGroup)
        {
            bool retval = false;

            if (AccessGroups != null)
            { 
                foreach (byte group in AccessGroups)
                {
                    if (accessGroup == group)
                    {
                        retval = true;
                        break;
                    }
                }
            }

            return retval;
        }
    }

    public class EnapiCertificateFile
    {
        public EnapiCertificateFileHeader Header { get; set; }
        public string Filename { get; set; }
        public byte[] Data { get; set; }
    }

    public class EnapiCertificateFileHeader
    {
        public EnapiCertificateType Type { get; set; }
        public uint Timestamp { get; set; }
        public ushort Size { get; set; }
        public ushort Crc { get; set; }
    }

    public class EnapiCertificateSendDataResult
    {
        public ushort NbrOfBytesSent { get; set; }
        public bool Completed { get; set; }
    }

    /// <summary>
    /// Each of the three certificate kinds has a pair of values: an applied timestamp and a
    /// file-header timestamp.
    /// </summary>
    public class EnapiCertificateTimestamps
    {
        public uint RootCertificateAppliedTimestamp { get; set; }
        public uint RootCertificateFileHeaderTimestamp { get; set; }

        public uint ClientCertificateAppliedTimestamp { get; set; }
        public uint ClientCertificateFileHeaderTimestamp { get; set; }

        public uint ClientKeyCertificateAppliedTimestamp { get; set; }
        public uint ClientKeyCertificateFileHeaderTimestamp { get; set; }
    }

}
