/*
 * Tests RAM by allocating 64 MiB ulong chunks and splitting them round-robin among background
 * workers. Each worker repeatedly writes a seeded pattern over its chunks and reads it back.
 * Mismatching words add to a shared error count and each finished pass adds to a shared pass
 * count, both through Interlocked. Stop sets the volatile flag, joins the workers and drops the
 * chunks so the memory can be reclaimed.
 */
namespace BrileBex.StressTest;

/// <summary>
/// RAM stress test: fills the requested amount of memory with uint64
/// chunks holding an index-derived pattern, then continuously rewrites,
/// re-reads and verifies the whole set. The linear sweep over far more data
/// than the caches hold sends the traffic to the memory modules.
/// </summary>
public sealed class MemoryStress
{
    private const int ChunkWords = 8 * 1024 * 1024; // 64 MiB per chunk
    private const long ChunkBytes = (long)ChunkWords * sizeof(ulong);

    private readonly List<Thread> _threads = new();
    private List<ulong[]> _chunks = new();
    private volatile bool _stop;
    private long _errors;
    private long _passes;

    public long Errors => Interlocked.Read(ref _errors);
    public long Passes => Interlocked.Read(ref _passes);
    public long TestedBytes => _chunks.Count * ChunkBytes;

    /// <summary>Suggested amount: a third of the free memory, between 256 MiB and 8 GiB.</summary>
    public static long SuggestedBytes()
    {
        var mem = GC.GetGCMemoryInfo();
        long free = Math.Max(0, mem.TotalAvailableMemoryBytes - mem.MemoryLoadBytes);
        // Example: 16 GiB available with 4 GiB in use leaves 12 GiB, and a third of that is 4 GiB.
        // With 300 MiB free, a third is 100 MiB, which is raised to 256 MiB.
        return Math.Clamp(free / 3, 256L << 20, 8L << 30);
    }

    /// <summary>Allocates <paramref name="bytes"/> of pattern memory and verifies it on <paramref name="threads"/> workers until stopped.</summary>
    public void Start(long bytes, int threads = 2)
    {
        Stop();
        _stop = false;
        Interlocked.Exchange(ref _errors, 0);
        Interlocked.Exchange(ref _passes, 0);

        // Whole chunks only, at least one: 1000 MiB gives 15 chunks (960 MiB). TestedBytes reports
        // only the chunks actually allocated.
        int count = (int)Math.Max(1, bytes / ChunkBytes);
        var chunks = new List<ulong[]>(count);
        try
        {
            for (int i = 0; i < count; i++)
                chunks.Add(GC.AllocateUninitializedArray<ulong>(ChunkWords));
        }
        catch (OutOfMemoryException) { /* keep whatever fit */ }
        _chunks = chunks;

        // No more threads than chunks. Chunk i goes to worker i % threads, so 5 chunks on 2
        // threads split 3 and 2.
        threads = Math.Clamp(threads, 1, Math.Max(1, chunks.Count));
        for (int t = 0; t < threads; t++)
        {
            var mine = chunks.Where((_, i) => i % threads == t).ToList();
            var th = new Thread(() => Worker(mine))
            {
                IsBackground = true,
                Priority = ThreadPriority.BelowNormal,
                Name = $"valbenix-mem-stress-{t}",
            };
            _threads.Add(th);
            th.Start();
        }
    }

    public void Stop()
    {
        _stop = true;
        foreach (var th in _threads) th.Join(5000);
        _threads.Clear();
        _chunks = new List<ulong[]>();
        // The only references to the chunks are dropped before collecting, so the large arrays can
        // be freed at once.
        GC.Collect();
    }

    private void Worker(List<ulong[]> chunks)
    {
        ulong pass = 1;
        while (!_stop)
        {
            ulong seed = pass * 0x9E3779B97F4A7C15;
            // Write everything, then read everything back.
            for (int c = 0; c < chunks.Count && !_stop; c++)
            {
                var data = chunks[c];
                // c counts within this worker's own list, so indexes are unique per worker, not
                // across workers.
                ulong baseIndex = (ulong)c * ChunkWords;
                for (int i = 0; i < data.Length; i++)
                    data[i] = Pattern(baseIndex + (ulong)i, seed);
            }
            for (int c = 0; c < chunks.Count && !_stop; c++)
            {
                var data = chunks[c];
                ulong baseIndex = (ulong)c * ChunkWords;
                long mismatches = 0;
                for (int i = 0; i < data.Length; i++)
                    if (data[i] != Pattern(baseIndex + (ulong)i, seed))
                        mismatches++;
                if (mismatches > 0)
                    Interlocked.Add(ref _errors, mismatches);
            }
            // Passes cut short by Stop are not counted. Passes sums the passes of all workers.
            if (!_stop) Interlocked.Increment(ref _passes);
            pass++;
        }
    }

    /// <summary>Cheap bijective mix — different value for every index and pass, so stuck or swapped cells show up.</summary>
    private static ulong Pattern(ulong index, ulong seed)
    {
        // Multiplying by an odd constant, x ^ (x >> 32) and the XOR with seed are each invertible
        // on 64 bits, so for one seed, distinct indices give distinct values.
        ulong x = (index + seed) * 0xD6E8FEB86659FD93;
        return x ^ (x >> 32) ^ seed;
    }
}
