/*
 * Bridges COM connection-point events to .NET events for the _IFileDuplicateEvents source
 * interface. Each add on one of the seven events creates its own sink helper, advises it on the
 * connection point and stores the returned cookie next to the delegate, so the matching remove can
 * unadvise exactly that registration. The connection point is looked up from the container only on
 * the first add, and is released when the last remaining sink is removed or when Dispose runs.
 * Every change to the shared list and connection point happens under lock(this).
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Runtime.InteropServices.ComTypes;

namespace FileDuplicate
{
	public sealed partial class _IFileDuplicateEvents_EventProvider : _IFileDuplicateEvents_Event, IDisposable
	{
		/// <summary>
		/// Set only by the constructor; the cast there means an object that is not a connection
		/// point container fails at construction with InvalidCastException.
		/// </summary>
		private IConnectionPointContainer m_ConnectionPointContainer;
		/// <summary>
		/// One helper per successful add across all seven events, in subscription order, each
		/// holding a single delegate and its cookie; null before the first add and again after
		/// teardown.
		/// </summary>
		private ArrayList m_aEventSinkHelpers;
		/// <summary>
		/// Also serves as the initialized flag: null means Init must run before the next Advise.
		/// </summary>
		private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
		/// <summary>
		/// Finds the connection point by the event interface GUID and starts an empty helper list,
		/// so after a full teardown the next add rebuilds both.
		/// </summary>
		private void Init()
		{
			Guid tempGuid = typeof(_IFileDuplicateEvents).GUID;
			m_ConnectionPointContainer.FindConnectionPoint(ref tempGuid, out m_ConnectionPoint);
			m_aEventSinkHelpers = new ArrayList();
		}
		public event _IFileDuplicateEvents_OnErrorEventHandler OnError
		{
			add
			{
				// One lock covers every add and remove of every event, because they all share the
				// same list and connection point.
				lock (this)
				{
					if (m_ConnectionPoint == null)
					{
						Init();
					}
					_IFileDuplicateEvents_SinkHelper sinkHelper = new _IFileDuplicateEvents_SinkHelper();
					int cookie;
					// The cookie handed back by Advise is the only handle Unadvise accepts, so it
					// is kept on the helper; if Advise throws, the helper never reaches the list.
					m_ConnectionPoint.Advise(sinkHelper, out cookie);
					sinkHelper.m_dwCookie = cookie;
					sinkHelper.m_OnErrorDelegate = value;
					m_aEventSinkHelpers.Add(sinkHelper);
				}
			}
			remove
			{
				lock (this)
				{
					// A remove before any add, or after the last sink is gone, does nothing.
					if (m_aEventSinkHelpers == null)
						return;
					// The count is captured before RemoveAt, so count == 1 means the removed
					// helper was the only one left for any event. With OnError and OnProgress both
					// subscribed the count is 2, and removing OnError keeps the connection point
					// alive.
					int count = m_aEventSinkHelpers.Count;
					for (int index = 0; index < count; index++)
					{
						_IFileDuplicateEvents_SinkHelper sinkHelper = (_IFileDuplicateEvents_SinkHelper)m_aEventSinkHelpers[index];
						// Helpers created for other events have null in this field and are
						// skipped; delegate equality means a handler added twice is removed one
						// registration per remove call, first match first.
						if (sinkHelper.m_OnErrorDelegate != null && sinkHelper.m_OnErrorDelegate.Equals(value))
						{
							// The break after this removal keeps the loop from indexing into the
							// shortened list with the stale count.
							m_aEventSinkHelpers.RemoveAt(index);
							m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							if (count == 1)
							{
								// Last sink gone: the connection point is released and both fields
								// go back to null, so a later add calls Init again.
								Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}
		/// <summary>
		/// Same add/remove scheme as OnError; only the helper field that holds the delegate
		/// differs.
		/// </summary>
		public event _IFileDuplicateEvents_OnScanStartEventHandler OnScanStart
		{
			add
			{
				lock (this)
				{
					if (m_ConnectionPoint == null)
					{
						Init();
					}
					_IFileDuplicateEvents_SinkHelper sinkHelper = new _IFileDuplicateEvents_SinkHelper();
					int cookie;
					m_ConnectionPoint.Advise(sinkHelper, out cookie);
					sinkHelper.m_dwCookie = cookie;
					sinkHelper.m_OnScanStartDelegate = value;
					m_aEventSinkHelpers.Add(sinkHelper);
				}
			}
			remove
			{
				lock (this)
				{
					if (m_aEventSinkHelpers == null)
						return;
					int count = m_aEventSinkHelpers.Count;
					for (int index = 0; index < count; index++)
					{
						_IFileDuplicateEvents_SinkHelper sinkHelper = (_IFileDuplicateEvents_SinkHelper)m_aEventSinkHelpers[index];
						// Matching looks only at the scan-start field, so an equal delegate
						// subscribed to a different event is left alone.
						if (sinkHelper.m_OnScanStartDelegate != null && sinkHelper.m_OnScanStartDelegate.Equals(value))
						{
							m_aEventSinkHelpers.RemoveAt(index);
							m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							if (count == 1)
							{
								Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}
		/// <summary>
		/// Same scheme again, keyed on the item-changed delegate field.
		/// </summary>
		public event _IFileDuplicateEvents_OnScanItemChangedEventHandler OnScanItemChanged
		{
			add
			{
				lock (this)
				{
					if (m_ConnectionPoint == null)
					{
						Init();
					}
					_IFileDuplicateEvents_SinkHelper sinkHelper = new _IFileDuplicateEvents_SinkHelper();
					int cookie;
					m_ConnectionPoint.Advise(sinkHelper, out cookie);
					sinkHelper.m_dwCookie = cookie;
					sinkHelper.m_OnScanItemChangedDelegate = value;
					m_aEventSinkHelpers.Add(sinkHelper);
				}
			}
			remove
			{
				lock (this)
				{
					if (m_aEventSinkHelpers == null)
						return;
					int count = m_aEventSinkHelpers.Count;
					for (int index = 0; index < count; index++)
					{
						_IFileDuplicateEvents_SinkHelper sinkHelper = (_IFileDuplicateEvents_SinkHelper)m_aEventSinkHelpers[index];
						if (sinkHelper.m_OnScanItemChangedDelegate != null && sinkHelper.m_OnScanItemChangedDelegate.Equals(value))
						{
							m_aEventSinkHelpers.RemoveAt(index);
							m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							if (count == 1)
							{
								Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}
		/// <summary>
		/// Same scheme, keyed on the scan-finish delegate field.
		/// </summary>
		public event _IFileDuplicateEvents_OnScanFinishEventHandler OnScanFinish
		{
			add
			{
				lock (this)
				{
					if (m_ConnectionPoint == null)
					{
						Init();
					}
					_IFileDuplicateEvents_SinkHelper sinkHelper = new _IFileDuplicateEvents_SinkHelper();
					int cookie;
					m_ConnectionPoint.Advise(sinkHelper, out cookie);
					sinkHelper.m_dwCookie = cookie;
					sinkHelper.m_OnScanFinishDelegate = value;
					m_aEventSinkHelpers.Add(sinkHelper);
				}
			}
			remove
			{
				lock (this)
				{
					if (m_aEventSinkHelpers == null)
						return;
					int count = m_aEventSinkHelpers.Count;
					for (int index = 0; index < count; index++)
					{
						_IFileDuplicateEvents_SinkHelper sinkHelper = (_IFileDuplicateEvents_SinkHelper)m_aEventSinkHelpers[index];
						if (sinkHelper.m_OnScanFinishDelegate != null && sinkHelper.m_OnScanFinishDelegate.Equals(value))
						{
							m_aEventSinkHelpers.RemoveAt(index);
							m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							if (count == 1)
							{
								Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}
		/// <summary>
		/// Same scheme, keyed on the clean-start delegate field.
		/// </summary>
		public event _IFileDuplicateEvents_OnCleanStartEventHandler OnCleanStart
		{
			add
			{
				lock (this)
				{
					if (m_ConnectionPoint == null)
					{
						Init();
					}
					_IFileDuplicateEvents_SinkHelper sinkHelper = new _IFileDuplicateEvents_SinkHelper();
					int cookie;
					m_ConnectionPoint.Advise(sinkHelper, out cookie);
					sinkHelper.m_dwCookie = cookie;
					sinkHelper.m_OnCleanStartDelegate = value;
					m_aEventSinkHelpers.Add(sinkHelper);
				}
			}
			remove
			{
				lock (this)
				{
					if (m_aEventSinkHelpers == null)
						return;
					int count = m_aEventSinkHelpers.Count;
					for (int index = 0; index < count; index++)
					{
						_IFileDuplicateEvents_SinkHelper sinkHelper = (_IFileDuplicateEvents_SinkHelper)m_aEventSinkHelpers[index];
						if (sinkHelper.m_OnCleanStartDelegate != null && sinkHelper.m_OnCleanStartDelegate.Equals(value))
						{
							m_aEventSinkHelpers.RemoveAt(index);
							m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							if (count == 1)
							{
								Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}
		/// <summary>
		/// Same scheme, keyed on the clean-finish delegate field.
		/// </summary>
		public event _IFileDuplicateEvents_OnCleanFinishEventHandler OnCleanFinish
		{
			add
			{
				lock (this)
				{
					if (m_ConnectionPoint == null)
					{
						Init();
					}
					_IFileDuplicateEvents_SinkHelper sinkHelper = new _IFileDuplicateEvents_SinkHelper();
					int cookie;
					m_ConnectionPoint.Advise(sinkHelper, out cookie);
					sinkHelper.m_dwCookie = cookie;
					sinkHelper.m_OnCleanFinishDelegate = value;
					m_aEventSinkHelpers.Add(sinkHelper);
				}
			}
			remove
			{
				lock (this)
				{
					if (m_aEventSinkHelpers == null)
						return;
					int count = m_aEventSinkHelpers.Count;
					for (int index = 0; index < count; index++)
					{
						_IFileDuplicateEvents_SinkHelper sinkHelper = (_IFileDuplicateEvents_SinkHelper)m_aEventSinkHelpers[index];
						if (sinkHelper.m_OnCleanFinishDelegate != null && sinkHelper.m_OnCleanFinishDelegate.Equals(value))
						{
							m_aEventSinkHelpers.RemoveAt(index);
							m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							if (count == 1)
							{
								Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}
		/// <summary>
		/// Same scheme, keyed on the progress delegate field.
		/// </summary>
		public event _IFileDuplicateEvents_OnProgressEventHandler OnProgress
		{
			add
			{
				lock (this)
				{
					if (m_ConnectionPoint == null)
					{
						Init();
					}
					_IFileDuplicateEvents_SinkHelper sinkHelper = new _IFileDuplicateEvents_SinkHelper();
					int cookie;
					m_ConnectionPoint.Advise(sinkHelper, out cookie);
					sinkHelper.m_dwCookie = cookie;
					sinkHelper.m_OnProgressDelegate = value;
					m_aEventSinkHelpers.Add(sinkHelper);
				}
			}
			remove
			{
				lock (this)
				{
					if (m_aEventSinkHelpers == null)
						return;
					int count = m_aEventSinkHelpers.Count;
					for (int index = 0; index < count; index++)
					{
						_IFileDuplicateEvents_SinkHelper sinkHelper = (_IFileDuplicateEvents_SinkHelper)m_aEventSinkHelpers[index];
						if (sinkHelper.m_OnProgressDelegate != null && sinkHelper.m_OnProgressDelegate.Equals(value))
						{
							m_aEventSinkHelpers.RemoveAt(index);
							m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							if (count == 1)
							{
								Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}
		/// <summary>
		/// Only stores the container; no connection point is looked up until the first handler is
		/// added.
		/// </summary>
		public _IFileDuplicateEvents_EventProvider(Object container)
		{
			m_ConnectionPointContainer = (IConnectionPointContainer)container;
		}
		/// <summary>
		/// Teardown for Dispose: under the lock, every sink still advised is unadvised and the
		/// connection point is released, leaving the provider unconnected.
		/// </summary>
		private void Disconnect()
		{
			lock (this)
			{
				// Nothing was ever advised, or teardown already ran, so a second Dispose is a
				// no-op.
				if (m_ConnectionPoint == null)
					return;
				// Every remaining cookie is unadvised, whichever event it belongs to; the helper
				// list itself is discarded rather than cleared.
				foreach (_IFileDuplicateEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
					m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
				Marshal.ReleaseComObject(m_ConnectionPoint);
				m_ConnectionPoint = null;
				m_aEventSinkHelpers = null;
			}
		}
		public void Dispose()
		{
			// Dispose only resets the fields, so adding a handler afterwards runs Init and
			// connects again.
			Disconnect();
			GC.SuppressFinalize(this);
		}
	}

}
