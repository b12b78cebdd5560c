using System;
using System.Collections.Generic;
using Brimeto.TELMELIX.Framework.Data;

namespace Brimeto.TELMELIX.Framework.Services
{
    /// <summary>
    /// The issue server that GCJobDocument.UploadIssues talks to; the caller hands it in.
    /// </summary>
    public interface IIssueDataStore
    {
        Guid QueryForIssueId(Guid syncId, out DateTime remoteDate);
        List<AttachmentFileInfo> QueryForIssuePhotos(Guid issueId);
        bool UploadIssue(TAMIssueItem issue, ref Guid issueId);
        bool UploadAttachment(Guid issueId, string fileName, ref Guid photoIssueId);
    }

    public class AttachmentFileInfo
    {
        public string Name { get; set; }
        public long Size { get; set; }
        public Guid IssueId { get; set; }
    }
}
