/*
 * Models a unit of queued work: typed input and output, its current state, lock holder and lock
 * timing, duration limits, error text, and a time-ordered history of state changes. The copy
 * constructor copies each property onto the new instance.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace Welravo.Shared.Models
{
    public class WorkItem<TInput, TOutput>
    {
        public WorkItem()
        {
        }

        /// <summary>
        /// Reference values are shared, not cloned. The copy and the original point at the same
        /// StateTransitionRecords list, so a record added through one shows in the other; the same
        /// holds for reference-type input and output.
        /// </summary>
        public WorkItem(WorkItem<TInput, TOutput> original)
        {
            Name = original.Name;
            Id = original.Id;
            Type = original.Type;
            State = original.State;
            ParentId = original.ParentId;
            CurrentLockHolder = original.CurrentLockHolder;
            SubmittedAt = original.SubmittedAt;
            EndedAt = original.EndedAt;
            LastLockedAt = original.LastLockedAt;
            StateTransitionRecords = original.StateTransitionRecords;
            MaxExecutionDurationInSeconds = original.MaxExecutionDurationInSeconds;
            MaxLockDurationInSeconds = original.MaxLockDurationInSeconds;
            Error = original.Error;
            InputDetails = original.InputDetails;
            OutputDetails = original.OutputDetails;

        }

        public string Id { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// Serialized by name, such as "Running", rather than as a number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public WorkItemState State { get; set; }

        public string ParentId { get; set; }

        public string CurrentLockHolder { get; set; }

        public DateTimeOffset SubmittedAt { get; set; }

        public DateTimeOffset? EndedAt { get; set; }

        public DateTimeOffset? LastLockedAt { get; set; }

        public int MaxLockDurationInSeconds { get; set; }

        public int MaxExecutionDurationInSeconds { get; set; }

        public string Error { get; set; }

        public TInput InputDetails { get; set; }

        public TOutput OutputDetails { get; set; }

        /// <summary>
        /// Keeps records ordered by their time key, and throws ArgumentException when a second
        /// record is added under a time already present.
        /// </summary>
        public SortedList<DateTimeOffset, WorkItemStateTransitionRecord> StateTransitionRecords { get; set; } = new SortedList<DateTimeOffset, WorkItemStateTransitionRecord>();
    }
}
