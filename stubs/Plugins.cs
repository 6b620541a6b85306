// Stands in for the host's own plug-in types: the host is not on this machine.
using System;
using System.Collections.Generic;

namespace Finkit.ManicTime.Shared.Plugins;

[AttributeUsage(AttributeTargets.Class)]
public class PluginAttribute : Attribute
{
}

public interface IServiceRegistry
{
    void RegisterInstance<T>(T instance);
}

public class ServiceRegistry : IServiceRegistry
{
    private readonly Dictionary<Type, object> _instances = new();

    public void RegisterInstance<T>(T instance)
    {
        _instances[typeof(T)] = instance;
    }

    public T Get<T>()
    {
        return (T)_instances[typeof(T)];
    }
}
