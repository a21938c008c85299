/*
 * Mirrors the mail client's messages, events, contacts, tasks, notes and indexed attachments into
 * the system Spotlight index, and opens the matching item when a Spotlight result is chosen. One
 * handler per item type and account turns repository change events into object IDs queued in a
 * scratchpad. A background activity drains those queues, any pending domain deletions and a
 * per-handler descending max-oid cursor in batches, waiting on each Spotlight callback with a
 * timeout. Spotlight item IDs join the profile's application GUID, handler prefix, account ID and
 * oid with '|', so OpenItem can route a result to this profile or to another one. A memory-mapped
 * checkpoint records the item being converted, so an item whose conversion never returned is
 * skipped on the next run.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Foundation;

using AppKit;
using CoreSpotlight;
using NaturalLanguage;
using UniformTypeIdentifiers;
using Resources_MultiResImages = MailClient.Mac.Resources.MultiResImages;

using MailClient.Attachments;
using MailClient.Accounts;
using MailClient.Common.UI.Profiles;
using MailClient.Interop.MailClientApplication;
using MailClient.Storage.Application.Contact;
using MailClient.Storage.Application.Event;
using MailClient.Storage.Application.IndexedAttachment;
using MailClient.Storage.Application.Mail;
using MailClient.Storage.Application.Note;
using MailClient.Storage.Application.Task;
using MailClient.Storage.Contact.Data;
using MailClient.Storage.Data;
using MailClient.Storage.Mail.Data;
using MailClient.Storage.Note.Data;
using MailClient.Storage.Query;
using MailClient.Storage.Schedule.Data;
using MailClient.Storage.Application.Schedule;
using MailClient.Storage.IndexedAttachment.Data;
using MailClient.Storage.AttachmentIndexer;
using  System.IO.MemoryMappedFiles;
using  System.Runtime.InteropServices;
using  System.IO;
using NaturalLanguage.Models;
using NaturalLanguage.Extensions;
using MailClient.Contact;
using MailClient.Common.UI;

namespace MailClient.Mac.Spotlight;

public class SpotlightIndexer
{
	/// <summary>
	/// Created in the constructor with an identifier derived from the bundle; Reschedule
	/// invalidates and reconfigures it whenever isScheduled does not absorb the call.
	/// </summary>
	private NSBackgroundActivityScheduler scheduler;
	/// <summary>
	/// Holds the last scheduler.ShouldDefer value seen by BackgroundHandler; ShouldGiveUpItems
	/// reads it.
	/// </summary>
	private bool shouldDefer;
	/// <summary>
	/// True from the moment Reschedule hands a handler to the scheduler until BackgroundHandler
	/// finishes with nothing requested. While it is true, further Reschedule calls only raise
	/// isRequested. Changed only under scheduleLock.
	/// </summary>
	private bool isScheduled;
	/// <summary>
	/// Raised by every Reschedule and cleared at the start of each background round. If it is set
	/// again by the end of an idle round, the handler loops instead of finishing.
	/// </summary>
	private bool isRequested;
	/// <summary>
	/// Regular cadence in seconds, with tolerance as the slack the scheduler may use around it.
	/// </summary>
	private const double interval = 60;
	private const double tolerance = 20;
	/// <summary>
	/// Shorter cadence used by TriggerBackgroundProcessing when work has just been queued.
	/// </summary>
	private const double shortInterval = 5;
	private const double shortTolerance = 4;
	/// <summary>
	/// Base wait in milliseconds for one Spotlight callback. WaitForEvent multiplies it, so a batch
	/// waits 60 × BatchSize 20 = 1200 ms and a deferred item 60 × 1000 = 60000 ms.
	/// </summary>
	private const int defaultCallbackWaitTimeoutMs = 60;
	/// <summary>
	/// Number of failed rounds in a row after which BackgroundHandler stops looping and falls back
	/// to the regular interval.
	/// </summary>
	private const int maxConsecutiveFailures = 5;
	private const int deferredItemTimeoutMultiplier = 1000;
	/// <summary>
	/// Reset to 0 by any round whose steps all return without an exception, and again when the
	/// backoff triggers.
	/// </summary>
	private int consecutiveFailures;
	private const NSQualityOfService qos = NSQualityOfService.Utility;
	private const NSQualityOfService shortQos = NSQualityOfService.Utility;

	/// <summary>
	/// Handler IDs, which form the second field of Spotlight and domain IDs. AllPrefixes lists them
	/// so the domains of another profile can be rebuilt without its handlers.
	/// </summary>
	internal const string MessagesPrefix = "msg";
	internal const string EventsPrefix = "evt";
	internal const string ContactsPrefix = "con";
	internal const string TasksPrefix = "tsk";
	internal const string NotesPrefix = "not";
	internal const string IndexedAttachmentPrefix = "att";

	/// <summary>
	/// Calls RegisterRepository and UnregisterRepository as accounts appear and disappear.
	/// </summary>
	private AccountRepositoryHelper repositoryHelper;
	/// <summary>
	/// Persistent store for the per-handler max-oid cursors, the deferred index and delete queues,
	/// pending domain deletions and the known account IDs.
	/// </summary>
	private IScratchPad scratchpad;
	private CheckpointManager checkPointManager;
	/// <summary>
	/// Perform and the enqueue methods check this together with uninitializing, to keep writes away
	/// from a scratchpad that is being disposed.
	/// </summary>
	private bool initialized;
	private bool uninitializing;
	/// <summary>
	/// Set when the caller disables the indexer, when Spotlight indexing is unavailable, or on
	/// uninitialization. It stops Resume and TriggerBackgroundProcessing.
	/// </summary>
	private volatile bool disabled;
	/// <summary>
	/// One identifier whose opening waited for program initialization. A later request made before
	/// then replaces it.
	/// </summary>
	private string deferred;
	/// <summary>
	/// Command-line switch that OpenItemInProfile passes to a launched profile and that
	/// PerformDeferredTasks reads back in that process.
	/// </summary>
	private const string SpotlightItemIdArgName = "/open-item";

	// Concerns delegate

	internal static string DeferredIdentifierFromUserActivity => identifierFromUserActivity;

	/// <summary>
	/// Clears the static delegate state so tests can register again.
	/// </summary>
	internal static void ResetDelegateStateForTesting() {
		delegateRegistered = false;
		identifierFromUserActivity = null;
	}

	public static void RegisterDelegate() {
		// The flag makes registration idempotent, so repeated calls attach the handler only once.
		if (delegateRegistered) return;

		Log("Registering Spotlight delegate ");
		var app = NSApplication.SharedApplication;
		app.ContinueUserActivity += new NSApplicationContinueUserActivity(ContinueUserActivity);
		delegateRegistered = true;
	}

	public static void UnregisterDelegate() {
		Log("Unregistering Spotlight delegate");
		var app = NSApplication.SharedApplication;
		// Removing a newly built delegate works because delegates over the same static method
		// compare equal.
		app.ContinueUserActivity -= new NSApplicationContinueUserActivity(ContinueUserActivity);
		delegateRegistered = false;
		identifierFromUserActivity = null;
	}

	/// <summary>
	/// Static because a Spotlight activity can arrive before any indexer instance exists.
	/// </summary>
	private static bool delegateRegistered = false;
	/// <summary>
	/// Holds the last Spotlight identifier received while Instance was null; PerformDeferredTasks
	/// opens and clears it.
	/// </summary>
	private static string identifierFromUserActivity = null;

	public static bool ContinueUserActivity(NSApplication app, NSUserActivity userActivity, AppKit.ContinueUserActivityRestorationHandler handler) {
		Log($"ContinueUserActivity: {userActivity.ActivityType}, keywords: {userActivity.Keywords}");
		// Only Spotlight result activities are claimed. Returning true for them, even when the
		// identifier is missing or opening fails, reports the activity as handled; returning false
		// leaves other activity types to other handlers.
		if (userActivity.ActivityType == (string)CSSearchableItem.ActionType) {
			if (userActivity.UserInfo?[CSSearchableItem.ActivityIdentifier] is NSString identifier) {
				try {
					// Without an instance, the identifier is parked for PerformDeferredTasks of
					// the instance created later.
					if (Instance != null) {
						Instance.OpenItem(identifier.ToString());
					}
					else {
						identifierFromUserActivity = identifier.ToString();
					}
				} catch (System.Exception e) {
					Log($"Failed opening item with spotlight identifier {identifier}: {e}");
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// True while uninitializing or after the scheduler last advised deferral.
	/// </summary>
	protected bool ShouldGiveUpItems => uninitializing || shouldDefer;

	/// <summary>
	/// Virtual so tests can change the callback wait.
	/// </summary>
	protected virtual int CallbackWaitTimeoutMs => defaultCallbackWaitTimeoutMs;

	//
	// Background activity
	//

	protected void Schedule() {
		// Regular interval and tolerance at utility quality of service.
		Reschedule(interval, tolerance, qos);
	}

	protected void Unschedule() {
		Log("Unscheduling background activity.");

		// Invalidating and clearing both flags under the lock means the next Reschedule schedules
		// afresh instead of being absorbed as a request.
		lock (scheduleLock) {
			scheduler.Invalidate();
			isScheduled = false;
			isRequested = false;
		}
	}

	protected void Reschedule(double interval, double tolerance, NSQualityOfService qos) {
		lock (scheduleLock) {
			// Set even when already scheduled, so a running handler does one more round.
			isRequested = true;
			if (isScheduled) {
				// We don't cancel the scheduled task when interval request increases,
				// just instead confirm with the OS at its arrival and reschedule at that point
				// if the flag was set.

				return;
			}

			Log($"Rescheduling background activity with interval: {interval}s, tolerance: {tolerance}s, QoS: {qos}.");

			isScheduled = true;
			// Invalidate drops the earlier registration, so only one BackgroundHandler is
			// registered with this scheduler at a time.
			scheduler.Invalidate();
			scheduler.Interval = interval;
			scheduler.Tolerance = tolerance;
			scheduler.QualityOfService = qos;
			// Each return path of BackgroundHandler calls this completion once: Finished or
			// Deferred.
			scheduler.Schedule(completion => BackgroundHandler(completion));
		}
	}

	protected void BackgroundHandler(NSBackgroundActivityCompletionHandler completion) {
		// Loops until a round does no work and no new request has arrived. Each round runs inside
		// its own autorelease pool, so Objective-C temporaries are released per round rather than
		// when the activity ends.
		while (true) {
			using var pool = new NSAutoreleasePool();

			if (uninitializing) {
				Log("Background activity: Finished (uninitializing)");
				completion(NSBackgroundActivityResult.Finished);
				return;
			}

			// Defer non-urgent background work while energy saver mode is active
			// This observation doesn't seem rock solid. Use anyway.
			if( (shouldDefer = scheduler.ShouldDefer) ) {
				Log("Background activity: Deferred");
				completion(NSBackgroundActivityResult.Deferred);
				return;
			}

			// touched means some step did work and another round should follow; backoff marks that
			// the failure threshold was reached.
			var touched = false;
			var backoff = false;

			try {
				// Cleared before the work, so a trigger that arrives during the round is still
				// visible at its end.
				lock (scheduleLock) {
					isRequested = false;
				}

				// Each round runs pending domain deletions, then queued item deletions, then
				// queued re-indexing, then the max-oid batch pass. Any step that reports work
				// keeps the loop going. An exception skips the remaining steps of the round.
				touched |= PerformDeferredDomainDeletion();
				touched |= PerformDeferredItemDeletion();
				touched |= PerformDeferredItemIndexing();
				touched |= DoIndexingItemsInternal();
				// Reached only when all four steps returned without throwing.
				consecutiveFailures = 0;
			} catch (System.Exception e) {
				consecutiveFailures++;
				Log($"Failed indexing item(s) (failure {consecutiveFailures}/{maxConsecutiveFailures}): {e}");
				
				// After multiple consecutive failures, back off to the long interval to reduce
				// load on the indexer framework. This prevents the rapid failure storms that
				// can cause Spotlight to stop indexing permanently.
				if (consecutiveFailures >= maxConsecutiveFailures) {
					Log("Too many consecutive failures, finishing background activity to back off until next regular interval.");
					consecutiveFailures = 0;
					touched = false;
					backoff = true;
				} else {
					// Below the threshold the loop retries at once. Example: failures 1 to 4 each
					// loop again; the fifth resets the count and backs off.
					touched = true;
				}
			}

			// Checking ShouldDefer again lets a deferral cut the idle path short. A round with
			// work, or one stopped by deferral, continues, and the top of the loop then reports
			// Deferred.
			if (!touched && !uninitializing && !scheduler.ShouldDefer) {
				// Nothing was left to process in this round.
				
				if (backoff) {
					Log("Background activity: Backing off to long interval after too many consecutive failures.");
					// isScheduled must be cleared first; otherwise Reschedule would only set
					// isRequested and return without scheduling the long interval.
					lock (scheduleLock) {
						isScheduled = false;
					}
					Reschedule(interval, tolerance, qos);
					completion(NSBackgroundActivityResult.Finished);
					return;
				}

				Log("Background activity: Finished (Nothing to process)");
				lock (scheduleLock) {
					// A Reschedule made during the round left isRequested set, so the loop runs
					// again instead of finishing.
					if (!isRequested) {
						isScheduled = false;
						completion(NSBackgroundActivityResult.Finished);
						return;
					}
				}
				Log("Background activity: Rescheduled");
			}

			Log("Background activity: Continue");
		}
	}

	private bool WaitForEvent(ManualResetEventSlim pendingCallback, string operationName, int timeoutMultiplier = 1) {
		// Example: a base of 60 ms with multiplier 20 gives 1200 ms. A false result means the
		// callback did not arrive in time, not that Spotlight failed.
		var timeoutMs = CallbackWaitTimeoutMs * timeoutMultiplier;
		if (!pendingCallback.Wait(timeoutMs)) {
			Log($"Timed out waiting for Spotlight callback completion in {operationName} after {timeoutMs}ms.");
			return false;
		}

		return true;
	}

	private static void TrySetEvent(ManualResetEventSlim pendingCallback) {
		// There is nohing we can really do in case the object has been disposed of meanwhile.
		try {
			// A late callback can fire after the waiting method's using block has disposed the
			// event; that case is swallowed.
			pendingCallback.Set();
		}
		catch(System.ObjectDisposedException) {}
	}

	/// <summary>
	/// Walks a snapshot of the handlers. For each one with a stored cursor, it asks for the next
	/// batch below that cursor and waits for the completion before moving on. Returns true when at
	/// least one cursor moved, which keeps BackgroundHandler looping until no cursor moves.
	/// </summary>
	protected virtual bool DoIndexingItemsInternal() {
		var touched = 0;
		Log("Batch processing...");
		var handlersArray = GetHandlers();

		foreach (var handler in handlersArray) {
			// Stops between handlers once suspended or disabled.
			if (!IsRunning) break;

			// Handlers without a stored cursor are skipped; StartUpIndex seeds the cursors.
			if (scratchpad.ReadMaxOid(handler.AccountId, handler.ItemType, out var maxOid)) {
				using var pendingCallback = new ManualResetEventSlim(false);
				using var context = new Context();

				try {
					handler.IndexBatch(maxOid, BatchSize, context, (h, newMaxOid, error) => {
						// touched is shared with the callback thread and passed by ref, so
						// IndexBatchCompleted can flag progress through Interlocked.
						IndexBatchCompleted(h, newMaxOid, error, context, maxOid, handler.AccountId,
								pendingCallback, ref touched);
					});
				}
				catch (System.Exception e) {
					Log($"Failed to start batch indexing for {handler.Id}({handler.ItemType}), account {handler.Account}: {e}");
					// If IndexBatch throws before calling back, the event is set here so the wait
					// below returns at once.
					TrySetEvent(pendingCallback);
				}

				// A timeout ends the whole pass and leaves later handlers, whose cursors are
				// untouched, for the next round.
				if (!WaitForEvent(pendingCallback, nameof(DoIndexingItemsInternal), BatchSize))
					// The index ran dead. Give up.
					return touched != 0;
			}
		}

		Log($"{touched} item(s) indexed in batch processing.");

		return touched != 0;
	}

	/// <summary>
	/// Completion for one batch: decides whether to advance the handler's cursor, and releases the
	/// waiting thread in finally whatever happens.
	/// </summary>
	private void IndexBatchCompleted(IHandler h, ulong newMaxOid, NSError error, 
			Context context, ulong maxOid, string accountId,
			ManualResetEventSlim pendingCallback, ref int touched) {
		try {
			// Returning here leaves the cursor where it was, so the same range is retried in a
			// later round. touched is not changed, so this path does not by itself keep the loop
			// running.
			if (error != null && IsRecoverableError(error)) {
				Log($"Recoverable indexing error, pausing batch processing: {error}, account {h.Account}.");
				// Abort the process. Some recoverable issues are persistent,
				// so a kind of throttling is needed to prevent issue storms.
				return;
			}

			// On an unrecoverable error IndexBatch has already moved newMaxOid past the failed
			// batch, so the write below skips it.
			if (error != null)
				// There is no point in trying another indexing attempt,
				// so we leave it out (report and skip.)
				Log($"Indexing error: {error}. Skipping.");

			// Update the counter
			if (newMaxOid != maxOid) {
				// An unchanged cursor means the handler had nothing below it, so nothing is
				// written and no progress is flagged. Example: cursor 101 over items 100..81 moves
				// to 81 and flags progress; cursor 1 with no items stays at 1.
				Log($"Updating max id to: {newMaxOid}, account {h.Account}, handler {h.Id}({h.ItemType}).");
				// Progress is flagged only if the write reached the scratchpad; Perform returns
				// false during uninitialization.
				if (Perform(pad => pad.WriteMaxOid(accountId, h.ItemType, newMaxOid)))
					Interlocked.Exchange(ref touched, 1);
			}
		} catch (System.Exception e) {
			Log($"Failed completion of batch indexing for {h.Id}({h.ItemType}), account {h.Account}: {e}");
		} finally {
			TrySetEvent(pendingCallback);
		}
	}

	/// <summary>
	/// Retries queued re-index requests one at a time, up to BatchSize per round. Success or an
	/// unrecoverable error removes the entry; a recoverable error keeps it and asks for a
	/// short-interval round. Returns true once any item got its callback in time.
	/// </summary>
	protected virtual bool PerformDeferredItemIndexing() {
        Log("Indexing items...");
        var scratchpadItems = scratchpad.GetDeferredIndexItems(BatchSize);
        var touched = false;

		using var pendingCallback = new ManualResetEventSlim(false);
		var timedOut = false;

        foreach (var item in scratchpadItems)
        {
            var accountId = item.AccountId;
            // Entries whose account or type no longer has a handler are dropped, so they do not
            // stay in the queue.
            var handler = FindHandler(item.ItemType, accountId);

            if (handler == null)
            {
                Log($"No handler found for deferred indexing, removing queued item: {item}");
                Perform(pad => pad.RemoveDeferredIndexItem(accountId, item.ItemType, item.UlongValue));
                continue;
            }

			var oid = item.UlongValue;
            Log($"Retrying deferred indexing of {handler.ItemType}, oid:{oid}, account {handler.Account}");
			// The same event serves every item, so it is reset before each request. Reuse happens
			// only after the previous wait succeeded.
			pendingCallback.Reset();
            handler.RetryIndexItem(oid, error =>
            {
                try
                {
                    // timedOut is captured by reference, so a callback arriving after the loop
                    // gave up sees true. It still removes or keeps the entry by the normal rules.
                    if (timedOut)
                    {
                        Log($"Deferred indexing callback arrived after timeout for {handler.ItemType}, oid:{oid}, account {handler.Account}. Removing item.");
                    }

                    if (error == null)
                    {
                        if (!timedOut)
                        {
                            Log($"Deferred indexing succeeded for {handler.ItemType}, oid:{oid}, account {handler.Account}");
                        }
                        // A null error also arrives when the oid no longer exists, because
                        // RetryIndexItem reports null in that case, so such entries are removed
                        // here.
                        Perform(pad => pad.RemoveDeferredIndexItem(handler.AccountId, handler.ItemType, oid));
                    }
                    else
                    {
                        if (IsRecoverableError(error))
                        {
                            Log($"Deferred indexing failed with recoverable error for {handler.ItemType}, oid:{oid}, account {handler.Account}: {error}");
                            // Keep in queue for future retry
                            TriggerBackgroundProcessing();
                        }
                        else
                        {
                            Log($"Deferred indexing failed with unrecoverable error for {handler.ItemType}, oid:{oid}, account {handler.Account}: {error}");
                            // Remove from queue as the error is unrecoverable
                            Perform(pad => pad.RemoveDeferredIndexItem(handler.AccountId, handler.ItemType, oid));
                        }
                    }
                }
                finally
                {
                    TrySetEvent(pendingCallback);
                }
            });
            // Waits up to 60 × 1000 ms per item. A timeout stops the rest of this batch, and the
            // remaining entries stay queued.
            if (!WaitForEvent(pendingCallback, nameof(PerformDeferredItemIndexing), deferredItemTimeoutMultiplier))
            {
                timedOut = true;
                break;
            }
            // Counts as work whatever the callback decided about the entry.
            touched = true;
        }

        return touched;
    }

	/// <summary>
	/// Does the same for queued deletions as PerformDeferredItemIndexing does for re-indexing, with
	/// an IsRunning check between items.
	/// </summary>
	protected virtual bool PerformDeferredItemDeletion() {
		     Log("Deleting items...");
        var scratchpadItems = scratchpad.GetDeferredDeleteItems(BatchSize);
        var touched = false;

		using var pendingCallback = new ManualResetEventSlim(false);
		var timedOut = false;

        foreach (var item in scratchpadItems) {
			if (!IsRunning) break;

            var accountId = item.AccountId;
            var handler = FindHandler(item.ItemType, accountId);

            if (handler == null) {
                Log($"No handler found for deferred deletion, removing queued item: {item}");
                Perform(pad => pad.RemoveDeferredDeleteItem(accountId, item.ItemType, item.UlongValue));
                continue;
            }

			var oid = item.UlongValue;
            Log($"Retrying deferred deletion of {handler.ItemType}, oid:{oid}, account {handler.Account}");
			pendingCallback.Reset();

            // RetryDeleteItem deletes by the composed Spotlight ID, so it needs only the stored
            // oid and works after the repository item is gone.
            handler.RetryDeleteItem(oid, error =>
            {
                try
                {
                    if (timedOut)
                    {
                        Log($"Deferred deletion callback arrived after timeout for {handler.ItemType}, oid:{oid}, account {handler.Account}. Removing item.");
                    }

                    if (error == null)
                    {
                        if (!timedOut)
                        {
                            Log($"Deferred deletion succeeded for {handler.ItemType}, oid:{oid}, account {handler.Account}");
                        }
                        Perform(pad => pad.RemoveDeferredDeleteItem(handler.AccountId, handler.ItemType, oid));
                    }
                    else
                    {
                        if (IsRecoverableError(error))
                        {
                            Log($"Deferred deletion failed with recoverable error for {handler.ItemType}, oid:{oid}, account {handler.Account}: {error}");
                            // Keep in queue for future retry
                            TriggerBackgroundProcessing();
                        }
                        else
                        {
                            Log($"Deferred deletion failed with unrecoverable error for {handler.ItemType}, oid:{oid}, account {handler.Account}: {error}");
                            // Remove from queue as the error is unrecoverable
                            Perform(pad => pad.RemoveDeferredDeleteItem(handler.AccountId, handler.ItemType, oid));
                        }
                    }
                }
                finally
                {
                    TrySetEvent(pendingCallback);
                }
            });
            // Same 60000 ms per-item limit as deferred indexing.
            if (!WaitForEvent(pendingCallback, nameof(PerformDeferredItemDeletion), deferredItemTimeoutMultiplier)) {
				timedOut = true;
				break;
			}
            touched = true;
        }

        return touched;
	}

	/// <summary>
	/// Starts every pending domain deletion without waiting. Each entry stays in the scratchpad
	/// until its callback succeeds, so a later round can issue it again. Returns true if any were
	/// pending.
	/// </summary>
	protected virtual bool PerformDeferredDomainDeletion() {
		Log("Performing deferred domain deletion(s)...");

		var domainIds = scratchpad.GetAllDomainDeletions();
		foreach(var domainId in domainIds)
			DeleteDomainAsync(domainId);

		return domainIds.Count > 0;
	}

	/// <summary>
	/// Asks for a short-interval run (5 s, tolerance 4 s). If an activity is already scheduled,
	/// this only marks another round as requested.
	/// </summary>
	protected virtual void TriggerBackgroundProcessing() {
		if (disabled || paused) return;

		Log($"[{System.DateTime.Now}] Triggering max id batch processing");
		Reschedule(shortInterval, shortTolerance, shortQos);
	}

	//
	// Initialization
	//

	public static SpotlightIndexer Instance { get; private set; } = null;

	internal static void SetInstanceForTesting(SpotlightIndexer instance) {
		Instance = instance;
	}

	/// <summary>
	/// On repeat calls it returns the existing instance and ignores the new arguments. When disable
	/// is set, it returns null without creating an instance.
	/// </summary>
	public static SpotlightIndexer Initialize(string dbLocation, AccountManager accountManager, bool disable = false, bool disableIndexer = false, bool rebuildIndex = false, bool wipeoutIndex = false) {
		if (disable) {
			System.Diagnostics.Trace.WriteLine("SpotlightIndexer: Not initializing (off)!");
			System.Diagnostics.Trace.WriteLine("SpotlightIndexer: Index inconsistency impending. Consider rebuilding the index when you enable it again.");
			return null;
		}
		
		System.ArgumentNullException.ThrowIfNull(dbLocation);
		var localInstance = Instance;
		if (localInstance == null) {
			localInstance = new SpotlightIndexer(dbLocation, accountManager, disableIndexer, rebuildIndex, wipeoutIndex);
			Instance = localInstance;
		}
		return localInstance;
	}

	public static void Uninitialize() {
		var oldInstance = Instance;
		// Instance is cleared before teardown, so ContinueUserActivity parks identifiers instead
		// of calling into an instance being torn down.
		Instance = null;
		if (oldInstance == null) return;

		oldInstance.UninitializeInternal();
	}

	/// <summary>
	/// The default Spotlight index, shared with every handler through Handler.Index.
	/// </summary>
	private CSSearchableIndex index = CSSearchableIndex.DefaultSearchableIndex;
	/// <summary>
	/// Guards isScheduled, isRequested and the scheduler calls made by Reschedule and Unschedule.
	/// </summary>
	private object scheduleLock = new object();

	/// <summary>
	/// Starts true. StartUpIndex calls Resume after setting up cursors, so no background round is
	/// scheduled before then.
	/// </summary>
	private volatile bool paused = true;
	/// <summary>
	/// Seconds that DeleteAllLocalDomains waits for each domain.
	/// </summary>
	private double domainDeletionTimeout = 30;
	private List<IHandler> handlers = new List<IHandler>();
	private object handlersLock = new object();
	/// <summary>
	/// Items per max-oid batch and per deferred-queue read, and the multiplier for the batch
	/// callback wait.
	/// </summary>
	protected int BatchSize = 20;
	public double Interval = 60;
	public double ShortInterval = 2;

	protected SpotlightIndexer(string dbLocation, AccountManager accountManager, bool disabled, bool reindex, bool wipeout) {
		System.ArgumentNullException.ThrowIfNull(dbLocation);
		// A disabled indexer still creates the repository helper below, so handlers are still
		// registered; only scheduling is blocked.
		this.disabled = disabled;

		Log("Initializing");
		Log("Version: " + BrandingUtils.LongVersion);
		Log("Arguments: " + string.Join(" ", System.Environment.GetCommandLineArgs()));

		scratchpad = new ScratchPad();
		checkPointManager = new CheckpointManager(dbLocation);

		// Appending a suffix to the bundle identifier gives the scheduler an activity name scoped
		// to this application.
		var identifier = $"{NSBundle.MainBundle.BundleIdentifier}.SpotlightIndexer";
		scheduler = new NSBackgroundActivityScheduler(identifier);

		repositoryHelper = new AccountRepositoryHelper(accountManager, RegisterRepository, UnregisterRepository);

		// Returning early leaves initialized false, so no events are hooked and
		// UninitializeInternal later does nothing.
		if( !CSSearchableIndex.IsIndexingAvailable ) {
			// No point in going further.
			this.disabled = true;
			Log("Indexing is not available on this system, disabling Spotlight indexer.");
			return;
		}

		RegisterDelegate();
		LogCheckpoint();

		// Idle fires repeatedly; Application_Idle unhooks itself once the program is initialized.
		System.Windows.Forms.Application.Idle += Application_Idle;
		ProfileManager.Instance.ProfileRemoving += RemovingProfile;
		ProfileManager.Instance.ProfilesChanged += ProfilesChanged;

		initialized = true;

		// Start-up queries Spotlight and waits synchronously, so it runs on the thread pool
		// instead of inside the constructor.
		System.Threading.ThreadPool.QueueUserWorkItem(o => StartUpIndex(reindex, wipeout));
	}

    // Internal/protected constructor for unit tests without platform dependencies
    protected SpotlightIndexer(IScratchPad testScratchPad)
    {
        // Leaves the scheduler and checkpoint manager null, and starts unpaused so IsRunning is
        // true without Resume.
        scratchpad = testScratchPad;
        checkPointManager = null;
        scheduler = null;
        initialized = true;
        paused = false;
    }

	/// <summary>
	/// A full pass runs on wipeout or reindex, when this profile's marker item is missing from
	/// Spotlight, or when no cursor exists. It re-adds the marker and seeds each handler's cursor
	/// one above its largest oid, so the exclusive LessThan bound still covers the newest item; for
	/// example, max oid 100 stores 101. It also clears the checkpoint and asks the attachment
	/// indexer to reprocess attachments.
	/// </summary>
	private void StartUpIndex(bool reindex, bool wipeout) {
		Log("Starting up");
		var markerExists = CheckIfMarkerExists();
		Log("Marker exists: " + markerExists);
		if (wipeout) {
			// Wipeout removes every item in this index, not only this profile's domains.
			DeleteAllSearchableItems();
		}
		if (reindex) {
			// Reindex deletes only the domains of the handlers currently registered, waiting for
			// each one.
			DeleteAllLocalDomains();
		}
		if (wipeout || reindex || !markerExists || !scratchpad.AnyMaxOidExists()) {
			AddMarker();
			// Only handlers registered by this point get a fresh cursor.
			lock (handlersLock) {
				foreach (var handler in handlers) {
					scratchpad.WriteMaxOid(handler.AccountId, handler.ItemType, 1 + handler.GetMaxOid());
				}
			}
			checkPointManager.ClearCheckpoint();
			AttachmentIndexer.Instance?.ReindexAllAttachments();
		} else {
			Log("Batch processing not needed (Nothing to process)");
		}
		// Resume schedules the regular interval, and the trigger then requests a short-interval
		// round.
		Resume();
		TriggerBackgroundProcessing();
	}

	/// <summary>
	/// The marker is an item with the application GUID as its identifier and no domain. Its
	/// presence tells later start-ups that this profile has been indexed.
	/// </summary>
	private void AddMarker(string identifier = null) {
		identifier ??= Program.Settings.ApplicationGUID;
		var attributes = new CSSearchableItemAttributeSet(UTTypes.Data) {
			Identifier = identifier,
		};
		var item = new CSSearchableItem(attributes.Identifier, null, attributes);
		index.Index(new CSSearchableItem[] { item }, error => Log(error == null ? "Marker added." : $"Failed adding marker:[{error}]"));
	}

	/// <summary>
	/// ProfilesChanged passes another profile's GUID here to drop that profile's marker.
	/// </summary>
	private void RemoveMarker(string identifier = null) {
		identifier ??= Program.Settings.ApplicationGUID;
		index.Delete(new string[] { identifier }, error => Log(error == null ? $"Marker removed: {identifier}" : $"Failed removing marker {identifier}:[{error}]"));
	}

	/// <summary>
	/// Blocks until the query completes. The result is true when at least one item matched.
	/// </summary>
	private bool CheckIfMarkerExists(string identifier = null) {
		identifier ??= Program.Settings.ApplicationGUID;
		var exists = false;
		var done = new AutoResetEvent(false);

		CheckIfMarkerExists(identifier, found =>
		{
			exists = found;
			done.Set();
		});

		done.WaitOne();
		done.Dispose();

		return exists;
	}
	private void CheckIfMarkerExists(string identifier, System.Action<bool> callback)
	{
		var found = 0;
		// Backslashes are doubled before quotes are escaped, so the backslashes added for quotes
		// are not doubled again. Example: it's becomes it\'s inside the quoted query.
		var escapedIdentifier = identifier?.Replace("\\", "\\\\").Replace("'", "\\'");
		// The found-items handler stores the length of the latest delivered chunk, and the
		// completion reports whether that length was positive. The completion's error is not
		// inspected.
		new CSSearchQuery(
			$"identifier == '{escapedIdentifier}'",
			new CSSearchQueryContext()
			{
				FoundItemsHandler = items => found = items.Length,
				CompletionHandler = error => callback(found > 0),
			}
		).Start();
	}

	/// <summary>
	/// Idempotent: returns at once if never initialized or already tearing down. uninitializing is
	/// raised first, so the background loop finishes and Perform stops writing before anything is
	/// disposed; disabled then blocks new triggers. initialized stays false afterwards, which keeps
	/// Perform refusing even after uninitializing is lowered again.
	/// </summary>
	protected void UninitializeInternal() {
		if (!initialized || uninitializing) return;

		uninitializing = true;
		Log("Uninitializing");

		initialized = false;
		UnregisterDelegate();

		System.Windows.Forms.Application.Idle -= Application_Idle;
		ProfileManager.Instance.ProfileRemoving -= RemovingProfile;
		ProfileManager.Instance.ProfilesChanged -= ProfilesChanged;

		disabled = true;
		scheduler.Invalidate();

		checkPointManager.Dispose();
		repositoryHelper?.Dispose();
		scratchpad.Dispose();
		uninitializing = false;
	}

	/// <summary>
	/// Null is accepted because the Create factories return null for repositories that are absent.
	/// </summary>
	protected virtual void AddHandler(IHandler handler) {
		if (handler != null) {
			Log("Adding handler " + handler.Id + ", " + handler.AccountId);
			handler.RegisterEventHandlers();
			lock (handlersLock) {
				handlers.Add(handler);
			}
		}
	}

	/// <summary>
	/// Walks backwards so RemoveAt does not shift entries still to be visited. Outside shutdown,
	/// each removed handler's Spotlight domain is deleted without waiting; during shutdown the
	/// indexed items remain.
	/// </summary>
	protected virtual void RemoveHandlers(IAccountWithFolder account, Storage.Application.Folder folder) {
		var retainDomains = !Program.ShuttingDown;
		var accountId = account.Configuration.ConfigurationUID;
		Log($"Removing handlers for account {accountId}. Shutting down: {Program.ShuttingDown}");

		lock (handlersLock) {
			for (int i = handlers.Count - 1; i >= 0; i--) {
				var h = handlers[i];
				if (h.AccountId == accountId) {
					Log("Removing handler " + h.Id + ", " + h.AccountId);

					if (retainDomains) {
						// Best efforts, fire and forget.
						// We're not ready to respond to failures anyway.
						DeleteDomainAsync(ComposeDomainId(h));
					}

					h.UnregisterEventHandlers();
					handlers.RemoveAt(i);
				}
			}
		}
	}

	/// <summary>
	/// Returns a copy, so callers can iterate without holding handlersLock while they wait on
	/// Spotlight.
	/// </summary>
	protected virtual IHandler[] GetHandlers() {
		lock (handlersLock) {
			return handlers.ToArray();
		}
	}

	//
	// Suspend/resume
	//

	public void Resume() {
		// Does nothing when already running or when disabled.
		if (!paused || disabled) return;
		Log("Resuming...");
		paused = false;
		this.Schedule();
	}

	public void Suspend() {
		// Unschedule invalidates the scheduler. A round already in progress stops at the IsRunning
		// checks, between handlers in the batch pass and between queued deletions.
		if (paused) return;
		Log("Suspending...");
		paused = true;
		Unschedule();
	}

	/// <summary>
	/// Runs a scratchpad action unless the indexer is uninitialized or uninitializing, and turns an
	/// ObjectDisposedException from a late callback into false. Callers use the result to decide
	/// whether the work counted.
	/// </summary>
	private bool Perform(System.Action<IScratchPad> action) {
		// Guard against the time window when scratchpad was being disposed.
		if (!Volatile.Read(in initialized) || Volatile.Read(in uninitializing))
			return false;

		try {
			action(scratchpad);
			return true;
		} catch (System.ObjectDisposedException) {
			return false;
		}
	}
		
	/// <summary>
	/// Background work proceeds only while resumed and not disabled.
	/// </summary>
	private bool IsRunning => !paused && !disabled;

	//
	// Repositories
	//

	private void RegisterRepository(IAccountWithFolder account, Storage.Application.Folder folder) {
		var accountId = account.Configuration.ConfigurationUID;
		if (accountId == "Search Folders") return; // Virtual account to collect virtual folders.

		Log("Registering repository for account: " + account.Configuration.AccountName + ", ID: " + account.Configuration.ConfigurationUID);
		// Each factory returns null when the account lacks that repository, so an account gets
		// between zero and six handlers.
		AddHandler(MailHandler.Create(this, MessagesPrefix, account, folder));
		AddHandler(CalendarHandler.Create(this, EventsPrefix, account, folder));
		AddHandler(ContactHandler.Create(this, ContactsPrefix, account, folder));
		AddHandler(TaskHandler.Create(this, TasksPrefix, account, folder));
		AddHandler(NoteHandler.Create(this, NotesPrefix, account, folder));
		AddHandler(IndexedAttachmentHandler.Create(this, IndexedAttachmentPrefix, account, folder));

		// Recording the account ID lets a scratchpad opened on this profile's folder list it
		// later, as ExtractAccountIDs does.
		scratchpad.AddAccount(accountId);
	}

	private void UnregisterRepository(IAccountWithFolder account, Storage.Application.Folder folder) {
		Log("Unregistering repository for account: " + account.Configuration.AccountName + ", ID: " + account.Configuration.ConfigurationUID);
		RemoveHandlers(account, folder);

		// Prevent endless re-indexing attempts from persistent deferred items on termination
		// First remove all items for this account, then the account itself
		if (!Program.ShuttingDown) {
			// During shutdown the account and its queued items remain in the scratchpad.
			var accountId = account.Configuration.ConfigurationUID;
			scratchpad.RemoveAccount(accountId);
			scratchpad.RemoveAccountItems(accountId);
		}
	}

	//
	// Deletion
	//

	/// <summary>Deletes all items in the profiles' domains.</summary>
	public virtual void DeleteAllLocalDomains() {
		// Synchronous: each domain deletion is waited for, up to 30 s, before the next one starts.
		Log("Deleting all local domains");

		foreach (var handler in GetHandlers()) {
			// A fresh event for each handler. If the wait times out, the callback's Set on the
			// disposed event is caught in DeleteDomainAsync.
			using var done = new AutoResetEvent(false);

			DeleteDomainAsync(ComposeDomainId(handler), done);

			// Timeout to prevent the indefinite hang in case the OS doesn't respond.
			if (!done.WaitOne(System.TimeSpan.FromSeconds(domainDeletionTimeout)))
				Log($"Warning: Domain deletion for {handler.Id} timed out after {domainDeletionTimeout}s");
		}
	}

	/// <summary>
	/// Deletes everything under one domain ID. On success, the pending-deletion entry is removed.
	/// On a recoverable error, the entry is added and a short round requested, so
	/// PerformDeferredDomainDeletion retries. On any other error, only a log line is written.
	/// </summary>
	protected virtual void DeleteDomainAsync(string id, EventWaitHandle done = null) {
		Log("Deleting domain " + id);

		index.DeleteWithDomain(new string[] { id }, error => {
			try {
				// Set first, so a synchronous waiter is released whatever the outcome.
				done?.Set();
			} catch( System.ObjectDisposedException ) {
				Log("Domain deletion completed after timeout: " + id);
			}

			if (error == null) {
				Log("Domain " + id + " deleted");
				Perform(pad => pad.RemoveDomainDeletion(id));
				return;
			}

			if (IsRecoverableError(error)) {
				Log("Failed deleting domain (recoverable). Scheduling another attempt: " + id);
				Perform(pad => pad.AddDomainDeletion(id));

				TriggerBackgroundProcessing();
			} else {
				Log("Failed deleting domain (unrecoverable). Not scheduling another attempt.");
			}
		});
	}

	/// <summary>
	/// Only four CSIndexErrorDomain codes count as recoverable. Any other domain or code, and a
	/// null error, returns false.
	/// </summary>
	protected virtual bool IsRecoverableError(NSError error) {
		if (error?.Domain == "CSIndexErrorDomain") {
			switch ((CSIndexErrorCode)error.Code) {
			case CSIndexErrorCode.MismatchedClientState:
			case CSIndexErrorCode.RemoteConnectionError:
			case CSIndexErrorCode.InvalidClientStateError:
			case CSIndexErrorCode.IndexUnavailableError:
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Blocks until Spotlight reports back and returns the reported error, which is null on
	/// success.
	/// </summary>
	public virtual NSError DeleteAllSearchableItems() {
		Log("Wiping out all indexed items");

		NSError error = null;
		using var done = new AutoResetEvent(false);
		index.DeleteAll(e => {
			Log((e == null) ? "All indexed items wiped out" : $"Failed wiping out indexed items: {e}");
			error = e;
			done.Set();
		});

		done.WaitOne();
		return error;
	}

	//
	// Open item
	//

	public virtual void OpenItem(string identifier, bool onlyInThisProfile = false) {
		Log("Open item " + identifier);

		// Before start-up completes, the identifier is kept in a single slot for
		// PerformDeferredTasks.
		if (!Program.Initialized) {
			Log("Not yet initialized, deferring");
			deferred = identifier;
			return;
		}

		if (!DecomposeSpotlightId(identifier, out var dbId, out var handlerId, out var accountId, out var oid)) {
			Log("Failed decomposing item identifier");
			return;
		}

		// The first field is the application GUID of the profile that indexed the item.
		if( dbId == Program.Settings.ApplicationGUID ) {
			OpenItemInThisProfile(handlerId, accountId, oid, identifier);
			return;
		}

		// With onlyInThisProfile set, items belonging to other profiles are ignored.
		if (!onlyInThisProfile) {
			// Item is in another profile. Try to switch.
			OpenItemInProfile(identifier, dbId);
		}
	}

	public virtual bool OpenItemInThisProfile(string handlerId, string accountId, ulong oid, string identifier) {
		var handler = FindHandler(handlerId, accountId);
		if (handler != null) {
			handler.OpenItem(oid);

			// Activate the application under MacOS
			NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
			return true;
		}

		Log("No handler found for opening item '" + identifier + "'");
		return false;
	}

	/// <summary>
	/// Example: handler msg, account A1 and oid 42 give GUID|msg|A1|42. An account ID containing
	/// '|' would produce a result that DecomposeSpotlightId rejects.
	/// </summary>
	public virtual string ComposeSpotlightId(IHandler handler, ulong itemId) {
		return $"{Program.Settings.ApplicationGUID}|{handler.Id}|{handler.AccountId}|{itemId}";
	}

	/// <summary>
	/// Same layout without the oid; DeleteDomainAsync uses it to clear all of one handler's items
	/// at once.
	/// </summary>
	public virtual string ComposeDomainId(IHandler handler) {
		return $"{Program.Settings.ApplicationGUID}|{handler.Id}|{handler.AccountId}";
	}

	public virtual string ComposeDomainId(string dbId, string handlerId, string accountId) {
		return $"{dbId}|{handlerId}|{accountId}";
	}

	/// <summary>
	/// Accepts exactly four '|'-separated fields with a numeric last field; otherwise every output
	/// is empty or zero and it returns false. Example: G|msg|A1|42 yields dbId G, handler msg,
	/// account A1 and item 42, while G|msg|A1|x fails.
	/// </summary>
	public virtual bool DecomposeSpotlightId(string identifier, out string dbId, out string handlerId, out string accountId, out ulong itemId) {
		var parts = identifier.Split('|');
		if (parts.Length == 4 && ulong.TryParse(parts[3], out var id)) {
			itemId = id;
			accountId = parts[2];
			handlerId = parts[1];
			dbId = parts[0];
			return true;
		}

		itemId = 0;
		dbId = handlerId = accountId = string.Empty;
		return false;
	}

	/// <summary>
	/// Requires exactly three fields and does not check their content.
	/// </summary>
	public virtual bool DecomposeDomainId(string identifier, out string dbId, out string handlerId, out string accountId) {
		var parts = identifier.Split('|');

		if (parts.Length == 3) {
			dbId = parts[0];
			handlerId = parts[1];
			accountId = parts[2];
			return true;
		}

		dbId = handlerId = accountId = string.Empty;
		return false;
	}

	//

	private void AddKeyword(ref List<string> keywords, string word) {
		// Words shorter than three characters, such as "ab", are dropped.
		if (word.Length >= 3)
			keywords.Add(word);
	}

	internal static readonly string[] DefaultContactKeywords = new string[] { "contact", BrandingUtils.ShortBrandName };

	/// <summary>
	/// Descending oid order makes each batch start at the newest item below the cursor.
	/// </summary>
	protected static readonly OrderModifier OrderByOidDesc = new OrderModifier(new SortField[] { new SortField("oid", SortField.SortOrder.Descending) });

	//
	// Private helpers
	//

	internal static readonly string[] AllPrefixes = new string[] {
		MessagesPrefix, EventsPrefix, ContactsPrefix, TasksPrefix, NotesPrefix, IndexedAttachmentPrefix };

	/// <summary>
	/// Starts as an in-memory buffer. PerformDeferredTasks swaps it for the protocol log and
	/// replays what was buffered.
	/// </summary>
	internal static TextWriter log = new StringWriter();

	/// <summary>
	/// A logging failure goes to Trace instead of propagating into the indexing code.
	/// </summary>
	internal static void Log(object o) {
		try {
			log?.WriteLine(o);
		} catch (System.Exception e) {
			System.Diagnostics.Trace.WriteLine("Spotlight Logging failed: " + e.ToString());
		}
	}

	/// <summary>
	/// Returns the first handler matching both fields; RegisterRepository adds one handler per type
	/// and account.
	/// </summary>
	private IHandler FindHandler(string typeId, string accountId) {
		lock (handlersLock) {
			return handlers.FirstOrDefault(h => h.Id == typeId && h.AccountId == accountId);
		}
	}

	/// <summary>
	/// Used for scratchpad entries, which store the item type rather than the prefix.
	/// </summary>
	private IHandler FindHandler(ItemType itemType, string accountId) {
		lock (handlersLock) {
			return handlers.FirstOrDefault(h => h.ItemType == itemType && h.AccountId == accountId);
		}
	}

	/// <summary>
	/// Duplicates in the input are collapsed before queuing. A short round is requested only if at
	/// least one entry was written.
	/// </summary>
	private void EnqueueDeferredIndexItems(IHandler handler, IEnumerable<ulong> itemOids) {
		// Guard against the time window when scratchpad was being disposed.
		if (!Volatile.Read(in initialized) || Volatile.Read(in uninitializing))
			return;

		var added = 0;

		foreach (var oid in itemOids.Distinct())
			if (Perform(pad => pad.AddDeferredIndexItem(handler.AccountId, handler.ItemType, oid)))
				added++;

		if (added == 0) return;

		Log($"Queued {added} deferred {handler.ItemType} item(s) for account {handler.AccountId}");

		TriggerBackgroundProcessing();
	}

	/// <summary>
	/// Works like EnqueueDeferredIndexItems for the delete queue, which failed removals feed.
	/// </summary>
	private void EnqueueDeferredDeleteItems(IHandler handler, IEnumerable<ulong> itemOids) {
		// Guard against the time window when scratchpad was being disposed.
		if (!Volatile.Read(in initialized) || Volatile.Read(in uninitializing))
			return;

		var added = 0;
		foreach (var oid in itemOids.Distinct())
			if (Perform(pad => pad.AddDeferredDeleteItem(handler.AccountId, handler.ItemType, oid)))
				added++;

		if (added == 0) return;

		Log($"Queued {added} deferred deletion(s) of {handler.ItemType} item(s) for account {handler.AccountId}");

		TriggerBackgroundProcessing();
	}

	/// <summary>
	/// Reports the checkpoint left by the previous run. A non-empty one names the item whose
	/// conversion did not finish, which TryCreateSearchableItem will skip. Errors in this
	/// diagnostic are only logged.
	/// </summary>
	private void LogCheckpoint() {
		const string checkpointLogPrefix = "CheckPoint: ";
		try {
			if (checkPointManager.TryLoadCheckpoint(out var itemId, out var accountId, out var handlerId)) {
				var handler = FindHandler(handlerId, accountId);
				if (handler != null) {
					var title = handler.GetItemTitle(itemId);
					Log($"{checkpointLogPrefix}{handler.ItemType} ItemID: {itemId} in AccountID: {accountId}, HandlerID: {handlerId}, Title: \"{title}\", AccountName: {handler.Account.Configuration.AccountName}");
				} else {
					Log($"{checkpointLogPrefix}ItemID: {itemId}, HandlerID: {handlerId}, AccountID: {accountId}");
				}
			} else {
				Log($"{checkpointLogPrefix}OK");
			}
		} catch (System.Exception e) {
			Log($"{checkpointLogPrefix}Processing failed: {e}");
		}
	}

	//
	// Profiles
	//

	protected virtual void RemovingProfile(object sender, ProfileManager.ProfileEventArgs e) {
		// Collects, but does not yet delete, the domain IDs of a profile being removed: one per
		// account and prefix. Example: two accounts give 2 × 6 = 12 IDs. Deletion waits for
		// ProfilesChanged.
		Log($"Profile being removed: {e.Name}, \"{e.Path}\"");

		// If another profile entry shares the path, nothing is collected.
		if (ProfileManager.Instance.Profiles.Count(p => p.Path == e.Path) > 1) {
			Log("More profiles with the same path found, ignoring.");
			return;
		}

		// Rebuilding the IDs needs both the GUID from settings.dat and the account list from the
		// profile's scratchpad file.
		if (ExtractApplicationGuid(e.Path, out var appGuid) && ExtractAccountIDs(e.Path, out var accountIDs)) {
			Log("Saving domain ID(s)for deletion...");
			foreach (var accountId in accountIDs)
				foreach (var prefix in AllPrefixes) 
					profileDomainsToDelete.Add(ComposeDomainId(appGuid, prefix, accountId));
		}
	}

	/// <summary>
	/// Filled by RemovingProfile and emptied by ProfilesChanged.
	/// </summary>
	private List<string> profileDomainsToDelete = new List<string>();

	protected virtual void ProfilesChanged(object sender, System.EventArgs e) {
		if (profileDomainsToDelete.Count == 0) return;

		Log("Profile removed, deleting domains...");
		foreach (var domainId in profileDomainsToDelete)
			DeleteDomainAsync(domainId);

		// The first entry's GUID names the marker to remove; the IDs collected by a single removal
		// all carry the same GUID.
		DecomposeDomainId(profileDomainsToDelete[0], out var dbId, out var _, out var _);
		RemoveMarker(dbId);

		profileDomainsToDelete.Clear();
	}

	/// <summary>
	/// Opens the profile's scratchpad file only if it exists. Any failure yields false with an
	/// empty list.
	/// </summary>
	protected virtual bool ExtractAccountIDs(string profilePath, out List<string> accountIDs) {
		if (File.Exists(Path.Combine(profilePath, "spotlight") + ".dat")) {
			try {
				using (var scratchPad = new ScratchPad(profilePath)) {
					accountIDs = scratchPad.GetAllAccountIDs();
					return true;
				}
			} catch (System.Exception e) {
				Log($"Failed extracting account IDs: {e}");
			}
		}

		accountIDs = new List<string>();
		return false;
	}

	/// <summary>
	/// Maps application GUID to profile. Profiles whose settings cannot be read are left out, and a
	/// repeated GUID keeps the last profile.
	/// </summary>
	internal Dictionary<string, StartupProfile> GetAllProfileGuids() {
		var result = new Dictionary<string,StartupProfile>();
		foreach (var profile in ProfileManager.Instance.Profiles) {
			if (ExtractApplicationGuid(profile.Path, out var appGuid))
				result[appGuid] = profile;
		}
		return result;
	}

	/// <summary>
	/// Reads the GUID from the profile's settings file. Returns false with an empty string when the
	/// file is missing or reading throws.
	/// </summary>
	protected bool ExtractApplicationGuid(string profilePath, out string appGuid) {
		try {
			var dataFilePath = Path.Combine(profilePath, "settings.dat");
			if( File.Exists(dataFilePath) ) {
				using( var dataStore = new MailClient.Storage.Data.DataStore(dataFilePath) )
				using( var settings = new MailClient.Settings.Settings(dataStore) ) {
					appGuid = settings.ApplicationGUID;
					return true;
				}
			}
		} catch (System.Exception e) {
			Log($"Failed extracting app guid: {e}");
		}

		appGuid = string.Empty;
		return false;
	}

	/// <summary>
	/// A GUID that matches no current profile produces a warning box instead of an attempt to open.
	/// </summary>
	protected virtual void OpenItemInProfile(string itemIdentifier, string dbId) {
		if (GetAllProfileGuids().TryGetValue(dbId, out var profile)) {
			OpenItemInProfile(itemIdentifier, profile);
		} else {
			MessageBox.Show("Profile not found for requested item.", "Spotlight", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
		}
	}

	/// <summary>
	/// Forwards to a running instance of the profile when one answers; otherwise it starts the
	/// profile with the /open-item switch that PerformDeferredTasks reads there.
	/// </summary>
	private void OpenItemInProfile(string itemIdentifier, StartupProfile profile) {
		Log("Opening item with profile: " + profile.Name);
		using (var app = Connect(profile.Path)) {
			if (app != null) {
				Log("Profile contacted, forwarding request");
				// Target notices Activate() only when given directly by the user.
				// Send the request anyway and let the receiving process take
				// care of itself when it's up and running: implicitly when it's
				// already initialized or explicitly once the main window is initialized.
				app.Activate();
				app.OpenItem(itemIdentifier);
				return;
			}

			// Profile probably not running or not responding. Launch.
			Log("Contacting profile failed, launching");
			ProfileManager.LaunchProfile(null, profile, "/open-item \"" + itemIdentifier + "\"");
		}
	}

	/// <summary>
	/// Any failure to connect or ping, including a null connection, returns null after disposing a
	/// partly opened connection.
	/// </summary>
	private IMailClientApplication Connect(string path) {
		IMailClientApplication app = null;
		try {
			app = MailClientApplicationClient.ConnectToPreviousInstance(path);
			app.Ping();
			return app;
		} catch {
			app?.Dispose();
			app = null;
		}

		return app;
	}

	//

	private void Application_Idle(object sender, System.EventArgs e) {
		// Runs the deferred work once: the handler removes itself on the first idle after program
		// initialization.
		if (Program.Initialized) {
			System.Windows.Forms.Application.Idle -= Application_Idle;
			PerformDeferredTasks();
		}
	}

	/// <summary>
	/// Replays the buffered log into the real log, then opens pending items in order: the
	/// command-line switch, the identifier deferred by OpenItem, and the one parked by
	/// ContinueUserActivity.
	/// </summary>
	private void PerformDeferredTasks() {
		var tempBuffer = log?.ToString();

		log?.Dispose();
		log = MailClient.Utils.Tracing.GetProtocolLog(string.Empty, "SpotlightIndexer", Program.Settings.LogSpotlightIndexer);
		log?.Write(tempBuffer);
		log?.WriteLine("---");

		var itemIdFromArgs = CmdArgsParser.GetValueForKey(System.Environment.GetCommandLineArgs(), SpotlightItemIdArgName,
			comparisonType: System.StringComparison.OrdinalIgnoreCase);

		if (itemIdFromArgs != null) {
			Log($"Opening deferred item from cli args: {itemIdFromArgs}");
			OpenItem(itemIdFromArgs);
		}

		// Cleared after opening. OpenItem no longer refills it, because the program is initialized
		// by now.
		if (deferred != null) {
			Log($"Opening deferred item: {deferred}");
			OpenItem(deferred);
			deferred = null;
		}

		if (identifierFromUserActivity != null) {
			Log($"Opening deferred item from user activity: {identifierFromUserActivity}");
			OpenItem(identifierFromUserActivity);
			identifierFromUserActivity = null;
		}
	}

	// Handler interface and implementations

	public interface IHandler {
		string Id { get; }
		ItemType ItemType { get; }
		IAccountWithFolder Account { get; }
		string AccountId { get; }
		MailClient.Storage.Data.IRepositoryBase RepositoryBase { get; }
		void RegisterEventHandlers();
		void UnregisterEventHandlers();
		ulong GetMaxOid();
		/// <summary>
		/// Must call completionHandler once with the new exclusive cursor; Handler.IndexBatch
		/// states the rule.
		/// </summary>
		void IndexBatch(ulong maxOid, int batchSize, Context context, IndexBatchCompletionHandler completionHandler);

		/// <summary>Re-index a single item by its OID (used for deferred retry).</summary>
		void RetryIndexItem(ulong oid, System.Action<NSError> completionHandler);

		/// <summary>Delete a single item from the index by its OID (used for deferred retry).</summary>
		void RetryDeleteItem(ulong oid, System.Action<NSError> completionHandler);

		bool OpenItem(ulong id);
		string GetItemTitle(ulong id);
	}

	public delegate void IndexBatchCompletionHandler(IHandler handler, ulong newMaxOid, NSError error);

	/// <summary>
	/// Shared behaviour for every item type: subscribes to repository events, queues changes
	/// through the indexer, converts items to Spotlight items under the checkpoint, and deletes by
	/// composed ID. Subclasses supply the repository, the type, the conversion and how to open an
	/// item.
	/// </summary>
	public abstract class Handler<TRepositoryItemType, TFolderItemType> : IHandler where TRepositoryItemType : IRepositoryItem {
		protected readonly string id;
		protected readonly SpotlightIndexer indexer;
		protected readonly IAccountWithFolder account;
		protected readonly Storage.Application.Folder folder;

		/// <summary>
		/// Built lazily by HotPropertyNames.
		/// </summary>
		protected HashSet<string> hotPropertyNames;

		public abstract ItemType ItemType { get; }
		public abstract IRepository<TRepositoryItemType> Repository { get; }

		public abstract bool OpenItem(ulong oid);
		public abstract string GetItemTitle(ulong oid);

		protected abstract CSSearchableItem CreateSearchableItem(TRepositoryItemType item, Context context);

		public Handler(SpotlightIndexer indexer, string id, IAccountWithFolder account, Storage.Application.Folder folder) {
			this.indexer = indexer;
			this.id = id;
			this.account = account;
			this.folder = folder;
		}

		public virtual string Id => id;
		public virtual IAccountWithFolder Account => account;
		public virtual string AccountId => account.Configuration.ConfigurationUID;

		public virtual void RegisterEventHandlers() {
			Repository.AddedItems += AddedItems;
			Repository.RemovedItems += RemovedItems;
			Repository.ModifiedItems += ModifiedItems;
		}

		public virtual void UnregisterEventHandlers() {
			Repository.AddedItems -= AddedItems;
			Repository.RemovedItems -= RemovedItems;
			Repository.ModifiedItems -= ModifiedItems;
		}

		public virtual IRepositoryBase RepositoryBase => Repository;

		/// <summary>
		/// The base list equals the built-in defaults; subclasses replace it.
		/// </summary>
		public virtual IEnumerable<string> HotPropertyNamesList => new string[] { "downloadState", "updated" };

		/// <summary>
		/// Added items are queued rather than indexed here, so the indexing itself runs in the
		/// background activity.
		/// </summary>
		public virtual void AddedItems(object sender, ItemEventArgs<TRepositoryItemType> e) {
			Log($"{e.Items.Count} {ItemType}(s) added. Account: {Account}");
			indexer.EnqueueDeferredIndexItems(this, e.Items.Select(x => x.Oid));
		}

		/// <summary>
		/// Removals go straight to Spotlight; only a recoverable failure queues them.
		/// </summary>
		public virtual void RemovedItems(object sender, ItemEventArgs<TRepositoryItemType> e) {
			Log($"{e.Items.Count} {ItemType}(s) removed. Account: {Account}");
			RemoveItemsFromIndex(e.Items);
		}

		public virtual void ModifiedItems(object sender, ItemPropertyChangedEventArgs<TRepositoryItemType> e) {
			// Only changes to a hot property trigger re-indexing. Example: for mail, a change to
			// subject qualifies, while a change to a property outside the set does not.
			if (e.PropertyNames.Any(x => HotPropertyNames.Contains(x))) {
				Log($"{e.Items.Count} {ItemType}(s) modified. Account: {Account}");
				indexer.EnqueueDeferredIndexItems(this, e.Items.Select(x => x.Oid));
			}
		}

		/// <summary>
		/// Only logs.
		/// </summary>
		public virtual void RefreshItems(object sender, ItemPropertyChangedEventArgs<TFolderItemType> e) {
			Log($"{e.Items.Count} {ItemType}(s) refreshing. Account: {Account}");
		}

		/// <summary>
		/// Runs on the thread pool with its own tokenizer context; recoverable failures fall back
		/// to the deferred queue.
		/// </summary>
		public virtual void IndexItems(IReadOnlyList<TRepositoryItemType> items) {
			System.Threading.Tasks.Task.Run(() => {
				using var context = new Context();
				IndexItems(items, context, error => {
					if (error != null && indexer.IsRecoverableError(error)) {
						indexer.EnqueueDeferredIndexItems(this, items.Select(x => x.Oid));
					}
				});
			});
		}

		public virtual void IndexItems(IReadOnlyList<TRepositoryItemType> items, Context context) {
			IndexItems(items, context, completionHandler: null);
		}

		/// <summary>
		/// Items whose conversion fails or is skipped by the checkpoint are left out of the
		/// Spotlight call. The error is stored on the context before the completion runs.
		/// </summary>
		public virtual void IndexItems(System.Collections.Generic.IReadOnlyList<TRepositoryItemType> items, Context context, System.Action<Foundation.NSError> completionHandler) {
			Log($"Indexing {items.Count} {ItemType}(s)...");
			var searchable = CreateSearchableItems(items, context).ToArray();
			Index.Index(searchable, error => {
				Log((error == null) ? $"{searchable.Length} {ItemType}(s) indexed." : $"Indexing error:[{error}]");
				context.Error = error;
				completionHandler?.Invoke(error);
			});
		}

		/// <summary>
		/// Removes a stale entry from Spotlight after the item could not be found; a recoverable
		/// failure queues the deletion.
		/// </summary>
		public virtual void FailedOpeningItem(ulong oid) {
			var ids = new string[] { indexer.ComposeSpotlightId(this, oid) };
			Index.Delete(ids, error => {
				Log((error == null) ? $"Deleted {ids.Length} {ItemType}(s) from index." : $"Failed deleting item(s): {string.Join(" ", ids)}, error: {error}");
				
				// Re-enqueue the deletion if the error is recoverable (like IndexDeletedByOtherClient)
				if (error != null && indexer.IsRecoverableError(error)) {
					indexer.EnqueueDeferredDeleteItems(this, new[] { oid });
				}
			});
		}

		/// <summary>
		/// Takes up to BatchSize items with oid below maxOid, newest first. On success or an
		/// unrecoverable error it reports
		/// the smallest oid taken, which becomes the next exclusive bound. Example: bound 101 takes
		/// 100..81 and reports 81. An empty result reports maxOid unchanged with no error.
		/// </summary>
		public virtual void IndexBatch(ulong maxOid, int batchSize, Context context, IndexBatchCompletionHandler completionHandler) {
			var condition = BooleanQuery.MatchAll(
				new TrueQuery(),
				new UlongQuery("id", maxOid, QueryMatchType.LessThan)
			);
			var repositoryItems = Repository.Find(condition, OrderByOidDesc, indexer.BatchSize).ToList();

			if (repositoryItems.Count > 0) {
				IndexItems(repositoryItems, context, error => {
					// Items skipped during conversion still count toward the minimum, so the
					// cursor passes them. A recoverable error leaves maxOid as given, so the range
					// is retried.
					if (error == null || !indexer.IsRecoverableError(error))
						maxOid = repositoryItems.Min(x => x.Oid);

					completionHandler(this, maxOid, error);
				});
			}
			else
				completionHandler(this, maxOid, null);
		}

		/// <summary>
		/// An oid no longer in the repository reports success (null), so the caller drops it from
		/// the queue; exceptions also report null.
		/// </summary>
		public virtual void RetryIndexItem(ulong oid, System.Action<Foundation.NSError> completionHandler) {
			try {
				var item = Repository.Find(new OidQuery(oid), null, 1).FirstOrDefault();
				if (item == null) {
					Log($"No {ItemType} item found for deferred indexing, oid:{oid}, account:{Account}");
					completionHandler(null);
					return;
				}

				using var context = new Context();
				IndexItems(new[] { item }, context, completionHandler);
			} catch (System.Exception e) {
				Log($"Error in RetryIndexItem for {ItemType} oid {oid}, account {Account}: {e}");
				completionHandler(null);
			}
		}

		/// <summary>
		/// Deletes by composed ID, so it works after the repository item is gone.
		/// </summary>
		public virtual void RetryDeleteItem(ulong oid, System.Action<NSError> completionHandler) {
			try {
				var ids = new string[] { indexer.ComposeSpotlightId(this, oid) };
				Index.Delete(ids, completionHandler);
			} catch (System.Exception e) {
				Log($"Error in RetryDeleteItem for {ItemType} oid {oid}, account {Account}: {e}");
				completionHandler(null);
			}
		}

		public virtual List<CSSearchableItem> CreateSearchableItems(IEnumerable<TRepositoryItemType> items, Context context) {
			var searchable = new List<CSSearchableItem>();
			foreach (var item in items) {
				var searchableItem = TryCreateSearchableItem(item, context);
				if (searchableItem != null)
					searchable.Add(searchableItem);
			}
			return searchable;
		}

		/// <summary>
		/// Saves a checkpoint for the item before conversion and clears it afterwards. If the
		/// process stops during conversion, the checkpoint survives, and on the next run the same
		/// item matches and returns null, which CreateSearchableItems omits. An exception is logged
		/// and returns null without clearing; the next item's save overwrites the record.
		/// </summary>
		protected virtual CSSearchableItem TryCreateSearchableItem(TRepositoryItemType item, Context context) {
			try {
				if (indexer.checkPointManager.IsMatch(item.Oid, AccountId, Id)) {
					Log($"Skipping item that failed in the last run: {ItemType} {item}, {Account}");
					return null;
				}

				indexer.checkPointManager.SaveCheckpoint(item.Oid, AccountId, Id);
				var searchableItem = CreateSearchableItem(item, context);
				indexer.checkPointManager.ClearCheckpoint();
				return searchableItem;
			} catch (System.Exception e) {
				Log($"Failed creating searchable from {ItemType} {item}, {Account}: {e}");
				return null;
			}
		}

		/// <summary>
		/// IDs and oids are collected side by side, so a recoverable failure can requeue the
		/// deletions by oid.
		/// </summary>
		public virtual void RemoveItemsFromIndex(IReadOnlyList<TRepositoryItemType> items) {
			var ids = new string[items.Count];
			var oids = new ulong[items.Count];
			for (int i = 0; i < items.Count; i++) {
				ids[i] = indexer.ComposeSpotlightId(this, items[i].Oid);
				oids[i] = items[i].Oid;
			}

			Index.Delete(ids, error => {
				Log((error == null) ? $"Deleted {ids.Length} {ItemType}(s) from index." : $"Failed deleting item(s): {string.Join(" ", ids)}, error: {error}");
				
				// Re-enqueue the deletion if the error is recoverable (like IndexDeletedByOtherClient)
				if (error != null && indexer.IsRecoverableError(error)) {
					indexer.EnqueueDeferredDeleteItems(this, oids);
				}
			});
		}

		/// <summary>
		/// Highest oid in the repository, used by StartUpIndex to seed the cursor.
		/// </summary>
		public virtual ulong GetMaxOid() {
			return Repository.GetMax("Oid");
		}

		protected void Log(string message) {
			SpotlightIndexer.Log(message);
		}

		/// <summary>
		/// Every handler writes to the indexer's single index.
		/// </summary>
		protected CSSearchableIndex Index => indexer.index;

		/// <summary>
		/// Union of the built-in defaults and the subclass list, built on first use. Example: mail
		/// yields downloadState, updated, subject, body, receivedDate and categoryNames.
		/// </summary>
		protected virtual HashSet<string> HotPropertyNames => hotPropertyNames ??= new HashSet<string>(DefaultHotPropertyNamesList.Concat(HotPropertyNamesList).ToArray());

		private static IEnumerable<string> DefaultHotPropertyNamesList => new string[] { "downloadState", "updated" };
	}

	/// <summary>
	/// Carries a word tokenizer reused for every item of one batch, plus the last Spotlight error.
	/// Disposing the context disposes the tokenizer.
	/// </summary>
	public class Context : System.IDisposable {
		public NSError Error { get; set; }
		public NLTokenizer Tokenizer { get; private set; } = new NLTokenizer(NLTokenUnit.Word);

		public void Dispose() {
			Tokenizer.Dispose();
		}
	}

	public class MailHandler : Handler<IMailRepositoryItem, MailItem> {
		/// <summary>
		/// Returns null when the account has no mail repository; AddHandler skips null.
		/// </summary>
		public static MailHandler Create(SpotlightIndexer indexer, string id, IAccountWithFolder account, Storage.Application.Folder folder) {
			if (account.ItemRepositories.MailRepository == null) return null;
			return new MailHandler(indexer, id, account, folder);
		}

		public MailHandler(SpotlightIndexer indexer, string id, IAccountWithFolder account, Storage.Application.Folder folder)
				: base(indexer, id, account, folder) {
		}

		public override ItemType ItemType => ItemType.Mail;
		public override IRepository<IMailRepositoryItem> Repository => Account.ItemRepositories.MailRepository;
		public override IEnumerable<string> HotPropertyNamesList => new string[] { "subject", "body", "receivedDate", "categoryNames" };

		public override void RegisterEventHandlers() {
			base.RegisterEventHandlers();
			// Only a folder of mail type gets refresh hooks and is activated;
			// UnregisterEventHandlers repeats the same check.
			if (folder?.Type.HasFlag(Storage.Application.FolderType.Mail) == true) {
				folder.MailItems.RefreshItems += RefreshItems;
				folder.MailItems.Activate();
			}
		}

		public override void UnregisterEventHandlers() {
			base.UnregisterEventHandlers();
			if (folder?.Type.HasFlag(Storage.Application.FolderType.Mail) == true) {
				folder.MailItems.RefreshItems -= RefreshItems;
				folder.MailItems.Deactivate();
			}
		}

		public override bool OpenItem(ulong oid) {
			var mailItem = GetMailItem(oid);
			if (mailItem == null) {
				Log($"Failed looking up message with oid:{oid}, account:{Account}");
				return false;
			}

			Log("Opening message \"" + mailItem.ItemTitle + "\"");
			MailClient.UI.Mail.CommonOperations.Open(null, mailItem);
			return true;
		}

		public override string GetItemTitle(ulong oid) {
			return GetMailItem(oid)?.ItemTitle ?? $"{oid}";
		}

		private MailItem GetMailItem(ulong oid) {
			// Looks the message up through a view over the account's all-items folder, filtered by
			// oid.
			return account.FolderCache.AllItemFolder.CreateFilteredFolder(new OidQuery(oid)).MailItems.FirstOrDefault();
		}

		protected override CSSearchableItem CreateSearchableItem(IMailRepositoryItem mail, Context context) {
			var uniqueId = indexer.ComposeSpotlightId(this, mail.Oid);
			var domainId = indexer.ComposeDomainId(this);
			Log("Indexing message: \"" + mail.Envelope.Subject + "\". ID:" + uniqueId);

			// The dumped text serves as the text content and, tokenized, as the keywords; the
			// description comes out as a separate value.
			var contents = mail.Dump(out var description);
			var keywords = TextUtility.TokenizeWords(contents, context.Tokenizer);
			var attachments = new List<string>();
			attachments.AddAttachmentNames(mail.Structure);

			// Recipient addresses combine To, CC and Bcc. Author fields are set only when the
			// sender has that value.
			var searchableAttributeSet = new CSSearchableItemAttributeSet(UTTypes.Data) {
				Identifier = uniqueId,
				DomainIdentifier = domainId,
				Creator = BrandingUtils.BrandName,
				Keywords = keywords.ToArray(),
				Title = mail.ComposeTitle(),
				ContentDescription = description,
				StartDate = mail.ReceivedDate.AsNSDate(),
				ThumbnailData = Resources_MultiResImages.SpotlightMail_128.TryGetNSData(),
				TextContent = contents,
				ContentCreationDate = mail.ReceivedDate.AsNSDate(),
				EmailAddresses = new List<string>().AddAddresses(mail.Envelope.To).AddAddresses(mail.Envelope.CC).AddAddresses(mail.Envelope.Bcc).ToArray(),
				RecipientNames = new List<string>().AddNames(mail.Envelope.To).AddNames(mail.Envelope.CC).AddNames(mail.Envelope.Bcc).ToArray(),
				AuthorNames = mail.Envelope.From?.Name is {} name ? [ name ] : null,
				Subject = mail.Envelope.Subject,
				RecipientEmailAddresses = new List<string>().AddAddresses(mail.Envelope.To).AddAddresses(mail.Envelope.CC).AddAddresses(mail.Envelope.Bcc).ToArray(),
				AuthorEmailAddresses = mail.Envelope.From?.Address is {} address ? [ address ] : null,
				Information = $"{mail.Envelope.From?.Name} on {mail.ReceivedDate}",
				FileSize = new NSNumber(mail.Size),
			};
			return new CSSearchableItem(uniqueId, domainId, searchableAttributeSet);
		}
	}

	public class CalendarHandler : Handler<IScheduleRepositoryItem, EventItem> {
		public static CalendarHandler Create(SpotlightIndexer indexer, string id, IAccountWithFolder account, Storage.Application.Folder folder) {
			if (account.ItemRepositories.EventRepository == null) return null;
			return new CalendarHandler(indexer, id, account, folder);
		}

		public CalendarHandler(SpotlightIndexer indexer, string id, IAccountWithFolder account, Storage.Application.Folder folder)
				: base(indexer, id, account, folder) {
		}

		public override void RegisterEventHandlers() {
			base.RegisterEventHandlers();
			if (folder?.Type.HasFlag(Storage.Application.FolderType.Calendar) == true) {
				folder.EventItems.RefreshItems += RefreshItems;
				folder.EventItems.Activate();
			}
		}

		public override void UnregisterEventHandlers() {
			base.UnregisterEventHandlers();
			if (folder?.Type.HasFlag(Storage.Application.FolderType.Calendar) == true) {
				folder.EventItems.RefreshItems -= RefreshItems;
				folder.EventItems.Deactivate();
			}
		}

		public override ItemType ItemType => ItemType.Event;
		public override IRepository<IScheduleRepositoryItem> Repository => Account.ItemRepositories.EventRepository;
		public override IEnumerable<string> HotPropertyNamesList => new string[] { "start", "end", "description", "summary", "location", "attendees",
			"categoryNames", "percentComplete", "type", "organizerDisplayName",
			"organizerAddress", "organizerSentBy" };

		public override bool OpenItem(ulong oid) {
			var eventItem = GetItem(oid);
			if (eventItem == null) {
				Log($"Failed looking up event with oid:{oid}, account:{Account}");
				return false;
			}

			MailClient.UI.Forms.formEvent.ShowEventForm(eventItem);
			return true;
		}

		public override string GetItemTitle(ulong oid) {
			return GetItem(oid)?.Summary ?? $"{oid}";
		}

		private EventItem GetItem(ulong oid) {
			return account.FolderCache.AllItemFolder.CreateFilteredFolder(new OidQuery(oid)).EventItems.FirstOrDefault();
		}

		protected override CSSearchableItem CreateSearchableItem(IScheduleRepositoryItem item, Context context) {
			var uniqueId = indexer.ComposeSpotlightId(this, item.Oid);
			var domainId = indexer.ComposeDomainId(this);

			Log("Indexing event: \"" + item.Summary + "\". ID:" + uniqueId);

			var contents = item.DumpEvent();
			// Attachment names are added to the keywords as they are, without tokenizing.
			var attachments = item.EventAttachmentNames(folder);
			var keywords = TextUtility.TokenizeWords(contents, context.Tokenizer);
			keywords.AddRange(attachments);

			var searchableAttributeSet = new CSSearchableItemAttributeSet(UTTypes.Data) {
				Identifier = uniqueId,
				DomainIdentifier = domainId,
				Creator = BrandingUtils.BrandName,
				Keywords = keywords.ToArray(),
				Title = item.Summary,
				DisplayName = item.Summary,
				ContentDescription = item.ContentDescription(),
				ThumbnailData = Resources_MultiResImages.SpotlightDay_128.TryGetNSData(),
				TextContent = contents,
				ContentCreationDate = item.Created.AsNSDate(),
				StartDate = item.Start.AsNSDate(),
				EndDate = item.End.AsNSDate(),
				AllDay = item.IsAllDay(),
				NamedLocation = item.Location,
			};
			return new CSSearchableItem(uniqueId, domainId, searchableAttributeSet);
		}
	}

	public class ContactHandler : Handler<IContactRepositoryItem, ContactItem> {
		public static ContactHandler Create(SpotlightIndexer indexer, string id, IAccountWithFolder account, Storage.Application.Folder folder) {
			if (account.ItemRepositories.ContactRepository == null) return null;
			return new ContactHandler(indexer, id, account, folder);
		}

		public ContactHandler(SpotlightIndexer indexer, string id, IAccountWithFolder account, Storage.Application.Folder folder)
				: base(indexer, id, account, folder) {
		}

		public override void RegisterEventHandlers() {
			base.RegisterEventHandlers();
			if (folder?.Type.HasFlag(Storage.Application.FolderType.Contact) == true) {
				folder.ContactItems.RefreshItems += RefreshItems;
				folder.ContactItems.Activate();
			}
		}

		public override void UnregisterEventHandlers() {
			base.UnregisterEventHandlers();
			if (folder?.Type.HasFlag(Storage.Application.FolderType.Contact) == true) {
				folder.ContactItems.RefreshItems -= RefreshItems;
				folder.ContactItems.Deactivate();
			}
		}

		public override ItemType ItemType => ItemType.Contact;
		public override IRepository<IContactRepositoryItem> Repository => Account.ItemRepositories.ContactRepository;
		public override IEnumerable<string> HotPropertyNamesList => new string[] { "name", "fileAs", "comment", "description", "organization", "title", "languageList", "birthday",
			"emails", "telephones", "addresses", "instantMessengers", "keys", "avatar",
			"assistantsName", "assistantsPhone", "managersName", "managersPhone", "referredBy",
			"spouse", "children", "anniversary", "hobbies", "department", "userPreferenceMessage",
			"userPreferenceCall", "userPreferenceVideo", "userPreferenceMail",
			"profession", "office", "bankAccount" };

		public override bool OpenItem(ulong oid) {
			var contact = GetItem(oid);
			if (contact == null) {
				Log($"Failed looking up contact with oid:{oid}, account:{Account}");
				return false;
			}

			MailClient.UI.Forms.formContact.ShowContactForm(contact);
			return true;
		}

		public override string GetItemTitle(ulong oid) {
			return GetItem(oid)?.FileAs ?? $"{oid}";
		}

		private ContactItem GetItem(ulong oid) {
			return account.FolderCache.AllItemFolder.CreateFilteredFolder(new OidQuery(oid)).ContactItems.FirstOrDefault();
		}

		protected override CSSearchableItem CreateSearchableItem(IContactRepositoryItem item, Context context) {
			var uniqueId = indexer.ComposeSpotlightId(this, item.Oid);
			var domainId = indexer.ComposeDomainId(this);
			Log("Indexing contact: \"" + item.Name + "\". ID:" + uniqueId);
			var attachments = item.AttachmentNames(folder);
			var contents = item.Dump();
			var keywords = TextUtility.TokenizeWords(contents, context.Tokenizer);
			keywords.AddRange(attachments);
			var name = item.Name.ToString();
			// NamedLocation joins the non-empty formatted addresses with ';'.
			var searchableAttributeSet = new CSSearchableItemAttributeSet(UTTypes.Data) {
				Identifier = uniqueId,
				DomainIdentifier = domainId,
				Creator = BrandingUtils.BrandName,
				Keywords = keywords.ToArray(),
				Title = name,
				DisplayName = name,
				ContentDescription = item.ContentDescription(),
				ThumbnailData = Resources_MultiResImages.SpotlightUser_128.TryGetNSData(),
				TextContent = contents,
				ContentCreationDate = item.Created.AsNSDate(),
				NamedLocation = string.Join(";", item.Addresses.Select(a => a.ToString()).Where(s => !string.IsNullOrEmpty(s)))
			};
			return new CSSearchableItem(uniqueId, domainId, searchableAttributeSet);
		}
	}

	public class TaskHandler : Handler<IScheduleRepositoryItem, TaskItem> {
		public static TaskHandler Create(SpotlightIndexer indexer, string id, IAccountWithFolder account, Storage.Application.Folder folder) {
			if (account.ItemRepositories.TaskRepository == null) return null;
			return new TaskHandler(indexer, id, account, folder);
		}

		public TaskHandler(SpotlightIndexer indexer, string id, IAccountWithFolder account, Storage.Application.Folder folder)
				: base(indexer, id, account, folder) {
		}

		public override void RegisterEventHandlers() {
			base.RegisterEventHandlers();
			if (folder?.Type.HasFlag(Storage.Application.FolderType.Task) == true) {
				folder.TaskItems.RefreshItems += RefreshItems;
				folder.TaskItems.Activate();
			}
		}

		public override void UnregisterEventHandlers() {
			base.UnregisterEventHandlers();
			if (folder?.Type.HasFlag(Storage.Application.FolderType.Task) == true) {
				folder.TaskItems.RefreshItems -= RefreshItems;
				folder.TaskItems.Deactivate();
			}
		}

		public override ItemType ItemType => ItemType.Task;
		public override IRepository<IScheduleRepositoryItem> Repository => Account.ItemRepositories.TaskRepository;
		public override IEnumerable<string> HotPropertyNamesList => new string[] { "summary", "description", "location", "comment", "category",
			"organizerDisplayName", "organizerAddress", "organizerSentBy", "attendees", "onlineMeetingUri" };

		public override bool OpenItem(ulong oid) {
			var taskItem = GetItem(oid);
			if (taskItem == null) {
				Log($"Failed looking up task with oid:{oid}, accountId:{AccountId}");
				return false;
			}

			MailClient.UI.Forms.formTask.ShowTaskForm(taskItem);
			return true;
		}

		public override string GetItemTitle(ulong oid) {
			return GetItem(oid)?.Summary ?? $"{oid}";
		}

		private TaskItem GetItem(ulong oid) {
			return account.FolderCache.AllItemFolder.CreateFilteredFolder(new OidQuery(oid)).TaskItems.FirstOrDefault();
		}

		protected override CSSearchableItem CreateSearchableItem(IScheduleRepositoryItem item, Context context) {
			var uniqueId = indexer.ComposeSpotlightId(this, item.Oid);
			var domainId = indexer.ComposeDomainId(this);

			Log("Indexing task: \"" + item.Summary + "\". ID:" + uniqueId);
			var contents = item.DumpTask();
			var attachments = item.TaskAttachmentNames(folder);
			var keywords = TextUtility.TokenizeWords(contents, context.Tokenizer);
			keywords.AddRange(attachments);
			var searchableAttributeSet = new CSSearchableItemAttributeSet(UTTypes.Data) {
				Identifier = uniqueId,
				DomainIdentifier = domainId,
				Creator = BrandingUtils.BrandName,
				Keywords = keywords.ToArray(),
				TextContent = contents,
				ContentDescription = item.TaskDescription(),
				ContentCreationDate = item.Created.AsNSDate(),
				Title = item.Summary,
				DisplayName = item.Summary,
				ThumbnailData = Resources_MultiResImages.SpotlightTask_128.TryGetNSData(),
				StartDate = item.Start.AsNSDate(),
				EndDate = item.End.AsNSDate(),
				NamedLocation = item.Location,
			};
			return new CSSearchableItem(uniqueId, domainId, searchableAttributeSet);
		}
	}

	public class NoteHandler : Handler<INoteRepositoryItem, NoteItem> {
		public static NoteHandler Create(SpotlightIndexer indexer, string id, IAccountWithFolder account, Storage.Application.Folder folder) {
			if (account.ItemRepositories.NoteRepository == null) return null;
			return new NoteHandler(indexer, id, account, folder);
		}

		public NoteHandler(SpotlightIndexer indexer, string id, IAccountWithFolder account, Storage.Application.Folder folder)
				: base(indexer, id, account, folder) {
		}

		public override void RegisterEventHandlers() {
			base.RegisterEventHandlers();
			if (folder?.Type.HasFlag(Storage.Application.FolderType.Note) == true) {
				folder.NoteItems.RefreshItems += RefreshItems;
				folder.NoteItems.Activate();
			}
		}

		public override void UnregisterEventHandlers() {
			base.UnregisterEventHandlers();
			if (folder?.Type.HasFlag(Storage.Application.FolderType.Note) == true) {
				folder.NoteItems.RefreshItems -= RefreshItems;
				folder.NoteItems.Deactivate();
			}
		}

		public override ItemType ItemType => ItemType.Note;
		public override IRepository<INoteRepositoryItem> Repository => Account.ItemRepositories.NoteRepository;
		public override IEnumerable<string> HotPropertyNamesList => new string[] { "title", "body" };

		public override bool OpenItem(ulong oid) {
			var noteItem = GetItem(oid);
			if (noteItem == null) {
				Log($"Failed looking up note with oid:{oid}, account:{Account}");
				return false;
			}

			MailClient.UI.Forms.formNote.ShowNoteForm(noteItem);
			return true;
		}

		public override string GetItemTitle(ulong oid) {
			return GetItem(oid)?.Title ?? $"{oid}";
		}

		private NoteItem GetItem(ulong oid) {
			return account.FolderCache.AllItemFolder.CreateFilteredFolder(new OidQuery(oid)).NoteItems.FirstOrDefault();
		}

		protected override CSSearchableItem CreateSearchableItem(INoteRepositoryItem item, Context context) {
			var uniqueId = indexer.ComposeSpotlightId(this, item.Oid);
			var domainId = indexer.ComposeDomainId(this);

			Log("Indexing note: \"" + item.Title + "\". ID:" + uniqueId);

			var contents = item.Dump();
			var attachments = item.AttachmentNames(folder);
			var keywords = TextUtility.TokenizeWords(contents, context.Tokenizer);
			keywords.AddRange(attachments);
			var searchableAttributeSet = new CSSearchableItemAttributeSet(UTTypes.Data) {
				Identifier = uniqueId,
				DomainIdentifier = domainId,
				Creator = BrandingUtils.BrandName,
				Keywords = keywords.ToArray(),
				Title = item.Title,
				ContentDescription = item.ContentDescription(),
				StartDate = item.Created.AsNSDate(),
				ThumbnailData = Resources_MultiResImages.SpotlightNote_128.TryGetNSData(),
				DisplayName = item.Title,
				ContentCreationDate = item.Created.AsNSDate(),
				TextContent = contents
			};
			return new CSSearchableItem(uniqueId, domainId, searchableAttributeSet);
		}
	}

	public class IndexedAttachmentHandler : Handler<IIndexedAttachmentRepositoryItem, IndexedAttachmentItem> {
		public static IndexedAttachmentHandler Create(SpotlightIndexer indexer, string id, IAccountWithFolder account, Storage.Application.Folder folder) {
			if (account.ItemRepositories.IndexedAttachmentRepository == null) return null;
			return new IndexedAttachmentHandler(indexer, id, account, folder);
		}

		public IndexedAttachmentHandler(SpotlightIndexer indexer, string id, IAccountWithFolder account, Storage.Application.Folder folder)
				: base(indexer, id, account, folder) {
		}

		public override void RegisterEventHandlers() {
			base.RegisterEventHandlers();
			// Extracted attachment text arrives as a separate event from the attachment indexer.
			// The subscription is skipped when no attachment indexer instance exists.
			AttachmentIndexer.Instance?.TextExtracted += AttachmentIdexer_TextExtracted;
		}

		public override void UnregisterEventHandlers() {
			base.UnregisterEventHandlers();
			AttachmentIndexer.Instance?.TextExtracted -= AttachmentIdexer_TextExtracted;
		}

		public override ItemType ItemType => ItemType.IndexedAttachment;
		public override IRepository<IIndexedAttachmentRepositoryItem> Repository => Account.ItemRepositories.IndexedAttachmentRepository;
		public override IEnumerable<string> HotPropertyNamesList => new string[] { "flags", "contentType" };

		/// <summary>
		/// A failed lookup also removes the stale result from Spotlight.
		/// </summary>
		public override bool OpenItem(ulong oid) {
			var indexedAttachment = GetItem(oid);
			if (indexedAttachment == null) {
				Log($"Failed looking up indexed attachment with oid:{oid}, account:{Account}");
				FailedOpeningItem(oid);
				return false;
			}

			MailClient.UI.IndexedAttachments.CommonOperations.Open(null, indexedAttachment);
			return true;
		}

		public override string GetItemTitle(ulong oid) {
			return GetItem(oid)?.FileName ?? $"{oid}";
		}

		private IndexedAttachmentItem GetItem(ulong oid) {
			return account.FolderCache.AllItemFolder.CreateFilteredFolder(new OidQuery(oid)).IndexedAttachmentItems.FirstOrDefault();
		}

		protected override CSSearchableItem CreateSearchableItem(IIndexedAttachmentRepositoryItem item, Context context) {
			// Preview length in characters for the description; whitespace, including line
			// endings, collapses to single spaces.
			const int previewLength = 128;
			var uniqueId = indexer.ComposeSpotlightId(this, item.Oid);
			var domainId = indexer.ComposeDomainId(this);
			var title = item.Name ?? "";
			var text = item.Content ?? "";
			// Prepare the preview, collapse all whitespaces inc. newlines to a space.
			var preview = text.SafePreview(previewLength).ReplaceLineEndings(" ").CollapseWhitespaces();

			Log($"Indexing attachment: \"{title}\". ID:{uniqueId}, flags: {item.Flags}, preview: \"{preview}\"");

			// Tokenizes without the context's shared tokenizer.
			var words = TextUtility.TokenizeWords(text);
			var searchableAttributeSet = new CSSearchableItemAttributeSet(UTTypes.Data) {
				Identifier = uniqueId,
				DomainIdentifier = domainId,
				Creator = BrandingUtils.BrandName,
				Keywords = words.ToArray(),
				Title = title,
				DisplayName = title,
				ContentDescription = preview,
				StartDate = item.ParentItemDate.AsNSDate(),
				ThumbnailData = Resources_MultiResImages.SpotlightAttachment_128.TryGetNSData(),
				TextContent = text ?? title,

				ContentCreationDate = item.ParentItemDate.AsNSDate()
			};

			return new CSSearchableItem(uniqueId, domainId, searchableAttributeSet);
		}

		/// <summary>
		/// Queues the attachment for indexing once its text has been extracted. Events for other
		/// accounts or with blank text are ignored, and errors are only logged.
		/// </summary>
		protected virtual void AttachmentIdexer_TextExtracted(object sender, BaseAttachmentIndexer.TextExtractedEventArgs e) {
			try {
				// Filter out attachments in our account only.
				if (e.Item.AccountId != AccountId || string.IsNullOrWhiteSpace(e.Text)) {
					return;
				}

				var preview = e.Text.SafePreview(100);
				Log($"Enqueuing item from AttachmentIndexer: {e.Item.FileName}, oid: {e.Item.AttachmentOid}, content: {preview}");
				indexer.EnqueueDeferredIndexItems(this, new[] { e.Item.AttachmentOid });
			} catch (System.Exception ex) {
				Log($"Failed indexing attachment text: {ex}");
			}
		}
	}

	/* Running & error handling */

	private unsafe struct Checkpoint {
		/// <summary>
		/// Fixed capacities in characters; SaveString stores at most this many characters of each
		/// ID.
		/// </summary>
		private const int MaxAccountIdLength = 40, MaxHandlerIdLength = 8;

		/// <summary>
		/// Holds only fixed-size fields, so Marshal.SizeOf gives the record size and the view
		/// accessor can read and write it in one piece.
		/// </summary>
		public ulong ItemId;
		public short AccountIdLength;
		public fixed char AccountIdBuffer[MaxAccountIdLength];
		public short HandlerIdLength;
		public fixed char HandlerIdBuffer[MaxHandlerIdLength];

		public Checkpoint(ulong itemId,
				string accountId, string handlerId) {
			ItemId = itemId;
			fixed (char* buffer = AccountIdBuffer) {
				AccountIdLength = SaveString(accountId, buffer, MaxAccountIdLength);
			}
			fixed (char* buffer = HandlerIdBuffer) {
				HandlerIdLength = SaveString(handlerId, buffer, MaxHandlerIdLength);
			}
		}

		public string GetAccountId() {
			fixed (char* buffer = AccountIdBuffer) {
				return new string(buffer, 0, AccountIdLength);
			}
		}

		public string GetHandlerId() {
			fixed (char* buffer = HandlerIdBuffer) {
				return new string(buffer, 0, HandlerIdLength);
			}
		}

		/// <summary>
		/// Copies up to maxLength characters and returns the number stored, which becomes the
		/// length field. Example: a 50-character account ID stores 40.
		/// </summary>
		private unsafe short SaveString(string value, char* buffer,
				int maxLength) {
			var length = System.Math.Min(value.Length, maxLength);
			for (int i = 0; i < length; i++) {
				buffer[i] = value[i];
			}
			return (short) length;
		}
	}

	/// <summary>
	/// Keeps one Checkpoint record at offset 0 of spotlight-checkpoint.bin in the given folder,
	/// through a memory-mapped view, so the record outlives a process that stops during a
	/// conversion.
	/// </summary>
	private class CheckpointManager : System.IDisposable {
		private readonly MemoryMappedFile file;
		private readonly MemoryMappedViewAccessor accessor;
		private readonly int structureSize;

		public CheckpointManager(string folder) {
			var fileName = Path.Combine(folder, "spotlight-checkpoint.bin");
			structureSize = Marshal.SizeOf<Checkpoint>();
			// OpenOrCreate keeps an existing record. CreateFromFile with a capacity of one record
			// grows a new or short file to that size, and its zero bytes read as no checkpoint.
			var stream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
			file = MemoryMappedFile.CreateFromFile(
				stream,
				mapName: null,
				structureSize,
				MemoryMappedFileAccess.ReadWrite,
				HandleInheritability.None,
				leaveOpen: false);
			accessor = file.CreateViewAccessor(0, structureSize, MemoryMappedFileAccess.ReadWrite);
		}

		/// <summary>
		/// TryLoadCheckpoint treats this zeroed record as empty.
		/// </summary>
		public void ClearCheckpoint() {
			SaveCheckpoint(0, "", "");
		}

		public bool IsMatch(ulong itemId, string accountId, string handlerId) {
			return TryLoadCheckpoint(out var savedItemId, out var savedAccountId, out var savedHandlerId) &&
				savedItemId == itemId && savedAccountId == accountId && savedHandlerId == handlerId;
		}

		public void SaveCheckpoint(ulong itemId, string accountId, string handlerId) {
			var checkpoint = new Checkpoint(itemId, accountId, handlerId);
			accessor.Write(0, ref checkpoint);
		}

		public bool TryLoadCheckpoint(out ulong itemId, out string accountId, out string handlerId) {
			itemId = 0;
			accountId = "";
			handlerId = "";
			accessor.Read(0, out Checkpoint checkpoint);
			// A saved oid of 0 with empty IDs cannot be told apart from a cleared record.
			if (checkpoint.ItemId == 0 && checkpoint.AccountIdLength == 0 && checkpoint.HandlerIdLength == 0) {
				return false;
			}
			itemId = checkpoint.ItemId;
			accountId = checkpoint.GetAccountId();
			handlerId = checkpoint.GetHandlerId();
			return true;
		}

		public void Dispose() {
			accessor?.Dispose();
			file?.Dispose();
		}

		/// <summary>
		/// Diagnostic text that returns OK when no checkpoint is stored.
		/// </summary>
		public string DumpCheckpoint() {
			if (!TryLoadCheckpoint(out var itemId, out var accountId, out var handlerId)) {
				return "OK";
			}
			return $"ItemId: {itemId}, AccountId: {accountId}, HandlerId: {handlerId}";
		}
	}
}
