/*
 * A named analytics event with a dictionary of parameters. The typed SetParameter overloads box
 * each value into one private store and return the event so calls can chain. The concrete event
 * types fill that store from their constructors.
 */
using System.Collections.Generic;
using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.Analytics
{
    public class TrackCustomEvent : AbstractEvent
    {
        public string Name { get; private set; }
        public IReadOnlyDictionary<string, object> Parameters { get { return parameters; } }
        private Dictionary<string, object> parameters;

        public TrackCustomEvent(string name)
        {
            Name = name;
            parameters = new Dictionary<string, object>();
        }

        public T GetParameter<T>(string name)
        {
            // A missing key yields default(T), such as 0, false or null.
            if (!parameters.TryGetValue(name, out object value))
            {
                return default(T);
            }

            // The stored value is boxed, so T must match its exact type; an int stored under
            // "score" and read as float throws InvalidCastException.
            return (T)value;
        }

        public TrackCustomEvent SetParameter(string name, int value)
        {
            SetParameter(name, (object)value);
            return this;
        }

        public TrackCustomEvent SetParameter(string name, float value)
        {
            return SetParameter(name, (object)value);
        }

        public TrackCustomEvent SetParameter(string name, bool value)
        {
            return SetParameter(name, (object)value);
        }

        public TrackCustomEvent SetParameter(string name, string value)
        {
            return SetParameter(name, (object)value);;
        }

        private TrackCustomEvent SetParameter(string name, object value)
        {
            // A repeated name overwrites the earlier value instead of throwing.
            if (parameters.ContainsKey(name))
            {
                parameters[name] = value;
            }
            else
            {
                parameters.Add(name, value);
            }

            return this;
        }
    }
}
