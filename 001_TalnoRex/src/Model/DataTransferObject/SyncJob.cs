/*
 * Settings and running state of one sync job: roots and paths, the mode held in Type, the
 * IgnoreNewerThen cutoff used when restoring archives, and a Status and Protocol created in the
 * constructor and shared by every operation on the job.
 */
using System;
using System.Collections.Concurrent;
using TalnoRex.Model;
using TalnoRex.Model.DataTransferObject.Sync;
using ZetaLongPaths;
using Synchronize = TalnoRex.Model.DataTransferObject.Sync.Synchronize;

namespace TalnoRex.Model.DataTransferObject
{
    public class SyncJob
    {
        public SyncJob()
        {
            Protocol = new ConcurrentBag<ProtocolItem>();
            Status = new Status();
        }

        public ulong Id { get; set; }

        public String SinkRoot { get; set; }
        public String SourceRoot { get; set; }

        public String SinkPath { get; set; }
        public String SourcePath { get; set; }
        
        public bool UseShadowCopy { get; set; }

        /// <summary>
        /// A ConcurrentBag, so concurrent Add calls from operations need no lock.
        /// </summary>
        public ConcurrentBag<ProtocolItem> Protocol { get; }

        public ISyncModus Type { get; set; }

        public bool CopyOnly { get; set; } = true;
        public String ArchiveSchema { get; set; }

        public DateTime IgnoreNewerThen { get; set; }

        public Status Status { get; set; }
    }
}
