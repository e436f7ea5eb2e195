/*
 * Unit tests of OperationManager on its own. Operations are registered by action id, then
 * completed, failed or sent progress through the same id. WaitOperationCompletion then returns the
 * stored result, throws the stored failure or times out. xUnit builds a new class instance for
 * each test, so each test gets a fresh manager.
 */
namespace Nokia.Omsi.Framework.v20.Tests
{
    using System;
    using Nokia.Omsi;
    using Nokia.Omsi.Data;
    using Nokia.Omsi.Internal.Messaging;
    using Xunit;

    public class OperationManagerTests
    {
        private readonly OperationManager operations = new OperationManager();

        [Fact]
        public void ResultThatArrivesBeforeTheWaitIsReturnedAndCompletesTheAsyncResultOnce()
        {
            Guid actionId = Guid.NewGuid();
            int callbacks = 0;
            // The callback counts completions, so the later check of 1 shows that completion fires
            // exactly once.
            AsyncResult<string> asyncResult = new AsyncResult<string>(ar => callbacks++, "state", actionId);
            this.operations.RegisterOperation(new MessageRoutingParameters<string>(actionId, null, null, asyncResult));

            // The result is set before anyone waits. User interaction is checked, but none was
            // recorded, so the result goes through.
            this.operations.SetOperationAsComplete(actionId, "done", true);

            Assert.True(asyncResult.IsCompleted);
            Assert.Equal(1, callbacks);
            // The wait returns the stored result at once, and the operation is then removed.
            Assert.Equal("done", this.operations.WaitOperationCompletion<string>(actionId));
            Assert.False(this.operations.Contains(actionId));
        }

        [Fact]
        public void ProgressReachesTheDelegateWithTheEventOfTheAction()
        {
            Guid actionId = Guid.NewGuid();
            ProgressReport received = null;
            EventHandler<ProgressEventArgs> progressEvent = (sender, e) => { };
            // The delegate records the report only when the action id and handler it gets match
            // the registered ones. Assert.Same therefore shows that the manager passes both
            // through.
            this.operations.RegisterOperation(new MessageRoutingParameters<int>(
                actionId,
                (id, report, handler) => received = id == actionId && handler == progressEvent ? report : null,
                progressEvent,
                null));

            ProgressReport sent = new ProgressReport(1, "Flashing", 50, 25);
            this.operations.SendProgressReport(actionId, sent);

            Assert.Same(sent, received);
        }

        [Fact]
        public void FailureIsThrownToTheWaiter()
        {
            Guid actionId = Guid.NewGuid();
            this.operations.RegisterOperation(new MessageRoutingParameters<int>(actionId));

            // The failure is kept until the wait and then rethrown with its ResultCode and message
            // intact.
            this.operations.SetOperationAsFailed(actionId, new ActionFailed(7, "Phone not connected"));

            ActionFailed failure = Assert.Throws<ActionFailed>(() => this.operations.WaitOperationCompletion<int>(actionId));
            Assert.Equal(7, failure.ResultCode);
            Assert.Equal("Phone not connected", failure.Message);
        }

        [Fact]
        public void WaitWithoutResultTimesOut()
        {
            Guid actionId = Guid.NewGuid();
            this.operations.RegisterOperation(new MessageRoutingParameters<int>(actionId));

            // Nothing completes the operation, so a 50 ms wait ends in TimeoutException.
            Assert.Throws<TimeoutException>(() => this.operations.WaitOperationCompletion<int>(actionId, TimeSpan.FromMilliseconds(50)));
        }

        /// <summary>
        /// An exception comes only when checking is on and the recorded interaction was never
        /// answered. Turning checking off, or marking the interaction completed, lets the result
        /// through.
        /// </summary>
        [Theory]
        [InlineData(true, false, true)]
        [InlineData(false, false, false)]
        [InlineData(true, true, false)]
        public void RecordedUserInteractionTurnsTheResultIntoAnExceptionOnlyWhenChecked(bool checkUserInteraction, bool answeredByUser, bool expectException)
        {
            Guid actionId = Guid.NewGuid();
            this.operations.RegisterOperation(new MessageRoutingParameters<string>(actionId));
            // This description is the text the exception message must contain.
            this.operations.SetUserInteractionDescription(actionId, "Restore user data");
            if (answeredByUser)
            {
                this.operations.SetUserInteractionAsCompleted(actionId);
            }

            this.operations.SetOperationAsComplete(actionId, "result", checkUserInteraction);

            if (expectException)
            {
                Exception exception = Assert.ThrowsAny<Exception>(() => this.operations.WaitOperationCompletion<string>(actionId));
                Assert.Contains("Restore user data", exception.Message);
            }
            else
            {
                Assert.Equal("result", this.operations.WaitOperationCompletion<string>(actionId));
            }
        }
    }
}
