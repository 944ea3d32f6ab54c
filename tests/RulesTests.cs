/*
 * Pins down behaviour that other code depends on: how Unity's JsonUtility fills missing or
 * mismatched fields and handles enums, how AMQP messages reach handlers whose methods carry
 * AMQPMessageHandler, and how NetworkHelper.Post treats HTTP failures and the maintenance code.
 * The routing and HTTP tests start the game first for its singletons and coroutine runner. The
 * HTTP test answers from a local listener that serves queued replies in order.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using HighLowGame;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the jobs rest on: Unity's JSON rules, message routing, the HTTP helper's codes.
/// </summary>
public class RulesTests
{
    [Fact]
    public void JsonUtilityFollowsUnityRules()
    {
        // Fields missing from the JSON keep the value the type holds without them, so code reads
        // 99 and tournamentName is empty, while the array arrives as int[].
        var reply = JsonUtility.FromJson<SetLoginTimeResponse>("{\"success\":true,\"content\":{\"rabbit_queue\":\"user-7\",\"game_types\":[1,3]}}");
        Assert.Equal(99, reply.code);
        Assert.Equal("user-7", reply.content.rabbit_queue);
        Assert.Equal(new[] { 1, 3 }, reply.content.game_types);
        Assert.Equal("", reply.content.tournamentName);

        // content is created even when the JSON leaves it out.
        Assert.NotNull(JsonUtility.FromJson<SetLoginTimeResponse>("{\"success\":false}").content);
        // A string where a number is expected leaves code at 99 instead of failing.
        Assert.Equal(99, JsonUtility.FromJson<ServerResponse>("{\"code\":\"x\",\"content\":{\"a\":1}}").code);
        // An object where a string is expected leaves content null, while a string fills it.
        Assert.Null(JsonUtility.FromJson<ServerResponse>("{\"content\":{\"a\":1}}").content);
        Assert.Equal("abc", JsonUtility.FromJson<ServerResponse>("{\"content\":\"abc\"}").content);

        // ToJson writes unset strings as empty ones, in declaration order.
        Assert.Equal("{\"user_hash\":\"\",\"club_hash\":\"h\"}", JsonUtility.ToJson(new ClubServerRequest { club_hash = "h" }));
        // Enums are written and read as their numbers.
        Assert.Equal("{\"Language\":1}", JsonUtility.ToJson(new WithEnum { Language = Languages.English }));
        Assert.Equal(Languages.English, JsonUtility.FromJson<WithEnum>("{\"Language\":1}").Language);
    }

    [Fact]
    public void MessagesAreRoutedByActionIdAndGameType()
    {
        Game.Start();
        var main = AMQPConnectionManager.Instance.AmqpMessagesMainHandler;
        var highLow = new HighLowRecorder();
        var tournament = new TournamentRecorder();
        // Action 5 reaches highLow only with game_type 1, yet 2010 reaches the handler registered
        // under 4 even with game_type 1.
        main.RegisterEventsHandler(highLow, 1);
        main.RegisterEventsHandler(tournament, 4);

        // Not connected: the handlers run, the ack fails and the message counts as not handled. The
        // server's time is 2 s ahead: the client keeps that offset (a static, for the whole test run)
        // until the server's own times pass it, so a larger one would shift the next tests' tournament times.
        Assert.False(main.HandleMessage("{\"action_id\":5,\"game_type\":1,\"current_server_time\":" + (CurrentMillis.Millis + 2000) + "}", 1));
        main.HandleMessage("{\"action_id\":5,\"game_type\":3}", 2);
        main.HandleMessage("{\"action_id\":2010,\"game_type\":1}", 3);
        main.HandleMessage("{\"action_id\":5,\"game_type\":7}", 4);
        Assert.Equal(new[] { "5" }, highLow.got);
        Assert.Equal(new[] { "2010" }, tournament.got);
        // The offset is kept as a negative difference, between -2000 and -1000 ms.
        Assert.InRange(CurrentMillis.TimeDifferencesWithServer, -2000, -1000);

        main.UnregisterEventsHander(highLow);
        main.HandleMessage("{\"action_id\":5,\"game_type\":1}", 5);
        Assert.Single(highLow.got);
    }

    [Fact]
    public void NetworkHelperStopsAtMaintenanceAndPassesOtherReplies()
    {
        Game.Start();
        var listener = new HttpListener();
        string url = "http://127.0.0.1:" + new System.Random().Next(20000, 30000) + "/";
        listener.Prefixes.Add(url);
        listener.Start();
        var answers = new Queue<(int status, string body)>();
        var requests = new List<string>();
        // Each answer re-arms BeginGetContext, so queued replies are served one per request, in
        // order.
        listener.BeginGetContext(Answer, null);
        void Answer(IAsyncResult result)
        {
            var context = listener.EndGetContext(result);
            requests.Add(context.Request.Url.AbsolutePath);
            var (status, body) = answers.Dequeue();
            context.Response.StatusCode = status;
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
            listener.BeginGetContext(Answer, null);
        }

        NetworkHelper.host = url;
        var runner = UnityEngine.Object.FindObjectOfType<MainMenuController>();
        string response = null, error = null;
        // Each call queues the reply, clears both results and runs Post on MainMenuController
        // until either callback fires or 2 has passed.
        void Post(int status, string body)
        {
            answers.Enqueue((status, body));
            response = error = null;
            runner.StartCoroutine(new NetworkHelper().Post("service/x", "{}", r => response = r, e => error = e));
            EngineHost.RunUntil(() => response != null || error != null, 2);
        }
        try
        {
            // A failed body with an ordinary code is passed on as the response, while a 500 goes
            // to the error callback.
            Post(200, "{\"success\":false,\"code\":1021}");
            Assert.Equal("{\"success\":false,\"code\":1021}", response);
            Post(500, "");
            Assert.Null(response);
            Assert.NotNull(error);

            // Code 1000 shows the maintenance popup with the content appended to the localized
            // text, sets serverMaintanceWork and calls neither callback.
            Post(200, "{\"success\":false,\"code\":1000,\"content\":\" 2 h\"}");
            Assert.Null(response);
            Assert.True(Game.Shows("InfoPopup/messageText \"" + LocalizationManager.LangDictionary["ResponseCodes.UNDER_CONSTRUCTION"] + " 2 h\""));
            Assert.True(NetworkHelper.serverMaintanceWork);
            // With the flag set the request still reaches the server, making three, but its reply
            // is not delivered.
            Post(200, "{\"success\":true}");
            Assert.Equal(3, requests.Count);
            Assert.Null(response);
            Game.Do("tap okButton");
            Assert.True(EngineHost.QuitRequested);
        }
        finally
        {
            // The flag is static, so it is reset for later tests.
            NetworkHelper.serverMaintanceWork = false;
            listener.Stop();
        }
    }

    /// <summary>
    /// Serializable so that JsonUtility handles it.
    /// </summary>
    [Serializable]
    private class WithEnum
    {
        public Languages Language;
    }

    public class HighLowRecorder : IAMQPMessageHandler
    {
        public List<string> got = new List<string>();

        /// <summary>
        /// The attribute's MessageID ties this method to action 5; it records the call and ignores
        /// the JSON.
        /// </summary>
        [AMQPMessageHandler(MessageID = 5)]
        public void Five(string json)
        {
            got.Add("5");
        }
    }

    public class TournamentRecorder : IAMQPMessageHandler
    {
        public List<string> got = new List<string>();

        [AMQPMessageHandler(MessageID = 2010)]
        public void Tournament(string json)
        {
            got.Add("2010");
        }
    }
}
