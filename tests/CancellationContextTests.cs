using System;
using System.Reflection;
using System.Threading;
using Meta.Numerics;
using Xunit;

/// <summary>
/// Every test that touches the static context stands in this one class, so xunit never runs two at once.
/// </summary>
public class CancellationContextTests {

    /// <summary>
    /// A computation stops on the first step after the event is signalled, and runs to its end once the action is reset.
    /// </summary>
    [Fact]
    public void ComputationIsCancelledWhenEventIsSignalledAndRunsAfterReset() {
        ManualResetEvent cancelEvent = new ManualResetEvent(false);
        int done = 0;
        void Compute(int steps, int signalAt) {
            for (done = 0; done < steps; done++) {
                if (done == signalAt) {
                    cancelEvent.Set();
                }
                Action check = CancellationContext.Context.CheckCancellation;
                if (check != null) {
                    check();
                }
            }
        }
        try {
            CancellationContext.Context.CheckCancellation = () => {
                if (cancelEvent.WaitOne(0)) {
                    throw new OperationCanceledException("user requested cancellation");
                }
            };
            Assert.Throws<OperationCanceledException>(() => Compute(100, 40));
            Assert.Equal(40, done);
        } finally {
            CancellationContext.Context.CheckCancellation = null;
        }
        Compute(100, 40);
        Assert.Equal(100, done);
    }

    /// <summary>
    /// Threads that read Context for the first time at once all get the application's one instance.
    /// </summary>
    [Fact]
    public void ThreadsReadingContextAtOnceGetOneInstance() {
        FieldInfo field = typeof(CancellationContext).GetField("_ctx", BindingFlags.NonPublic | BindingFlags.Static);
        const int threadCount = 4;
        for (int round = 0; round < 500; round++) {
            field.SetValue(null, null);
            CancellationContext[] seen = new CancellationContext[threadCount];
            Thread[] threads = new Thread[threadCount];
            using (Barrier barrier = new Barrier(threadCount)) {
                for (int t = 0; t < threadCount; t++) {
                    int i = t;
                    threads[i] = new Thread(() => {
                        barrier.SignalAndWait();
                        seen[i] = CancellationContext.Context;
                    });
                    threads[i].Start();
                }
                foreach (Thread thread in threads) {
                    thread.Join();
                }
            }
            Assert.All(seen, context => Assert.Same(seen[0], context));
        }
    }

}
