using System;
using System.Collections.Generic;
using System.Reflection;

namespace SytaRen.Tests.EyeTrackingAudio
{
    /// <summary>
    /// A do-nothing implementation of any interface that records the calls made on it: for the
    /// services a tested class is injected with but the test does not exercise.
    /// </summary>
    public class StandIn : DispatchProxy
    {
        public List<(string Method, object[] Args)> Calls { get; } = new List<(string, object[])>();

        public static T Of<T>() where T : class
        {
            return DispatchProxy.Create<T, StandIn>();
        }

        public static List<(string Method, object[] Args)> CallsOn(object standIn)
        {
            return ((StandIn)standIn).Calls;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            lock (Calls)
            {
                Calls.Add((targetMethod.Name, args));
            }
            var type = targetMethod.ReturnType;
            return type != typeof(void) && type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }
}
