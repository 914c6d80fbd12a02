/*
 * Records one state change of a work item and checks it against a fixed table of allowed moves.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using static Welravo.Shared.Models.WorkItemTransition;
using Seven.Common.Models.Services;

namespace Welravo.Shared.Models
{
    public class WorkItemStateTransitionRecord : Validatable
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public WorkItemState From;

        [JsonConverter(typeof(StringEnumConverter))]
        public WorkItemState To;

        public DateTimeOffset At;

        public string Reason;

        public override void Validate()
        {
            // Allowed moves are Submitted to Running, Paused to Running, and Running to Paused,
            // Running, Failed or Succeeded. Succeeded, Failed and Expired have no entry and allow
            // no move out, and nothing leads into Submitted or Expired. For example, Submitted to
            // Paused throws "Invalid State Transition from: Submitted to:Paused".
            if (!WorkItemTransition.ValidTransitions.ContainsKey(From) ||
                !WorkItemTransition.ValidTransitions[From].Contains(To))
            {
                throw new ArgumentException($"Invalid State Transition from: {From} to:{To}");
            }
        }
    }

    public static class WorkItemTransition
    {
        public enum WorkItemStateTransitionReason
        {
            PeekLock,
            ExtendLock,
            Expiry,
            Success,
            Failure
        }

        public static Dictionary<WorkItemState, HashSet<WorkItemState>> ValidTransitions = new Dictionary<WorkItemState, HashSet<WorkItemState>>()
        {
            {
                WorkItemState.Running, new HashSet<WorkItemState>(){ WorkItemState.Paused, WorkItemState.Running, WorkItemState.Failed, WorkItemState.Succeeded }
            },
            {
                WorkItemState.Submitted, new HashSet<WorkItemState>(){ WorkItemState.Running }
            },
            {
                WorkItemState.Paused, new HashSet<WorkItemState>(){ WorkItemState.Running }
            }
        };

    }
}
