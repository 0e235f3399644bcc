/*
 * Small helpers: a null test, and reading a property of any visibility by name through reflection.
 */
using System.Reflection;

namespace DalleRio.Application.Utilities;

public static class ObjectExtensions
{
    public static bool IsNotNull(this object value) => value is not null;

    public static TValue GetPrivatePropertyValue<TObject, TValue>(this TObject value, string name)
    {
        // The lookup uses the static type TObject, so a property declared only on a subclass is
        // not found through a base-typed variable, and an unknown name leaves property null.
        var property = typeof(TObject).GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        return (TValue)property.GetValue(value);
    }
}
