/*
 * Code-plus-name dropdown picker in which Value holds the selected option's code and Name is kept
 * in step with it. After every parameter update, SyncNameAsync looks up the option matching Value
 * and raises NameChanged only when the resolved name differs. When Options is empty,
 * OptionsDataSource falls back to one disabled entry that shows the empty-data text.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Oblalix.AspNetCore.Components;
using Oblalix.Web.Foundation;

namespace Oblalix.Web.UI;

/// <summary>
/// 编码+名称下拉选择：选项由调用方提供，值为与 Code 绑定的 string（选项Value 为 Code）。
/// </summary>
public partial class CodeNamePicker : WeComponentBase
{
    [Parameter]
    public string? Value { get; set; }

    [Parameter]
    public EventCallback<string?> ValueChanged { get; set; }

    [Parameter]
    public Expression<Func<string?>>? ValueExpression { get; set; }

    [Parameter]
    public string? Name { get; set; }

    [Parameter]
    public EventCallback<string?> NameChanged { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public string? Placeholder { get; set; }

    [Parameter]
    public string? EmptyOptionsText { get; set; }

    [Parameter]
    public List<OptionDto> Options { get; set; } = [];

    [Parameter]
    public string? Style { get; set; } = "width: 100%;";

    [Parameter]
    public bool ShowSearch { get; set; } = true;

    [Parameter]
    public bool AllowClear { get; set; } = true;

    [Parameter]
    public bool WaitOptionsReady { get; set; } = true;

    private bool HasOptions => Options.Count > 0;

    /// <summary>
    /// With no options, the list becomes a single disabled row with a null Value, so the dropdown
    /// shows the empty text instead of an empty list.
    /// </summary>
    private List<OptionDto> OptionsDataSource => HasOptions
        ? Options
        :
        [
            new OptionDto
            {
                Name = ResolvedPlaceholder,
                Value = null,
                Disabled = true
            }
        ];

    /// <summary>
    /// Empty options take precedence: a non-blank EmptyOptionsText is used, otherwise the built-in
    /// default. With options present, Placeholder is used, and null becomes an empty string.
    /// </summary>
    private string ResolvedPlaceholder
    {
        get
        {
            if (!HasOptions)
            {
                if (!string.IsNullOrWhiteSpace(EmptyOptionsText))
                {
                    return EmptyOptionsText;
                }

                return "暂无数据";
            }

            return Placeholder ?? string.Empty;
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();

        await SyncNameAsync();
    }

    private async Task SyncNameAsync()
    {
        string? resolvedName;
        // A blank Value clears the name.
        if (string.IsNullOrWhiteSpace(Value))
        {
            resolvedName = null;
        }
        else
        {
            // Each option's Value is compared through ToString with ordinal string equality. If no
            // option matches, the current Name is kept rather than cleared.
            var option = Options.FirstOrDefault(x => x.Value?.ToString() == Value);
            resolvedName = option == null ? Name : option.Name;
        }

        // Returning early when nothing changed keeps NameChanged from firing on every parameter
        // set, which could keep re-rendering the parent.
        if (string.Equals(Name, resolvedName, StringComparison.Ordinal))
        {
            return;
        }

        // Name is also assigned locally, so the resolved name holds even when no NameChanged
        // handler is bound.
        Name = resolvedName;
        if (NameChanged.HasDelegate)
        {
            await NameChanged.InvokeAsync(resolvedName);
        }
    }
}
