/*
 * Drives the message box, promotion, coupon and log-bucket calls of the platform SDK against the
 * test server, and checks both the returned codes and the side effects on model objects and on the
 * server's recorded logs. Each call goes through Sdk.Wait, which turns the SDK's callback into a
 * returned NZResult or a (result, value) pair. Tests that change per-player state, such as
 * reading, deleting or using a coupon, first sign in as a new player through SignInFresh; the
 * others reuse Sdk.SignIn. The tests expect code 4000 for rejected arguments and 3002 after
 * sign-out.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GalraLin.SDK;
using Xunit;

namespace GalraLin.Tests
{
    /// <summary>Messages, promotions, coupons and the log bucket against the stand-in.</summary>
    public class ContentTests
    {
        /// <summary>
        /// Builds the account name from a new GUID, so each call signs in a player the server has
        /// not seen before; the assertion stops the test at once if sign-in does not return 200.
        /// </summary>
        static void SignInFresh() =>
            Assert.Equal(200, Sdk.Wait(cb => NZAuth.Authorize(NZAccount.CreateSteamAccount("box-" + Guid.NewGuid(), "ticket"), cb)).code);

        /// <summary>
        /// Loads one page of the "inbox" box, filtered by the given state flags, starting at
        /// pageKey and holding at most count messages; it returns both the result and the page so
        /// callers can check either one.
        /// </summary>
        static (NZResult result, NZMessage.NZMessageResponse page) Load(NZMessage.NZMessageState states, long pageKey, int count) =>
            Sdk.Wait<NZMessage.NZMessageResponse>(cb => NZMessage.LoadMessages("inbox", states, pageKey, count, cb));

        [Fact]
        public void MessagesPageByStateWithTheirItems()
        {
            SignInFresh();
            // Unread messages come newest first: with a page size of 2, the first page is m4 then
            // m3, while totalCount counts all 3 unread messages across pages and maxCount is 2.
            var (result, first) = Load(NZMessage.NZMessageState.Unread, NZMessage.PageKeyInit, 2);
            Assert.Equal(200, result.code);
            Assert.Equal(new[] { "m4", "m3" }, first.messages.Select(m => m.messageId));
            Assert.Equal((3, 2), (first.totalCount, first.maxCount));
            // Passing the first page's nextPageKey continues the listing, so the second page holds
            // only the remaining m1 and reports PageKeyEnd because no page follows.
            var second = Load(NZMessage.NZMessageState.Unread, first.nextPageKey, 2).page;
            Assert.Equal("m1", second.messages.Single().messageId);
            Assert.Equal(NZMessage.PageKeyEnd, second.nextPageKey);
            // States are bit flags, so Unread | Read widens the filter to all four messages.
            Assert.Equal(4, Load(NZMessage.NZMessageState.Unread | NZMessage.NZMessageState.Read, NZMessage.PageKeyInit, 10).page.totalCount);

            // m4 carries one gift item whose expiry time matches the message's own; m3 carries
            // none, and its items list is empty rather than null.
            var gift = first.messages[0];
            Assert.Equal(NZMessage.NZMessageState.Unread, gift.state);
            var item = gift.items.Single();
            Assert.Equal(("i1", "gold", 100, NZItem.NZItemState.Unconfirmed), (item.itemId, item.itemCode, item.quantity, item.state));
            Assert.Equal(gift.expiryTime, item.expiryTime);
            Assert.Empty(first.messages[1].items);

            // A page size of 0 is rejected with 4000.
            Assert.Equal(4000, Load(NZMessage.NZMessageState.Unread, NZMessage.PageKeyInit, 0).result.code);
        }

        [Fact]
        public void ReadingAndDeletingChangeTheMessageBox()
        {
            SignInFresh();
            // Keeps the loaded NZMessage objects, because the later calls change their state in
            // place and the asserts on unread[i].state depend on that.
            var unread = Load(NZMessage.NZMessageState.Unread, NZMessage.PageKeyInit, 10).page.messages;
            Assert.Equal(3, Sdk.Wait<int>(cb => NZMessage.LoadUnreadMessageCount("inbox", cb)).value);

            // Marking m4 as read changes both the object's state and the server's unread count,
            // which goes from 3 to 2.
            Assert.Equal(200, Sdk.Wait(cb => NZMessage.MarkAsReadMessages(unread.Take(1).ToList(), cb)).code);
            Assert.Equal(NZMessage.NZMessageState.Read, unread[0].state);
            Assert.Equal(2, Sdk.Wait<int>(cb => NZMessage.LoadUnreadMessageCount("inbox", cb)).value);

            // Deleting the second unread message, m3, leaves m1 as the only unread one, and m4 now
            // lists under Read with a positive readTime.
            Assert.Equal(200, Sdk.Wait(cb => NZMessage.DeleteMessages(unread.Skip(1).Take(1).ToList(), cb)).code);
            Assert.Equal(NZMessage.NZMessageState.Deleted, unread[1].state);
            Assert.Equal("m1", Load(NZMessage.NZMessageState.Unread, NZMessage.PageKeyInit, 10).page.messages.Single().messageId);
            var read = Load(NZMessage.NZMessageState.Read, NZMessage.PageKeyInit, 10).page.messages;
            Assert.True(read.Single(m => m.messageId == "m4").readTime > 0);

            // A delete that cannot reach the server leaves the message as it was.
            NZApplication.Pause();
            // Points the session at loopback port 1, where no server is expected, so the next
            // delete fails with NetworkFailure.
            NZApplication.SetConfiguration(new Dictionary<string, object> { { "sessionUrl", "ws://127.0.0.1:1/session" } });
            try
            {
                Assert.Equal(NZResult.NZResultCode.NetworkFailure, Sdk.Wait(cb => NZMessage.DeleteMessages(unread.Skip(2).ToList(), cb)).code);
                // The failed delete must leave the object alone, so m1 stays Unread.
                Assert.Equal(NZMessage.NZMessageState.Unread, unread[2].state);
            }
            finally
            {
                // Restores the real session address in finally, so later tests still reach the
                // server even if an assert above fails.
                NZApplication.SetConfiguration(new Dictionary<string, object> { { "sessionUrl", Sdk.Server.SessionUrl } });
            }
            // An empty list and a null list are both rejected with 4000.
            Assert.Equal(4000, Sdk.Wait(cb => NZMessage.DeleteMessages(new List<NZMessage>(), cb)).code);
            Assert.Equal(4000, Sdk.Wait(cb => NZMessage.MarkAsReadMessages(null, cb)).code);
        }

        [Fact]
        public void PromotionsLoadAndApply()
        {
            Sdk.SignIn();
            // LoadPromotions accepts the Starting and Hidden types but answers Ending with
            // InvalidParameter and a null list; the ending promotion is read only through
            // LoadEndingPromotion.
            var (result, starting) = Sdk.Wait<List<NZPromotion>>(cb => NZPromotion.LoadPromotions(NZPromotion.NZPromotionType.Starting, cb));
            Assert.Equal(200, result.code);
            var sale = starting.Single();
            Assert.Equal(("Spring sale", NZPromotion.NZPromotionApplyType.Click, 1), (sale.name, sale.applyType, sale.sequence));
            Assert.Equal("Secret offer", Sdk.Wait<List<NZPromotion>>(cb => NZPromotion.LoadPromotions(NZPromotion.NZPromotionType.Hidden, cb)).value.Single().name);
            var (ending, rejected) = Sdk.Wait<List<NZPromotion>>(cb => NZPromotion.LoadPromotions(NZPromotion.NZPromotionType.Ending, cb));
            Assert.Equal(NZResult.NZResultCode.InvalidParameter, ending.code);
            Assert.Null(rejected);

            var farewell = Sdk.Wait<NZPromotion>(NZPromotion.LoadEndingPromotion).value;
            Assert.Equal("Farewell", farewell.name);
            Assert.Equal(200, Sdk.Wait(sale.Apply).code);
            Assert.Equal(200, Sdk.Wait(farewell.Apply).code);
            // A promotion built from an empty dictionary is answered with PromotionNotExist when
            // applied.
            Assert.Equal(NZResult.NZResultCode.PromotionNotExist, Sdk.Wait(new NZPromotion(new Dictionary<string, object>()).Apply).code);
        }

        [Fact]
        public void CouponsAreUsedOncePerPlayer()
        {
            // A fresh player is needed because a coupon code is accepted only once per player, and
            // a reused player would get 460 on the first use.
            SignInFresh();
            var used = Sdk.Wait(cb => NZCoupon.UseCoupon("WELCOME2026", cb));
            Assert.Equal(200, used.code);
            var again = Sdk.Wait(cb => NZCoupon.UseCoupon("WELCOME2026", cb));
            // A second use gives 460 with its English message, and an unknown code gives 403; that
            // message's double space and trailing space must match exactly.
            Assert.Equal((460, "The code has already been used."), (again.code, again.message));
            var unknown = Sdk.Wait(cb => NZCoupon.UseCoupon("NOPE", cb));
            Assert.Equal((403, "The code is invalid.  Please check it again. "), (unknown.code, unknown.message));
            // An empty code is rejected with 4000 before anything is sent.
            Assert.Equal(4000, Sdk.Wait(cb => NZCoupon.UseCoupon("", cb)).code);

            // After the language code is switched to ko, the same 460 error comes back with its
            // Korean text.
            Assert.Equal(200, Sdk.Wait(cb => NZSystem.UpdateLanguageCode("ko", cb)).code);
            try
            {
                Assert.Equal("이미 사용된 쿠폰입니다.", Sdk.Wait(cb => NZCoupon.UseCoupon("WELCOME2026", cb)).message);
            }
            finally
            {
                // Resets the language in finally, so other tests keep getting English messages.
                Assert.Equal(200, Sdk.Wait(cb => NZSystem.UpdateLanguageCode("en", cb)).code);
            }
        }

        [Fact]
        public void LogBucketSendsEveryKindOfLog()
        {
            Sdk.SignIn();
            var body = new Dictionary<string, object> { { "stage", 3 } };
            // Pairs each log call with the session URI the server is expected to record for it.
            var sends = new (string uri, Action<Action<NZResult>> send)[] {
                ("session://v2/log/send", cb => NZLogBucket.SendLog("quest", "t1", "t2", body, cb)),
                ("session://v2/log/event", cb => NZLogBucket.SendEventLog("levelUp", body, cb)),
                ("session://v2/log/action", cb => NZLogBucket.WriteActionLog(body, cb)),
                ("session://v2/log/network", cb => NZLogBucket.WriteNetworkLog(body, cb)),
                ("session://v2/log/round", cb => NZLogBucket.WriteRoundLog(body, cb)),
                ("session://v2/log/item", cb => NZLogBucket.WriteItemLog(body, cb)),
                ("session://v2/log/resource", cb => NZLogBucket.WriteResourceLog(body, cb)),
            };
            foreach (var (uri, send) in sends)
            {
                // Counting the server's logs before the call picks out exactly the entry this call
                // added; Single fails if the call added none or more than one.
                int before = Sdk.Server.Logs.Count;
                Assert.Equal(200, Sdk.Wait(send).code);
                var kept = Sdk.Server.Logs.Skip(before).Single();
                Assert.Equal(uri, (string)kept["uri"]);
                // SendEventLog records the body under eventData and the other calls under logBody,
                // so the lookup falls back from one key to the other.
                Assert.Equal(3, (int)(kept["body"]["logBody"] ?? kept["body"]["eventData"])["stage"]);
            }
            // SendLog's first argument, quest, is recorded as the code field of its body.
            Assert.Equal("quest", (string)Sdk.Server.Logs.Last(l => (string)l["uri"] == "session://v2/log/send")["body"]["code"]);
            // AccumulateValue is checked only for a 200 result; no log entry is inspected for it.
            Assert.Equal(200, Sdk.Wait(cb => NZLogBucket.AccumulateValue("c", "a", "l", 1, cb)).code);
        }

        [Fact]
        public void LogBucketChecksArgumentsAndSignIn()
        {
            Sdk.SignIn();
            // While signed in, an empty code, a null body, a null event name and body, and a null
            // item body are each rejected with 4000.
            Assert.Equal(4000, Sdk.Wait(cb => NZLogBucket.SendLog("", "t1", "t2", new Dictionary<string, object>(), cb)).code);
            Assert.Equal(4000, Sdk.Wait(cb => NZLogBucket.SendLog("code", "t1", "t2", null, cb)).code);
            Assert.Equal(4000, Sdk.Wait(cb => NZLogBucket.SendEventLog(null, null, cb)).code);
            Assert.Equal(4000, Sdk.Wait(cb => NZLogBucket.WriteItemLog(null, cb)).code);
            // After sign-out, log and coupon calls with valid arguments answer 3002.
            Sdk.SignOut();
            Assert.Equal(3002, Sdk.Wait(cb => NZLogBucket.WriteRoundLog(new Dictionary<string, object>(), cb)).code);
            Assert.Equal(3002, Sdk.Wait(cb => NZCoupon.UseCoupon("WELCOME2026", cb)).code);
        }
    }
}
