using System;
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

}
