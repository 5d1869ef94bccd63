/*
 * Routes named string messages to subscribed callbacks, with an optional object payload. Typed and
 * no-argument listeners are wrapped into one Action<object> form by ConvertFunction. Those
 * wrappers are cached so that StopListening can find and remove the exact delegate StartListening
 * added. Each message name maps to one combined multicast delegate, which SendMessage invokes
 * synchronously in subscription order. Subscriptions stay in place until removed; sending a
 * message clears nothing.
 */
using System;
using System.Collections.Generic;

namespace Wizards.Messages
{
    public class MessageManager
    {
        /// <summary>
        /// Maps a message name to the combined delegate of all its wrapped listeners. A key stays
        /// in the map with a null value after its last listener is removed.
        /// </summary>
        private Dictionary<string, Action<object>> messageMap;
        /// <summary>
        /// Maps an original listener delegate to its wrapper. Delegate equality compares target and
        /// method, so passing the same method group on the same object again finds the cached
        /// wrapper, which is what lets removal match.
        /// </summary>
        private Dictionary<object, Action<object>> conversionMap;

        public MessageManager()
        {
            messageMap = new Dictionary<string, Action<object>>();
            conversionMap = new Dictionary<object, Action<object>>();
        }

        /// <summary>
        /// Returns the cached wrapper if there is one, otherwise builds and caches it. Without the
        /// cache each call would make a new lambda, and the -= in StopListening would find nothing
        /// equal to remove.
        /// </summary>
        private Action<object> ConvertFunction<T>(Action<T> _func) where T : class
        {
            Dev.Log("CasualSpeechDebug", "ConvertFunction");
            if (conversionMap.ContainsKey(_func))
            {
                Dev.Log("CasualSpeechDebug", "conversionMap.ContainsKey");
                return conversionMap[_func];
            }
            else
            {
                Action<object> _convertedFunc = (_input) =>
                {
                    T _converted = _input as T;
                    Dev.Log("CasualSpeechDebug", "_convertedFunc");
                    // A null payload passes through as null. A non-null payload of the wrong type
                    // throws, e.g. a string sent to an Action<Texture> listener, and the throw
                    // stops later listeners in the same multicast call from running.
                    if (_converted != null || _input == null)
                    {
                        Dev.Log("CasualSpeechDebug", "_converted != null || _input == null");
                        _func(_converted);
                    }
                    else
                    {
                        Dev.Log("CasualSpeechDebug", "InvalidCastException");
                        throw new InvalidCastException("Cannot convert object to " + typeof(T).Name);
                    }
                };
                conversionMap.Add(_func, _convertedFunc);
                return _convertedFunc;
            }
        }

        private Action<object> ConvertFunction(Action _func)
        {
            if (conversionMap.ContainsKey(_func))
            {
                return conversionMap[_func];
            }
            else
            {
                Action<object> _convertedFunc = (_input) =>
                {
                    // No-argument listeners accept only a null payload, which is the SendMessage
                    // default.
                    if (_input != null)
                        throw new ArgumentException(string.Format("Tried to pass an argument {0} to no-argument function", _input.GetType()));
                    _func();
                };
                conversionMap.Add(_func, _convertedFunc);
                return _convertedFunc;
            }
        }

        /// <summary>
        /// Subscribing the same listener twice adds the cached wrapper twice, so one send runs it
        /// twice and one StopListening removes only one copy.
        /// </summary>
        private void StartListening(string _message, Action<object> _listener)
        {
            Action<object> _holder = null;
            if (messageMap.ContainsKey(_message))
            {
                _holder = messageMap[_message];
                Dev.Log("Sympathy", "map contains key on listen start, overwriting", _listener);
                _holder += _listener;
                messageMap[_message] = _holder;
                Dev.Log("Sympathy", messageMap[_message]);
            }
            else
            {
                Dev.Log("Sympathy", "map doesn't contain key on listen start, adding", _listener.Method.Name);
                Dev.Log("Sympathy", "listener", _listener.Method.Name);
                _holder += _listener;
                messageMap.Add(_message, _holder);
                Dev.Log("Sympathy", "Is message null now?",  (messageMap[_message] == null), _message, messageMap[_message].Method.Name );            
            }
        }

        public void StartListening<T>(string _message, Action<T> _listener) where T : class
        {
            Dev.Log("Selfish", "StartListening", _message, _listener );
            StartListening(_message, ConvertFunction(_listener));
        }

        public void StartListening(string _message, Action _listener)
        {
            StartListening(_message, ConvertFunction(_listener));
        }

        /// <summary>
        /// Unknown names are ignored. Removing the last listener leaves a null entry, which
        /// SendMessage treats as having no listeners.
        /// </summary>
        private void StopListening(string _message, Action<object> _listener)
        {
            Dev.Log("Sympathy", "StopListening");
            if (messageMap.ContainsKey(_message))
            {
                Action<object> _singleSub = messageMap[_message];
                _singleSub -= _listener;
                messageMap[_message] = _singleSub;
            }
        }

        public void StopListening<T>(string _message, Action<T> _listener) where T : class
        {
            StopListening(_message, ConvertFunction(_listener));
        }

        public void StopListening(string _message, Action _listener)
        {
            StopListening(_message, ConvertFunction(_listener));
        }

        /// <summary>
        /// Tells a name that was never subscribed apart from one whose listeners were all removed
        /// (a null delegate). Neither case throws.
        /// </summary>
        public void SendMessage(string _message, object _messageObj = null)
        {
            if( _message == "BossZanReactionFire")
            {
                Dev.Log("ZanBossReact", "BossZanReactionFire");
            }
            Dev.Log("Sympathy", "message is", _message);
            if (messageMap.ContainsKey(_message))
            {
                Dev.Log("Sympathy", "map contains key");
                Action<object> _listOfEvents = messageMap[_message];
                if (_listOfEvents != null)
                {
                    if (_message == "BossZanReactionFire")
                    {
                        Dev.Log("ZanBossReact", "action isn't null");
                    }
                    Dev.Log("Sympathy", "action isn't null");
                    _listOfEvents(_messageObj);
                }
                else
                {
                    Dev.Log("Sympathy", "action", _listOfEvents, "is null for message", _message);
                }
            }
            else
            {
                Dev.Log("Messages", "No Listener found for message:", _message);
            }
        }
    }
}
