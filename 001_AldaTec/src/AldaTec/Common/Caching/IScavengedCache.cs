using System;
using System.Security.Principal;

namespace AldaTec.Common.Caching
{
	/// <summary>
	/// Defines the capacities of a scavenged cache.
	/// </summary>
	public interface IScavengedCache : ICache {
		/// <summary>
		/// Gets a copy of the array of default policies to apply when a user agent adds this cache.
		/// </summary>
		ICacheValuePolicy[] DefaultValuePolicies {
			// Documented as a copy, so changing the returned array does not change the defaults;
			// use SetDefaultValuePolicies.
			get;
		}
		/// <summary>
		/// Sets the array of default policies to apply when a user agent adds this cache.
		/// </summary>
		/// <param name="policies">Array of default policies.</param>
		void SetDefaultValuePolicies(params ICacheValuePolicy[] policies);
		/// <summary>
		/// Gets or sets the current cache scavenger policy.
		/// </summary>
		ICacheScavengerPolicy ScavengerPolicy {
			get;
			set;
		}
		/// <summary>
		/// Gets or sets the scavenger periodic interval.
		/// </summary>
		TimeSpan ScavengingInterval {
			// The period of the scavenging that runs with ScavengingContext.Timer.
			get;
			set;
		}
		/// <summary>
		/// Gets or sets the maximum item count of this cache.
		/// </summary>
		int MaxItemCount {
			get;
			set;
		}
		/// <summary>
		/// Gets or sets the scavenging item count indicating when the <see cref="ScavengeImmediatelyItemCount"/>
		/// threshold is reached.
		/// </summary>
		int ScavengeImmediatelyItemCount {
			// Item count at which scavenging starts at once instead of waiting for the timer.
			get;
			set;
		}
		/// <summary>
		/// Gets or sets the scavenging margin indicating how much below the
		/// <see cref="ScavengeImmediatelyItemCount"/> threshold the scavenging should remove
		/// the items.
		/// </summary>
		float ScavengeImmediatelyMargin {
			// A float margin below the threshold at which removal stops, so each scavenge does not
			// just trim back to the threshold.
			get;
			set;
		}
		/// <summary>
		/// Indicates that the value policies of the
		/// items within the cache must be momentarily disabled while promotion and demotion occurs.
		/// </summary>
		/// <remarks>
		/// Internal promotion and demotion mechanisms switch the internal
		/// environment between subcaches. This operation can be optimized since all policies might not need
		/// to be reinitialized while this operation occurs. For example persisted cache values do not need
		/// to be written during this process. This optimization is added to avoid unnecessary operations
		/// while still following the policy contracts by being disabled during this critical period.
		/// </remarks>
		bool ReinitializeValuePoliciesOnPromotionAndDemotion {
			// When false, value policies are switched off during promotion and demotion instead of
			// being set up again.
			set;
			get;
		}
		/// <summary>
		/// Sets the security identity under which the scavenger should be running (or <c>null</c> to restore default
		/// identity).
		/// </summary>
		WindowsIdentity ScavengerThreadIdentity {
			// Write-only; null restores the default identity of the scavenger thread.
			set;
		}
		/// <summary>
		/// Initializes the cache with all its necessary/optional parameters.
		/// </summary>
		void Init();
	}

	/// <summary>
	/// The context of the scavenging.
	/// </summary>
	[Serializable]
	public enum ScavengingContext {
		/// <summary>
		/// The scavenging is a periodic operation ran congruently with the scavenger timer.
		/// </summary>
		Timer = 0,
		/// <summary>
		/// The scavenging is operation occurring before a put operation.
		/// </summary>
		Put,
		/// <summary>
		/// The scavenging is operation occurring before a persisting operation.
		/// </summary>
		Persist		
	}
}
