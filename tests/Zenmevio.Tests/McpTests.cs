/*
 * Checks MCP frames end to end: requests and notices are built, written through a SipcApp socket,
 * parsed back with McpParser, and their bodies decoded with McpResponseBuilder. Parse feeds a
 * frame to a fresh parser in chunks and returns every message raised, so tests can split a frame
 * at any byte. ReadFrame takes one frame off a stream using its two-byte big-endian length, which
 * counts those two bytes too. Connect links a SipcApp to a loopback listener and activates it only
 * after the socket is connected. The constructor sets the user's Sid, which sent requests carry as
 * From.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using Xunit;
using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Net.App;
using Zenmevio.Client.Net.Mcp;
using Attribute = Zenmevio.Client.Net.Mcp.Attribute;

namespace Zenmevio.Tests
{
    /// <summary>
    /// Each test builds its own parser, so no parser state carries over between tests.
    /// </summary>
    public class McpTests
    {
        public McpTests()
        {
            TestEnv.EnsureAppConfig();
            // Sent requests take this Sid as FromUri, as the SipcApp test asserts.
            ToolsUtility._MyUserInfoConfig.userInfo.contact._Sid = "700001";
        }

        /// <summary>Feeds the frame to a parser in the given chunk sizes and returns what it raised.</summary>
        static List<McpMessage> Parse(byte[] frame, params int[] chunks)
        {
            var parsed = new List<McpMessage>();
            var parser = new McpParser();
            parser.ParseMcpMessage += (s, m) => parsed.Add(m);
            // pos tracks how far into the frame the chunks reach; the chunk sizes must add up to
            // no more than the frame length, or Array.Copy throws.
            int pos = 0;
            foreach (int n in chunks)
            {
                byte[] part = new byte[n];
                Array.Copy(frame, pos, part, 0, n);
                // The same parser gets every chunk, so it must hold a partial frame until the rest
                // arrives.
                parser.Parse(part, n);
                pos += n;
            }
            return parsed;
        }

        static byte[] ReadFrame(Stream stream)
        {
            byte[] head = new byte[2];
            stream.Read(head, 0, 2);
            // Big-endian length: for example, bytes 0x01 0x2C give a 300-byte frame, header
            // included.
            byte[] frame = new byte[(head[0] << 8) | head[1]];
            head.CopyTo(frame, 0);
            // Read may return fewer bytes than requested, so loop until the frame is filled.
            for (int got = 2; got < frame.Length; )
                got += stream.Read(frame, got, frame.Length - got);
            return frame;
        }

        /// <summary>A SipcApp connected to a loopback listener; the test gets the accepted peer.</summary>
        static SipcApp Connect(TcpListener listener, out NetworkStream peer)
        {
            var app = new SipcApp();
            // The app connects to the listener's port, and AcceptTcpClient below blocks until that
            // connection arrives.
            app.ConnectSocket(new IPEndPoint(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port));
            peer = listener.AcceptTcpClient().GetStream();
            // Activate is called only once SocketStage reaches Connected.
            Assert.True(TestEnv.Until(() => app.SocketStage == SocketStage.Connected));
            app.Activate();
            return app;
        }

        [Fact]
        public void ServiceRequest_SentBySipcApp_ParsesBackInTwoChunks()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            SipcApp app = Connect(listener, out NetworkStream peer);
            try
            {
                McpBody body = McpRequestBuilder.objRequestBuilder.MatchFriends(20, "ann", "18", null,
                    GenderType.Girl, null, null, "Wuhan", ExBool.TRUE, ExBool.Unknow);
                // 4711 is the call id the parsed request must carry back.
                app.ServiceSender(Event.MatchFriends, body, 4711, "sip:700002@fx");
                // A missing frame then fails after 5 s instead of blocking the test.
                peer.ReadTimeout = 5000;
                byte[] frame = ReadFrame(peer);

                // Two chunks: a 301-byte frame, for example, is fed as 150 then 151 bytes.
                List<McpMessage> parsed = Parse(frame, frame.Length / 2, frame.Length - frame.Length / 2);
                var request = Assert.IsType<McpRequest>(Assert.Single(parsed));
                Assert.Equal(Method.SERVICE, request.Method);
                Assert.Equal(Event.MatchFriends, request.Event);
                Assert.Equal(4711, request.CallID);
                Assert.Equal(Method.SERVICE, request.McpCSeqHeader.Method);
                Assert.Equal("700001", request.FromUri);
                Assert.Equal("sip:700002@fx", request.ToUri);
                // The default version of a new request must survive the round trip.
                Assert.Equal(new McpRequest().ProtocolVersion, request.ProtocolVersion);

                var elements = new List<Element>();
                var attributes = new Dictionary<Attribute, string>();
                // RefreshReader rewinds the body so that Read walks it from the first fragment.
                request.Body.RefreshReader();
                // Only element fragments count; their attributes go into one map, where a later
                // value replaces an earlier one under the same key.
                while (request.Body.Read())
                    if (request.Body.CurrentFragment.NodeType == XmlNodeType.Element)
                    {
                        elements.Add(request.Body.CurrentFragment.Element);
                        foreach (Attribute a in request.Body.CurrentFragment.Attributes.Keys)
                            attributes[a] = (string)request.Body.CurrentFragment.Attributes[a];
                    }
                // The elements must come in exactly this order, with no others.
                Assert.Equal(new[] { (int)Element.S_MatchFriends_ARGS, (int)Element.S_MatchFriends_PAGE_SIZE, (int)Element.S_MatchFriends_CONDITIONS, (int)Element.S_MatchFriends_RETURN_FIELDS },
                    elements.ConvertAll(e => (int)e));
                Assert.Equal("20", attributes[Attribute.PAGE_SIZE]);
                Assert.Equal("ann", attributes[Attribute.S_MatchFriends_NICKNAME]);
                Assert.Equal("Wuhan", attributes[Attribute.S_MatchFriends_CITY]);
                // ExBool.TRUE is expected to be written as "1".
                Assert.Equal("1", attributes[Attribute.S_MatchFriends_SMART_CLIENT_ONLINE]);
                // MATCH_ONLY_BUDDY must not be written at all.
                Assert.False(attributes.ContainsKey(Attribute.MATCH_ONLY_BUDDY));
            }
            finally { app.Deactivate(); listener.Stop(); }
        }

        [Fact]
        public void FrameSplitInsideItsHeaders_IsRaisedOnceWhole()
        {
            var message = new McpRequest(Method.MESSAGE, "sip:700002@fx");
            message.Headers.Add(new McpFromHeader("700001"));
            message.Headers.Add(new McpCallIdHeader(6));
            message.Headers.Add(new McpCSeqHeader(1, Method.MESSAGE));
            // One frame; two copies placed back to back model two messages arriving in a single
            // stream read.
            byte[] frame = message.ToMcp();
            byte[] two = new byte[frame.Length * 2];
            frame.CopyTo(two, 0);
            frame.CopyTo(two, frame.Length);

            // The first chunk ends inside the From value; the second holds the rest and a whole second frame.
            List<McpMessage> parsed = Parse(two, 24, two.Length - 24);
            // Both frames are raised, none dropped or merged.
            Assert.Equal(2, parsed.Count);
            Assert.All(parsed, m => Assert.Equal(6, m.CallID));
            // A chunk holding only the first byte of the length.
            Assert.Equal(6, Assert.Single(Parse(frame, 1, frame.Length - 1)).CallID);
        }

        /// <summary>An empty notice of the event, as the server sends one.</summary>
        static McpRequest Notice(Event p_enmEvent, int p_intCallId)
        {
            // Method BN with event, call id and CSeq headers and an empty body, for the test to
            // fill.
            var notice = new McpRequest(Method.BN);
            notice.Headers.Add(new McpEventHeader(p_enmEvent));
            notice.Headers.Add(new McpCallIdHeader(p_intCallId));
            notice.Headers.Add(new McpCSeqHeader(1, Method.BN));
            return notice;
        }

        /// <summary>The body of the notice as the receiving side parses it off the wire.</summary>
        static McpBody Received(McpRequest p_objNotice)
        {
            // The body is flushed and the whole frame is then parsed in one chunk, so decoders get
            // the body as a parsed message carries it.
            p_objNotice.Body.Flush();
            byte[] frame = p_objNotice.ToMcp();
            // Exactly one message must come back.
            return Assert.Single(Parse(frame, frame.Length)).Body;
        }

        [Fact]
        public void Notification_DecodesBodyWithItsOwnMethodAndEvent()
        {
            McpRequest notify = Notice(Event.PersonalScore, 8);
            // One SCORE element carrying three attributes, closed before decoding.
            notify.Body.AddElement(Element.BN_PersonalScore_SCORE);
            notify.Body.AddAttribute(Attribute.BN_PersonalScore_VALUE, "120");
            notify.Body.AddAttribute(Attribute.BN_PersonalScore_LEVEL, "4");
            notify.Body.AddAttribute(Attribute.BN_PersonalScore_LEVEL_SCORE, "10");
            notify.Body.AddElementEnd(Element.BN_PersonalScore_SCORE);

            Score score = McpResponseBuilder.objResponseBuilder.OnNTF_PresenceScore(Received(notify));
            // The three attribute values must arrive as integers, in the order value, level, level
            // score.
            Assert.Equal(new[] { 120, 4, 10 }, new[] { score.score_value, score.score_level, score.level_score });
        }

        [Fact]
        public void Notices_ListingSeveralContactsOrMembers_GiveEachItsOwnEntry()
        {
            string[] uris = { "sip:900002@zenmevio.test", "sip:900003@zenmevio.test" };
            // Writes one element per URI, each opened, given its URI attribute, and then closed.
            void OnePerUri(McpBody p_objBody, Element p_enmElement, Attribute p_enmUri)
            {
                foreach (string uri in uris)
                {
                    p_objBody.AddElement(p_enmElement);
                    p_objBody.AddAttribute(p_enmUri, uri);
                    p_objBody.AddElementEnd(p_enmElement);
                }
            }
            McpRequest contacts = Notice(Event.contact, 9);
            contacts.Body.AddElement(Element.contactAckData);
            // Ack data naming the operation "AddBuddy" comes before the notify data.
            contacts.Body.AddAttribute(Attribute.Mop, "AddBuddy");
            contacts.Body.AddElementEnd(Element.contactAckData);
            contacts.Body.AddElement(Element.NotifyData);
            // The VERSION on NotifyData applies to every contact inside it, so each entry must
            // come back with version 7.
            contacts.Body.AddAttribute(Attribute.BN_contact_VERSION, "7");
            OnePerUri(contacts.Body, Element.BN_contact_CONTACT, Attribute.BN_contact_URI);
            contacts.Body.AddElementEnd(Element.NotifyData);
            NTFContacts added = McpResponseBuilder.objResponseBuilder.NTF_Contact(Received(contacts));
            Assert.Equal(new[] { uris[0] + ":7", uris[1] + ":7" }, Array.ConvertAll(added.AddedContact, u => u.contact._Uri + ":" + u.version));

            McpRequest group = Notice(Event.Group, 10);
            group.Body.AddElement(Element.NTM_TempgP);
            group.Body.AddAttribute(Attribute.BN_Group_GROUP, "sip:TG1@zenmevio.test");
            // The type "UserEntered" marks the listed URIs as entering the group.
            group.Body.AddAttribute(Attribute.BN_Group_TYPE, "UserEntered");
            OnePerUri(group.Body, Element.SendTempgP, Attribute.BN_Group_URI);
            group.Body.AddElementEnd(Element.NTM_TempgP);
            NTFGroupChat[] entered = McpResponseBuilder.objResponseBuilder.NTF_Group(Received(group));
            // Entries that are not entering, or that name another group, map to null and fail the
            // comparison.
            Assert.Equal(uris, Array.ConvertAll(entered, e => e.InOrOut && e.group == "sip:TG1@zenmevio.test" ? e.uri : null));
        }
    }
}
