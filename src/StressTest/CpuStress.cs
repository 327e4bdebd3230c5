/*
 * Checks CPU stability by running deterministic floating-point and integer blocks on background
 * threads and comparing each result bit for bit with a reference. The reference is computed
 * lazily, once, by the same FloatBlock and IntBlock methods the workers call, so whichever kernel
 * this CPU selects is checked against its own earlier output. Start resets the shared counters,
 * takes the reference and launches the workers. Each worker loops until Stop sets the volatile
 * flag, and updates the counters with Interlocked operations. Awaiting PrepareAsync first moves
 * the costly reference run off the calling thread.
 */
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;

namespace BrileBex.StressTest;

/// <summary>
/// CPU stress test. Every worker runs chained fused-multiply-add blocks and an
/// integer xorshift block, and checks both results bit-exactly against a
/// reference computed once up front. Any mismatch counts as an error.
///
/// FMA is used where the CPU has it (single-instruction multiply-add);
/// otherwise a portable vector kernel runs.
/// </summary>
public sealed class CpuStress
{
    private const int FloatRounds = 4_000_000;
    private const int IntRounds = 6_000_000;

    /// <summary>Per-chain seeds, shared by all float kernels.</summary>
    private static double SeedValue(int chain, int lane)
        => 0.05 + 0.9 * ((chain * 8 + lane) * 0.6180339887 % 1.0);

    /// <summary>
    /// SeedValue keeps every seed in [0.05, 0.95). Chain 0 lane 0 gives 0.05, and lane 1 gives 0.05
    /// + 0.9 × 0.6180339887 ≈ 0.606. Starting inside (0, 1) keeps the logistic step inside that
    /// interval.
    /// </summary>
    private static Vector512<double> Seed512(int c)
        => Vector512.Create(SeedValue(c, 0), SeedValue(c, 1), SeedValue(c, 2), SeedValue(c, 3),
                            SeedValue(c, 4), SeedValue(c, 5), SeedValue(c, 6), SeedValue(c, 7));

    private static Vector256<double> Seed256(int c)
        => Vector256.Create(SeedValue(c, 0), SeedValue(c, 1), SeedValue(c, 2), SeedValue(c, 3));

    /// <summary>
    /// Lazy in its default thread-safe mode, so PrepareAsync and Start share one computation. The
    /// float result is kept as raw bits so it can be compared exactly.
    /// </summary>
    private static readonly Lazy<(long Bits, ulong Int)> Reference = new(() => (Bits(FloatBlock()), IntBlock()));

    private readonly List<Thread> _threads = new();
    private volatile bool _stop;
    private long _blocks;
    private long _errors;

    public long Blocks => Interlocked.Read(ref _blocks);
    public long Errors => Interlocked.Read(ref _errors);
    public int ThreadCount => _threads.Count;
    public bool IsRunning => _threads.Count > 0;

    /// <summary>
    /// The first two checks follow FloatBlock's dispatch order; the last two labels both mean the
    /// portable kernel runs.
    /// </summary>
    public static string InstructionSet
        => Avx512F.IsSupported ? "AVX-512"
         : Fma.IsSupported ? "AVX2 + FMA"
         : Vector.IsHardwareAccelerated ? "SSE"
         : "Scalar";

    /// <summary>Computes the reference results (CPU-heavy). Run off the UI thread.</summary>
    public static Task PrepareAsync() => Task.Run(() => Reference.Value);

    public void Start(int threads)
    {
        // Stopping first makes a second Start replace the old workers instead of adding to them,
        // and the counters are zeroed before any new thread exists.
        Stop();
        _stop = false;
        Interlocked.Exchange(ref _blocks, 0);
        Interlocked.Exchange(ref _errors, 0);
        // Blocks until the reference is ready if PrepareAsync has not finished. The workers
        // receive the tuple and never touch the Lazy.
        var reference = Reference.Value;
        for (int t = 0; t < threads; t++)
        {
            var th = new Thread(() => Worker(reference))
            {
                IsBackground = true,
                Priority = ThreadPriority.BelowNormal,
                Name = $"valbenix-cpu-stress-{t}",
            };
            _threads.Add(th);
            th.Start();
        }
    }

    public void Stop()
    {
        _stop = true;
        // Waits up to 3000 ms per thread; workers read the flag only between blocks, not inside
        // the long loops.
        foreach (var th in _threads) th.Join(3000);
        _threads.Clear();
    }

    private void Worker((long FloatBits, ulong IntEnd) reference)
    {
        while (!_stop)
        {
            if (Bits(FloatBlock()) != reference.FloatBits)
                Interlocked.Increment(ref _errors);
            // Lets a stop skip the integer half; that partial block is not counted in Blocks.
            if (_stop) break;
            if (IntBlock() != reference.IntEnd)
                Interlocked.Increment(ref _errors);
            Interlocked.Increment(ref _blocks);
        }
    }

    /// <summary>
    /// Exact comparison: 0.0 and -0.0 differ, while a NaN matches only if its bits are identical.
    /// </summary>
    private static long Bits(double d) => BitConverter.DoubleToInt64Bits(d);

    /// <summary>Widest available kernel: 512-bit FMA, 256-bit FMA or the portable vector fallback.</summary>
    [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.AggressiveOptimization)]
    private static double FloatBlock()
    {
        // The widest supported kernel wins. IsSupported is a JIT-time constant, so only one branch
        // remains in the compiled code.
        if (Avx512F.IsSupported) return FloatBlock512();
        if (Fma.IsSupported) return FloatBlock256();
        return FloatBlockGeneric();
    }

    /// <summary>
    /// x <- a*x*(1 - x) per lane (logistic map step). Twelve independent
    /// chains per thread keep the FMA units fully occupied.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.AggressiveOptimization)]
    private static double FloatBlock512()
    {
        // Each round sets p = a·x, then FusedMultiplyAddNegated(p, x, p) = p − p·x = a·x·(1 − x)
        // with a single rounding. With a = 3.99, x = 0.5 maps to 0.9975, the largest value the
        // step can reach.
        var a = Vector512.Create(3.99);
        var c0 = Seed512(0); var c1 = Seed512(1); var c2 = Seed512(2); var c3 = Seed512(3);
        var c4 = Seed512(4); var c5 = Seed512(5); var c6 = Seed512(6); var c7 = Seed512(7);
        var c8 = Seed512(8); var c9 = Seed512(9); var c10 = Seed512(10); var c11 = Seed512(11);
        for (int i = 0; i < FloatRounds; i++)
        {
            var p0 = Avx512F.Multiply(c0, a); c0 = Avx512F.FusedMultiplyAddNegated(p0, c0, p0);
            var p1 = Avx512F.Multiply(c1, a); c1 = Avx512F.FusedMultiplyAddNegated(p1, c1, p1);
            var p2 = Avx512F.Multiply(c2, a); c2 = Avx512F.FusedMultiplyAddNegated(p2, c2, p2);
            var p3 = Avx512F.Multiply(c3, a); c3 = Avx512F.FusedMultiplyAddNegated(p3, c3, p3);
            var p4 = Avx512F.Multiply(c4, a); c4 = Avx512F.FusedMultiplyAddNegated(p4, c4, p4);
            var p5 = Avx512F.Multiply(c5, a); c5 = Avx512F.FusedMultiplyAddNegated(p5, c5, p5);
            var p6 = Avx512F.Multiply(c6, a); c6 = Avx512F.FusedMultiplyAddNegated(p6, c6, p6);
            var p7 = Avx512F.Multiply(c7, a); c7 = Avx512F.FusedMultiplyAddNegated(p7, c7, p7);
            var p8 = Avx512F.Multiply(c8, a); c8 = Avx512F.FusedMultiplyAddNegated(p8, c8, p8);
            var p9 = Avx512F.Multiply(c9, a); c9 = Avx512F.FusedMultiplyAddNegated(p9, c9, p9);
            var p10 = Avx512F.Multiply(c10, a); c10 = Avx512F.FusedMultiplyAddNegated(p10, c10, p10);
            var p11 = Avx512F.Multiply(c11, a); c11 = Avx512F.FusedMultiplyAddNegated(p11, c11, p11);
        }
        // The vectors are added in a fixed order, so the same inputs always give the same double
        // for the bit comparison.
        return Vector512.Sum(c0 + c1 + c2 + c3 + c4 + c5 + c6 + c7 + c8 + c9 + c10 + c11);
    }

    [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.AggressiveOptimization)]
    private static double FloatBlock256()
    {
        // Same step on four lanes per chain, using an AVX multiply and an FMA negated
        // multiply-add: half the lane work of the 512-bit kernel per round.
        var a = Vector256.Create(3.99);
        var c0 = Seed256(0); var c1 = Seed256(1); var c2 = Seed256(2); var c3 = Seed256(3);
        var c4 = Seed256(4); var c5 = Seed256(5); var c6 = Seed256(6); var c7 = Seed256(7);
        var c8 = Seed256(8); var c9 = Seed256(9); var c10 = Seed256(10); var c11 = Seed256(11);
        for (int i = 0; i < FloatRounds; i++)
        {
            var p0 = Avx.Multiply(c0, a); c0 = Fma.MultiplyAddNegated(p0, c0, p0);
            var p1 = Avx.Multiply(c1, a); c1 = Fma.MultiplyAddNegated(p1, c1, p1);
            var p2 = Avx.Multiply(c2, a); c2 = Fma.MultiplyAddNegated(p2, c2, p2);
            var p3 = Avx.Multiply(c3, a); c3 = Fma.MultiplyAddNegated(p3, c3, p3);
            var p4 = Avx.Multiply(c4, a); c4 = Fma.MultiplyAddNegated(p4, c4, p4);
            var p5 = Avx.Multiply(c5, a); c5 = Fma.MultiplyAddNegated(p5, c5, p5);
            var p6 = Avx.Multiply(c6, a); c6 = Fma.MultiplyAddNegated(p6, c6, p6);
            var p7 = Avx.Multiply(c7, a); c7 = Fma.MultiplyAddNegated(p7, c7, p7);
            var p8 = Avx.Multiply(c8, a); c8 = Fma.MultiplyAddNegated(p8, c8, p8);
            var p9 = Avx.Multiply(c9, a); c9 = Fma.MultiplyAddNegated(p9, c9, p9);
            var p10 = Avx.Multiply(c10, a); c10 = Fma.MultiplyAddNegated(p10, c10, p10);
            var p11 = Avx.Multiply(c11, a); c11 = Fma.MultiplyAddNegated(p11, c11, p11);
        }
        return Vector256.Sum(c0 + c1 + c2 + c3 + c4 + c5 + c6 + c7 + c8 + c9 + c10 + c11);
    }

    [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.AggressiveOptimization)]
    private static double FloatBlockGeneric()
    {
        // Every lane of a chain starts from that chain's lane-0 seed, and the update is a separate
        // multiply and subtract, rounded twice. Results differ from the FMA kernels but match a
        // reference made by this same method.
        var a = new Vector<double>(3.99);
        var chains = new Vector<double>[12];
        for (int c = 0; c < chains.Length; c++)
            chains[c] = new Vector<double>(SeedValue(c, 0));
        const int rounds = FloatRounds / 2;
        for (int i = 0; i < rounds; i++)
            for (int c = 0; c < chains.Length; c++)
            {
                var product = chains[c] * a;
                // product − product·x equals a·x·(1 − x), the same step as the FMA kernels.
                chains[c] = product - product * chains[c];
            }
        var sum = Vector<double>.Zero;
        foreach (var c in chains) sum += c;
        return Vector.Sum(sum);
    }

    [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.AggressiveOptimization)]
    private static ulong IntBlock()
    {
        // xorshift64 chains with full-width odd multipliers — branch-free,
        // independent across chains, folded into one checksum per round.
        ulong s0 = 0x9E3779B97F4A7C15, s1 = 0xBF58476D1CE4E5B9, s2 = 0x94D049BB133111EB, s3 = 0xD6E8FEB86659FD93;
        // Eight independent states. Each xorshift step is invertible, so a nonzero state never
        // reaches zero.
        ulong s4 = 0xA0761D6478BD642F, s5 = 0xE7037ED1A0B428DB, s6 = 0x8EBC6AF09C88C6E3, s7 = 0x589965CC75374CC3;
        ulong checksum = 0;
        for (int i = 0; i < IntRounds; i++)
        {
            s0 ^= s0 << 13; s0 ^= s0 >> 7; s0 ^= s0 << 17;
            s1 ^= s1 << 13; s1 ^= s1 >> 7; s1 ^= s1 << 17;
            s2 ^= s2 << 13; s2 ^= s2 >> 7; s2 ^= s2 << 17;
            s3 ^= s3 << 13; s3 ^= s3 >> 7; s3 ^= s3 << 17;
            s4 ^= s4 << 13; s4 ^= s4 >> 7; s4 ^= s4 << 17;
            s5 ^= s5 << 13; s5 ^= s5 >> 7; s5 ^= s5 << 17;
            s6 ^= s6 << 13; s6 ^= s6 >> 7; s6 ^= s6 << 17;
            s7 ^= s7 << 13; s7 ^= s7 >> 7; s7 ^= s7 << 17;
            // Since * binds tighter than ^, each round XORs the eight products into one word and
            // adds it to checksum, so every round's states feed the final value.
            checksum += s0 * 0x2545F4914F6CDD1D ^ s1 * 0x9E3779B97F4A7C15 ^ s2 * 0xBF58476D1CE4E5B9 ^ s3 * 0x94D049BB133111EB
                      ^ s4 * 0xD6E8FEB86659FD93 ^ s5 * 0xA0761D6478BD642F ^ s6 * 0xE7037ED1A0B428DB ^ s7 * 0x8EBC6AF09C88C6E3;
        }
        return checksum;
    }
}
