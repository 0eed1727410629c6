namespace App.Caching{
  /// <summary>Represents a Win32 handle that can be closed with <see cref="NativeMethods.CloseHandle"/>.</summary>
  /// <remarks>To learn more about this API, see <see href="https://learn.microsoft.com/windows/win32/api/handleapi/nf-handleapi-closehandle">Learn more about this API from microsoft.learn.com</see>.</remarks>
  [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
  internal class NativeHandle : global::System.Runtime.InteropServices.SafeHandle
  {
    private static readonly nint INVALID_HANDLE_VALUE = new global::System.IntPtr(-1L);

    internal NativeHandle() : base(INVALID_HANDLE_VALUE, true)
    {
    }

    internal NativeHandle(nint preexistingHandle, bool ownsHandle = true) : base(INVALID_HANDLE_VALUE, ownsHandle)
    {
      this.SetHandle(preexistingHandle);
    }

    /// <inheritdoc/>
    public override bool IsInvalid
    {
      get => this.handle.ToInt64() is -1 or 0;
    }

    /// <inheritdoc cref="NativeMethods.CloseHandle"/>
    protected override bool ReleaseHandle()
    {
      return NativeMethods.CloseHandle((HANDLE)this.handle);
    }
  }

  /// <summary>Declares extension members on various projections of types contained in this namespace.</summary>
  [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
  internal static class StringSpanExtensions
  {
    /// <summary>A string type that may be head fragments of some string.</summary>
    /// <remarks>Win32 strings are constant length, meaning they can and may include '\0' within them. It's important to slice the string before passing it to a friendlier string type that assumes '\0' termination.</remarks>
    /// <returns>A span that excludes any terminal '\0'.</returns>
    internal static global::System.ReadOnlySpan<char> TrimNullTerminator(this global::System.ReadOnlySpan<char> span)
    {
      int terminatorIndex = global::System.MemoryExtensions.IndexOf(span, '\0');
      return terminatorIndex < 0 ? span : span.Slice(0, terminatorIndex);
    }
  }

  /// <summary>Represents a Win32 handle whose release reports success as a zero status.</summary>
  [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
  internal class ValueHandle : global::System.Runtime.InteropServices.SafeHandle
  {
    private static readonly nint INVALID_HANDLE_VALUE = new global::System.IntPtr(-1L);

    internal ValueHandle() : base(INVALID_HANDLE_VALUE, true)
    {
    }

    internal ValueHandle(nint preexistingHandle, bool ownsHandle = true) : base(INVALID_HANDLE_VALUE, ownsHandle)
    {
      this.SetHandle(preexistingHandle);
    }

    /// <inheritdoc/>
    public override bool IsInvalid
    {
      get => this.handle.ToInt64() is -1 or 0;
    }

    /// <inheritdoc cref="NativeMethods.CloseValueHandle"/>
    protected override bool ReleaseHandle()
    {
      return NativeMethods.CloseValueHandle((global::Domain)this.handle) == default(global::Domain);
    }
  }
}
