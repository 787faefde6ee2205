/*
 * Nullable enabled/disabled picker bound through Value, ValueChanged and ValueExpression, shown in
 * a Mode that defaults to a radio group.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Oblalix.AspNetCore.Components;
using Oblalix.Web.Foundation;

namespace Oblalix.Web.UI;

public partial class IsEnabledPicker : WeComponentBase
{
    public IsEnabledPicker()
    {
        // The localization resource is set in the constructor, before any lifecycle method runs.
        LocalizationResource = typeof(BaseLocalizationResource);
    }

    [Parameter]
    public bool? Value { get; set; }

    [Parameter]
    public EventCallback<bool?> ValueChanged { get; set; }

    [Parameter]
    public Expression<Func<bool?>>? ValueExpression { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public string? Placeholder { get; set; }

    [Parameter]
    public IsEnabledPickerMode Mode { get; set; } = IsEnabledPickerMode.RadioGroup;

    [Parameter]
    public string? Style { get; set; }
    /// <summary>
    /// Static and shared by every instance, with labels written as literal strings rather than read
    /// through L as in YesNoPicker.
    /// </summary>
    private static readonly List<KeyValuePair<string, bool>> EnabledOptions =
    [
        new("启用", true),
        new("禁用", false)
    ];
}
