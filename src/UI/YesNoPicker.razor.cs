/*
 * Nullable yes/no picker with the same binding parameters and default radio-group Mode as
 * IsEnabledPicker, but with option labels drawn from the localizer.
 */
using Microsoft.AspNetCore.Components;
using Oblalix.AspNetCore.Components;
using Oblalix.Web.Foundation;
using System.Linq.Expressions;

namespace Oblalix.Web.UI;


public partial class YesNoPicker : WeComponentBase
{
    public YesNoPicker()
    {
        // Set in the constructor so that L resolves against the base resource whenever
        // YesNoOptions is read.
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
    public YesNoPickerMode Mode { get; set; } = YesNoPickerMode.RadioGroup;

    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Rebuilt on each access so the labels follow the current localizer, mapping Text:Yes to true
    /// and Text:No to false.
    /// </summary>
    private List<KeyValuePair<string, bool>> YesNoOptions
    {
        get
        {
            return
            [
                 new KeyValuePair<string, bool>(L["Text:Yes"].ToString(), true),
                new KeyValuePair<string, bool>(L["Text:No"].ToString(), false),
            ];
        }
    }
}
