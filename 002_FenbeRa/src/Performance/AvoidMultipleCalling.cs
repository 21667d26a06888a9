/*
 * Collects reflective calls to a caller's methods and runs them later in one batch. Call looks up
 * a public method of CallerType by name. It either invokes that method at once or queues it in a
 * group keyed by its MethodInfo. Process then runs only the highest-Weight records of each group
 * and empties the queue.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

namespace FenbeRa.Performance
{
	public class AvoidMultipleCalling<CallerType> where CallerType : class, ICaller
    {
        /// <summary>
        /// True only while Process runs, so methods called by invoked methods run at once instead
        /// of being queued into lists that Process is iterating.
        /// </summary>
        bool firstChanceProcess;
        CallerType caller;
        bool onlyPlus1 = true;
        List<List<RecordOfCalling>> callers = new List<List<RecordOfCalling>>();

		public AvoidMultipleCalling(CallerType caller, Boolean allowThis = true) {
			this.caller = caller;
            this.onlyPlus1 = allowThis;
		}
		public void Call(String methodName, Object[] args = null) {
			var methodInfo = typeof(CallerType).GetMethod(methodName);
			if (methodInfo == null) {
				return;
			}
			if (firstChanceProcess || !onlyPlus1) {
				methodInfo.Invoke(caller, args);
				return;
			}
			foreach (var group in callers) {
				// Groups are matched by MethodInfo; a caller already recorded, compared by
				// reference, is not added again, so its first arguments are kept.
				if (group[0].ID() == methodInfo) {
                    var alreadyContainsCaller = false;
                    foreach (var item in group)
                    {
                        if ((object)item.Caller() == (object)this.caller)
                        {
                            alreadyContainsCaller = true;
                            break;
                        }
                    }
                    if (!alreadyContainsCaller)
                    {
                        group.Add(new RecordOfCalling(caller, methodInfo, args));
                    }
					return;
				}
			}
            List<RecordOfCalling> newGroup = new List<RecordOfCalling>();
            newGroup.Add(new RecordOfCalling(caller, methodInfo, args));
            this.callers.Add(newGroup);
			return;
		}
		public void Process() {
			if (firstChanceProcess) return;
			firstChanceProcess = true;
			foreach (var group in callers) {
				// Ties are all kept: weights 3, 5, 5 leave both records of weight 5, and starting
				// at Int32.MinValue lets even that weight qualify.
				var maxWeight = Int32.MinValue;
				var maxRecords = new List<RecordOfCalling>();
				foreach (var record in group) {
					var weight = record.Caller().Weight;
					if (maxWeight == weight) {
						maxRecords.Add(record);
					} else if (maxWeight < weight) {
						maxWeight = weight;
						maxRecords.Clear();
						maxRecords.Add(record);
					}
				}
				group.Clear();
				foreach (var record in maxRecords) {
					record.ID().Invoke(record.Caller(), record.Argument());
				}
			}
			// Empties the queue so the next batch starts fresh; resetting the flag afterwards
			// makes Call queue again.
			callers.Clear();
			firstChanceProcess = false;
		}
	}
}
