// Stand-in for the issue server that GCJobDocument.UploadIssues reaches through IIssueDataStore.
// The real server is a remote issue tracking service that cannot be had here; this one keeps the
// issues and the names and sizes of their attachments in memory. It is compiled into the tests only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Framework.Services;

namespace Brimeto.IssueServer
{
    public class InMemoryIssueServer : IIssueDataStore
    {
        public sealed class StoredIssue
        {
            public TAMIssueItem Item;
            public DateTime Uploaded;
            public readonly List<AttachmentFileInfo> Attachments = new List<AttachmentFileInfo>();
        }

        public readonly Dictionary<Guid, StoredIssue> Issues = new Dictionary<Guid, StoredIssue>();

        // A new item gets a new id; an item sent with a known id replaces the stored one.
        public bool UploadIssue(TAMIssueItem issue, ref Guid issueId)
        {
            StoredIssue stored;
            if (!Issues.TryGetValue(issueId, out stored))
            {
                issueId = Guid.NewGuid();
                stored = Issues[issueId] = new StoredIssue();
            }
            stored.Item = issue;
            stored.Uploaded = DateTime.Now;
            return true;
        }

        public Guid QueryForIssueId(Guid syncId, out DateTime remoteDate)
        {
            foreach (KeyValuePair<Guid, StoredIssue> issue in Issues)
            {
                if (issue.Value.Item.SyncID == syncId)
                {
                    remoteDate = issue.Value.Uploaded;
                    return issue.Key;
                }
            }
            remoteDate = DateTime.MinValue;
            return Guid.Empty;
        }

        public bool UploadAttachment(Guid issueId, string fileName, ref Guid photoIssueId)
        {
            StoredIssue stored;
            if (!Issues.TryGetValue(issueId, out stored))
            {
                return false;
            }
            photoIssueId = Guid.NewGuid();
            stored.Attachments.Add(new AttachmentFileInfo
            {
                Name = Path.GetFileName(fileName),
                Size = new FileInfo(fileName).Length,
                IssueId = photoIssueId
            });
            return true;
        }

        public List<AttachmentFileInfo> QueryForIssuePhotos(Guid issueId)
        {
            StoredIssue stored;
            return Issues.TryGetValue(issueId, out stored) ? stored.Attachments.ToList() : new List<AttachmentFileInfo>();
        }
    }
}
