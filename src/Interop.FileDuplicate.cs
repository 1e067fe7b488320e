/*
 * Exposes a native duplicate-file engine to managed code through COM. Callers create
 * CFileDuplicate, and its five calls reach the native object by DispId: SearchCopyStart,
 * SearchCopyAbort, CleaningStart, CleaningAbort and ClearParams. The engine reports back through
 * the dispatch interface _IFileDuplicateEvents. Managed code subscribes to the matching events on
 * _IFileDuplicateEvents_Event, and a _IFileDuplicateEvents_SinkHelper receives each native
 * callback and hands it to the delegate stored in its matching field. The only state held on the
 * managed side is the sink's delegate fields and its cookie.
 */
namespace FileDuplicate {
/// <summary>
/// Implements _IFileDuplicateEvents so the engine's callbacks have a managed target. ClassInterface
/// None means COM sees no generated class interface, so it reaches this object only through the
/// event interface. FHidden keeps the class out of type-library browsing. Each event has one public
/// delegate field that a subscriber fills in, and the method of the same name calls it.
/// </summary>
[
   System.Runtime.InteropServices.TypeLibType(
      System.Runtime.InteropServices.TypeLibTypeFlags.FHidden), 
   System.Runtime.InteropServices.ClassInterface(
      System.Runtime.InteropServices.ClassInterfaceType.None)
]
public sealed class _IFileDuplicateEvents_SinkHelper : 
    _IFileDuplicateEvents {
    /// <summary>
    /// Handler for OnError. While it is null, error codes from the engine are dropped. If the
    /// delegate is multicast, every handler it combines runs in order.
    /// </summary>
    public _IFileDuplicateEvents_OnErrorEventHandler 
        m_OnErrorDelegate;
    public _IFileDuplicateEvents_OnScanStartEventHandler 
        m_OnScanStartDelegate;
    /// <summary>
    /// Handler for OnScanItemChanged, which receives the engine's unsigned index unchanged.
    /// </summary>
    public _IFileDuplicateEvents_OnScanItemChangedEventHandler 
        m_OnScanItemChangedDelegate;
    public _IFileDuplicateEvents_OnScanFinishEventHandler 
        m_OnScanFinishDelegate;
    public _IFileDuplicateEvents_OnCleanStartEventHandler 
        m_OnCleanStartDelegate;
    public _IFileDuplicateEvents_OnCleanFinishEventHandler 
        m_OnCleanFinishDelegate;
    /// <summary>
    /// Handler for OnProgress, which receives the file name after the runtime has converted it from
    /// a BSTR.
    /// </summary>
    public _IFileDuplicateEvents_OnProgressEventHandler 
        m_OnProgressDelegate;
 
    /// <summary>
    /// The constructor sets this to 0, and no method here reads or changes it. Any other value must
    /// be written from outside through this public field.
    /// </summary>
    public int m_dwCookie;
 
    /// <summary>
    /// Forwards pVal as is. With no handler, the call returns without effect. An exception thrown
    /// by the handler goes back across COM to the native caller as a failed HRESULT.
    /// </summary>
    public void OnError(
            int pVal) {
        if (this.m_OnErrorDelegate != null) {
            this.m_OnErrorDelegate(pVal);
            return;
        }
    }
 
    public void OnScanStart() {
        if (this.m_OnScanStartDelegate != null) {
            this.m_OnScanStartDelegate();
            return;
        }
    }
 
    /// <summary>
    /// Passes the index on with no range check, so its bounds are whatever the engine sends.
    /// </summary>
    public void OnScanItemChanged(
            uint index) {
        if (this.m_OnScanItemChangedDelegate != null) {
            this.m_OnScanItemChangedDelegate(index);
            return;
        }
    }
 
    /// <summary>
    /// isAbort goes straight to the handler. The sink itself does not distinguish a finished scan
    /// from an aborted one.
    /// </summary>
    public void OnScanFinish(
            bool isAbort) {
        if (this.m_OnScanFinishDelegate != null) {
            this.m_OnScanFinishDelegate(isAbort);
            return;
        }
    }
 
    public void OnCleanStart() {
        if (this.m_OnCleanStartDelegate != null) {
            this.m_OnCleanStartDelegate();
            return;
        }
    }
 
    public void OnCleanFinish(
            bool isAbort) {
        if (this.m_OnCleanFinishDelegate != null) {
            this.m_OnCleanFinishDelegate(isAbort);
            return;
        }
    }
 
    /// <summary>
    /// Passes CurFileName on without checking for null or empty.
    /// </summary>
    public void OnProgress(
            string CurFileName) {
        if (this.m_OnProgressDelegate != null) {
            this.m_OnProgressDelegate(CurFileName);
            return;
        }
    }
 
    /// <summary>
    /// Internal, so only code in this assembly can create a sink. It starts with no handlers and a
    /// zero cookie, so each event method does nothing until its field is set.
    /// </summary>
    internal _IFileDuplicateEvents_SinkHelper() {
        this.m_dwCookie = 0;
        this.m_OnErrorDelegate = null;
        this.m_OnScanStartDelegate = null;
        this.m_OnScanItemChangedDelegate = null;
        this.m_OnScanFinishDelegate = null;
        this.m_OnCleanStartDelegate = null;
        this.m_OnCleanFinishDelegate = null;
        this.m_OnProgressDelegate = null;
    }
}
 
/// <summary>
/// Runtime-callable wrapper for the native coclass, with no managed body. The extern members
/// dispatch through COM. ComSourceInterfaces names the event source, and its string is double-null
/// terminated. Wiring to its _Event interface goes through connection points, using the sink helper
/// above.
/// </summary>
[
   System.Runtime.InteropServices.ComImport, 
   System.Runtime.InteropServices.TypeLibType(
      System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate), 
   System.Runtime.InteropServices.ComSourceInterfaces(
      "FileDuplicate._IFileDuplicateEvents\0\0"), 
   System.Runtime.InteropServices.Guid("C0C897A9-81E4-4A3F-B953-A6E7FC99C6D5"), 
   System.Runtime.InteropServices.ClassInterface(
      System.Runtime.InteropServices.ClassInterfaceType.None)
]
public class CFileDuplicateClass : IFileDuplicate, CFileDuplicate, _IFileDuplicateEvents_Event {
    
    
    /// <summary>
    /// DispId 1 is the same number IFileDuplicate gives this method, so early-bound and late-bound
    /// calls name the same native member.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    [System.Runtime.InteropServices.DispId(1)]
    public virtual extern void SearchCopyStart();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    [System.Runtime.InteropServices.DispId(2)]
    public virtual extern void SearchCopyAbort();

    /// <summary>
    /// isInRecycle is an In-only flag passed to the engine. Nothing comes back through it.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    [System.Runtime.InteropServices.DispId(3)]
    public virtual extern void CleaningStart(
            [System.Runtime.InteropServices.In()] bool isInRecycle);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    [System.Runtime.InteropServices.DispId(4)]
    public virtual extern void CleaningAbort();

    /// <summary>
    /// DispId 50 stands apart from the 1 to 4 used by the scan and clean calls. IFileDuplicate uses
    /// the same number.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    [System.Runtime.InteropServices.DispId(50)]
    public virtual extern void ClearParams();

    /// <summary>
    /// The add and remove accessors run in the runtime, not in managed code here. ComEventInterface
    /// on _IFileDuplicateEvents_Event names the provider that connects a subscription to the native
    /// connection point.
    /// </summary>
    [method: System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    public virtual extern event _IFileDuplicateEvents_OnErrorEventHandler OnError;

    [method: System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    public virtual extern event _IFileDuplicateEvents_OnScanStartEventHandler OnScanStart;

    [method: System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    public virtual extern event _IFileDuplicateEvents_OnScanItemChangedEventHandler OnScanItemChanged;

    [method: System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    public virtual extern event _IFileDuplicateEvents_OnScanFinishEventHandler OnScanFinish;

    [method: System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    public virtual extern event _IFileDuplicateEvents_OnCleanStartEventHandler OnCleanStart;

    [method: System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    public virtual extern event _IFileDuplicateEvents_OnCleanFinishEventHandler OnCleanFinish;

    [method: System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    public virtual extern event _IFileDuplicateEvents_OnProgressEventHandler OnProgress;
}
 
/// <summary>
/// Marked FDispatchable with FDual, so the five methods can be called through the vtable or by
/// DispId through IDispatch. CFileDuplicate carries the same GUID.
/// </summary>
[
   System.Runtime.InteropServices.ComImport, 
   System.Runtime.InteropServices.Guid("CA72EFB7-D2DF-4ECF-A9FB-89668C40BB1E"), 
   System.Runtime.InteropServices.TypeLibType(
      System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable | System.Runtime.InteropServices.TypeLibTypeFlags.FDual)
]
public interface IFileDuplicate {
    
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    [System.Runtime.InteropServices.DispId(1)]
    void SearchCopyStart();
    
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    [System.Runtime.InteropServices.DispId(2)]
    void SearchCopyAbort();
    
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    [System.Runtime.InteropServices.DispId(3)]
    void CleaningStart(
        [System.Runtime.InteropServices.In()] bool isInRecycle);
    
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    [System.Runtime.InteropServices.DispId(4)]
    void CleaningAbort();
    
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    [System.Runtime.InteropServices.DispId(50)]
    void ClearParams();
}
 
/// <summary>
/// Coclass interface through which callers create the engine with new CFileDuplicate(). It has no
/// members of its own.
/// </summary>
[
   System.Runtime.InteropServices.ComImport, 
   System.Runtime.InteropServices.Guid("CA72EFB7-D2DF-4ECF-A9FB-89668C40BB1E"), 
   System.Runtime.InteropServices.CoClass(typeof(CFileDuplicateClass))
]
public interface CFileDuplicate : IFileDuplicate, _IFileDuplicateEvents_Event {
}
 
/// <summary>
/// Declared InterfaceIsIDispatch, so the engine calls the sink only through IDispatch.Invoke with
/// the DispIds below. Each method's DispId, not its name or its order, decides which one runs.
/// </summary>
[
   System.Runtime.InteropServices.ComImport, 
   System.Runtime.InteropServices.Guid("C05D1F8A-26EF-42BD-94FC-E207616B8D28"), 
   System.Runtime.InteropServices.TypeLibType(
      System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable), 
   System.Runtime.InteropServices.InterfaceType(
      System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)
]
public interface _IFileDuplicateEvents {
    
    /// <summary>
    /// DispId 100. The gaps between the numbers up to 170 are allowed, because only the numbers
    /// themselves must agree with the engine.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    [System.Runtime.InteropServices.DispId(100)]
    void OnError(
        [System.Runtime.InteropServices.In()] int pVal);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    [System.Runtime.InteropServices.DispId(110)]
    void OnScanStart();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    [System.Runtime.InteropServices.DispId(115)]
    void OnScanItemChanged(
        [System.Runtime.InteropServices.In()] uint index);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    [System.Runtime.InteropServices.DispId(120)]
    void OnScanFinish(
        [System.Runtime.InteropServices.In()] bool isAbort);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    [System.Runtime.InteropServices.DispId(140)]
    void OnCleanStart();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    [System.Runtime.InteropServices.DispId(150)]
    void OnCleanFinish(
        [System.Runtime.InteropServices.In()] bool isAbort);

    /// <summary>
    /// The only event with a reference-type argument. MarshalAs BStr makes the runtime convert the
    /// incoming BSTR to a managed string before the sink receives it.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    [System.Runtime.InteropServices.DispId(170)]
    void OnProgress(
        [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string CurFileName);
}

/// <summary>
/// Managed view of the event source. ComEventInterface names the source interface and the provider
/// that wires a subscription to the native connection point.
/// </summary>
[
   System.Runtime.InteropServices.ComEventInterface(
      typeof(_IFileDuplicateEvents), typeof(_IFileDuplicateEvents_EventProvider)), 
   System.Runtime.InteropServices.ComVisible(false)
]
public interface _IFileDuplicateEvents_Event {
    
    /// <summary>
    /// Each event uses the delegate type whose signature matches the same-named method on
    /// _IFileDuplicateEvents. That lets a sink field hold the handler and the sink method call it
    /// with its arguments unchanged.
    /// </summary>
    event _IFileDuplicateEvents_OnErrorEventHandler OnError;
    
    event _IFileDuplicateEvents_OnScanStartEventHandler OnScanStart;
    
    event _IFileDuplicateEvents_OnScanItemChangedEventHandler OnScanItemChanged;
    
    event _IFileDuplicateEvents_OnScanFinishEventHandler OnScanFinish;
    
    event _IFileDuplicateEvents_OnCleanStartEventHandler OnCleanStart;
    
    event _IFileDuplicateEvents_OnCleanFinishEventHandler OnCleanFinish;
    
    event _IFileDuplicateEvents_OnProgressEventHandler OnProgress;
}

/// <summary>
/// ComVisible(false) keeps this delegate and the other handler types out of COM, so they serve only
/// managed subscribers. Its bool parameter matches isAbort on OnCleanFinish.
/// </summary>
[System.Runtime.InteropServices.ComVisible(false)]
public delegate void _IFileDuplicateEvents_OnCleanFinishEventHandler(
    [System.Runtime.InteropServices.In()] bool isAbort);

[System.Runtime.InteropServices.ComVisible(false)]
public delegate void _IFileDuplicateEvents_OnCleanStartEventHandler();

[System.Runtime.InteropServices.ComVisible(false)]
public delegate void _IFileDuplicateEvents_OnErrorEventHandler(
    [System.Runtime.InteropServices.In()] int pVal);

/// <summary>
/// The BStr marshaling matches the OnProgress declaration on the event interface, so the handler
/// receives the same managed string the sink was given.
/// </summary>
[System.Runtime.InteropServices.ComVisible(false)]
public delegate void _IFileDuplicateEvents_OnProgressEventHandler(
    [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] 
    string CurFileName);

[System.Runtime.InteropServices.ComVisible(false)]
public delegate void _IFileDuplicateEvents_OnScanFinishEventHandler(
    [System.Runtime.InteropServices.In()] bool isAbort);

/// <summary>
/// Takes a uint to match OnScanItemChanged, so the index reaches the handler with no sign
/// conversion.
/// </summary>
[System.Runtime.InteropServices.ComVisible(false)]
public delegate void _IFileDuplicateEvents_OnScanItemChangedEventHandler(
    [System.Runtime.InteropServices.In()] uint index);

/// <summary>
/// Takes no arguments, like OnScanStart, so a subscriber learns only that the event fired.
/// </summary>
[System.Runtime.InteropServices.ComVisible(false)]
public delegate void _IFileDuplicateEvents_OnScanStartEventHandler();
}
