// Stand-in for Unity (UnityEngine.Events): events with runtime listeners and persistent calls as a scene holds
// them (target, method name, optional argument). Persistent calls are serialized, so Instantiate remaps their
// targets and arguments into the clone; runtime listeners are not copied.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();

        /// <summary>
        /// With an argument the method taking it is called; without, a method taking the event's own value, else
        /// one taking nothing.
        /// </summary>
        public void AddPersistentListener(Object target, string methodName, object argument = null)
        {
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });
        }

        protected void InvokePersistent(Type valueType, object value)
        {
            foreach (var call in persistentCalls.ToArray())
            {
                if (!call.target)
                {
                    continue;
                }

                var methods = call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(m => m.Name == call.methodName).ToArray();
                var method = call.argument != null
                    ? methods.FirstOrDefault(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(call.argument))
                    : (valueType == null ? null : methods.FirstOrDefault(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(valueType)))
                        ?? methods.FirstOrDefault(m => m.GetParameters().Length == 0);
                if (method == null)
                {
                    throw new MissingMethodException(call.target.GetType().Name, call.methodName);
                }

                var args = method.GetParameters().Length == 0 ? null : new[] { call.argument ?? value };
                method.Invoke(call.target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<Action> listeners = new List<Action>();

        public void AddListener(Action call) => listeners.Add(call);

        public void Invoke()
        {
            InvokePersistent(null, null);
            foreach (var listener in listeners.ToArray())
            {
                listener();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T> : UnityEventBase
    {
        private readonly List<Action<T>> listeners = new List<Action<T>>();

        public void AddListener(Action<T> call) => listeners.Add(call);

        public void Invoke(T value)
        {
            InvokePersistent(typeof(T), value);
            foreach (var listener in listeners.ToArray())
            {
                listener(value);
            }
        }
    }
}
