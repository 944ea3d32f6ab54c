/*
 * Routes incoming AMQP JSON messages to handler methods marked with the AMQPMessageHandler
 * attribute. Handler objects register their public attributed methods into one of four tables,
 * chosen by game type. HandleMessage reads the base fields, picks a table by action id or game
 * type, and invokes every method whose attribute MessageID matches the action id. If every handler
 * returns normally, the delivery is acknowledged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using System.Reflection;
using System.Linq;

namespace HighLowGame
{
    public class AMQPMessagesMainHandler : MonoBehaviour
    {
        /// <summary>
        /// Each table maps a handler method to the instance it is invoked on. The key is the
        /// MethodInfo, so registering a second instance of the same type replaces the first
        /// instance's entries.
        /// </summary>
        private Dictionary<MethodInfo, object> ralvevexHandlerMethods = new Dictionary<MethodInfo, object>();
        private Dictionary<MethodInfo, object> shortBackgammonHandlerMethods = new Dictionary<MethodInfo, object>();
        private Dictionary<MethodInfo, object> longBackgammonHandlerMethods = new Dictionary<MethodInfo, object>();
        private Dictionary<MethodInfo, object> tournamentHandlerMethods = new Dictionary<MethodInfo, object>();

        public void RegisterEventsHandler(IAMQPMessageHandler eventHandler, int game_type)
        {
            Dictionary<MethodInfo, object> methods = null;
            switch(game_type)
            {
                case Constants.GameTypes.RALVEVEX:
                    methods = ralvevexHandlerMethods;
                    break;
                case Constants.GameTypes.LONG_BACKGAMMON:
                    methods = longBackgammonHandlerMethods;
                    break;
                case Constants.GameTypes.SHORT_BACKGAMMON:
                    methods = shortBackgammonHandlerMethods;
                    break;
                default:
                    // Any game type other than the three listed goes to the tournament table.
                    methods = tournamentHandlerMethods;
                    break;
            }

            // GetMethods returns only public methods. Passing inherit false means the attribute
            // must be declared on the method itself to be found.
            var handlerMethods = eventHandler.GetType().GetMethods().Where(m => m.GetCustomAttributes(typeof(AMQPMessageHandler), false).Length > 0).ToArray();
            foreach (MethodInfo method in handlerMethods)
            {
                methods[method] = eventHandler;
            }
        }

        /// <summary>
        /// Removes the type's attributed methods from the ralvevex, short and long backgammon
        /// tables, whichever one they were registered in. Lookup is by MethodInfo, so this also
        /// drops entries that another instance of the same type registered.
        /// </summary>
        public void UnregisterEventsHander(IAMQPMessageHandler eventHandler)
        {
            var handlerMethods = eventHandler.GetType().GetMethods().Where(m => m.GetCustomAttributes(typeof(AMQPMessageHandler), false).Length > 0).ToArray();
            foreach (MethodInfo method in handlerMethods)
            {
                if (ralvevexHandlerMethods.ContainsKey(method))
                    ralvevexHandlerMethods.Remove(method);
                if (shortBackgammonHandlerMethods.ContainsKey(method))
                    shortBackgammonHandlerMethods.Remove(method);
                if (longBackgammonHandlerMethods.ContainsKey(method))
                    longBackgammonHandlerMethods.Remove(method);
            }
        }

        /// <summary>
        /// Returns the result of BasicAck, or false on any exception. A parse error, an exception
        /// thrown inside a handler (which Invoke wraps), or a game_type that matches no table and
        /// leaves methods null all end in the catch block. In each of those cases the message is
        /// logged and no ack is sent.
        /// </summary>
        public bool HandleMessage(string messageJson, ulong deliveryTag)
        {
            try
            {
                BaseMessageData messageData = JsonUtility.FromJson<BaseMessageData>(messageJson);
                CurrentMillis.CurrentServerTime = messageData.current_server_time;
                Dictionary<MethodInfo, object> methods = null;
                // Action ids 2000 through 2999 go to the tournament table whatever the game_type.
                // For example, action 2005 with game type RALVEVEX is still sent to tournament
                // handlers.
                if(messageData.action_id >= 2000 && messageData.action_id <= 2999)
                {
                    methods = tournamentHandlerMethods;
                } else
                {
                    switch (messageData.game_type)
                    {
                        case Constants.GameTypes.RALVEVEX:
                            methods = ralvevexHandlerMethods;
                            break;
                        case Constants.GameTypes.LONG_BACKGAMMON:
                            methods = longBackgammonHandlerMethods;
                            break;
                        case Constants.GameTypes.SHORT_BACKGAMMON:
                            methods = shortBackgammonHandlerMethods;
                            break;
                    }
                }
                foreach (KeyValuePair<MethodInfo, object> pair in methods)
                {
                    MethodInfo method = pair.Key;
                    // The first AMQPMessageHandler attribute on the method supplies the MessageID
                    // it answers to.
                    var attr = ((AMQPMessageHandler)method.GetCustomAttributes(typeof(AMQPMessageHandler), true)[0]);
                    if (attr.MessageID == messageData.action_id && pair.Value != null)
                        method.Invoke(pair.Value, new object[] { messageJson });
                }
                // Send acknowledgment to RabbitMQ
                return AMQPConnectionManager.Instance.BasicAck(deliveryTag, false);
            }
            catch (Exception e)
            {
                Debug.LogError("Message: " + messageJson + " exception: " + e.Message);
                return false;
            }
        }
    }
}
