// Stand-in for the host's agent annotations (BrinoRex.AI.Abstractions and .Capabilities): the risk
// level and the attributes that mark a page model's state and actions for an agent.
namespace BrinoRex.AI.Abstractions
{
    public enum BrinoRexToolRiskLevel
    {
        Low,
    }
}

namespace BrinoRex.AI.Abstractions.Capabilities
{
    using BrinoRex.AI.Abstractions;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SxAgentObjectAttribute(string displayName) : Attribute
    {
        public string DisplayName { get; } = displayName;
        public string? Name { get; set; }
        public string? Description { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SxAgentRouteAttribute(string route) : Attribute
    {
        public string Route { get; } = route;
        public string? DisplayName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SxAgentStateAttribute(string description) : Attribute
    {
        public string Description { get; } = description;
        public string? Name { get; set; }
        public string? Domain { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SxAgentActionAttribute(string description) : Attribute
    {
        public string Description { get; } = description;
        public string? Name { get; set; }
        public string? Domain { get; set; }
        public BrinoRexToolRiskLevel Risk { get; set; }
    }
}
