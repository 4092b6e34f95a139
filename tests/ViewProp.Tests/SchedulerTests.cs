/*
 * Checks WorkItemQueue batching and the per-code limit on repeated event log entries.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;
using ViewProp;

public class SchedulerTests
{
    [Fact]
    public void QueueRequestBatchesUntilFullOrActionChanges()
    {
        WorkItemQueue queue = new WorkItemQueue();

        // With a batch size of 2, the first request is held in an open batch and nothing is queued
        // yet.
        queue.QueueRequest(new RequestInfo(ActionType.Spot, "a"), 2, 1000);
        Assert.Equal(0, queue.QueueCount);
        queue.QueueRequest(new RequestInfo(ActionType.Spot, "b"), 2, 1000);
        queue.QueueRequest(new RequestInfo(ActionType.Spot, "c"), 2, 1000);
        // "b" fills the Spot batch, so two items are queued. "c" starts a new batch, and the
        // DeleteSpot request "d" flushes it because the action changed.
        queue.QueueRequest(new RequestInfo(ActionType.DeleteSpot, "d"), 2, 1000);
        Assert.Equal(2, queue.QueueCount);

        WorkItem full = queue.Dequeue(0);
        WorkItem flushed = queue.Dequeue(0);
        Assert.Equal(ActionType.Spot, full.Action);
        Assert.Equal(2, full.Count);
        Assert.Equal(ActionType.Spot, flushed.Action);
        Assert.Equal("c", Assert.Single(flushed.RequestInfoList).Line);
        // "d" stays in its still-open batch, so after both flushed items are taken nothing is left
        // to dequeue.
        Assert.Null(queue.Dequeue(0));
    }

    // Mono writes event log entries as files when MONO_EVENTLOG_TYPE names a local folder.
    [Fact]
    public void EventWritesACodeOncePerWindow()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);

        Log.Event("first", EventLogEntryType.Error, LogCode.EnqueueError);
        // The second entry with the same LogCode falls inside the window and is dropped, but a
        // different code is still written.
        Log.Event("repeat", EventLogEntryType.Error, LogCode.EnqueueError);
        Log.Event("other", EventLogEntryType.Error, LogCode.ConsumerThreadException);

        // Entries may land in nested folders, so all files are read recursively.
        string written = string.Join("\n", Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(File.ReadAllText));
        Assert.Contains("first", written);
        Assert.DoesNotContain("repeat", written);
        Assert.Contains("other", written);
    }
}
