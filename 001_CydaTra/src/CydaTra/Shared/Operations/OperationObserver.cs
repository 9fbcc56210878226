/*
 * Tracks running operations from two sources as one singleton list. Core operations report through
 * native callbacks: a global start callback, then per-operation progress, cancel, pause, resume
 * and finish callbacks. Legacy operations report through notifications. Both kinds are wrapped as
 * Left (core) or Right (legacy) and funnelled into OperationStarted, OperationUpdated and
 * OperationEnded, which do their list work on the WPF dispatcher. Progress only sets a flag. A 500
 * ms DispatcherTimer, created on the first start and dropped when nothing is running, turns that
 * flag into item refreshes and OnOperationProgress events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using NORSANEX;
using NORSANEX.Notifications;
using Notifications = NORSANEX.Notifications;
using Functional;
using CydaTra.Helpers;

namespace CydaTra.Shared.Operations;

internal class OperationObserver
{
	/// <summary>
	/// Held in fields so the same delegate instances stay referenced and are reused for every
	/// operation's registrations.
	/// </summary>
	private readonly OperationCallbackDelegate CoreOperationStartDelegate;

	private readonly OperationCallbackDelegate CoreOperationProgressDelegate;

	private readonly OperationCallbackDelegate CoreOperationEndDelegate;

	private readonly Notifications.GenericObserver LegacyOperationObserver;

	private readonly Notifications.GenericObserver CoreOperationObserver;

	/// <summary>
	/// Created on the first start. Stopped and cleared after an end that leaves no operation
	/// running, so the next start recreates it.
	/// </summary>
	private DispatcherTimer RefreshTimer;

	/// <summary>
	/// Set by any progress-type event and cleared by the tick that performs the refresh; guarded by
	/// Lock.
	/// </summary>
	private bool NeedRefresh;

	public event EventHandler OnOperationStart;

	public event EventHandler OnOperationProgress;

	public event EventHandler OnOperationEnd;

	/// <summary>
	/// Counts AllItems whose Running is true, hidden items included. Recomputed after each start
	/// and each end.
	/// </summary>
	public int NumberOfRunningOperations { get; private set; }

	private readonly object Lock = new object();

	/// <summary>
	/// Every item created on start, hidden or not; Items holds only the visible subset.
	/// </summary>
	private readonly List<IOperationItem> AllItems = new List<IOperationItem>();

	/// <summary>
	/// Items registered through AddExtraItem. They are refreshed and released alongside matching
	/// operations, but are never counted or announced through the events.
	/// </summary>
	private readonly List<IOperationItem> ExtraItems = new List<IOperationItem>();

	public List<IOperationItem> Items { get; private set; } = new List<IOperationItem>();

	public static OperationObserver Shared = new OperationObserver();

	private OperationObserver()
	{
		// Progress, cancel, pause and resume all share this delegate, so each of them only marks a
		// pending refresh.
		CoreOperationProgressDelegate = delegate(IntPtr p)
		{
			OperationUpdated(new Left<Operation, LegacyOperation>(new Operation(p)));
		};
		CoreOperationEndDelegate = delegate(IntPtr p)
		{
			OperationEnded(new Left<Operation, LegacyOperation>(new Operation(p)));
		};
		CoreOperationStartDelegate = delegate(IntPtr p)
		{
			Operation operation = new Operation(p);
			// Legacy bridge operations get neither callbacks nor an item on this path.
			if (AddCoreOperationCallbacks(operation))
			{
				OperationStarted(new Left<Operation, LegacyOperation>(operation));
			}
		};
		// Only the start callback is global; the other callbacks are attached per operation in
		// AddCoreOperationCallbacks.
		OperationCallbacks.onStart(CoreOperationStartDelegate);
		LegacyOperationObserver = new Notifications.GenericObserver(LegacyOperationNotification, new string[]
		{
			LegacyOperation.NotificationOperationStarted,
			LegacyOperation.NotificationOperationEnded,
			LegacyOperation.NotificationOperationPaused,
			LegacyOperation.NotificationOperationResumed,
			LegacyOperation.NotificationOperationInProgress,
			LegacyOperation.NotificationOperationShowWizard
		});
		CoreOperationObserver = new Notifications.GenericObserver(OperationNotification, new string[] { Operation.wizardRequestNotificationName });
	}

	/// <summary>
	/// The finalizer path passes false, so the observers and the timer are left untouched.
	/// </summary>
	~OperationObserver()
	{
		Dispose(disposing: false);
	}

	public void Dispose()
	{
		Dispose(disposing: true);
	}

	private bool Disposed { get; set; }

	protected virtual void Dispose(bool disposing)
	{
		if (!Disposed)
		{
			// Set first so that a second call does nothing.
			Disposed = true;
			if (disposing)
			{
				((Observer)LegacyOperationObserver).Dispose();
				((Observer)CoreOperationObserver).Dispose();
				RefreshTimer?.Stop();
			}
		}
	}

	private bool AddCoreOperationCallbacks(Operation operation)
	{
		if (NORSANEXToolKit.IsLegacyOperationBridge(operation))
		{
			return false;
		}
		OperationCallbacks.onProgress(operation, CoreOperationProgressDelegate);
		OperationCallbacks.onCancel(operation, CoreOperationProgressDelegate);
		OperationCallbacks.onPause(operation, CoreOperationProgressDelegate);
		OperationCallbacks.onResume(operation, CoreOperationProgressDelegate);
		OperationCallbacks.onFinish(operation, CoreOperationEndDelegate);
		return true;
	}

	private void OperationStarted(IEither<Operation, LegacyOperation> operation)
	{
		Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher;
		// Invoke is synchronous, so the item exists before the start callback returns, and end
		// work queued later with BeginInvoke can find it. With no current application, the start
		// is dropped.
		dispatcher?.Invoke(delegate
		{
			IOperationItem operationItem;
			if (operation is Left<Operation, LegacyOperation> left)
			{
				operationItem = new CoreOperationItem(left.Value);
			}
			else
			{
				if (!(operation is Right<Operation, LegacyOperation> right))
				{
					return;
				}
				operationItem = new LegacyOperationItem(right.Value);
			}
			AllItems.Add(operationItem);
			if (!operationItem.Hidden)
			{
				Items.Add(operationItem);
			}
			UpdateNumberOfRunningOperations();
			// Hidden items still count as running but raise no start event.
			if (!operationItem.Hidden)
			{
				this.OnOperationStart?.Invoke(operationItem, new EventArgs());
			}
			if (RefreshTimer == null)
			{
				// This constructor overload starts the timer immediately; each tick calls Refresh
				// at Render priority.
				RefreshTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(500.0), DispatcherPriority.Render, Refresh, dispatcher);
			}
		});
	}

	private void OperationUpdated(IEither<Operation, LegacyOperation> operation)
	{
		lock (Lock)
		{
			// Refreshes are coalesced. For example, 50 progress callbacks between two ticks
			// produce a single refresh pass.
			NeedRefresh = true;
		}
	}

	private void OperationEnded(IEither<Operation, LegacyOperation> operation)
	{
		System.Windows.Application.Current?.Dispatcher.BeginInvoke((Action)delegate
		{
			// Either value may be null when no item represents the operation.
			var (mainItem, extraItem) = ItemFor(operation);
			mainItem?.Refresh();
			extraItem?.Refresh();
			UpdateNumberOfRunningOperations();
			if (mainItem != null)
			{
				// End handlers run before the item's operation is released below.
				this.OnOperationEnd?.Invoke(mainItem, new EventArgs());
				string deviceUDID = mainItem.DeviceUDID;
				if (deviceUDID != null)
				{
					// Sent only when the ended operation carries a device UDID.
					IPC.SendMessageTocydaTraMini("UpdateInfoForDeviceWithUDID", deviceUDID, false);
				}
				mainItem.ReleaseOperation();
			}
			extraItem?.ReleaseOperation();
			if (NumberOfRunningOperations <= 0)
			{
				RefreshTimer?.Stop();
				RefreshTimer = null;
			}
		});
	}

	private (IOperationItem mainItem, IOperationItem extraItem) ItemFor(IEither<Operation, LegacyOperation> operation)
	{
		lock (Lock)
		{
			if (operation is Left<Operation, LegacyOperation> left)
			{
				// Matches by reference on the wrapped object, taking the first match in each list.
				return (mainItem: AllItems.FirstOrDefault((IOperationItem o) => o.RepresentedObject == left.Value), extraItem: ExtraItems.FirstOrDefault((IOperationItem o) => o.RepresentedObject == left.Value));
			}
			if (operation is Right<Operation, LegacyOperation> right)
			{
				return (mainItem: AllItems.FirstOrDefault((IOperationItem o) => o.RepresentedObject == right.Value), extraItem: ExtraItems.FirstOrDefault((IOperationItem o) => o.RepresentedObject == right.Value));
			}
		}
		return (mainItem: null, extraItem: null);
	}

	private void UpdateNumberOfRunningOperations()
	{
		lock (Lock)
		{
			// For example, three items with Running true, false and true give 2.
			NumberOfRunningOperations = AllItems.Reduce(0, (int r, IOperationItem o) => o.Running ? (r + 1) : r);
		}
	}

	private void Refresh(object sender, EventArgs e)
	{
		// The flag is tested and cleared under Lock, so a progress event that arrives during the
		// refresh sets it again for the next tick.
		Application.Current?.Dispatcher.BeginInvoke((Action)delegate
		{
			lock (Lock)
			{
				if (!NeedRefresh)
				{
					return;
				}
				NeedRefresh = false;
			}
			// AllItems is only changed on the dispatcher thread, so it is iterated without the
			// lock; hidden items also raise progress events.
			AllItems.ForEach(delegate(IOperationItem o)
			{
				o.Refresh();
				this.OnOperationProgress?.Invoke(o, new EventArgs());
			});
			// Extra items are added and removed from other threads under Lock.
			lock (Lock)
			{
				ExtraItems.ForEach(delegate(IOperationItem o)
				{
					o.Refresh();
				});
			}
		});
	}

	public void OperationNotification(Notification notification)
	{
		if (notification.Sender is Operation && notification.Name == Operation.wizardRequestNotificationName)
		{
			_ = true;
		}
	}

	public void LegacyOperationNotification(Notification notification)
	{
		// Ignores notifications that carry no LegacyOperation under the operation key, or whose
		// type is None.
		if (!notification.Infos.ContainsKey(LegacyOperation.NotificationInfoKeyOperation) || !(notification.Infos[LegacyOperation.NotificationInfoKeyOperation] is LegacyOperation legacyOperation))
		{
			return;
		}
		if (legacyOperation.OperationType == LegacyOperation.Type.None)
		{
			return;
		}
		if (notification.Name == LegacyOperation.NotificationOperationShowWizard)
		{
			return;
		}
		if (notification.Name == LegacyOperation.NotificationOperationStarted)
		{
			OperationStarted(new Right<Operation, LegacyOperation>(legacyOperation));
			return;
		}
		// Every non-start notification, Ended included, marks a refresh; Ended additionally runs
		// end handling.
		OperationUpdated(new Right<Operation, LegacyOperation>(legacyOperation));
		if (notification.Name == LegacyOperation.NotificationOperationEnded)
		{
			OperationEnded(new Right<Operation, LegacyOperation>(legacyOperation));
		}
	}

	public void RemoveFinishedOperations(Action completion)
	{
		// Runs on the dispatcher. Completion is invoked while Lock is held, after both lists drop
		// their non-running items.
		Application.Current.Dispatcher.BeginInvoke((Action)delegate
		{
			lock (Lock)
			{
				AllItems.RemoveAll((IOperationItem o) => !o.Running);
				Items.RemoveAll((IOperationItem o) => !o.Running);
				completion?.Invoke();
			}
		});
	}

	public IOperationItem AddExtraItem(CoreObject operation)
	{
		IOperationItem operationItem;
		switch (operation)
		{
		case LegacyOperation legacyOperation:
			operationItem = new LegacyOperationItem(legacyOperation);
			break;
		case Operation coreOperation:
			// The bridge check result is ignored here, so an item is created even when no
			// callbacks were attached.
			AddCoreOperationCallbacks(coreOperation);
			operationItem = new CoreOperationItem(coreOperation);
			break;
		default:
			// Returns null for any other kind of CoreObject.
			return null;
		}
		lock (Lock)
		{
			ExtraItems.Add(operationItem);
			return operationItem;
		}
	}

	public void RemoveExtraItem(IOperationItem item)
	{
		lock (Lock)
		{
			// Removes every reference-equal entry; the item's operation is not released here.
			ExtraItems.RemoveAll((IOperationItem o) => o == item);
		}
	}
}
