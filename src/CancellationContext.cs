using System;

using System.Threading;

namespace Meta.Numerics {

    /// <summary>
    /// Provides context-specific cancellation behaviors.
    /// </summary>
    /// <remarks>
    /// <para>Meta.Numerics computations can take a long time, and clients may want to cancel them.
    /// The operating context of this library is, however, varied: it can range from a desktop application
    /// using the ManualResetEvent class to a server that uses a timer thread to time out a web request.
    /// Rather than attempt to provide an exhaustive cancellation mechanism, we instead provide a hook
    /// that portable computations can use to cancel themselves. This hook can then be implemented appropriately
    /// for the execution context.</para>
    /// </remarks>
    public class CancellationContext {

        /// <summary>
        /// One instance serves the whole application, so an action set here applies to every
        /// computation on every thread, not just the caller's own.
        /// </summary>
        static CancellationContext _ctx;

        /// <summary>
        /// Obtains the multi-threading context for this application.
        /// </summary>
        public static CancellationContext Context {
            get {
                if (_ctx == null) {
                    Interlocked.CompareExchange(ref _ctx, new CancellationContext(), null);
                }
                return (_ctx);
            }
        }

        /// <summary>
        /// The private constructor leaves Context as the only way to obtain an instance.
        /// </summary>
        private CancellationContext() {
        }

        /// <summary>
        /// Null means no cancellation behavior is defined; callers must test for null before
        /// invoking, since invoking a null delegate throws NullReferenceException.
        /// </summary>
        Action _checkCancellation;

        /// <summary>
        /// Gets or sets the action to take to check whether a computation should be cancelled.
        /// </summary>
        /// <remarks>
        /// <para>The value of this property determines the cancellation behavior of
        /// computations that wish to be cancellation-aware. Initially, and under normal operations,
        /// this value is null, indicating that no cancellation behavior has been defined
        /// for this app or context. Intrepid clients can, however, set this property to enable cancellation for
        /// their application or context.</para>
        /// <para>The simplest implementation of cancellation behavior is to set this property
        /// to an action that throws an exception if cancellation is requested. Atttempts to
        /// cancel long-running computations will then result in an exception being thrown.</para>
        /// <para>If the client wishes to allow computations to be paused, so as
        /// to reclaim CPU resources quickly, and restarted later, this property may
        /// take the form of a function that causes the executing thread to sleep until
        /// the computation is wanted again.</para>
        /// </remarks>
        /// <example>To selectively cancel a long-running computation, construct a ManualResetEvent that will be signalled
        /// to indicate the computation should be cancelled, and take this form:
        /// <code language="cs">
        /// try {
        ///    CancellationContext.Context.CheckCancellation = () => {
        ///       if (cancelEvent.WaitOne(0)) {
        ///          throw new OperationCanceledException("user requested cancellation");
        ///       }
        ///    };
        ///    long-running computation;
        /// } finally {
        ///    CancellationContext.Context.CheckCancellation = null;
        /// }
        /// </code>
        /// Having thus set the action to take to cancel, run your computation, and then
        /// be sure to reset CheckCancellation to null (use of a try/finally block is recommended)
        /// so as not to leave the context cancellation-aware in general.</example>
        /// <example>To enable cancellation for your entire application, just set this property at the start of
        /// your program. For example, a non-UI back-end program might simply take the form
        /// <code language="cs">
        /// static void Main() {
        ///    CancellationContext.Context.CheckCancellation = delegate {
        ///       if (cancelEvent.WaitOne(0)) throw new OperationCanceledException("user request cancellation");
        ///    }
        /// }
        /// </code>
        /// </example>
        public Action CheckCancellation {
            // Returns the current action or null; a caller that reads it once and invokes the copy
            // is unaffected if another thread clears it meanwhile.
            get {
                return (_checkCancellation);
            }
            set {
                // The field is replaced with no synchronization or merging, so setting a new
                // action discards any action another client set, and setting null turns
                // cancellation off for everyone.
                _checkCancellation = value;
            }
        }

    }
}
