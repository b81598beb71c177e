namespace SyncManager.Core.Enums;

/// <summary>
/// Reusable local build presets applied when running FTP tasks.
/// </summary>
public enum WebFrameworkPreset
{
    /// <summary>
    /// None is an alias of Custom (0). The values of the later members are implicit. Laravel is 1,
    /// WordPress 2, ReactViteSpa 3 with its aliases, NodeJs 4, AspNetCore 5 with its aliases, and
    /// StaticHtml 6. Inserting a member shifts every value after it.
    /// </summary>
    Custom = 0,
    None = Custom,
    Laravel,
    WordPress,
    ReactViteSpa,
    NodeSpaReact = ReactViteSpa,
    AngularReactVue = ReactViteSpa,
    NodeJs,
    AspNetCore,
    DotNetGeneric = AspNetCore,
    DotNet = AspNetCore,
    StaticHtml,
}
