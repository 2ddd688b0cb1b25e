using System;
using Newtonsoft.Json.Linq;

namespace SytaRen.TransferModel.Session
{
    public partial class SessionData
    {
        public partial class SessionEvent
        {
            /// <summary>
            /// Value as T. A value read from JSON arrives as a JToken (objects) or a long
            /// (integers) and is converted; a null value gives default(T).
            /// </summary>
            public T GetValue<T>()
            {
                if (Value is T typed)
                    return typed;
                if (Value == null)
                    return default(T);
                if (Value is JToken token)
                    return token.ToObject<T>();
                return JToken.FromObject(Value).ToObject<T>();
            }
        }
    }
}
