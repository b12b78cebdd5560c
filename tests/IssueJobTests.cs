/*
 * Exercises the job document's inspection-issue workflow against real job files in a temporary
 * folder. Each test writes points through TestJob, Caller.Measure or MarkSent. The Generate helper
 * then reopens the job, registers its points with the inspection data manager and asks the
 * document for issue items. The tests check which failed inspections and markup points become
 * items, and each item's status, creation time, subject, content and photos. They also check that
 * issue ids and photo records survive a reopen, and that a second upload to an in-memory server
 * stores nothing new.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.IssueServer;
using Brimeto.TELMELIX.Framework.Data;
using Xunit;

namespace Brimeto.TELMELIX.Data.JobData.Tests
{
    public class IssueJobTests
    {
        /// <summary>
        /// Short aliases keep the long Measure argument lists readable; Fail maps to the Failed
        /// member.
        /// </summary>
        private const jobInspectionResultType Pass = jobInspectionResultType.Pass;
        private const jobInspectionResultType Fail = jobInspectionResultType.Failed;

        // Opens the job again, hands its points to the inspection data manager and builds the issue items.
        private static List<TAMIssueItem> Generate(TestJob job)
        {
            // A null design registers no run, pipe or node, so the manager gets only the reopened
            // job's points; Init reopens, so anything set earlier on job.Doc is read back from the
            // file.
            Caller.Init(job, null);
            Assert.True(job.Doc.GenerateTAMIssueItems());
            return job.Doc.GetCurrentTAMIssueItems().ToList();
        }

        /// <summary>
        /// Writes an issue record with bSentToServer set, so the point's issue reads back as
        /// already sent; the reinspection and already-sent cases below build on it.
        /// </summary>
        private static void MarkSent(TestJob job, GCJobPoint point, Guid issueId)
        {
            Assert.True(job.Doc.SetAttributeValue(point, PointAttributes.InspectionResultIssue,
                new JOB_INSPECTION_RESULT_ISSUE { gIssueId = issueId, bSentToServer = true, issueDateTime = new SYSTEMTIME(Caller.Start) }));
        }

        // A failed inspection and an issue markup point.
        [Fact]
        public void IssueItemsAreBuiltFromFailedInspectionsAndMarkupPoints()
        {
            using (TestJob job = new TestJob())
            {
                // The failed point's sync id tells its item apart from the markup item, whose
                // group gets its own random sync id.
                Guid sync = Guid.NewGuid();
                Caller.Measure(job, "M1", 10, 0, Guid.NewGuid(), sync, Fail, 1);
                GCJobPoint mark = job.AddPoint("MARK-1", 5, 5, 0);
                ShapeAttributeMap map = new ShapeAttributeMap();
                // The description names the issue markup code, and the code record attached below
                // supplies the Text and Photo values the general item is expected to carry.
                map[PointAttributes.Description] = FxlFile.IssueMarkupCodeName;
                map[PointAttributes.CreatedTime] = Caller.Start;
                map[PointAttributes.GpsRawData] = new JOB_GPS_RAW_DATA { dLatitude = 0.7, dLongitude = -1.4, dHeight = 210 };
                map[PointAttributes.InspectionResultGroup] = new JOB_INSPECTION_RESULT_GROUP { gSyncId = Guid.NewGuid(), wzNote = "" };
                Assert.True(job.Doc.SetAttributeValues(mark, map));
                FxlCodeAttribute markup = new FxlCodeAttribute(FxlFile.IssueMarkupCodeName, FXLFILE_FEATURE.Point);
                FXLStringAttribute text = new FXLStringAttribute { m_sName = "Text" };
                text.SetUserValue("Broken lid");
                FXLPhotoAttribute photo = new FXLPhotoAttribute { m_sName = "Photo" };
                photo.SetUserValue("lid.jpg");
                markup.AppendAttribute(text);
                markup.AppendAttribute(photo);
                Assert.True(new FxlJobFileHandler().AddFxlCodeToPointRecord(mark, markup));

                List<TAMIssueItem> items = Generate(job);

                // One item per source: the failed M1 gives an OPEN item, and the markup point
                // gives the other, with its photo list from Photo, its content from Text and a
                // subject containing the point name.
                Assert.Equal(2, items.Count);
                Assert.Equal("OPEN", items.Single(i => i.SyncID == sync).StatusVal);
                TAMIssueItem general = items.Single(i => i.SyncID != sync);
                Assert.Equal(new[] { "lid.jpg" }, general.Photos);
                Assert.Contains("Broken lid", general.ContentVal);
                Assert.Contains("MARK-1", general.SubjectVal);
                // Reopening forces a read from disk, so a queued count of two shows that
                // generating the items left both issues queued in the saved job.
                job.Reopen();
                Assert.Equal(2, job.Doc.GetNumberOfQueuedInspectionIssues());
            }
        }

        /// <summary>
        /// The issue id, send time and per-photo id written through the item must read back after a
        /// reopen.
        /// </summary>
        [Fact]
        public void IssueIdTimeAndPhotosAreRecordedOnThePoint()
        {
            using (TestJob job = new TestJob())
            {
                // Photos are passed as a semicolon-terminated list, while the photo info call
                // below names the bare file p1.jpg.
                Caller.Measure(job, "M1", 10, 0, Guid.NewGuid(), Guid.NewGuid(), Fail, 1, "p1.jpg;");
                TAMIssueItem item = Generate(job).Single();
                Guid issueId = Guid.NewGuid(), photoId = Guid.NewGuid();
                DateTime sent = new DateTime(2024, 5, 2, 9, 30, 15);
                // Nothing else sets the sent flag, so reading sentToServer back as true means
                // SetItemIssueInfo is expected to set it.
                Assert.True(job.Doc.SetItemIssueInfo(item, issueId, sent));
                Assert.True(job.Doc.SetItemIssuePhotoInfo(item, "p1.jpg", photoId, sent));
                job.Reopen();

                Guid readId = Guid.Empty;
                DateTime readTime = DateTime.MinValue;
                bool sentToServer = false;
                Assert.True(job.Doc.GetItemIssueInfo(item, ref readId, ref readTime, ref sentToServer));
                Assert.Equal(issueId, readId);
                Assert.Equal(sent, readTime);
                Assert.True(sentToServer);
                ListStore store = new ListStore();
                Assert.True(job.Doc.LoadShapeObjects(store, null));
                // The photo record is read straight from the point's attribute array, and exactly
                // one entry is expected.
                JOB_INSPECTION_RESULT_ISSUE_PHOTO photo = ((JOB_INSPECTION_RESULT_ISSUE_PHOTO[])Caller.Find(store.Points, "M1")[PointAttributes.InspectionResultIssuePhotos]).Single();
                Assert.Equal("p1.jpg", photo.wzPhoto);
                Assert.Equal(photoId, photo.gPhotoIssueId);
            }
        }

        // Uploading twice stores the issue and its photo once and marks the item as sent.
        [Fact]
        public void IssuesAndPhotosAreUploadedOnce()
        {
            using (TestJob job = new TestJob())
            {
                // The photo file sits in the folder later passed to UploadIssues; four arbitrary
                // bytes are enough for it to be attached.
                File.WriteAllBytes(Path.Combine(job.Folder, "p1.jpg"), new byte[] { 1, 2, 3, 4 });
                Caller.Measure(job, "M1", 10, 0, Guid.NewGuid(), Guid.NewGuid(), Fail, 1, "p1.jpg;");
                TAMIssueItem item = Generate(job).Single();
                InMemoryIssueServer server = new InMemoryIssueServer();
                List<int> progress = new List<int>();
                bool showPhotoError;

                Assert.True(job.Doc.UploadIssues(server, job.Folder, (done, total) => progress.Add(done), out showPhotoError));
                Assert.False(showPhotoError);
                // The first upload's timestamp is kept so the second call can be shown not to
                // store the issue again.
                DateTime uploaded = server.Issues.Values.Single().Uploaded;
                Assert.True(job.Doc.UploadIssues(server, job.Folder, (done, total) => progress.Add(done), out showPhotoError));

                // Only the done count is recorded, so two zeros mean each of the two calls
                // reported progress once, with 0 done.
                Assert.Equal(new[] { 0, 0 }, progress);
                KeyValuePair<Guid, InMemoryIssueServer.StoredIssue> stored = server.Issues.Single();
                Assert.Equal(uploaded, stored.Value.Uploaded);
                Assert.Equal("p1.jpg", stored.Value.Attachments.Single().Name);
                // After upload nothing is queued and a fresh Generate yields no items, so a sent
                // issue is not rebuilt.
                Assert.Equal(0, job.Doc.GetNumberOfQueuedInspectionIssues());
                Assert.Empty(Generate(job));
                Guid issueId = Guid.Empty;
                DateTime time = DateTime.MinValue;
                bool sent = false;
                Assert.True(job.Doc.GetItemIssueInfo(item, ref issueId, ref time, ref sent));
                Assert.True(sent);
                // The id stored on the point is the key the server filed the issue under.
                Assert.Equal(stored.Key, issueId);
            }
        }

        /// <summary>
        /// Checks IsIssueToBeUploaded for an unsent failure, a pass, and a reinspected design
        /// object whose earlier failure was sent and which later passed.
        /// </summary>
        [Fact]
        public void IssuesStillToBeUploadedAreRecognised()
        {
            using (TestJob job = new TestJob())
            {
                Guid reinspected = Guid.NewGuid(), sync = Guid.NewGuid();
                Caller.Measure(job, "F", 10, 0, Guid.NewGuid(), Guid.NewGuid(), Fail, 1);
                Caller.Measure(job, "P", 20, 0, Guid.NewGuid(), Guid.NewGuid(), Pass, 2);
                // R1 and R2 share design object and sync id, so R2 is a later inspection of the
                // same issue. R1's issue is marked sent, yet R2 passing is still expected to need
                // an upload.
                MarkSent(job, Caller.Measure(job, "R1", 30, 0, reinspected, sync, Fail, 3), Guid.NewGuid());
                Caller.Measure(job, "R2", 30, 0, reinspected, sync, Pass, 4);
                // A linked point of an inspection that was never measured is left out of the sync table.
                ShapeAttributeMap linked = new ShapeAttributeMap();
                linked[PointAttributes.DataGroup] = jobDataGroup.gInspectionMeasured;
                linked[PointAttributes.LinkedResultID] = new JOB_LINKED_RESULT_ID { gInspectionID = Guid.NewGuid() };
                Assert.True(job.Doc.SetAttributeValues(job.AddPoint("L", 50, 0, 0), linked));
                // Queries must use the returned point instances, since these are the ones handed
                // to the manager.
                List<IGCPoint> points = Caller.Init(job, null);
                JobInspectionDataManager manager = Caller.Manager(job);

                Assert.True(manager.IsIssueToBeUploaded(Caller.Find(points, "F")));
                Assert.False(manager.IsIssueToBeUploaded(Caller.Find(points, "P")));
                Assert.True(manager.IsIssueToBeUploaded(Caller.Find(points, "R2")));
            }
        }

        /// <summary>
        /// Of four sync groups only two yield items: the unsent failure F and the reinspected group
        /// R. The pass P and the already-sent failure S yield none.
        /// </summary>
        [Fact]
        public void IssueItemRules()
        {
            using (TestJob job = new TestJob())
            {
                Guid passed = Guid.NewGuid(), failed = Guid.NewGuid(), reinspected = Guid.NewGuid(), alreadySent = Guid.NewGuid();
                Caller.Measure(job, "P", 10, 0, Guid.NewGuid(), passed, Pass, 1);
                Caller.Measure(job, "F", 20, 0, Guid.NewGuid(), failed, Fail, 2);
                Guid pipe = Guid.NewGuid();
                MarkSent(job, Caller.Measure(job, "R1", 30, 0, pipe, reinspected, Fail, 3), Guid.NewGuid());
                Caller.Measure(job, "R2", 30, 0, pipe, reinspected, Pass, 4);
                MarkSent(job, Caller.Measure(job, "S", 40, 0, Guid.NewGuid(), alreadySent, Fail, 5), Guid.NewGuid());

                List<TAMIssueItem> items = Generate(job);

                Assert.Equal(2, items.Count);
                TAMIssueItem open = items.Single(i => i.SyncID == failed);
                Assert.Equal("OPEN", open.StatusVal);
                // The open item's creation date is F's CreatedTime, Start plus the minute 2 passed
                // to Measure; the closed item has none.
                Assert.Equal(Caller.Start.AddMinutes(2), open.CreationDateVal);
                TAMIssueItem closed = items.Single(i => i.SyncID == reinspected);
                Assert.Equal("CLOSED", closed.StatusVal);
                Assert.Null(closed.CreationDateVal);
            }
        }
    }
}
