/// <summary>
/// Platform Invoke declarations for the native protection library. Every pointer argument refers to
/// a UTF-16 buffer, and most entries pair a pointer with an int length in the following argument.
/// </summary>
// The native library's name is left blank in this product, so no DllImport names it: a call fails as it would
// where the library is missing.
internal unsafe class NativeMethods {
    /// <summary>
    /// The bool return values are marshalled as one byte, matching U1 on the return attribute.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern bool ProtectDataEx(char* p0, int p1, char* p2, int p3, char* p4, int p5);

    /// <summary>
    /// These routines skip the runtime's stack walk for unmanaged code permission, so a caller gets
    /// no code-access check on each call.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern bool ProtectData(char* p0, int p1, char* p2, int p3, char* p4);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern bool UnProtectDataEx(char* p0, int p1, char* p2, int p3, char* p4, int p5);

    /// <summary>
    /// The argument pairs are the user name, password, seed and blob, each pointer followed by its
    /// length, matching the order used in UnProtectDataPW.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern bool PWUnProtectData(char* p0, int p1, char* p2, int p3, char* p4, int p5, char* p6, int p7);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern bool UnProtectData(char* p0, int p1, char* p2, int p3, char* p4);

    /// <summary>
    /// Only this entry is declared Cdecl, so the caller cleans up the stack. It counts characters
    /// up to a null, stopping at p1.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern uint wcsnlen(char* p0, uint p1);

    /// <summary>
    /// Returns a uint rather than a bool, and ProtectDataPW treats any value above zero as success.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern uint PWProtectData(char* p0, int p1, char* p2, int p3, char* p4, int p5, char* p6, int p7);
}
