// Replacement of ServiceStack v3 (Funq), written for this project: the IOC container the host registers its services in.
using System;
using System.Collections.Generic;

namespace Funq
{
    public class Container
    {
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public void Register<T>(T instance)
        {
            instances[typeof(T)] = instance;
        }

        public T Resolve<T>()
        {
            object instance;
            return instances.TryGetValue(typeof(T), out instance) ? (T)instance : default(T);
        }
    }
}
