/*
 * Checks that a queued transaction reaches a test server and its answer is applied, and that
 * answers the client rejects are retried rather than applied. Signed starts a server with a given
 * key, creates an account and returns a manager for it. Move builds a fixture move that reports
 * completion through a callback. Each test queues moves, then pumps frames until a condition
 * holds.
 */
using Xunit;

public class TransactionTests : GameTest
{
	static TransactionManager Signed(string serverKey)
	{
		string url = TestGame.RunServer(serverKey);
		string userId, authHash;
		TestGame.CreateAccount(url, out userId, out authHash);
		TransactionManager tm = TestGame.Transactions(url, userId, authHash);
		// The boot's InitUser has gone first.
		tm.FirstTransactionQueued = true;
		return tm;
	}

	static BaseTransaction Move(string fixtureId, System.Action<BaseTransaction> done)
	{
		MapMoveFixtureTransaction move = new MapMoveFixtureTransaction(fixtureId, 3, 4);
		move.FlushImmediately = true;
		move.SuccessCallback = t => done(t);
		return move;
	}

	[Fact]
	public void ABatchRoundTripsToTheServerAndItsHashedAnswerIsApplied()
	{
		TransactionManager tm = Signed(GameConstants.PHASMERS_EMBERS);
		BaseTransaction completed = null;
		BaseTransaction move = Move("fixture_guildhall", t => completed = t);

		tm.addTransaction(move);

		// Frames are pumped until the success callback fires; RunFramesUntil returning false fails
		// the test.
		Assert.True(TestGame.RunFramesUntil(() => completed != null));
		Assert.Same(move, completed);
		Assert.False(move.ResultsRaw.ContainsKey("errorCode"));
		Assert.True(ServiceLocator.time.projectedServerTimeInMilliseconds > 0);
	}

	[Fact]
	public void AnAnswerWithABadHashOrACallErrorIsNotAppliedButRetried()
	{
		TransactionManager tm = Signed("another key");
		bool completed = false;
		BaseTransaction move = Move("fixture_guildhall", t => completed = true);
		tm.addTransaction(move);
		// Completion is only checked after a retry is seen, so the callback had its chance to run
		// and did not.
		Assert.True(TestGame.RunFramesUntil(() => move.RetryCount > 0));
		Assert.False(completed);

		// With the matching key, only the unknown fixture id is left to cause this retry.
		tm = Signed(GameConstants.PHASMERS_EMBERS);
		BaseTransaction missing = Move("no_such_fixture", t => completed = true);
		tm.addTransaction(missing);
		Assert.True(TestGame.RunFramesUntil(() => missing.RetryCount > 0));
		Assert.False(completed);
	}
}
