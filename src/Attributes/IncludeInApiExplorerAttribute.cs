/*
 * Marker attribute for interfaces, classes and methods; it carries no data.
 */
using System;

namespace VetWebApi.Attributes {
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class |
                    AttributeTargets.Method)]
    class IncludeInApiExplorerAttribute : Attribute {
    }
}
