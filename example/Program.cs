/*
 * A one-shot timer sets an event after a second, and a hook on the shared cancellation context
 * throws once that event is set; the loop calls the hook before each term, and the hook is cleared
 * at the end.
 */
using System;
using System.Threading;
using Meta.Numerics;

/// <summary>
/// Sums 1/k^2 over the number of terms given on the command line, and cancels the sum after one second.
/// </summary>
public static class Program {

    /// <summary>
    /// Runs the example.
    /// </summary>
    public static void Main(string[] args) {
        long n = Int64.Parse(args[0]);
        ManualResetEvent cancelEvent = new ManualResetEvent(false);
        using (Timer timer = new Timer(state => cancelEvent.Set(), null, 1000, Timeout.Infinite)) {
            long k = 0;
            double sum = 0.0;
            try {
                CancellationContext.Context.CheckCancellation = () => {
                    // WaitOne(0) only polls, so each check never blocks the loop.
                    if (cancelEvent.WaitOne(0)) {
                        throw new OperationCanceledException("user requested cancellation");
                    }
                };
                for (k = 1; k <= n; k++) {
                    // The hook is copied to a local first, so it cannot become null between the
                    // test and the call.
                    Action check = CancellationContext.Context.CheckCancellation;
                    if (check != null) {
                        check();
                    }
                    sum += 1.0 / ((double) k * k);
                }
                Console.WriteLine($"Sum of 1/k^2 over {n} terms: {sum}");
            } catch (OperationCanceledException) {
                // The throw comes before term k is added, so k - 1 terms are in the sum; a throw
                // at k = 5 leaves four terms.
                Console.WriteLine($"Cancelled after {k - 1} terms; partial sum {sum}");
            } finally {
                // The hook is cleared so that later code reading the shared context does not
                // throw.
                CancellationContext.Context.CheckCancellation = null;
            }
        }
    }

}
