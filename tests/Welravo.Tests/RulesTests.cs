/*
 * Checks the validation rules of the shared request models and the in-memory worker tracker
 * without starting any process. Validate() throws ArgumentException for a bad field. The tracker
 * is built from an in-memory configuration whose "Limits:WorkersPerAccount" key sets how many
 * distinct workers an account may have.
 */
using Microsoft.Extensions.Configuration;
using Welravo.Shared;
using Welravo.Shared.Contracts;
using Welravo.Shared.Models;
using Xunit;

namespace Welravo.Tests;

public class RulesTests
{
    [Fact]
    public void StateTransitions_AllowOnlyTheListedOnes()
    {
        // Submitted to Running is allowed; Submitted to Succeeded skips Running and Succeeded to
        // Running moves out of Succeeded, and both are refused.
        new WorkItemStateTransitionRecord() { From = WorkItemState.Submitted, To = WorkItemState.Running }.Validate();
        Assert.Throws<ArgumentException>(() => new WorkItemStateTransitionRecord() { From = WorkItemState.Submitted, To = WorkItemState.Succeeded }.Validate());
        Assert.Throws<ArgumentException>(() => new WorkItemStateTransitionRecord() { From = WorkItemState.Succeeded, To = WorkItemState.Running }.Validate());
    }

    [Fact]
    public void WorkItemRequests_NeedANameAndAReason_AndValidateTheirInput()
    {
        var done = new WorkItemCompletionRequest<string>() { Reason = "finished", IsSuccess = true };
        done.Validate();
        // A whitespace-only Reason is refused.
        Assert.Throws<ArgumentException>(() => new WorkItemCompletionRequest<string>() { Reason = " " }.Validate());

        // The outer request validates its InputDetails as well: the third case has a good name but
        // an inner request with no Reason, and it still throws.
        new WorkItemRequest<WorkItemCompletionRequest<string>>() { Name = "build", InputDetails = done }.Validate();
        Assert.Throws<ArgumentException>(() => new WorkItemRequest<WorkItemCompletionRequest<string>>() { Name = "", InputDetails = done }.Validate());
        Assert.Throws<ArgumentException>(() => new WorkItemRequest<WorkItemCompletionRequest<string>>()
        {
            Name = "build",
            InputDetails = new WorkItemCompletionRequest<string>()
        }.Validate());
    }

    [Fact]
    public void WebAppCreationRequest_NeedsAUrlFriendlyName_AndKeepsEachLengthLimit()
    {
        // Each field sits exactly at its limit (Description 100, PathPrefix 100, Language 20), so
        // Request() passes, and one more character in any field fails; "shop-1_a" uses every
        // allowed kind of character.
        WebAppCreationRequest Request() => new() { ApplicationName = "shop-1_a", Description = new string('d', 100), PathPrefix = new string('p', 100), Language = new string('l', 20) };
        Request().Validate();

        // The message must name the changed field, so a failure raised by some other field would
        // not satisfy the check.
        void Refused(Action<WebAppCreationRequest> change, string field)
        {
            var request = Request();
            change(request);
            Assert.Contains(field, Assert.Throws<ArgumentException>(request.Validate).Message);
        }
        // '/' is neither a letter, a digit, '-' nor '_'.
        Refused(request => request.ApplicationName = "my/shop", "applicationName");
        Refused(request => request.Description += "d", "description");
        Refused(request => request.PathPrefix += "p", "pathPrefix");
        Refused(request => request.Language += "l", "language");
    }

    [Fact]
    public async Task WorkerTracker_AtTheLimit_LetsAKnownWorkerBeatButNotANewOne()
    {
        var tracker = new InMemoryWorkerTracker(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string> { ["Limits:WorkersPerAccount"] = "1" }).Build());
        WorkerInfo Worker(string instanceId) => new() { AccountId = "account", InstanceId = instanceId };

        await tracker.RecordHeartbeatAsync("account", Worker("first"));
        // A second beat from an already-known worker is accepted at the limit of 1.
        await tracker.RecordHeartbeatAsync("account", Worker("first"));
        await Assert.ThrowsAsync<ArgumentException>(() => tracker.RecordHeartbeatAsync("account", Worker("second")));
        // A worker whose info names "account" is refused when it beats for another account id.
        await Assert.ThrowsAsync<ArgumentException>(() => tracker.RecordHeartbeatAsync("other-account", Worker("third")));
        // After the refusals the tracker still holds only the first worker.
        Assert.Equal("first", Assert.Single(await tracker.GetActiveWorkersAsync("account")).WorkerInfo.InstanceId);
    }

    [Fact]
    public async Task WorkerTracker_KeepsTheLimit_ForNewWorkersBeatingAtOnce_AndAfterItIsLowered()
    {
        WorkerInfo Worker(string instanceId) => new() { AccountId = "account", InstanceId = instanceId };
        // A hundred rounds make the race between simultaneous first beats likely to show.
        for (var round = 0; round < 100; round++)
        {
            var configuration = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string> { ["Limits:WorkersPerAccount"] = "2" }).Build();
            var tracker = new InMemoryWorkerTracker(configuration);
            // The barrier holds all eight tasks until each is ready and then releases them
            // together; LongRunning gives each its own thread, so the eight blocking waits do not
            // depend on the thread pool growing.
            using var start = new Barrier(8);
            var beats = Enumerable.Range(0, 8).Select(worker => Task.Factory.StartNew(() =>
            {
                start.SignalAndWait();
                return tracker.RecordHeartbeatAsync("account", Worker($"w{worker}"));
            }, TaskCreationOptions.LongRunning).Unwrap()).ToList();
            await Assert.ThrowsAnyAsync<ArgumentException>(() => Task.WhenAll(beats));
            // Exactly two of the eight new workers get in at a limit of 2, however the beats
            // interleave.
            Assert.Equal(2, beats.Count(beat => beat.IsCompletedSuccessfully));

            // The tracker's configuration object is changed in place after the tracker was built
            // from it.
            configuration["Limits:WorkersPerAccount"] = "1";
            // With two workers already active, a new one is refused once the limit is lowered to
            // 1.
            await Assert.ThrowsAsync<ArgumentException>(() => tracker.RecordHeartbeatAsync("account", Worker("late")));
        }
    }
}
