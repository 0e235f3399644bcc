/*
 * Kinds of binding a BindingAttribute can carry; Service is the only member.
 */
namespace DalleRio.Application.Bindings;

public enum BindingTypes
{
    Service
}
