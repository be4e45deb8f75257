/*
 * Bridges the engine's COM connection-point events to managed delegates. The provider is built
 * around the engine's connection-point container, and the first handler added looks up one
 * connection point and starts a list of sink helpers. Every add creates a new sink helper,
 * registers it with Advise and stores a single delegate in it; the engine then calls the helper's
 * methods, which forward to that delegate. Every remove finds the first helper holding an equal
 * delegate and unadvises it by its cookie. When that helper was the last one, the remove releases
 * the connection point so the next add starts over; Dispose does so for all the helpers left. All
 * adds, removes and Dispose lock on the provider instance.
 */
namespace TIGERLib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Receives the engine's callbacks; ClassInterfaceType.None means COM reaches this object only
    /// through the event interface it implements.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
    public sealed class _IRecognitionEvents_SinkHelper : _IRecognitionEvents
    {
        /// <summary>
        /// The provider sets exactly one of these four delegates on each helper and the other three
        /// stay null, so one helper forwards one kind of event.
        /// </summary>
        public _IRecognitionEvents_ProgressStartEventHandler m_ProgressStartDelegate;
        public _IRecognitionEvents_ProgressFinishEventHandler m_ProgressFinishDelegate;
        public _IRecognitionEvents_ProgressStepEventHandler m_ProgressStepDelegate;
        public _IRecognitionEvents_EndThreadEventHandler m_EndThreadDelegate;
        /// <summary>
        /// Cookie written by Advise and passed back to Unadvise to end this helper's subscription;
        /// it stays 0 until Advise fills it.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Returns the handler's int to the engine, or 0 when this helper has no start handler,
        /// which is the case for every helper created for another event.
        /// </summary>
        public int ProgressStart()
        {
            if (this.m_ProgressStartDelegate != null)
            {
                return this.m_ProgressStartDelegate();
            }
            return 0;
        }

        public int ProgressFinish()
        {
            if (this.m_ProgressFinishDelegate != null)
            {
                return this.m_ProgressFinishDelegate();
            }
            return 0;
        }

        /// <summary>
        /// Passes the engine's three values through unchanged: a call with 3, an action text and 10
        /// reaches the handler as 3, that text and 10. Returns 0 when there is no handler.
        /// </summary>
        public int ProgressStep(int CurValue, string bstrAction, int TotalValue)
        {
            if (this.m_ProgressStepDelegate != null)
            {
                return this.m_ProgressStepDelegate(CurValue, bstrAction, TotalValue);
            }
            return 0;
        }

        /// <summary>
        /// Unlike the progress callbacks it has no return value, so nothing flows back to the
        /// engine.
        /// </summary>
        public void EndThread(int Result, int Context)
        {
            if (this.m_EndThreadDelegate != null)
            {
                this.m_EndThreadDelegate(Result, Context);
            }
        }

        /// <summary>
        /// Internal, so only code in this assembly creates helpers; the cookie and the delegate
        /// slot are filled in later by the provider's add methods.
        /// </summary>
        internal _IRecognitionEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_ProgressStartDelegate = null;
            this.m_ProgressFinishDelegate = null;
            this.m_ProgressStepDelegate = null;
            this.m_EndThreadDelegate = null;
        }
    }

    /// <summary>
    /// Implements the add and remove accessors of the managed event interface. Its state is the
    /// container, the connection point and the helper list, and every accessor guards it with
    /// lock(this).
    /// </summary>
    internal sealed class _IRecognitionEvents_EventProvider : _IRecognitionEvents_Event, IDisposable
    {
        /// <summary>
        /// Holds every advised helper in add order; it is null before the first add and again after
        /// the last remove.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null until Init runs and again after the last helper is removed; the add methods treat
        /// null as the signal to call Init.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;

        /// <summary>
        /// Asks the container for the connection point matching riid, then creates an empty helper
        /// list. It is called only from the add methods while the lock is held, so two threads
        /// cannot both initialize, and if FindConnectionPoint throws, no list is created.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint ppCP = null;
            // Interface ID of the connection point to look up, the events interface's, passed by ref
            // as FindConnectionPoint requires.
            Guid riid = typeof(_IRecognitionEvents).GUID;
            this.m_ConnectionPointContainer.FindConnectionPoint(ref riid, out ppCP);
            this.m_ConnectionPoint = ppCP;
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Each call advises a new helper, even for a handler that was already added, so adding the
        /// same delegate twice makes the engine call it twice, and it must be removed twice.
        /// </summary>
        public void add_ProgressStart(_IRecognitionEvents_ProgressStartEventHandler value)
        {
            lock (this)
            {
                _IRecognitionEvents_SinkHelper helper;
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                helper = new _IRecognitionEvents_SinkHelper();
                // Advise writes the cookie straight into the helper's field; if Advise throws, the
                // helper is never added to the list.
                this.m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_ProgressStartDelegate = value;
                this.m_aEventSinkHelpers.Add(helper);
            }
        }

        /// <summary>
        /// Same steps as add_ProgressStart, but the handler goes into the finish slot of its own
        /// helper.
        /// </summary>
        public void add_ProgressFinish(_IRecognitionEvents_ProgressFinishEventHandler value)
        {
            lock (this)
            {
                _IRecognitionEvents_SinkHelper helper;
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                helper = new _IRecognitionEvents_SinkHelper();
                this.m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_ProgressFinishDelegate = value;
                this.m_aEventSinkHelpers.Add(helper);
            }
        }

        public void add_ProgressStep(_IRecognitionEvents_ProgressStepEventHandler value)
        {
            lock (this)
            {
                _IRecognitionEvents_SinkHelper helper;
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                helper = new _IRecognitionEvents_SinkHelper();
                this.m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_ProgressStepDelegate = value;
                this.m_aEventSinkHelpers.Add(helper);
            }
        }

        /// <summary>
        /// Same steps as add_ProgressStart, but the handler goes into the end-thread slot.
        /// </summary>
        public void add_EndThread(_IRecognitionEvents_EndThreadEventHandler value)
        {
            lock (this)
            {
                _IRecognitionEvents_SinkHelper helper;
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                helper = new _IRecognitionEvents_SinkHelper();
                this.m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_EndThreadDelegate = value;
                this.m_aEventSinkHelpers.Add(helper);
            }
        }

        /// <summary>
        /// Removes only the first helper whose finish delegate equals value. Delegate equality
        /// compares target and method, so a new delegate built from the same instance and method
        /// also matches, and a value that matches nothing changes nothing.
        /// </summary>
        public void remove_ProgressFinish(_IRecognitionEvents_ProgressFinishEventHandler value)
        {
            lock (this)
            {
                // A null list means nothing has been added since the last full release, so there
                // is nothing to remove.
                if (this.m_aEventSinkHelpers != null)
                {
                    // count is read before RemoveAt, so count <= 1 below means this helper was the
                    // only one in the list.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        do
                        {
                            _IRecognitionEvents_SinkHelper helper = (_IRecognitionEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                            if ((helper.m_ProgressFinishDelegate != null) && helper.m_ProgressFinishDelegate.Equals(value))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                // Unadvise with the stored cookie stops the engine from calling
                                // this helper.
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                // Example: with two helpers, count is 2 and the connection point
                                // stays. A later remove of the remaining one sees count 1,
                                // releases the connection point and clears both fields, so the
                                // next add calls Init again.
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                // The break is needed because RemoveAt shifts the remaining
                                // indexes and leaves count stale, so the loop must not go on.
                                break;
                            }
                            index++;
                        }
                        while (index < count);
                    }
                }
            }
        }

        /// <summary>
        /// Same search as remove_ProgressFinish, matching on the end-thread delegate.
        /// </summary>
        public void remove_EndThread(_IRecognitionEvents_EndThreadEventHandler value)
        {
            lock (this)
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        do
                        {
                            _IRecognitionEvents_SinkHelper helper = (_IRecognitionEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                            if ((helper.m_EndThreadDelegate != null) && helper.m_EndThreadDelegate.Equals(value))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                        }
                        while (index < count);
                    }
                }
            }
        }

        /// <summary>
        /// Same search as remove_ProgressFinish, matching on the start delegate.
        /// </summary>
        public void remove_ProgressStart(_IRecognitionEvents_ProgressStartEventHandler value)
        {
            lock (this)
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        do
                        {
                            _IRecognitionEvents_SinkHelper helper = (_IRecognitionEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                            if ((helper.m_ProgressStartDelegate != null) && helper.m_ProgressStartDelegate.Equals(value))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                        }
                        while (index < count);
                    }
                }
            }
        }

        /// <summary>
        /// Same search as remove_ProgressFinish, matching on the step delegate.
        /// </summary>
        public void remove_ProgressStep(_IRecognitionEvents_ProgressStepEventHandler value)
        {
            lock (this)
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        do
                        {
                            _IRecognitionEvents_SinkHelper helper = (_IRecognitionEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                            if ((helper.m_ProgressStepDelegate != null) && helper.m_ProgressStepDelegate.Equals(value))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                        }
                        while (index < count);
                    }
                }
            }
        }

        /// <summary>
        /// Only stores the container; the cast throws InvalidCastException when the object does not
        /// implement IConnectionPointContainer. Nothing is looked up or advised until the first
        /// add.
        /// </summary>
        public _IRecognitionEvents_EventProvider(object container)
        {
            this.m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)container;
        }

        /// <summary>
        /// Unadvises every helper still added and releases the connection point, as the last remove
        /// does, so the engine stops calling the handlers and the next add calls Init again.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (this.m_ConnectionPoint != null)
                {
                    foreach (_IRecognitionEvents_SinkHelper helper in this.m_aEventSinkHelpers)
                    {
                        this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                    }
                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
            }
            GC.SuppressFinalize(this);
        }
    }
}
