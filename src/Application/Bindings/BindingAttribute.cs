/*
 * Marks a class for AddBindings to register as an implementation of Type with the given Lifetime,
 * transient unless set. A class may carry several of these.
 */
using Microsoft.Extensions.DependencyInjection;

namespace DalleRio.Application.Bindings;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class BindingAttribute : Attribute
{
    public Type Type { get; }

    public BindingTypes BindingType { get; set; }

    public ServiceLifetime Lifetime { get; set; } = ServiceLifetime.Transient;

    public BindingAttribute(Type type)
    {
        Type = type;
    }
}
