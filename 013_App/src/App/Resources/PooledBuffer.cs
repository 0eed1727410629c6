/*
 * Wraps an array rented from the shared ArrayPool as an IMemoryOwner and exposes only the
 * requested length. The first Dispose returns the array to the pool, later Dispose calls do
 * nothing, and MemoryView then throws ObjectDisposedException.
 */
namespace App.Resources {
    internal sealed class PooledBuffer<T> : System.Buffers.IMemoryOwner<T>, System.IDisposable {
    private T[] buffer;
    private readonly int length;
    private readonly bool clearOnDispose;
    internal PooledBuffer(int size, bool clearOnReturn) {
        // Rent may return a longer array than size, so the requested length is kept separately and
        // MemoryView slices the array to it.
        this.buffer = System.Buffers.ArrayPool<T>.Shared.Rent(size);
        this.length = size;
        this.clearOnDispose = clearOnReturn;
    }
    public void Dispose() {
        if (this.buffer == null) {
        return;
        }
        if (this.clearOnDispose) {
        // Clearing covers the whole rented array, not just the requested length.
        System.Span<T> span = System.MemoryExtensions.AsSpan<T>(this.buffer);
        span.Fill(default(T));
        }
        System.Buffers.ArrayPool<T>.Shared.Return(this.buffer, false);
        this.buffer = null;
    }
    System.Memory<T> System.Buffers.IMemoryOwner<T>.Memory {
        get {
        return this.MemoryView;
        }
    }
    public System.Memory<T> MemoryView {
        get {
        if (this.buffer == null) {
            throw new System.ObjectDisposedException(GetType().FullName);
        }
        return new System.Memory<T>(this.buffer, 0, this.length);
        }
    }
    }
}
