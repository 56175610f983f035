/*
 * Exercises LOCK, UNLOCK and the If header through DavTest.Send, and reads or stores lock state
 * directly through Engine.GetLocks and UpdateLock. The Lock helper takes a lock owned by "me" and
 * returns an If header built from its Lock-Token, which later requests pass to act as the lock's
 * holder. The tests check the lock discovery XML, how shared and exclusive locks combine, depth,
 * refresh and expiry. They also check that writes to a locked resource answer 423 unless its token
 * is given.
 */
using System;
using Xunit;

namespace Galsatix.WebDAV.Tests
{
	public class LockTests : DavTest
	{
		[Fact]
		public void LockAnswersTheTokenAndTheLockDiscovery()
		{
			Send("PUT", "/a.txt", "abc");
			// The explicit Depth 0 and 60-second timeout are echoed in the activelock element.
			DavWorkerRequest response = Send("LOCK", "/a.txt", LockInfo("exclusive", "Ann"), "Depth: 0", "Timeout: Second-60");
			Assert.Equal(200, response.Status);
			// The token is an opaquelocktoken URI with a 36-character id in angle brackets.
			Assert.Matches("^<opaquelocktoken:[0-9a-f-]{36}>$", response.Headers["Lock-Token"]);
			Assert.Equal("Ann", Select(response, "/d:prop/d:lockdiscovery/d:activelock/d:owner")[0].InnerText);
			Assert.Equal("Second-60", Select(response, "//d:activelock/d:timeout")[0].InnerText);
			Assert.Equal("0", Select(response, "//d:activelock/d:depth")[0].InnerText);
			// The token in the body's locktoken href is the header's value without the angle
			// brackets.
			Assert.Equal(response.Headers["Lock-Token"].Trim('<', '>'), Select(response, "//d:locktoken/d:href")[0].InnerText);

			DavWorkerRequest discovery = Send("PROPFIND", "/a.txt", null);
			Assert.Equal("Ann", Select(discovery, "//d:lockdiscovery/d:activelock/d:owner")[0].InnerText);
			// The lock also shows in the lock discovery of a later PROPFIND.
			Assert.Equal("exclusive", Select(discovery, "//d:lockdiscovery/d:activelock/d:lockscope/*")[0].LocalName);
		}

		[Fact]
		public void LockTimeoutIsAtMostFiveDays()
		{
			// Timeouts are capped at 432000 seconds, that is five days, whether a larger number or
			// Infinite is asked for. Neither path was PUT first, yet LOCK still answers with a
			// timeout.
			Assert.Equal("Second-432000", Select(Send("LOCK", "/a.txt", LockInfo("shared", "Ann"), "Timeout: Second-999999999"), "//d:timeout")[0].InnerText);
			Assert.Equal("Second-432000", Select(Send("LOCK", "/b.txt", LockInfo("shared", "Ann"), "Timeout: Infinite"), "//d:timeout")[0].InnerText);
		}

		[Fact]
		public void SharedLocksGoTogetherAndConflictsAndBadRequestsAreRefused()
		{
			Send("PUT", "/a.txt", "abc");
			// Two shared locks can be held on one file together.
			Assert.Equal("shared", Select(Send("LOCK", "/a.txt", LockInfo("shared", "Ann")), "//d:lockscope/*")[0].LocalName);
			Lock("/a.txt", "shared");
			Assert.Equal(2, Select(Send("PROPFIND", "/a.txt", null), "//d:lockdiscovery/d:activelock/d:lockscope/d:shared").Count);
			// An exclusive lock on a shared-locked file answers 423, as does a shared lock on an
			// exclusively locked file.
			Assert.Equal(423, Send("LOCK", "/a.txt", LockInfo("exclusive", "Bob")).Status);
			Send("PUT", "/b.txt", "abc");
			Lock("/b.txt", "exclusive");
			Assert.Equal(423, Send("LOCK", "/b.txt", LockInfo("shared", "Bob")).Status);
			// A lockinfo without owner or without locktype answers 400, as does a LOCK with no
			// body and no If header.
			Assert.Equal(400, Send("LOCK", "/c.txt", "<D:lockinfo xmlns:D=\"DAV:\"><D:lockscope><D:exclusive/></D:lockscope><D:locktype><D:write/></D:locktype></D:lockinfo>").Status);
			Assert.Equal(400, Send("LOCK", "/c.txt", "<D:lockinfo xmlns:D=\"DAV:\"><D:lockscope><D:exclusive/></D:lockscope><D:owner>Ann</D:owner></D:lockinfo>").Status);
			Assert.Equal(400, Send("LOCK", "/b.txt", null).Status);
		}

		[Fact]
		public void LockRefreshByTheIfHeader()
		{
			Send("PUT", "/a.txt", "abc");
			string ifHeader = Lock("/a.txt", "exclusive", "Timeout: Second-60");
			// A LOCK with no body but with the If header of an existing lock refreshes it: same
			// token, and the timeout it was taken with.
			DavWorkerRequest refresh = Send("LOCK", "/a.txt", null, ifHeader);
			Assert.Equal(200, refresh.Status);
			Assert.Equal(ifHeader, "If: (" + refresh.Headers["Lock-Token"] + ")");
			Assert.Equal("Second-60", Select(refresh, "//d:timeout")[0].InnerText);

			Send("PUT", "/b.txt", "abc");
			// The same If header on a resource it does not lock answers 412.
			Assert.Equal(412, Send("LOCK", "/b.txt", null, ifHeader).Status);
		}

		[Fact]
		public void DeepLockAndDeleteNameMembersLockedByOthers()
		{
			Send("PROPFIND", "/", null);
			Send("MKCOL", "/f", null);
			Send("PUT", "/f/a.txt", "abc");
			string memberLock = Lock("/f/a.txt", "exclusive");

			// A deep LOCK on the folder fails as a whole with 207, and its multistatus names the
			// member already locked by another token.
			DavWorkerRequest deepLock = Send("LOCK", "/f", LockInfo("exclusive", "Bob"));
			Assert.Equal(207, deepLock.Status);
			Assert.Equal("http://localhost:80/f/a.txt", Select(deepLock, "//d:response/d:href")[0].InnerText);

			// DELETE without the member's token is refused the same way, and the member stays.
			DavWorkerRequest delete = Send("DELETE", "/f", null);
			Assert.Equal(207, delete.Status);
			Assert.Equal("http://localhost:80/f/a.txt", Select(delete, "//d:response/d:href")[0].InnerText);
			Assert.Equal("abc", Send("GET", "/f/a.txt", null).BodyText);

			// With the member's token the folder and the member are deleted, and the member's lock
			// goes with them.
			Assert.Equal(204, Send("DELETE", "/f", null, memberLock).Status);
			Assert.Equal(404, Send("GET", "/f/a.txt", null).Status);
			Assert.Empty(Engine.GetLocks(new[] {"f", "a.txt"}));
		}

		[Fact]
		public void UnlockTakesTheResourcesToken()
		{
			Send("PUT", "/a.txt", "abc");
			Send("PUT", "/b.txt", "abc");
			// Turns "If: (<token>)" into "Lock-Token: <token>": Substring(4) drops "If: " and Trim
			// removes the parentheses.
			string lockToken = "Lock-Token: " + Lock("/a.txt", "exclusive").Substring(4).Trim('(', ')');
			// UNLOCK without a Lock-Token answers 400; with a token that does not lock the path it
			// answers 412.
			Assert.Equal(400, Send("UNLOCK", "/a.txt", null).Status);
			Assert.Equal(412, Send("UNLOCK", "/b.txt", null, lockToken).Status);
			Assert.Equal(204, Send("UNLOCK", "/a.txt", null, lockToken).Status);
			// After the UNLOCK, a write succeeds without any token.
			Assert.Equal(204, Send("PUT", "/a.txt", "new").Status);
		}

		[Fact]
		public void ALockedResourceRefusesWritesWithoutItsToken()
		{
			Send("PROPFIND", "/", null);
			Send("PUT", "/a.txt", "abc");
			Send("PUT", "/b.txt", "abc");
			string ifHeader = Lock("/a.txt", "exclusive");
			const string Prop = "<D:propertyupdate xmlns:D=\"DAV:\"><D:set><D:prop><z:a xmlns:z=\"urn:z\">1</z:a></D:prop></D:set></D:propertyupdate>";

			// Without its token every write to the locked file answers 423, copies onto it
			// included.
			Assert.Equal(423, Send("PUT", "/a.txt", "new").Status);
			Assert.Equal(423, Send("PROPPATCH", "/a.txt", Prop).Status);
			Assert.Equal(423, Send("MOVE", "/a.txt", null, "Destination: http://localhost/c.txt").Status);
			Assert.Equal(423, Send("COPY", "/b.txt", null, "Destination: http://localhost/a.txt").Status);
			Assert.Equal(423, Send("DELETE", "/a.txt", null).Status);
			// A token of another lock does not help either.
			Assert.Equal(423, Send("PUT", "/a.txt", "new", "If: (<opaquelocktoken:another>)").Status);
			Assert.Equal("abc", Send("GET", "/a.txt", null).BodyText);

			// With the token, the writes succeed.
			Assert.Equal(204, Send("PUT", "/a.txt", "new", ifHeader).Status);
			Assert.Equal(200, Send("PROPPATCH", "/a.txt", Prop, ifHeader).Status);
			Assert.Equal(204, Send("DELETE", "/a.txt", null, ifHeader).Status);
		}

		[Fact]
		public void ADeepLockOnAFolderCoversWhatIsUnderIt()
		{
			Send("PROPFIND", "/", null);
			Send("MKCOL", "/deep", null);
			Send("MKCOL", "/flat", null);
			Send("PUT", "/deep/a.txt", "abc");
			string ifHeader = Lock("/deep", "exclusive");
			// /flat is locked with Depth 0, so only the folder itself is covered, not what is made
			// inside it.
			Lock("/flat", "exclusive", "Depth: 0");

			// Without a Depth header, the lock on /deep covers existing members and new ones.
			Assert.Equal(423, Send("PUT", "/deep/a.txt", "new").Status);
			Assert.Equal(423, Send("PUT", "/deep/b.txt", "new").Status);
			Assert.Equal(423, Send("MKCOL", "/deep/g", null).Status);
			Assert.Equal(423, Send("DELETE", "/deep/a.txt", null).Status);
			// A copy whose target lies under /deep answers 423 as well.
			Assert.Equal(423, Send("COPY", "/flat", null, "Destination: http://localhost/deep/g").Status);
			// With the lock's token, a new member can be made under /deep.
			Assert.Equal(201, Send("MKCOL", "/deep/g", null, ifHeader).Status);
			// The Depth-0 lock on /flat lets members be made without its token.
			Assert.Equal(201, Send("PUT", "/flat/a.txt", "new").Status);
			Assert.Equal(201, Send("MKCOL", "/flat/g", null).Status);
		}

		[Fact]
		public void ExpiredLocksAreDropped()
		{
			Send("PUT", "/a.txt", "abc");
			// A lock already past its time is stored straight through the engine, and GetLocks
			// still returns it before any request runs.
			Engine.UpdateLock(new ResourceLock(new[] {"a.txt"}, "old", "Ann", false, true, 60, DateTime.Now.AddSeconds(-1)));
			Assert.Single(Engine.GetLocks(new[] {"a.txt"}));

			// The PUT succeeds without a token, and afterwards the expired lock is gone from
			// storage and from lock discovery.
			Assert.Equal(204, Send("PUT", "/a.txt", "new").Status);
			Assert.Empty(Engine.GetLocks(new[] {"a.txt"}));
			Assert.Empty(Select(Send("PROPFIND", "/a.txt", null), "//d:activelock"));
		}
	}
}
