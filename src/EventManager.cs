/*
 * Provides a keyed publish/subscribe hub. EventSender keeps one multicast delegate per key, and
 * EventUtil wraps a single static sender keyed by enum values with object payloads, so every
 * caller shares one listener table. SendMessage runs the registered handlers synchronously, in the
 * order they were added, and does nothing for a key that has no listeners.
 */
using System;
using System.Collections.Generic;

namespace HideSeek
{
    public class EventSender<TKey, TValue>
    {
        /// <summary>
        /// A key is removed as soon as its last handler is removed, so HasListener reflects whether
        /// anyone still listens.
        /// </summary>
        Dictionary<TKey, Action<TValue>> dict = new Dictionary<TKey, Action<TValue>>();

        /// <summary>
        /// 增加监听
        /// </summary>
        /// <param name="eventType">类型</param>
        /// <param name="eventHandler">回调</param>
        public void AddListener(TKey eventType, Action<TValue> eventHandler)
        {
            Action<TValue> evt;
            if (dict.TryGetValue(eventType, out evt))
            {
                // Combine appends to the chain, so adding the same handler twice makes it run
                // twice per message.
                dict[eventType] = (Action<TValue>)Delegate.Combine(evt, eventHandler);
            }
            else
            {
                dict.Add(eventType, eventHandler);
            }
        }

        /// <summary>
        /// 去除监听
        /// </summary>
        /// <param name="eventType">类型</param>
        /// <param name="eventHandler">回调</param>
        public void RemoveListener(TKey eventType, Action<TValue> eventHandler)
        {
            Action<TValue> evt;
            if (dict.TryGetValue(eventType, out evt))
            {
                // RemoveAll strips every copy of the handler from the chain: a handler added twice
                // is gone after one call.
                evt = (Action<TValue>)Delegate.RemoveAll(evt, eventHandler);
                if (evt == null)
                {
                    dict.Remove(eventType);
                }
                else
                {
                    dict[eventType] = evt;
                }
            }
        }

        /// <summary>
        /// 是否已经注册监听
        /// </summary>
        /// <param name="eventType"></param>
        /// <returns></returns>
        public bool HasListener(TKey eventType)
        {
            return dict.ContainsKey(eventType);
        }

        /// <summary>
        /// 消息派发
        /// </summary>
        /// <param name="eventType">类型</param>
        /// <param name="eventArg">参数</param>
        public void SendMessage(TKey eventType, TValue eventArg)
        {
            Action<TValue> evt;
            if (dict.TryGetValue(eventType, out evt))
            {
                // The handlers run one after another inside this call, so an exception in one
                // stops the rest of the chain.
                evt(eventArg);
            }
        }

        /// <summary>
        /// 清空
        /// </summary>
        public void Clear()
        {
            dict.Clear();
        }
    }

    public static class EventUtil
    {
        /// <summary>
        /// Keys are boxed enum values, and Enum equality compares type as well as value, so equal
        /// numbers from different enum types stay separate keys.
        /// </summary>
        private static EventSender<Enum, object> sender = new EventSender<Enum, object>();
        public static void AddListener(Enum eventType, Action<object> eventHandler)
        {
            sender.AddListener(eventType, eventHandler);
        }

        public static void RemoveListener(Enum eventType, Action<object> eventHandler)
        {
            sender.RemoveListener(eventType, eventHandler);
        }

        public static bool HasListener(Enum eventType)
        {
            return sender.HasListener(eventType);
        }

        public static void SendMessage(Enum eventType)
        {
            // Handlers of payload-less events receive null as their argument.
            sender.SendMessage(eventType, null);
        }

        public static void SendMessage(Enum eventType, object eventArg)
        {
            sender.SendMessage(eventType, eventArg);
        }

        public static void Clear()
        {
            sender.Clear();
        }
    }
}
