using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace FenbeRa.SystemUtils;

/// <summary>
/// Lock that can be awaited.
/// </summary>
public sealed class AsyncLock
{
    private readonly SemaphoreSlim _semaphore = new(1);
    private readonly SemaphoreSlim _releaserTask;
    private readonly Task<Releaser> _releaser;

    public AsyncLock()
    {
        _releaserTask = new SemaphoreSlim(1);
        _releaser = Task.FromResult(new Releaser(this));
    }

    public Task<Releaser> LockAsync()
    {
        var wait = _semaphore.WaitAsync();
        return wait.IsCompletedSuccessfully
            ? _releaser
            : wait.ContinueWith((_, state) => new Releaser((AsyncLock)state!),
                this, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
    }

    public Releaser Lock()
    {
        _semaphore.Wait();
        return new Releaser(this);
    }

    public void Dispose()
    {
        _releaserTask.Dispose();
        _semaphore.Dispose();
    }

    public readonly struct Releaser : IDisposable 
    {
        private readonly AsyncLock? _toRelease;
        public Releaser(AsyncLock toRelease) => _toRelease = toRelease;
        public void Dispose() => _toRelease?._semaphore.Release();
    }

    public class LockedStream : Stream
    {
        protected readonly Stream _baseStream;

        public LockedStream(Stream toProtect, AsyncLock impl)
        {
            if (toProtect is null) throw new ArgumentNullException(nameof(toProtect));
            Async = impl ?? throw new ArgumentNullException(nameof(impl));
            _baseStream = toProtect;
        }
        
        public AsyncLock Async { get; }

        #region Stream-specific APIs

        public Stream BaseStream
        {
            get
            {
                using (Async.Lock())
                    return _baseStream;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            using (Async.Lock())
                return _baseStream.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            using (Async.Lock())
                _baseStream.Write(buffer, offset, count);
        }

        public override void SetLength(long value)
        {
            using (Async.Lock())
                _baseStream.SetLength(value);
        }

#if !NETSTANDARD1_3
        public override void Close()
        {
            using (Async.Lock())
                _baseStream.Close();
        }
#endif

        #endregion
        #region Async Overrides

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            using (await Async.LockAsync())
                return await _baseStream.ReadAsync(buffer, offset, count, cancellationToken);
        }

        public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            using (await Async.LockAsync())
                await _baseStream.WriteAsync(buffer, offset, count, cancellationToken);
        }

        public override async Task CopyToAsync(Stream destination, int bufferSize, CancellationToken cancellationToken)
        {
            using (await Async.LockAsync())
                await _baseStream.CopyToAsync(destination, bufferSize, cancellationToken);
        }

#if !NETSTANDARD1_3
        public override async Task FlushAsync(CancellationToken cancellationToken)
        {
            using (await Async.LockAsync())
                await _baseStream.FlushAsync(cancellationToken);
        }
#endif

        #endregion
        #region Synchronous Overrides

        public override bool CanRead
        {
            get
            {
                using (Async.Lock())
                    return _baseStream.CanRead;
            }
        }

        public override bool CanSeek
        {
            get
            {
                using (Async.Lock())
                    return _baseStream.CanSeek;
            }
        }

        public override bool CanWrite
        {
            get
            {
                using (Async.Lock())
                    return _baseStream.CanWrite;
            }
        }

        public override long Length
        {
            get
            {
                using (Async.Lock())
                    return _baseStream.Length;
            }
        }

        public override long Position
        {
            get
            {
                using (Async.Lock())
                    return _baseStream.Position;
            }
            set
            {
                using (Async.Lock())
                    _baseStream.Position = value;
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            using (Async.Lock())
                return _baseStream.Seek(offset, origin);
        }

#if !NETSTANDARD1_3
        public override int ReadByte()
        {
            using (Async.Lock())
                return _baseStream.ReadByte();
        }

        public override int ReadTimeout
        {
            get
            {
                using (Async.Lock())
                    return _baseStream.ReadTimeout;
            }
            set
            {
                using (Async.Lock())
                    _baseStream.ReadTimeout = value;
            }
        }
#endif

        public override void Flush()
        {
            using (Async.Lock())
                _baseStream.Flush();
        }

#if !NETSTANDARD1_3
        public override void WriteByte(byte value)
        {
            using (Async.Lock())
                _baseStream.WriteByte(value);
        }

        public override int WriteTimeout
        {
            get
            {
                using (Async.Lock())
                    return _baseStream.WriteTimeout;
            }
            set
            {
                using (Async.Lock())
                    _baseStream.WriteTimeout = value;
            }
        }
#endif
        #endregion

    }
}
