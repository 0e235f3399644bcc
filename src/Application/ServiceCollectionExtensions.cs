/*
 * Registers services from configuration and from attributes. AddOptions creates an options object,
 * binds its configuration section to it, registers that one instance as a singleton and returns it
 * so the caller can read it at once. AddBindings gathers every assembly that is, or references,
 * the assembly declaring BindingAttribute, scans all of their types, and adds one service
 * descriptor for each BindingAttribute it finds.
 */
using DalleRio.Application.Bindings;
using DalleRio.Application.Options;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;

namespace DalleRio.Application;

public static class ServiceCollectionExtensions
{
    public static T AddOptions<T>(this IServiceCollection services, IConfiguration configuration) where T : class, IOptions, new()
    {
        var options = new T();
        // A missing section binds nothing, so the values set by new T() remain.
        configuration.GetSection(options.Position).Bind(options);
        services.AddSingleton(options);

        return options;
    }

    public static IServiceCollection AddBindings(this IServiceCollection services)
    {
        var application = typeof(BindingAttribute).Assembly.GetName().Name;
        bool usesBindings(Assembly assembly) => assembly.GetName().Name == application
            || assembly.GetReferencedAssemblies().Any(i => i.Name == application);

        // Assemblies load on first use, so the ones not loaded yet are found through the references of those that are.
        var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(usesBindings).ToList();
        // assemblies.Count is read again on each pass, so assemblies appended during the walk have
        // their own references walked as well.
        for (var index = 0; index < assemblies.Count; index++)
        {
            foreach (var reference in assemblies[index].GetReferencedAssemblies())
            {
                var assembly = Assembly.Load(reference);
                if (!assemblies.Contains(assembly) && usesBindings(assembly))
                    assemblies.Add(assembly);
            }
        }

        foreach (var type in assemblies.SelectMany(i => i.GetTypes()))
        {
            foreach (var binding in type.GetCustomAttributes<BindingAttribute>())
                services.Add(new ServiceDescriptor(binding.Type, type, binding.Lifetime));
        }

        return services;
    }
}
